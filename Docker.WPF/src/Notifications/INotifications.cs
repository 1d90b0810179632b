/*
 * Error notifications built from an exception with an optional message, notifications with
 * details, status text and error status. useAnimation is a nullable bool, and some overloads also
 * take an analytics event.
 */
using Docker.WPF.Tracking;
using System;

namespace Docker.WPF.Notifications
{
    public interface INotifications
    {
        void NotifyError(string message, Exception exception);
        void NotifyError(Exception exception);
        void Notify(string message, string details, bool? useAnimation);
        void Notify(string message, string details, bool? useAnimation, AnalyticEvents analyticEvent);
        void SetStatus(string message, bool? useAnimation, AnalyticEvents analyticEvent);
        void SetStatus(string message, bool? useAnimation);
        void SetErrorStatus(string message);
    }
}
