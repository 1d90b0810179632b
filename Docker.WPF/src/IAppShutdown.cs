/*
 * Single-method contract for shutting the application down.
 */
namespace Docker.WPF
{
    public interface IAppShutdown
    {
        void Shutdown();
    }
}
