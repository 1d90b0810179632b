/*
 * Three package kinds, numbered 0 to 2 by declaration order.
 */
namespace LightweightInstaller
{
    enum PackageKind
    {
        D4WPackage,
        LegacyMsi,
        PrePackagedExe
    }
}
