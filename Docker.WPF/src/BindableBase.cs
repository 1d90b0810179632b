/*
 * Base for bound view models: raising PropertyChanged with the caller's property name lets WPF
 * bindings refresh that property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Docker.WPF
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
