/*
 * Adds two logging helpers: one writes a message followed by an exception's type, message and
 * stack trace, the other gets a log named after a type's short name.
 */
using System;

namespace LightweightInstaller
{
    static class LoggerExtensions
    {
        public static void LogError(this ILog log, string message, Exception ex)
        {
            log.LogError($"{message}\nException type: {ex.GetType()}, Exception message: {ex.Message}, StackTrace:\n{ex.StackTrace}");
        }

        public static ILog GetLog<T>(this ILogManager manager)
        {
            return manager.GetLog(typeof(T).Name);
        }
    }
}
