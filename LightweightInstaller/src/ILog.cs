/*
 * Log sink for installer code, with separate methods for normal output and errors.
 */
namespace LightweightInstaller
{
    public interface ILog
    {
        void LogOut(string message);
        void LogError(string message);
    }
}
