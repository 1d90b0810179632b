namespace Docker.WPF
{
    public partial class DaemonOptionsValidator
    {
        /// <summary>
        /// Marks a "redacted" option: its value is never checked, only hidden from tracking.
        /// </summary>
        private static (Severity, string) SanitizeValue(string value)
        {
            return NoError;
        }
    }
}
