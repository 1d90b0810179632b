/*
 * Access to the app Settings: read as an object or as JSON, save changes applied by an action with
 * optional analytics, and delete, optionally keeping current engine info.
 */
using System;
using System.Windows;
using Docker.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Docker.Core.di;
using Docker.WPF.Tracking;

namespace Docker.WPF
{
    [ImplementedBy(typeof(SettingsLoader))]
    public interface ISettingsLoader
    {
        Settings Get();
        string GetAsJson();
        void SaveChanges(Action<Settings> changes, IAnalytics analytics = null);
        void Delete(bool keepCurrentEngineInfo = false);
    }
}
