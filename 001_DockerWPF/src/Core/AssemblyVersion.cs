using System;
using System.Reflection;

namespace Docker.Core
{
    /// <summary>
    /// The version the build stamps into the program's assembly.
    /// </summary>
    public class AssemblyVersion : IVersion
    {
        public string Informational => throw new NotImplementedException();
        public int BuildNumber => throw new NotImplementedException();
    }
}
