/*
 * Declares an exception carrying an integer code beside its message, an empty IsoTools class, and
 * a fixed 32-byte sequential-layout struct.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

using Microsoft.Win32.SafeHandles;

using Docker.Iso;

namespace Docker.Win32Helpers
{
    public class IsoCreationException : Exception
    {
        private int _hr;

        public int HR { get { return _hr; } }

        /// <summary>
        /// Keeps hr unchanged so callers can read it back through HR.
        /// </summary>
        public IsoCreationException(int hr, string message) : base(message)
        {
            _hr = hr;
        }
    }

	public class IsoTools
	{
		public IsoTools()
		{
		}
	}
}

namespace Docker.Iso {
    /// <summary>
    /// Size fixes the struct at 32 bytes, though its only field fills 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    internal struct IsoCreationFailedException {
        private long _data;
    }
}
