/*
 * Reads, applies and validates daemon JSON, with validation giving a severity and a message, and
 * sets a documentation hyperlink.
 */
using System.Windows.Documents;

namespace Docker.WPF
{
    interface IDaemonSettingsHandler
    {
        string GetDaemonJson();
        void ApplyDaemonJson(string json);
        void SetDocumentationUrl(Hyperlink hyperlink);
        (DaemonOptionsValidator.Severity, string) Validate(string json);
    }
}
