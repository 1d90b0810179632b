/*
 * Code-behind for a user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Docker.WPF
{
    public partial class PowerShellBox : UserControl
    {
        public PowerShellBox()
        {
            InitializeComponent();
        }
    }
}
