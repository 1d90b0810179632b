/*
 * Stores a credential under a fresh target name, loads it back, deletes it, and checks that a
 * later load returns false with null and that a second Delete does not throw.
 */
using System;
using System.Text;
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
    }
}
