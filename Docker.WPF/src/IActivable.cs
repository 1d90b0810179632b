/*
 * Refreshes from a Settings value, reports whether it changed and is valid, and applies.
 */
using Docker.Core;

namespace Docker.WPF
{
    interface IActivable
    {
        void Refresh(Settings settings);
        bool HasChanged();
        bool IsValid();
        void OnApply();
    }
}
