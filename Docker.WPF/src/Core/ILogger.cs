/*
 * Logging by level: info, warning and error, each taking one message.
 */
namespace Docker.Core
{
    public interface ILogger
    {
        void Info(string message);
        void Warning(string message);
        void Error(string message);
    }
}
