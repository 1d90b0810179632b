using System;
using System.Windows;
using System.Windows.Documents;

namespace Docker.WPF
{
    public partial class DialogBox : Window
    {
        public DialogBox()
        {
            InitializeComponent();
        }

        public string Description
        {
            set => throw new NotImplementedException();
        }

        public Paragraph[] RichDescription
        {
            set => throw new NotImplementedException();
        }

        public void ShowOk() => throw new NotImplementedException();

        public bool ShowYesNo() => throw new NotImplementedException();

        public bool ShowYesNoIfNotAutoConfirmed(string settingName) => throw new NotImplementedException();

        private void OnOk(object sender, RoutedEventArgs e) => throw new NotImplementedException();

        private void OnCancel(object sender, RoutedEventArgs e) => throw new NotImplementedException();
    }
}
