/*
 * Parses command-line flags. Unattended is set when any argument equals --unattended, ignoring
 * case, so "--UNATTENDED" counts too.
 */
using System;
using System.Linq;

namespace Docker.Core
{
    public class CommandLineOptions
    {
        public bool Unattended { get; }

        public CommandLineOptions(string[] args)
        {
            Unattended = args.Any(a => string.Equals(a, "--unattended", StringComparison.OrdinalIgnoreCase));
        }
    }
}
