using System;

namespace Docker.Win32Helpers
{
    public class StoredCredentials
    {
        public string Login { get; set; }
        public byte[] EncryptedPassword { get; set; }
    }

    public class CredentialStore
    {
        private readonly string _targetName;

        public CredentialStore(string targetName)
        {
            _targetName = targetName;
        }

        public void Store(StoredCredentials credentials) => throw new NotImplementedException();

        public bool TryLoad(out StoredCredentials credentials) => throw new NotImplementedException();

        public void Delete() => throw new NotImplementedException();
    }
}
