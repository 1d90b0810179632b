using System;

namespace Docker.Core
{
    public class EnterpriseConfigurationFileLoader
    {
        public static void DumpDefaultConfiguration(string path) => throw new NotImplementedException();
    }
}
