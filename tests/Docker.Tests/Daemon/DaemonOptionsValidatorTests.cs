/*
 * Tests DaemonOptionsValidator on the Linux and Windows option schemas found at Paths. Check
 * returns NoError for the defaults and for valid JSON; otherwise it returns (Severity.Error,
 * message), and the message names the option and the fault. TrackingProperties turns the options
 * into analytics properties prefixed "daemon_", with some values redacted and arrays counted, and
 * gives null when the JSON does not parse.
 */
using System.Collections.Generic;
using Docker.Core;
using Docker.WPF;
using Xunit;
using static Docker.WPF.DaemonOptionsValidator;

namespace Docker.Tests.Daemon
{
    /// <summary>
    /// The validator as the daemon settings handlers build it, on the schemas shipped at Paths.
    /// </summary>
    public class DaemonOptionsValidatorTests
    {
        private static DaemonOptionsValidator Validator(string platform)
        {
            return new DaemonOptionsValidator(platform == "linux" ? Paths.LinuxDaemonOptionsFile : Paths.WindowsDaemonOptionsFile);
        }

        [Theory]
        [InlineData("linux")]
        [InlineData("windows")]
        public void DefaultsAndValidOptionsGiveNoError(string platform)
        {
            // Covers DNS in IPv4 and IPv6, registries as host:port and as a CIDR range, and a
            // bracketed IPv6 metrics address with a port.
            var json = @"{""debug"":true,""mtu"":1500,""dns"":[""8.8.8.8"",""::1""],""insecure-registries"":[""myregistry:5000"",""10.0.0.0/8""],
                ""registry-mirrors"":[""https://mirror.example""],""fixed-cidr"":""172.17.0.0/16"",""metrics-addr"":""[::1]:9323"",
                ""cluster-advertise"":""eth0:2376"",""log-opts"":{""max-size"":""10m""}}";

            Assert.Equal(NoError, Validator(platform).Check(DaemonOptions.Default));
            Assert.Equal(NoError, Validator(platform).Check(json));
        }

        [Theory]
        [InlineData("linux", @"{""ip"":""1.2.3""}", @"""ip"" :  ""1.2.3"" is not a valid IP")]
        [InlineData("linux", @"{""default-gateway"":""::1""}", @"""default-gateway"" :  ""::1"" is not a valid IP")]
        [InlineData("linux", @"{""default-gateway-v6"":""10.0.0.1""}", @"""default-gateway-v6"" :  ""10.0.0.1"" is not a valid IP")]
        [InlineData("linux", @"{""metrics-addr"":""127.0.0.1:metrics""}", @"""metrics-addr"" :  ""127.0.0.1:metrics"" is not a valid IP")]
        [InlineData("windows", @"{""cluster-advertise"":""tcp://host:2376""}", @"""cluster-advertise"" :  Remove protocol from ""tcp://host:2376""")]
        [InlineData("linux", @"{""fixed-cidr"":""172.17.0.1/16""}", @"""fixed-cidr"" :  Invalid range for ""172.17.0.1""")]
        [InlineData("windows", @"{""insecure-registries"":[""ok:5000"",""myhost:99999""]}", @"""insecure-registries"" :  Must be host[:port] or CIDR")]
        [InlineData("windows", @"{""hosts"":[""tcp://0.0.0.0:2375""]}", @"""hosts"" :  Cannot be used in Docker for Windows")]
        [InlineData("windows", @"{""debug"":true,""bip"":""10.0.0.1/24""}", @"""bip"" :  Invalid option")]
        [InlineData("linux", @"{""debug"":""yes""}", @"""debug"" :  Must be a boolean")]
        [InlineData("linux", @"{""fixed-cidr"":""10.0.0.1/32"",""insecure-registries"":[""10.1.2.3/32""],""debug"":""yes""}", @"""debug"" :  Must be a boolean")]
        [InlineData("linux", @"{""log-opts"":[]}", @"""log-opts"" :  Type not valid")]
        [InlineData("windows", @"{""labels"":[""a=b"",1]}", @"""labels"" :  Must be a string array")]
        [InlineData("linux", "{\n  \"debug\": tru\n}", "Near 'debug' Line: 2, Column: 14")]
        public void ErrorsNameTheOptionAndTheFault(string platform, string json, string message)
        {
            // Check returns a tuple of severity and message, so both must match.
            Assert.Equal((Severity.Error, message), Validator(platform).Check(json));
        }

        [Fact]
        public void TrackingRedactsMarkedOptionsAndCountsTheirItems()
        {
            // cluster-store holds a secret inside its address, and my-key is not in the schema.
            var json = @"{""insecure-registries"":[""a:5000"",""b""],""registry-mirrors"":[],""cluster-store"":""consul://secret:8500"",
                ""debug"":true,""mtu"":1500,""my-key"":1}";

            // Arrays become item counts (2 and 0), cluster-store becomes "<REDACTED>", the boolean
            // true becomes the text "True", mtu stays the number 1500, and unknown key names go
            // under a key whose "daemon_" prefix appears twice.
            var expected = new Dictionary<string, object>
            {
                { "daemon_insecure-registries", 2 },
                { "daemon_registry-mirrors", 0 },
                { "daemon_cluster-store", "<REDACTED>" },
                { "daemon_debug", "True" },
                { "daemon_mtu", 1500 },
                { "daemon_daemon_unknown_keys", "my-key" },
            };
            Assert.Equal(expected, Validator("linux").TrackingProperties(json));
            // Unparsable JSON gives null instead of throwing.
            Assert.Null(Validator("linux").TrackingProperties("{"));
        }
    }
}
