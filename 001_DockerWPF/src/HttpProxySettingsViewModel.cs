using System;
using Docker.Core;

namespace Docker.WPF
{
    public class HttpProxySettingsViewModel : BindableBase
    {
        public static HttpProxySettingsViewModel Load(Settings settings, IActions actions) => throw new NotImplementedException();

        public void Apply() => throw new NotImplementedException();

        public bool CheckIfSettingsChanged() => throw new NotImplementedException();
    }
}
