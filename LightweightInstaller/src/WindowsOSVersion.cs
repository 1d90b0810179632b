/*
 * Holds a Windows version and turns manifest expressions into predicates over it. Get reads the
 * running system's version. ParsePredicate compares with System.Version ordering.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace LightweightInstaller
{
    class WindowsOSVersion
    {
        public Version Version { get; }

        public WindowsOSVersion(Version version)
        {
            Version = version;
        }

        /// <summary>
        /// Read from the registry, since Environment.OSVersion reports 6.2 on Windows 10 to
        /// programs without a compatibility manifest; elsewhere Environment.OSVersion.
        /// </summary>
        public static WindowsOSVersion Get()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                // When this value is absent or the key cannot be opened, the Environment.OSVersion
                // fallback below is used.
                var major = key?.GetValue("CurrentMajorVersionNumber");
                if (major != null)
                {
                    // CurrentBuildNumber is stored as a string, hence the parse. The result has
                    // three parts, such as 10.0.19045.
                    return new WindowsOSVersion(new Version((int)major, (int)key.GetValue("CurrentMinorVersionNumber"),
                        int.Parse((string)key.GetValue("CurrentBuildNumber"))));
                }
            }
            return new WindowsOSVersion(Environment.OSVersion.Version);
        }

        /// <summary>
        /// One comparison of the OS version with a version, such as ">= 10.0.14393".
        /// </summary>
        public static Func<WindowsOSVersion, bool> ParsePredicate(string expression)
        {
            var match = Regex.Match(expression, @"^\s*(>=|<=|==|!=|>|<)\s*(\d+(\.\d+){1,3})\s*$");
            if (!match.Success)
            {
                throw new FormatException("Invalid OS version expression: " + expression);
            }
            // System.Version ranks a missing part below any given one, so 10.0 < 10.0.0, and "=="
            // only matches a version written with the same number of parts as the OS version.
            var version = System.Version.Parse(match.Groups[2].Value);
            switch (match.Groups[1].Value)
            {
                case ">=": return os => os.Version >= version;
                case "<=": return os => os.Version <= version;
                case ">": return os => os.Version > version;
                case "<": return os => os.Version < version;
                case "==": return os => os.Version == version;
                // Only "!=" can reach the default, since the regex admits no other operator.
                default: return os => os.Version != version;
            }
        }
    }
}
