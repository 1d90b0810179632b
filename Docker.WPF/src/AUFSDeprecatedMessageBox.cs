/*
 * Shows a one-button warning dialog about the deprecated AUFS storage driver, with a rich
 * description that embeds two hyperlinks to documentation. Each hyperlink gets its own
 * RequestNavigate handler that passes the link's absolute URI to Process.Start, because a WPF
 * Hyperlink hosted outside a navigation container raises that event without navigating itself. The
 * whole dialog is built in one object initializer, and ShowOk is called on it directly with
 * nothing returned to the caller.
 */
using System;
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
    // ReSharper disable once InconsistentNaming
    public static class AUFSDeprecatedMessageBox
    {
        public static void Show()
        {
            var hyperlink1 = new Hyperlink
            {
                NavigateUri = new Uri("https://docs.vendor.example/engine/reference/commandline/save/#examples"),
                Inlines = { new Run("save images") }
            };
            // The URI is read from the event args, so the handler opens whatever NavigateUri the
            // link carries when it is clicked.
            hyperlink1.RequestNavigate += (s, e) =>
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            };

            var hyperlink2 = new Hyperlink
            {
                NavigateUri = new Uri("https://docs.vendor.example/storage/volumes/#backup-restore-or-migrate-data-volumes"),
                Inlines = { new Run("backup volumes") }
            };
            hyperlink2.RequestNavigate += (s, e) =>
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            };

            new DialogBox
            {
                Title = "AUFS Storage is deprecated in Docker Desktop",
                Message = { Text = "AUFS Storage is deprecated in Docker Desktop" },
                Image = { Source = new BitmapImage(new Uri("Images/WhaleWarning.png", UriKind.Relative)) },
                RichDescription = new[]
                {
                    new Paragraph
                    {
                        // Runs and hyperlinks are listed in reading order to form one sentence;
                        // these are the same hyperlink instances wired above, so their handlers
                        // stay attached.
                        Inlines =
                        {
                            new Run("You are currently using the AUFS storage driver. AUFS support will be removed in the next major release of Docker Desktop.\n\nYou can continue with AUFS in Docker Desktop 18.06.x, but you will need to reset disk image (in Preferences > Reset menu) before updating to the next major update.\n\n You can check documentation to "),
                            hyperlink1,
                            new Run(" and "),
                            hyperlink2
                        }
                    }
                }
            }.ShowOk();
        }
    }
}
