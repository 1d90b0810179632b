using System.Windows;
using System.Windows.Documents;
using Docker.Core;

namespace Docker.WPF
{
    /// <summary>
    /// The dialog behind every *Box: Cancel (or Escape, or closing the window) answers false.
    /// </summary>
    public partial class DialogBox : Window
    {
        public DialogBox()
        {
            InitializeComponent();
        }

        public string Description
        {
            set => RichDescription = new[] { new Paragraph(new Run(value)) };
        }

        public Paragraph[] RichDescription
        {
            set
            {
                DescriptionBox.Document.Blocks.Clear();
                DescriptionBox.Document.Blocks.AddRange(value);
            }
        }

        public void ShowOk()
        {
            CancelButton.Visibility = Visibility.Collapsed;
            ShowDialog();
        }

        public bool ShowYesNo()
        {
            return ShowDialog() == true;
        }

        /// <summary>
        /// settingName names a bool of Settings; when it is false the dialog is not shown and the
        /// answer is yes. Ticking the check box and confirming saves it false.
        /// </summary>
        public bool ShowYesNoIfNotAutoConfirmed(string settingName)
        {
            var settingsLoader = new SettingsLoader();
            var setting = typeof(Settings).GetProperty(settingName);
            if (!(bool)setting.GetValue(settingsLoader.Get()))
            {
                return true;
            }

            DoNotShowAgain.Visibility = Visibility.Visible;
            if (!ShowYesNo())
            {
                return false;
            }

            if (DoNotShowAgain.IsChecked == true)
            {
                settingsLoader.SaveChanges(settings => setting.SetValue(settings, false));
            }
            return true;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
