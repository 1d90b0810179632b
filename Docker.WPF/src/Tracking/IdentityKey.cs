/*
 * Trait keys for IAnalytics.Identify; Username is the only one.
 */
namespace Docker.WPF.Tracking
{
    public enum IdentityKey
    {
        Username
    }
}
