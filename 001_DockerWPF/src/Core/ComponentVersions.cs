using System;

namespace Docker.Core
{
    public class ComponentVersions
    {
        public string Edition => throw new NotImplementedException();
    }
}
