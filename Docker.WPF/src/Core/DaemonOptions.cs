/*
 * The default engine daemon configuration as a JSON string: empty mirror and insecure-registry
 * lists, with debug and experimental on.
 */
namespace Docker.Core
{
    public class DaemonOptions
    {
        public static string Default => @"{""registry-mirrors"":[],""insecure-registries"":[],""debug"":true,""experimental"":true}";
    }
}
