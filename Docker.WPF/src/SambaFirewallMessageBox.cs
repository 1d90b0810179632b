/*
 * Shows a one-button dialog reporting that a firewall blocks file sharing, with a rich description
 * that links to documentation.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    public static class SambaFirewallMessageBox
    {
        public static void Show()
        {
            const string docUrl = "https://docs.vendor.example/windows/#firewall-rules-for-shared-drives";

            // A Click handler opens the page by passing the docUrl constant to Process.Start;
            // NavigateUri holds the same URL, and the two stay in step only through that shared
            // constant.
            var hyperlink1 = new System.Windows.Documents.Hyperlink
            {
                NavigateUri = new Uri(docUrl),
                Inlines = { new System.Windows.Documents.Run("documentation") }
            };
            hyperlink1.Click += (s, a) => { Process.Start(docUrl); };

            new DialogBox
            {
                Title = "Docker for Windows",
                Message = { Text = "Firewall detected"},
                RichDescription = new[]
                {
                    new System.Windows.Documents.Paragraph
                    {
                        Inlines =
                        {
                            new System.Windows.Documents.Run("A firewall is blocking file Sharing between Windows and the containers. See "),
                            hyperlink1,
                            new System.Windows.Documents.Run(" for more info.")
                        }
                    }
                }
            }.ShowOk();
        }
    }
}
