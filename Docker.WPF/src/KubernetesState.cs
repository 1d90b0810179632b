/*
 * Holds the Kubernetes on/off flag and the last reported cluster status, and serves two pipe
 * commands: one sets or reads the status, the other enables, disables or resets the cluster. The
 * flag is read from settings once at construction and afterwards changes only through ChangeState,
 * which calls the driver, saves the flag and raises OnActivationChange. Status changes arrive as
 * SetState requests and raise OnStatusChange. Requests reach this object only after
 * RegisterHandlers has been called.
 */
using Docker.Core;
using Docker.WPF.ClientConfig;
using Docker.WPF.Tracking;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Docker.WPF
{

    public class KubernetesState : IKubernetesState, IGuiApiServerRequestHandler
    {
        private readonly ISettingsLoader _settingsLoader;
        private readonly IGuiApiServer _guiApiServer;
        private readonly IDriverClient _driverClient;
        private readonly IAnalytics _analytics;
        private readonly IFiles _files;
        private readonly IDockerCLISettings _dockerCLISettings;
        private readonly ILogger _log = new Logger(typeof(KubernetesState));
        /// <summary>
        /// Cached copy of the KubernetesEnabled setting; ChangeState compares against this value,
        /// not against the stored setting.
        /// </summary>
        private bool _featureEnabled;

        /// <summary>
        /// Starts as Stopped and is replaced only by SetState requests; nothing here queries the
        /// cluster itself.
        /// </summary>
        private KubernetesStatus _currentStatus;

        public delegate void StatusDelegate(KubernetesStatus status);
        public delegate void ActivationDelegate(bool enabled);

        public event StatusDelegate OnStatusChange;
        public event ActivationDelegate OnActivationChange;


        public KubernetesState(
            ISettingsLoader settingsLoader,
            IGuiApiServer guiApiServer,
            IDriverClient driverClient,
            IAnalytics analytics,
            IFiles files,
            IDockerCLISettings dockerCLISettings)
        {
            _settingsLoader = settingsLoader;
            _guiApiServer = guiApiServer;
            _driverClient = driverClient;
            _analytics = analytics;
            _files = files;
            _dockerCLISettings = dockerCLISettings;

            _featureEnabled = _settingsLoader.Get().KubernetesEnabled;
            _currentStatus = KubernetesStatus.Stopped;
        }

        public void RegisterHandlers()
        {
            // Both commands go to this one instance, and ProcessBackendRequest splits them by
            // name.
            _guiApiServer.Register("kubernetesstate", this);
            _guiApiServer.Register("kubernetes", this);
        }

        public void ResetKubernetes()
        {
            _driverClient.ResetKubernetes();
        }

        public void ChangeState(bool enable)
        {
            // Repeating the current value does nothing: there is no driver call, no save and no
            // event.
            if (_featureEnabled == enable)
            {
                return;
            }

            if (enable)
            {
                // The driver call comes first, so if it throws, the flag, the settings and the
                // event are all left as they were.
                _driverClient.StartKubernetes();
            }
            else
            {
                _driverClient.StopKubernetes();
            }

            _featureEnabled = enable;
            _settingsLoader.SaveChanges(settings =>
            {
                settings.KubernetesEnabled = enable;
                if (enable)
                {
                    // Only enabling marks the initial install as performed; disabling leaves that
                    // setting unchanged.
                    settings.KubernetesInitialInstallPerformed = true;
                }
            }, _analytics);

            OnActivationChange?.Invoke(enable);
        }

        /// <summary>
        /// Is Kubernetes enabled ?
        /// </summary>
        /// <returns></returns>
        public bool IsFeatureEnabled()
        {
            return _featureEnabled;
        }

        /// <summary>
        /// Get Kubernetes current status
        /// </summary>
        /// <returns></returns>
        public KubernetesStatus GetCurrentState()
        {
            return _currentStatus;
        }

        public Task<object> ProcessBackendRequest(GuiBackendRequest request)
        {
            switch (request.Command)
            {
                case "kubernetesstate":
                    return Task.FromResult(ProcessKubernetesStateRequest(request));
                case "kubernetes":
                    return Task.FromResult(ProcessKubernetesRequest(request));
                default:
                    _log.Error($"received an unhandled command : {request.Command}");
                    // Reached when a command other than the two registered ones is routed to this
                    // handler.
                    return Task.FromResult<object>(null);
            }
        }

        private object ProcessKubernetesStateRequest(GuiBackendRequest request)
        {
            // SetState wins when both fields are set; a set sends no reply, while a get returns a
            // one-entry map. Example: SetState running stores Running and fires the event, and a
            // later GetState returns state mapped to running.
            if (!string.IsNullOrEmpty(request.SetState))
            {
                _log.Info($"received kubernetesstate command - SetState : {request.SetState}");
                // ByCode maps any unrecognised code to Unknown, so the stored status is never
                // null.
                _currentStatus = KubernetesStatus.ByCode(request.SetState);
                OnStatusChange?.Invoke(_currentStatus);
            }
            else if(!string.IsNullOrEmpty(request.GetState))
            {
                _log.Info($"received kubernetesstate command - GetState : {request.GetState}");
                return new Dictionary<string, string>
                {
                    {"state", _currentStatus.Code}
                };
            }
            else
            {
                _log.Warning("received kubernetesstate with neither SetState or GetState");
            }
            return null;
        }

        private object ProcessKubernetesRequest(GuiBackendRequest request)
        {
            _log.Info($"received kubernetes command - enable : {request.Enable}, disable : {request.Disable}, reset : {request.Reset}");
            // Only the first true flag is acted on, checked in the order enable, disable, reset,
            // and no reply is sent for any of them.
            if (request.Enable)
            {
                ChangeState(true);
            }
            else if (request.Disable)
            {
                ChangeState(false);
            }
            else if(request.Reset)
            {
                ResetKubernetes();
            }
            return null;
        }

        public void UpdateDockerConfigOrchestrator(string orchestrator)
        {
            // Loads the config, changes one field and saves it; any failure is logged and
            // swallowed, so the caller gets no signal that the file was not updated.
            try
            {
                var config = _dockerCLISettings.LoadConfig();
                config.StackOrchestrator = orchestrator;
                _dockerCLISettings.SaveConfig(config);
            }
            catch (System.Exception exc)
            {
                _log.Error($"Error while updating the orchestrator in .docker/config.json : {exc.Message}");
            }
        }
    }
}
