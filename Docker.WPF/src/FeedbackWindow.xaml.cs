/*
 * Drives a window that gathers a diagnostics archive in the background, links to it, and can
 * upload it and show the resulting id for copying. Closing only hides the window: it stops
 * gathering, cancels any upload and resets the controls, so the next Open reuses the same
 * instance. A generation number ties each asynchronous step to the opening it began in. Open
 * gathers only when that number is zero, and an upload that finishes after a close sees a changed
 * number and leaves the reset controls alone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Docker.Core;
using Docker.WPF.Crash;
using Clipboard = System.Windows.Clipboard;
using Logger = Docker.Core.Logger;

namespace Docker.WPF
{
    public partial class FeedbackWindow
    {
        private readonly ICrashReport _crashReport;
        private readonly ILogger _logger;
        private readonly IVersion _version;
        /// <summary>
        /// The number of the latest gathering run, reset to zero when the window is closed. Zero
        /// means the next Open must gather afresh; an upload compares it to detect that the window
        /// was closed meanwhile, so run numbers are never reused.
        /// </summary>
        private int _generation;
        /// <summary>
        /// Only grows for the lifetime of the instance, so each gathering run takes a number no
        /// earlier run had.
        /// </summary>
        private int _gatheringRuns;
        /// <summary>
        /// Id returned by the gathering step; it builds the archive path and is the upload argument
        /// and the clipboard text.
        /// </summary>
        private string _diagnosticsId;
        /// <summary>
        /// Created anew for each upload and cancelled on close; it is null until the first upload
        /// starts.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;

        public FeedbackWindow(ICrashReport crashReport, IVersion version)
        {
            InitializeComponent();
            _logger = new Logger(GetType());
            _crashReport = crashReport;
            _version = version;
        }

        public void Open()
        {
            Show();
            // A nonzero generation means this opening already has a run, so reopening a visible
            // window only brings it forward.
            if (_generation == 0)
                GatherDiagnosticZip();
            Activate();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window object alive for reuse, and Hide takes the
            // place of the real close.
            e.Cancel = true;
            Hide();

            UploadProgress.Visibility = Visibility.Visible;
            DiagnosticId.Visibility = CopyButton.Visibility = ReportBtn.Visibility = Send.Visibility = Visibility.Collapsed;
            CancelButton.Content = "Cancel";
            // Zero makes the next Open gather afresh and makes the generation captured by an
            // in-flight upload stale.
            _generation = 0;

            _crashReport.StopGatherDiagnostics();
            if(_cts!=null)
                _cts.Cancel();
        }

        private async void GatherDiagnosticZip()
        {
            // Example: the first run sets both counters to 1; after a close resets _generation to
            // 0, the next run sets it to 2.
            _generation = ++_gatheringRuns;
            UploadProgress.Visibility = Visibility.Visible;
            DiagnosticId.Visibility = Visibility.Collapsed;
            CopyButton.Visibility = Visibility.Collapsed;
            Send.Visibility = Visibility.Collapsed;
            infoTxt.Text = "Diagnosing...";
            try
            {
                // GatherDiagnostics runs on the thread pool so the window stays responsive; the
                // code after the await resumes on the UI thread and can touch controls.
                _diagnosticsId = await System.Threading.Tasks.Task.Run(() => _crashReport.GatherDiagnostics());
                infoTxt.Text = "You can find diagnostics ";
                var hyperlink = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run("here"));
                hyperlink.Click += OpenFolderClick;
                infoTxt.Inlines.Add(hyperlink);
                infoTxt.Inlines.Add(".");
                UploadProgress.Visibility = Visibility.Collapsed;
                Send.Visibility = Visibility.Visible;
            }
            catch (Exception exc)
            {
                // On failure Send stays collapsed, so no upload can be started from this run.
                _logger.Error($"Could not gather diagnostics : {exc.Message}.");
                infoTxt.Text = $"Error while gathering diagnostics : {exc.Message}. Check ";
                var hyperlink = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run("logs"));
                hyperlink.Click += OpenLogClick;
                infoTxt.Inlines.Add(hyperlink);
                infoTxt.Inlines.Add(" for details.");
                UploadProgress.Visibility = Visibility.Collapsed;
            }
        }

        private void OpenDocumentationClick(object sender, RoutedEventArgs e)
        {
            _logger.Info("Open documentation");
            Process.Start(Urls.GettingStartedGuide(_version));
        }

        private void OpenTroubleshootClick(object sender, RoutedEventArgs e)
        {
            _logger.Info("Open troubleshoot");
            Process.Start(Urls.Troubleshoot(_version));
        }

        private void OpenIssuesClick(object sender, RoutedEventArgs e)
        {
            _logger.Info("Open github issues");
            Process.Start("https://issues.vendor.example/for-win/issues");
        }

        private void ReportIssueClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://issues.vendor.example/for-win/issues/new");
        }

        private void OpenGdprFaqClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://docs.vendor.example/windows/faqs/#how-is-personal-data-handled");
        }

        private void OpenLogClick(object sender, RoutedEventArgs e)
        {
            _logger.Info("Open logs");
            new Cmd().RunWindowed(Paths.LogFilename, null);
        }

        private async void UploadDiagnosticClick(object sender, RoutedEventArgs e)
        {
            _logger.Info("Uploading diagnostics...");
            // Captured before any await, so both the post-upload check and the finally block
            // compare against the opening that started this upload.
            var generation = _generation;
            try
            {
                Send.Visibility = Visibility.Collapsed;
                UploadProgress.Visibility = Visibility.Visible;
                _cts = new System.Threading.CancellationTokenSource();
                // The token is passed to Task.Run, which only skips starting if it is already
                // cancelled. The token source also goes to UploadDiagnostics, so a later cancel
                // takes effect only as far as that call observes it.
                await System.Threading.Tasks.Task.Run(() => { _crashReport.UploadDiagnostics(_diagnosticsId, _cts); }, _cts.Token);
                // A window closed meanwhile keeps its reset state.
                if (generation != _generation)
                    return;
                UploadProgress.Visibility = Visibility.Collapsed;
                infoTxt.Text = "Diagnostics were uploaded with id:";
                DiagnosticId.Text = _diagnosticsId;
                DiagnosticId.Visibility = CopyButton.Visibility = ReportBtn.Visibility = Visibility.Visible;
                CancelButton.Content = "Close";
            }
            catch (Exception ex)
            {
                // The error text goes into the id field, and the finally block below then makes
                // that field visible.
                DiagnosticId.Text = $"Unable to upload diagnostics: {ex.Message}";
            }
            finally
            {
                // Example: after a close, _generation is 0 while the captured value is, say, 1, so
                // the reset controls stay as they are. Otherwise progress and Send are hidden, and
                // the id or error is shown.
                if (generation == _generation)
                {
                    Send.Visibility = Visibility.Collapsed;
                    UploadProgress.Visibility = Visibility.Collapsed;
                    DiagnosticId.Visibility = Visibility.Visible;
                }
            }
        }

        private void OpenFolderClick(object sender, RoutedEventArgs e)
        {
            // The path is the temp folder joined with the id plus .zip; an id of abc gives
            // <temp>\abc.zip.
            Process.Start(Path.Combine(Path.GetTempPath(), _diagnosticsId + ".zip"));
        }

        private void CopyButtonClick(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(_diagnosticsId);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Close raises OnClosing, which hides and resets the window instead of closing it.
            Close();
        }
    }
}
