using System;
using Docker.Core;

namespace Docker.WPF.win32
{
    public class ShareHelper : IShareHelper
    {
        public void UpdateMounts() => throw new NotImplementedException();
        public void ResetCredential() => throw new NotImplementedException();
        public MountResult Mount(string drive) => throw new NotImplementedException();
        public void Unmount(string drive) => throw new NotImplementedException();
    }
}
