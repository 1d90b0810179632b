/*
 * Pairs a display name with a WPF user control for one settings page, and returns that name from
 * ToString so lists show it.
 */
using System.Windows.Controls;

namespace Docker.WPF
{
    public class SettingPanel
    {
        internal readonly string Name;
        internal readonly UserControl UserControl;

        public SettingPanel(string name, UserControl userControl)
        {
            Name = name;
            UserControl = userControl;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
