// Stand-in for the Windows Runtime's toast notifications (Windows.UI.Notifications, called members
// only). Show keeps the toast; only a caller's own Activate, Dismiss or Fail raises its events, as
// a user or the system would on Windows.
using System;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.UI.Notifications
{
    public sealed class ToastNotification
    {
        public XmlDocument Content { get; }

        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;
        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;

        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public void Activate(string arguments)
        {
            Activated?.Invoke(this, new ToastActivatedEventArgs(arguments));
        }

        public void Dismiss()
        {
            Dismissed?.Invoke(this, new ToastDismissedEventArgs());
        }

        public void Fail()
        {
            Failed?.Invoke(this, new ToastFailedEventArgs());
        }
    }

    public sealed class ToastActivatedEventArgs
    {
        public string Arguments { get; }

        public ToastActivatedEventArgs(string arguments)
        {
            Arguments = arguments;
        }
    }

    public sealed class ToastDismissedEventArgs
    {
    }

    public sealed class ToastFailedEventArgs
    {
    }

    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
            ToastNotificationManager.Shown(notification);
        }
    }

    public static class ToastNotificationManager
    {
        /// <summary>
        /// Raised for each toast shown, so that a caller can act on it as a user would.
        /// </summary>
        public static event Action<ToastNotification> ToastShown;

        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier();
        }

        internal static void Shown(ToastNotification notification)
        {
            ToastShown?.Invoke(notification);
        }
    }
}
