/*
 * Warns that shrinking the disk image deletes the current disk and all images, volumes and
 * containers.
 */
using System;
using System.Windows.Media.Imaging;

namespace Docker.WPF
{
	public static class ResizeDiskToSmallerSize
	{
		public static bool ShowConfirm()
		{
			// Returns the dialog's ShowYesNo result, so the caller can decide whether to proceed.
			return new DialogBox
			{
				Title = "Resizing disk image to a smaller size",
				Message =
				{
					Text = "Resizing disk image to a smaller size"
				},
				Image =
				{
					Source = new BitmapImage(new Uri("Images/WhaleWarning.png", UriKind.Relative))
				},
				Description = "You are about to resize the disk image to a smaller size. This requires deleting the current disk. All images, volumes and containers will be lost.\n\nDo you want to continue?",
				OkButton =
				{
					Content = "Resize"
				}
			}.ShowYesNo();
		}
	}
}
