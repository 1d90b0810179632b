/*
 * Lists share names with a shared flag for each and turns sharing on or off by name.
 */
using System.Collections.Generic;
using Docker.Core;
using Docker.Core.di;

namespace Docker.WPF
{
    [ImplementedBy(typeof(SettingsBasedSharedDrives))]
    public interface ISharedDrives
    {
        Dictionary<string, bool> List();
        void SetShared(string shareName, bool enabled);
    }
}
