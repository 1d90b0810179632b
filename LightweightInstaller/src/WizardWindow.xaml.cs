/*
 * WPF window implementing the callback a workflow drives. Window_Loaded hands itself to the
 * workflow through Initialize, then awaits ProcessAsync. The workflow switches panels through the
 * Set methods and receives prompt answers through OnPackageSelected and OnOptionsSelected from the
 * buttons. _finished records that a result was shown or the workflow returned, which lets the
 * window close without asking. One CancellationTokenSource, passed to ProcessAsync, carries the
 * user's cancel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

namespace LightweightInstaller
{
    /// <summary>
    /// The wizard: runs a workflow and shows one panel at a time (progress, package prompt,
    /// options prompt, result).
    /// </summary>
    public partial class WizardWindow : Window, IWizardVisualStateCallback
    {
        readonly IWizardStateMachine _stateMachine;
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        bool _finished;
        bool _closeWithoutConfirm;
        string _exePath;

        public WizardWindow(IWizardStateMachine stateMachine)
        {
            InitializeComponent();
            _stateMachine = stateMachine;
            Title = stateMachine.Title;
            TitleText.Text = stateMachine.Title;
        }

        async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _stateMachine.Initialize(this);
            await _stateMachine.ProcessAsync(_cancel.Token);
            // Set even when no result was shown, so a workflow that ends silently can still be
            // closed without a prompt.
            _finished = true;
        }

        void ShowPanel(UIElement panel)
        {
            // Exactly one of the four panels is visible at a time; Window_Closing relies on this
            // to tell which prompt is pending.
            foreach (var p in new UIElement[] { ProgressPanel, PackagePanel, OptionsPanel, ResultPanel })
            {
                p.Visibility = p == panel ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void SetPromptForPackages()
        {
            ShowPanel(PackagePanel);
        }

        public void SetPromptOptions(List<PromptOption> options)
        {
            Options.ItemsSource = options;
            ShowPanel(OptionsPanel);
        }

        public void SetProgressState(WizardProgress progress)
        {
            ProgressPanel.DataContext = progress;
            ShowPanel(ProgressPanel);
        }

        public void SetSuccessMessage(string version, string message, string exePath)
        {
            _exePath = exePath;
            ShowResult(version, message, "");
            // The Start check box appears only when an executable path was given; Close_Click
            // launches it.
            StartProgram.Visibility = exePath == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public void SetFailureMessage(string version, string title, string details)
        {
            ShowResult(version, title, details);
            StartProgram.Visibility = Visibility.Collapsed;
        }

        void ShowResult(string version, string title, string details)
        {
            _finished = true;
            // An empty or null version drops the suffix, so the title reads "Uninstallation
            // failed" rather than "Uninstallation failed (version 1.2)".
            ResultTitle.Text = string.IsNullOrEmpty(version) ? title : $"{title} (version {version})";
            ResultDetails.Text = details;
            ShowPanel(ResultPanel);
            Show();
        }

        public bool AskForConfirmation(string message, string title)
        {
            return MessageBox.Show(this, message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public void CloseWithoutConfirm()
        {
            _closeWithoutConfirm = true;
            Close();
        }

        /// <summary>
        /// Closing while the workflow runs asks first, then cancels it and stays open for its
        /// result; a prompt waiting for the user is answered as a cancel.
        /// </summary>
        void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_finished || _closeWithoutConfirm)
            {
                return;
            }
            // The close is cancelled before asking, so answering No leaves everything running.
            e.Cancel = true;
            if (!AskForConfirmation("Do you want to cancel?", _stateMachine.Title))
            {
                return;
            }
            _cancel.Cancel();
            if (PackagePanel.Visibility == Visibility.Visible)
            {
                // The package answer is null, as PackageCancel_Click gives, and the options are
                // accepted as currently ticked, as OptionsOk_Click does but without switching
                // panels.
                _stateMachine.OnPackageSelected(null, null, null, false);
            }
            if (OptionsPanel.Visibility == Visibility.Visible)
            {
                _stateMachine.OnOptionsSelected();
            }
        }

        void Browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Packages|*.zip;*.msi;*.exe|All files|*.*" };
            if (dialog.ShowDialog(this) == true)
            {
                PackagePath.Text = dialog.FileName;
            }
        }

        void PackageOk_Click(object sender, RoutedEventArgs e)
        {
            // The build is always null here and the version "". An unset ForceUpdate counts as
            // false.
            _stateMachine.OnPackageSelected(PackagePath.Text, null, "", ForceUpdate.IsChecked == true);
        }

        void PackageCancel_Click(object sender, RoutedEventArgs e)
        {
            _stateMachine.OnPackageSelected(null, null, "", false);
        }

        void OptionsOk_Click(object sender, RoutedEventArgs e)
        {
            // Switching to progress first hides the options panel, so a later close does not
            // answer the options prompt a second time.
            ShowPanel(ProgressPanel);
            _stateMachine.OnOptionsSelected();
        }

        void Close_Click(object sender, RoutedEventArgs e)
        {
            // Only a ticked Start box with a known path launches the program before the window
            // closes.
            if (_exePath != null && StartProgram.IsChecked == true)
            {
                Process.Start(_exePath);
            }
            Close();
        }
    }
}
