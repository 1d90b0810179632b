/*
 * Writes, reads and deletes one generic Windows credential, found by a fixed target name, through
 * the advapi32 credential functions. Store pins the password bytes and passes them as the
 * credential blob with local-machine persistence. TryLoad copies the blob out of the buffer
 * Windows allocates and then frees that buffer. Delete accepts a credential that is already gone.
 * Native failures become a Win32Exception carrying the last Win32 error.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Docker.Win32Helpers
{
    /// <summary>
    /// Simple holder passed to Store and returned by TryLoad; the bytes are stored and returned as
    /// given.
    /// </summary>
    public class StoredCredentials
    {
        public string Login { get; set; }
        public byte[] EncryptedPassword { get; set; }
    }

    /// <summary>
    /// One generic credential of the Windows Credential Manager, named by its target: the user
    /// name holds Login and the credential blob holds EncryptedPassword.
    /// </summary>
    public class CredentialStore
    {
        /// <summary>
        /// These are the Windows API values CRED_TYPE_GENERIC, CRED_PERSIST_LOCAL_MACHINE and
        /// ERROR_NOT_FOUND.
        /// </summary>
        private const int CredTypeGeneric = 1;
        private const int CredPersistLocalMachine = 2;
        private const int ErrorNotFound = 1168;

        private readonly string _targetName;

        public CredentialStore(string targetName)
        {
            _targetName = targetName;
        }

        public unsafe void Store(StoredCredentials credentials)
        {
            // Pins the array so the garbage collector cannot move it while CredWrite reads through
            // the raw pointer. The pointer is valid only inside this block, and an empty array
            // gives a null pointer.
            fixed (byte* blob = credentials.EncryptedPassword)
            {
                var credential = new NativeCredential
                {
                    Type = CredTypeGeneric,
                    TargetName = _targetName,
                    UserName = credentials.Login,
                    CredentialBlob = (IntPtr)blob,
                    CredentialBlobSize = credentials.EncryptedPassword.Length,
                    Persist = CredPersistLocalMachine
                };

                // CredWrite creates the credential, or overwrites one with the same target and
                // type.
                if (!CredWrite(ref credential, 0))
                {
                    // The error is read right after the call, which works because the import sets
                    // SetLastError = true.
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
        }

        /// <summary>
        /// Answers false, with null credentials, when no credential has the target name.
        /// </summary>
        public bool TryLoad(out StoredCredentials credentials)
        {
            credentials = null;
            // A read that fails for any reason, not only a missing credential, returns false here
            // without an error code.
            if (!CredRead(_targetName, CredTypeGeneric, 0, out var pointer))
            {
                return false;
            }

            try
            {
                var credential = Marshal.PtrToStructure<NativeCredential>(pointer);
                // Copies the blob into managed memory because the native buffer is freed in the
                // finally block; a size of zero gives an empty array.
                var password = new byte[credential.CredentialBlobSize];
                Marshal.Copy(credential.CredentialBlob, password, 0, password.Length);
                credentials = new StoredCredentials { Login = credential.UserName, EncryptedPassword = password };
                return true;
            }
            finally
            {
                // CredRead allocated this buffer, and it has to be released even when marshaling
                // throws.
                CredFree(pointer);
            }
        }

        /// <summary>
        /// Deleting a credential that does not exist is not an error.
        /// </summary>
        public void Delete()
        {
            // Only ERROR_NOT_FOUND is ignored; any other failure code throws.
            if (!CredDelete(_targetName, CredTypeGeneric, 0) && Marshal.GetLastWin32Error() != ErrorNotFound)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// The field order and types mirror the native CREDENTIALW structure, so that the
        /// sequential layout lines up with it. Reordering the fields breaks the interop. The
        /// Unicode charset marshals the string fields as UTF-16 pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeCredential
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite(ref NativeCredential credential, int flags);

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string targetName, int type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string targetName, int type, int flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern void CredFree(IntPtr buffer);
    }
}
