namespace Docker.Core
{
    /// <summary>
    /// The commits the build stamped into the program's assembly.
    /// </summary>
    public class Git
    {
        public string Sha1() => AssemblyVersion.Metadata("GitCommit");

        public string VersionPackHash() => AssemblyVersion.Metadata("VersionPackCommit");
    }
}
