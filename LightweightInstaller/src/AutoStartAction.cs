/*
 * Registers an executable to start at user logon and removes that registration on undo, as one
 * install step built from a manifest JSON entry. DoAsync and UndoAsync both derive the same value
 * name and path from BasePath and Executable, so BasePath must be set before either is called and
 * must be the same for both.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.IO;

namespace LightweightInstaller
{
    class AutoStartAction : IStep
    {
        public string Executable { get; }
        public ILog Log { get; set; }
        public string Description { get; }
        public bool IsOptional { get; }
        public bool Enabled { get; set; }
        public string BasePath { get; set; }
        public UninstallInfo Info { get; set; }

        private AutoStartAction(string executable, string description, bool optional)
        {
            Executable = executable;
            Description = description;
            IsOptional = optional;
            Enabled = true;
        }

        /// <summary>
        /// "exe" and "optional" are read with no fallback, while "description" falls back to an
        /// empty string.
        /// </summary>
        internal static AutoStartAction FromJson(Windows.Data.Json.JsonObject jobj)
        {
            return new AutoStartAction(
                executable: jobj.GetNamedString("exe"),
                description: jobj.GetNamedString("description", ""),
                optional: jobj.GetNamedBoolean("optional")
            );
        }

        public Task DoAsync(CancellationToken cancelToken)
        {
            // Forward slashes become backslashes before joining, e.g. BasePath C:\P and
            // "res/app.exe" give C:\P\res\app.exe, stored under the value name "app" in the
            // current user's Run key.
            var executablePath = Path.Combine(BasePath, Executable.Replace('/', '\\'));
            var fileName = Path.GetFileNameWithoutExtension(executablePath);
            using (var ck = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
            {
                ck.SetValue(fileName, executablePath);
            }

            return _done;
        }

        /// <summary>
        /// One completed task shared by both methods, because the registry work finishes
        /// synchronously.
        /// </summary>
        private static Task _done = Task.FromResult(false);

        public Task UndoAsync()
        {
            var executablePath = Path.Combine(BasePath, Executable.Replace('/', '\\'));
            var fileName = Path.GetFileNameWithoutExtension(executablePath);
            using (var ck = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
            {
                // The value is deleted only when present, so undoing a step that never wrote it
                // does nothing.
                if (ck.GetValueNames().Contains(fileName))
                {
                    ck.DeleteValue(fileName);
                }
            }
            return _done;
        }
    }
}
