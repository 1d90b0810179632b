/*
 * Bindable progress state for the wizard's progress panel. Each setter stores the value and raises
 * PropertyChanged with the property's name, supplied by CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LightweightInstaller
{
    /// <summary>
    /// Progress shown by the wizard window; steps update it from any thread.
    /// </summary>
    public class WizardProgress : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts indeterminate until a step, such as unpacking, knows the total.
        /// </summary>
        bool _isIndeterminate = true;
        double _value;
        string _mainText;
        string _subText;

        public event PropertyChangedEventHandler PropertyChanged;

        public WizardProgress(string version)
        {
            Version = version;
        }

        /// <summary>
        /// Fixed at construction; workflows pass it to the result messages.
        /// </summary>
        public string Version { get; }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set => Set(ref _isIndeterminate, value);
        }

        /// <summary>
        /// Percentage, 0 to 100.
        /// </summary>
        public double Value
        {
            get => _value;
            set => Set(ref _value, value);
        }

        public string MainText
        {
            get => _mainText;
            set => Set(ref _mainText, value);
        }

        public string SubText
        {
            get => _subText;
            set => Set(ref _subText, value);
        }

        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The event is raised on the setter's thread, and even when the value is unchanged.
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
