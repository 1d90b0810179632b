namespace Docker.Core
{
    public class DaemonOptions
    {
        public static string Default => "{}";
    }
}
