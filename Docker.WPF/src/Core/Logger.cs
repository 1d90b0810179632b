using System;
using System.IO;

namespace Docker.Core
{
    /// <summary>
    /// Writes a line per call, with time, level and source type, to the log file and the console.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly object _fileLock = new object();
        private readonly string _source;

        public Logger(Type source)
        {
            _source = source.Name;
        }

        public void Info(string message) => Write("Info", message);

        public void Warning(string message) => Write("Warning", message);

        public void Error(string message) => Write("Error", message);

        private void Write(string level, string message)
        {
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}][{_source,-20}][{level,-7}] {message}";
            lock (_fileLock)
            {
                Console.WriteLine(line);
                try
                {
                    File.AppendAllText(Paths.EnsureParentDirectoryIsCreated(Paths.LogFilename), line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // The console line stays when the log file cannot be written.
                }
            }
        }
    }
}
