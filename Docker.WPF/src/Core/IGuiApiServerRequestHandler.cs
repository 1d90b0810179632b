/*
 * Answers one GUI API request asynchronously with an object as the reply.
 */
using System.Threading.Tasks;

namespace Docker.Core
{
    public interface IGuiApiServerRequestHandler
    {
        Task<object> ProcessBackendRequest(GuiBackendRequest request);
    }
}
