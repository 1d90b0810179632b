using System;
using System.Text;
using Docker.Core;
using Docker.Win32Helpers;
using Xunit;

namespace Docker.Tests.Credentials
{
    public class CredentialStoreTests
    {
        [Fact]
        public void DeletedOrMissingCredentialIsNotLoadedAndDeletesQuietly()
        {
            var store = new CredentialStore("test " + Guid.NewGuid());
            store.Store(new StoredCredentials { Login = "alice", EncryptedPassword = Encoding.UTF8.GetBytes("secret") });
            Assert.True(store.TryLoad(out var stored));
            Assert.Equal("alice", stored.Login);

            store.Delete();

            Assert.False(store.TryLoad(out stored));
            Assert.Null(stored);
            store.Delete();
        }

        [Fact]
        public void HelperGetOfAnUnknownServerFails()
        {
            var result = new Cmd().Run(Paths.DockerWincred, "get", "https://unknown.example/" + Guid.NewGuid(), 5000);

            Assert.Equal(1, result.ExitCode);
            Assert.Equal("", result.StandardOutput);
            Assert.Contains("not found", result.ErrorOutput);
        }
    }
}
