/*
 * Provides two confirmation dialogs, one for a first download and one for an outdated install,
 * that differ only in headline and description text. Both relabel the OK button as Download and
 * return the bool from ShowYesNo. Both also name the install folder, taken as the directory part
 * of Paths.KitematicPath.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Docker.Core;

namespace Docker.WPF
{
    public static class DownloadKitematicBox
    {
        public static bool ShowConfirm()
        {
            // Path.GetDirectoryName drops the file name, so a path such as C:\Tools\App\app.exe
            // puts C:\Tools\App in the message.
            return new DialogBox
            {
                Title = "Kitematic",
                Message = { Text = "Download Kitematic" },
                Description = $"Kitematic is compatible with Docker for Windows and can be used as a graphical interface to manage your Docker containers. You can download it. Then make sure you install it in {Path.GetDirectoryName(Paths.KitematicPath)}",
                Image = { Source = new BitmapImage(new Uri("Images/kitematic.png", UriKind.Relative)) },
                OkButton = { Content = "Download" }
            }.ShowYesNo();
        }
    }

    public static class UpdateKitematicBox
    {
        public static bool ShowConfirm()
        {
            return new DialogBox
            {
                Title = "Kitematic",
                Message = { Text = "Update Kitematic" },
                Description = $"The installed version of Kitematic is outdated. Please download a newer version. Then make sure you install it in {Path.GetDirectoryName(Paths.KitematicPath)}",
                Image = { Source = new BitmapImage(new Uri("Images/kitematic.png", UriKind.Relative)) },
                OkButton = { Content = "Download" }
            }.ShowYesNo();
        }
    }
}
