/*
 * Opens the settings, optionally at a panel given by name.
 */
namespace Docker.WPF
{
    public interface ISettings
    {
        void Open(string defaultPanelName = "");
    }
}
