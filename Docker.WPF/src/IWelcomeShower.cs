/*
 * Shows the welcome window, given an ISettings to open settings with.
 */
using Docker.Core.di;

namespace Docker.WPF
{
    [ImplementedBy(typeof(WelcomeWindowShower))]
    public interface IWelcomeShower
    {
        void Show(ISettings settings);
    }
}
