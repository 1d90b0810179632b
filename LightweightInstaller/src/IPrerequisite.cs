/*
 * A condition to check, together with a message describing it when it is not met.
 */
namespace LightweightInstaller
{
    interface IPrerequisite
    {
        bool IsFullFilled { get; }
        string ErrorMessage { get; }
    }
}
