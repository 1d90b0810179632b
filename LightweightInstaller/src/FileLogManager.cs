/*
 * Writes log lines to one file and to the console, and hands out a named logger per source that
 * all share the same file. Unless logs are appended, older files are shifted to numbered names
 * before the first write. ForwardingArg carries the log path as a command-line flag so a child
 * process can write to the same file.
 */
using System;
using System.IO;
using System.Threading;

namespace LightweightInstaller
{
    class FileLogManager : ILogManager
    {
        readonly FileInfo _fi;
        readonly Logger _log;

        public string ForwardingArg { get; }

        public FileLogManager(string fileName, bool appendLogs)
        {
            _fi = new FileInfo(fileName);
            // Rotation runs before the first Logger exists, so the constructor's own log line goes
            // to a fresh file.
            if (!appendLogs)
            {
                RotateLogfiles();
            }
            _log = new Logger(_fi, "FileLogManager");
            try
            {
                // The full path is wrapped in quotes so a path with spaces stays one argument.
                ForwardingArg = $@"--log-output-file=""{_fi.FullName}""";
            }
            catch (Exception ex)
            {
                _log.LogError($"Failed to assign arg: {ex.Message}");
                ForwardingArg = "";
            }
        }

        /// <summary>
        /// Keeps up to nine older logs, e.g. for install.log it deletes install9.log, moves
        /// install8.log to install9.log, and so on, and finally moves install.log to install1.log.
        /// Going from 9 down frees each target just before it is filled; failed deletes or moves
        /// are ignored.
        /// </summary>
        void RotateLogfiles()
        {
            var extension = _fi.Extension; // .ext
            var fullNameNoExt = ReplaceLastOccurrence(_fi.FullName, extension, "");
            for (var i = 9; i >= 1; i--)
            {
                var existingPath = i > 1 ? $"{fullNameNoExt}{i - 1}{extension}" : _fi.FullName;
                var targetPath = $"{fullNameNoExt}{i}{extension}";

                if (File.Exists(targetPath))
                {
                    try
                    {
                        File.Delete(targetPath);
                    }
                    catch
                    {
                        // Can't do much here
                        // Next step, file should not be here anymore, we'll live with it
                    }
                }

                if (File.Exists(existingPath))
                {
                    try
                    {
                        File.Move(existingPath, targetPath);
                    }
                    catch (Exception)
                    {
                        // Can't do much here
                        // we'll live with it
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the last match, so "a.log.log" with ".log" becomes "a.log"; an empty find
        /// (a file with no extension) returns the source unchanged.
        /// </summary>
        static string ReplaceLastOccurrence(string source, string find, string replace)
        {
            if (string.IsNullOrEmpty(find) || string.IsNullOrEmpty(source))
                return source;

            var place = source.LastIndexOf(find);

            if (place == -1)
                return source;

            return source.Remove(place, find.Length).Insert(place, replace);
        }

        public ILog GetLog(string sourceName)
        {
            return new Logger(_fi, sourceName);
        }

        /// <summary>
        /// Each write opens, appends and closes the shared file, so loggers from different sources
        /// can interleave lines in one file.
        /// </summary>
        private class Logger : ILog
        {
            readonly FileInfo _fi;
            readonly string _sourceName;

            public Logger(FileInfo fi, string sourceName)
            {
                _fi = fi;
                _sourceName = sourceName;
            }

            string Format(string message)
            {
                // Lines look like "[14:03:07.125] [InstallWorkflow] message", using local time.
                return $"[{DateTime.Now:HH:mm:ss.fff}] [{_sourceName}] {message}";
            }

            public void LogOut(string message)
            {
                var prefixed = $"[out]{Format(message)}";
                TryToAppendLog(prefixed);
                Console.Out.WriteLine(prefixed);
            }

            public void LogError(string message)
            {
                var prefixed = $"[err]{Format(message)}";
                TryToAppendLog(prefixed);
                Console.Error.WriteLine(prefixed);
            }

            /// <summary>
            /// Makes up to 10 attempts 10 ms apart; if all fail the line is dropped from the file
            /// but is still written to the console by the caller.
            /// </summary>
            private void TryToAppendLog(string m)
            {
                const int maxTry = 10;
                var remainingTry = maxTry;

                while (remainingTry != 0)
                {
                    try
                    {
                        DoAppendLog(m);
                    }
                    catch
                    {
                        Console.Error.WriteLine("Failed to append log, retrying");
                        Thread.Sleep(10);
                        remainingTry--;
                        continue;
                    }
                    break;
                }
            }

            void DoAppendLog(string m)
            {
                using (var sw = _fi.AppendText())
                {
                    sw.WriteLine(m);
                }
            }
        }
    }
}
