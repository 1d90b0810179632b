using System;

namespace Docker.Core
{
    public class Git
    {
        public string Sha1() => throw new NotImplementedException();

        public string VersionPackHash() => throw new NotImplementedException();
    }
}
