namespace LightweightInstaller
{
    public interface ILogManager
    {
        ILog GetLog(string sourceName);

        /// <summary>
        /// The argument that makes a child process log into the same file.
        /// </summary>
        string ForwardingArg { get; }
    }
}
