/*
 * Answers the GUI API command that writes the default enterprise configuration to a path given in
 * the request. The handler registers itself for that one command, and its reply is always an
 * already completed task holding a message entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Docker.Core;
using Newtonsoft.Json;

namespace Docker.WPF
{
    public class DumpCommandHandler : IGuiApiServerRequestHandler
    {
        private readonly IGuiApiServer _guiApiServer;
        private readonly ILogger _log = new Logger(typeof(DumpCommandHandler));

        public DumpCommandHandler(IGuiApiServer guiApiServer)
        {
            _guiApiServer = guiApiServer;
        }

        public void RegisterHandlers()
        {
            _guiApiServer.Register("dumpadminsettings", this);
        }

        public Task<object> ProcessBackendRequest(GuiBackendRequest request)
        {
            switch (request.Command)
            {
                case "dumpadminsettings":
                    return DumpAdminSettings(request);
                default:
                    // Other commands throw synchronously instead of returning a faulted task.
                    throw new Exception("Unhandled command: " + request.Command);
            }
        }

        /// <summary>
        /// A failed write is logged and returned as the message text instead of faulting the task;
        /// an empty message means the write succeeded.
        /// </summary>
        private Task<object> DumpAdminSettings(GuiBackendRequest request)
        {
            _log.Info("received dumpadminsettings command : " + request.Path);
            var errorMessage = "";
            try
            {
                EnterpriseConfigurationFileLoader.DumpDefaultConfiguration(request.Path);
            }
            catch (Exception e)
            {
                _log.Info("Could not save configuration schema to " + request.Path + ": " + e.Message);
                errorMessage = e.Message;
            }

            var response = new Dictionary<string, string> { { "message", errorMessage } };
            return Task.FromResult((object)response);
        }
    }
}
