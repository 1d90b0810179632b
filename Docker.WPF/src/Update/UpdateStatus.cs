/*
 * Outcomes of an update check: UpdateStarted is 0 and every other outcome is negative.
 */
namespace Docker.WPF.Update
{
    public enum UpdateStatus
    {
        UpdateStarted = 0,
        UpToDate = -1,
        DismissedUpdate = -2,
        OsNotSupported = -3,
        IgnoringBuild = -4,
        Error = -5
    }
}
