/*
 * Validates daemon configuration JSON against a schema file and builds a redacted summary of it.
 * The schema maps each allowed option name to a token whose JSON type is the type the option's
 * value must have. When that token is a string or a string array, its "|"-separated words name
 * checks. Check parses the text and walks the properties in order: it rejects unknown names and
 * wrong types, runs key checks on the name and value checks on the value or on each array element,
 * and returns the first non-NoError result. TrackingProperties uses the same schema to decide
 * whether each value is copied, counted or replaced, and prefixes every output key with "daemon_".
 */
namespace Docker.WPF
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public partial class DaemonOptionsValidator
    {
        /// <summary>
        /// Shared success result returned by every check; its message is empty.
        /// </summary>
        public static (Severity, string) NoError = (Severity.NoError, "");
        /// <summary>
        /// Signature every check follows: it receives either an option name or a value's text and
        /// returns a severity with a message.
        /// </summary>
        internal delegate(Severity, string) CheckDelegate(string value);

        private enum IPType
        {
            Invalid,
            IPV4,
            IPV6,
        }

        /// <summary>
        /// Keyed by JTokenType names, so TypeError can turn the expected token type into the phrase
        /// shown after "Must be".
        /// </summary>
        private readonly Dictionary<string, object> _typeMapping = new Dictionary<string, object>() {
                    { "Boolean", "a boolean" },
                    { "Array", "a string array" },
                    { "Dictionary", "a dictionary" },
                    { "Integer", "an integer" },
                    { "String", "a string" }
                };

        /// <summary>
        /// Parsed once in the constructor and only read afterwards, so Check and TrackingProperties
        /// can be called many times on one instance.
        /// </summary>
        private readonly JObject _schema;

        /// <summary>
        /// Reads and parses the schema eagerly, so a missing file or invalid JSON makes the
        /// constructor throw instead of failing later in Check.
        /// </summary>
        public DaemonOptionsValidator(string schemaFilePath)
        {
            string content = File.ReadAllText(schemaFilePath);
            _schema = JObject.Parse(content);
        }

        public enum Severity
        {
            NoError,
            Warning,
            Error,
        }

        /// <summary>
        /// Parse errors and any exception raised during validation are returned as an Error result
        /// instead of being thrown.
        /// </summary>
        public (Severity severity, string message) Check(string json)
        {
            try
            {
                return this.Check(JObject.Parse(json));
            }
            catch (JsonReaderException e)
            {
                var position = "";
                // An empty Path means the reader failed at the root, so no "Near" prefix is added.
                // A bad token inside "dns", for example, gives "Near 'dns[0]' Line: 3, Column: 5".
                if (e.Path != "")
                {
                    position = $"Near '{e.Path}' ";
                }

                return (Severity.Error, $"{position}Line: {e.LineNumber}, Column: {e.LinePosition}");
            }
            catch (Exception e)
            {
                return (Severity.Error, e.Message);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the text cannot be parsed or summarizing fails, so
        /// callers must handle null.
        /// </summary>
        public IDictionary<string, object> TrackingProperties(string json)
        {
            try
            {
                return this.TrackingProperties(JObject.Parse(json));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// IPAddress.TryParse also accepts shortened IPv4 forms such as "10.1", so the address
        /// family alone does not settle validity.
        /// </summary>
        private static IPType GetIPType(string ip)
        {
            if (IPAddress.TryParse(ip, out IPAddress resolvedIP))
            {
                switch (resolvedIP.AddressFamily)
                {
                    case System.Net.Sockets.AddressFamily.InterNetwork:
                        // Requires exactly four dot-separated parts. "10.1" parses as an IPv4
                        // address, but it has two parts, so it is reported Invalid.
                        if (ip.Split(new[] { "." }, StringSplitOptions.None).Count() == 4)
                        {
                            return IPType.IPV4;
                        }

                        return IPType.Invalid;
                    case System.Net.Sockets.AddressFamily.InterNetworkV6:
                        return IPType.IPV6;
                }
            }

            return IPType.Invalid;
        }

        private static string IpErrorMessage(string ip)
        {
            return $"\"{ip}\" is not a valid IP";
        }

        /// <summary>
        /// Accepts an IPv4 or IPv6 address without a port, with the same four-part rule for IPv4.
        /// </summary>
        internal static (Severity, string) CheckIp(string ip)
        {
            if (GetIPType(ip) == IPType.Invalid)
            {
                return (Severity.Error, IpErrorMessage(ip));
            }

            return NoError;
        }

        internal static (Severity, string) CheckIpv4(string ip)
        {
            if (GetIPType(ip) != IPType.IPV4)
            {
                return (Severity.Error, IpErrorMessage(ip));
            }

            return NoError;
        }

        internal static (Severity, string) CheckIpv6(string ip)
        {
            if (GetIPType(ip) != IPType.IPV6)
            {
                return (Severity.Error, IpErrorMessage(ip));
            }

            return NoError;
        }

        /// <summary>
        /// Accepts "[v6]:port", "v4:port" or a bare address. A bare IPv6 address splits on ":" into
        /// more than two parts, so it reaches GetIPType unchanged.
        /// </summary>
        internal static (Severity, string) CheckIpWithPort(string ipWithPort)
        {
            // Example: "[::1]:2375" splits into "[::1" and "2375", so the port is parsed and ip
            // becomes "::1".
            var ip = ipWithPort;
            var splittedForIPV6 = ip.Split(new[] { "]:" }, StringSplitOptions.None);
            if (splittedForIPV6.Length == 2)
            {
                if (!long.TryParse(splittedForIPV6[1], out var port))
                {
                    return (Severity.Error, IpErrorMessage(ipWithPort));
                }

                // The bracket test ties the "]:" to a bracketed IPv6 form, and the port must fall
                // within 0–65535.
                if (!(ip.StartsWith("[") && port >= 0 && port <= 65535))
                {
                    return (Severity.Error, IpErrorMessage(ipWithPort));
                }

                // Drops the leading "[" so that only the bare IPv6 text reaches GetIPType.
                ip = splittedForIPV6[0].Substring(1);
            }
            else
            {
                var splitted = ip.Split(new[] { ":" }, StringSplitOptions.None);
                if (splitted.Count() == 2)
                {
                    if (!long.TryParse(splitted[1], out var port) || port < 0 || port > 65535)
                    {
                        return (Severity.Error, IpErrorMessage(ipWithPort));
                    }

                    ip = splitted[0];
                }
            }

            if (GetIPType(ip) == IPType.Invalid)
            {
                // Errors quote the whole input, port included, not just the address part.
                return (Severity.Error, IpErrorMessage(ipWithPort));
            }

            return NoError;
        }

        internal static (Severity, string) CheckUrlWithoutProtocol(string url)
        {
            if (url.Contains("://"))
            {
                return (Severity.Error, $"Remove protocol from \"{url}\"");
            }

            if (url.Contains(" "))
            {
                return (Severity.Error, $"Url with invalid character : \"{url}\"");
            }

            var splitted = url.Split(new[] { ":" }, StringSplitOptions.None);
            // Starts at 0, so a URL without a port passes the range test below. long.TryParse
            // accepts a sign, so "-1" is caught there as out of range.
            long parsedPort = 0;
            if (splitted.Length > 2 || (splitted.Length == 2 && !long.TryParse(splitted[1], out parsedPort)))
            {
                return (Severity.Error, $"Invalid url \"{url}\"");
            }

            if (!(parsedPort >= 0 && parsedPort <= 65535))
            {
                return (Severity.Error, $"Invalid port in \"{url}\"");
            }

            return NoError;
        }

        /// <summary>
        /// Accepts any IPv6 address with a mask from 0 to 128.
        /// </summary>
        private static (Severity, string) CheckRangeForIPV6(string ip, int maskSize)
        {
            if (GetIPType(ip) != IPType.IPV6)
            {
                return (Severity.Error, IpErrorMessage(ip));
            }

            if (maskSize < 0)
            {
                return (Severity.Error, "Mask size must be at least 0");
            }

            if (maskSize > 128)
            {
                return (Severity.Error, "Mask size cannot be more than 128");
            }

            return NoError;
        }

        private static (Severity, string) CheckRangeForIPV4(string ip, int maskSize)
        {
            if (GetIPType(ip) != IPType.IPV4)
            {
                return (Severity.Error, IpErrorMessage(ip));
            }

            // Bounds are checked before the shift below, so the shift count stays between 0 and
            // 32.
            if (maskSize < 0)
            {
                return (Severity.Error, "Mask size must be at least 0");
            }

            if (maskSize > 32)
            {
                return (Severity.Error, "Mask size cannot be more than 32");
            }

            var bytes = ip.Split(new[] { "." }, StringSplitOptions.None);
            var ipBytesAsLong =
                long.Parse(bytes[0]) << 24 |
                long.Parse(bytes[1]) << 16 |
                long.Parse(bytes[2]) << 8 |
                long.Parse(bytes[3]);
            var lastIPThatCanBelongToSubnetwork = 0xFFFFFFFFL >> maskSize;
            if ((ipBytesAsLong & lastIPThatCanBelongToSubnetwork) != 0)
            {
                return (Severity.Error, $"Invalid range for \"{ip}\"");
            }

            return NoError;
        }

        private static (Severity, string) CheckRangeForIP(string ip, int maskSize)
        {
            // Four dot-separated parts select the IPv4 path. Anything else goes to the IPv6 path,
            // which rejects text that is not an IPv6 address.
            var isV4 = ip.Split(new[] { "." }, StringSplitOptions.None).Length == 4;
            if (isV4)
            {
                return CheckRangeForIPV4(ip, maskSize);
            }
            else
            {
                return CheckRangeForIPV6(ip, maskSize);
            }
        }

        private static (Severity, string) CheckCIDR(string cidr)
        {
            var splitted = cidr.Split(new[] { "/" }, StringSplitOptions.None);
            if (splitted.Length != 2)
            {
                return (Severity.Error, $"Invalid CIDR \"{cidr}\"");
            }

            if (!int.TryParse(splitted[1], out var subNetworkMask))
            {
                return (Severity.Error, $"Invalid Mask \"{cidr}\"");
            }

            return CheckRangeForIP(splitted[0], subNetworkMask);
        }

        /// <summary>
        /// A valid CIDR is accepted first. Otherwise the value is read as a host with an optional
        /// port from 0 to 65535. The host text is accepted as is, so any text without "/", spaces
        /// or a second colon passes, and a bare IPv6 address passes only in CIDR form.
        /// </summary>
        internal static (Severity, string) CheckHostPortOrCIDR(string value)
        {
            var hostPortOrCidrError = (Severity.Error, "Must be host[:port] or CIDR");

            if (CheckCIDR(value).Item1 == Severity.NoError)
            {
                return NoError;
            }

            // A "/" at this point means a CIDR that failed above, so the general message is
            // returned.
            if (value.Contains("/") || value.Contains(" "))
            {
                return hostPortOrCidrError;
            }

            var hostPort = value.Split(new[] { ":" }, StringSplitOptions.None);
            if (hostPort.Length == 2)
            {
                if (!int.TryParse(hostPort[1], out int port))
                {
                    return hostPortOrCidrError;
                }

                if (port > 65535)
                {
                    return hostPortOrCidrError;
                }

                if (port < 0)
                {
                    return hostPortOrCidrError;
                }
            }
            else if (hostPort.Count() > 2)
            {
                return hostPortOrCidrError;
            }

            return NoError;
        }

        /// <summary>
        /// Used as a key check: it ignores the option name and always returns Error, so any option
        /// whose schema names "not_implemented" is rejected whatever its value.
        /// </summary>
        private static (Severity, string) CheckNotImplemented(string key)
        {
            return (Severity.Error, "Cannot be used in Docker for Windows");
        }

        /// <summary>
        /// Splits each spec on "|", drops empty words and keeps only names found in knownChecks, in
        /// order and with duplicates. Unknown words are skipped silently, which lets one spec serve
        /// both key and value checks. For example, "ip|not_implemented" gives the key check
        /// CheckNotImplemented and the value check CheckIp.
        /// </summary>
        private static List<CheckDelegate> ParseChecks(IEnumerable<string> optionsArray, Dictionary<string, CheckDelegate> knownChecks)
        {
            var checks = new List<CheckDelegate>();

            foreach (var options in optionsArray)
            {
                var splitted = options.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var option in splitted)
                {
                    if (knownChecks.Keys.Contains(option))
                    {
                        checks.Add(knownChecks[option]);
                    }
                }
            }

            return checks;
        }

        private static List<CheckDelegate> ParseKeyChecks(IEnumerable<string> optionsArray)
        {
            var knownChecks = new Dictionary<string, CheckDelegate>() {
                        { "not_implemented", CheckNotImplemented },
            };
            return ParseChecks(optionsArray, knownChecks);
        }

        internal static List<CheckDelegate> ParseValueChecks(IEnumerable<string> optionsArray)
        {
            var knownChecks = new Dictionary<string, CheckDelegate>() {
                        { "ip", CheckIp },
                        { "ipv4", CheckIpv4 },
                        { "ipv6", CheckIpv6 },
                        { "ip:port", CheckIpWithPort },
                        { "url_without_protocol", CheckUrlWithoutProtocol },
                        { "cidr", CheckCIDR },
                        { "host_port_or_cidr", CheckHostPortOrCIDR },
            };
            return ParseChecks(optionsArray, knownChecks);
        }

        /// <summary>
        /// Runs the checks in list order and stops at the first result that is not NoError, so a
        /// Warning also ends the run; an empty list yields NoError.
        /// </summary>
        private static (Severity,string) CheckValue(List<CheckDelegate> checks, string value)
        {
            foreach (var c in checks)
            {
                var (severity, message) = c(value);
                if (severity != Severity.NoError)
                {
                    return (severity, message);
                }
            }

            return NoError;
        }

        private static string FormattedError(string key, string message)
        {
            return $"\"{key}\" :  {message}";
        }

        /// <summary>
        /// Callers pass the schema token, so the message names the expected type. A type absent
        /// from _typeMapping, such as Object or Float, makes the lookup throw and leaves the
        /// message as "Type not valid".
        /// </summary>
        private (Severity, string) TypeError(string option, JToken token)
        {
            string message = "Type not valid";
            try
            {
                var type = this._typeMapping[token.Type.ToString()];
                message = $"Must be {type}";
            }
            catch
            {
            }
            return (Severity.Error, FormattedError(option, message));
        }

        /// <summary>
        /// Properties are checked in document order, and the first failure ends the whole check.
        /// </summary>
        private (Severity severity, string message) Check(JObject jObject)
        {
            foreach (var property in jObject)
            {
                var entry = this._schema[property.Key];
                if (entry == null)
                {
                    return (Severity.Error, FormattedError(property.Key, "Invalid option"));
                }

                // The value's JSON type must equal the schema token's type, so a string spec
                // requires a string value and an array spec requires an array value.
                if (entry.Type != property.Value.Type)
                {
                    return this.TypeError(property.Key, entry);
                }

                // Array options may contain only strings, because each element is later checked as
                // text.
                if (entry is JArray && property.Value.HasValues)
                {
                    foreach (var child in property.Value.Children())
                    {
                        if (child.Type != JTokenType.String)
                        {
                            return this.TypeError(property.Key, entry);
                        }
                    }
                }

                List<CheckDelegate> keyChecks, valueChecks;
                // An array spec contributes each of its strings. Any other spec contributes its
                // text, which yields checks only when it is a string naming them.
                if (entry is JArray array)
                {
                    var checks = array.Values<string>();
                    keyChecks = ParseKeyChecks(checks);
                    valueChecks = ParseValueChecks(checks);
                }
                else
                {
                    var checks = new List<string>() { entry.ToString() };
                    keyChecks = ParseKeyChecks(checks);
                    valueChecks = ParseValueChecks(checks);
                }

                // Key checks run before any value check, so a not_implemented option fails even
                // when its value is valid.
                var (severity, message) = CheckValue(keyChecks, property.Key);
                if (severity != Severity.NoError)
                {
                    return (severity, FormattedError(property.Key, message));
                }

                // Array elements are checked one by one; a scalar is checked by its text.
                if (property.Value.HasValues)
                {
                    foreach (var value in property.Value.Children())
                    {
                        (severity, message) = CheckValue(valueChecks, value.ToString());
                        if (severity != Severity.NoError)
                        {
                            return (severity, FormattedError(property.Key, message));
                        }
                    }
                }
                else
                {
                    var value = property.Value.ToString();
                    (severity, message) = CheckValue(valueChecks, value);
                    if (severity != Severity.NoError)
                    {
                        return (severity, FormattedError(property.Key, message));
                    }
                }
            }

            return NoError;
        }

        /// <summary>
        /// The "redacted" delegate is never called here; only whether the spec names "redacted"
        /// matters.
        /// </summary>
        private IDictionary<string, object> TrackingProperties(JObject jObject)
        {
            var newObject = new JObject();

            foreach (var property in jObject)
            {
                var entry = this._schema[property.Key];
                if (entry == null)
                {
                    // Unknown options are recorded by name only. Each one overwrites the previous
                    // one, so only the last unknown key remains.
                    newObject["daemon_unknown_keys"] = property.Key;
                    continue;
                }

                var sanitizeOptionCheck = new Dictionary<string, CheckDelegate>() {
                    { "redacted", SanitizeValue }
                };

                List<CheckDelegate> valuesChecks;
                if (entry is JArray array)
                {
                    var checks = array.Values<string>();
                    valuesChecks = ParseChecks(checks, sanitizeOptionCheck);
                }
                else
                {
                    var checks = new List<string>() { entry.ToString() };
                    valuesChecks = ParseChecks(checks, sanitizeOptionCheck);
                }

                // Options not marked "redacted" keep their value unchanged.
                if (valuesChecks.Count == 0)
                {
                    newObject[property.Key] = property.Value;
                    continue;
                }

                // A marked value with elements is reduced to its element count, so ["a","b"]
                // becomes 2. An empty marked array becomes 0, and any other marked value becomes
                // "<REDACTED>".
                if (property.Value.HasValues)
                {
                    newObject[property.Key] = property.Value.Count();
                    continue;
                }

                if (property.Value is JArray)
                {
                    newObject[property.Key] = 0;
                    continue;
                }
                newObject[property.Key] = "<REDACTED>";
            }

            var dict = new Dictionary<string, object>();
            // Integer tokens, including the counts above, become int values. Everything else
            // becomes its text, so booleans give "True" or "False" and unmarked arrays give their
            // JSON text.
            foreach (var property in newObject)
            {
                if (property.Value.Type == JTokenType.Integer)
                {
                    dict["daemon_" + property.Key] = int.Parse(property.Value.ToString());
                    continue;
                }
                dict["daemon_" + property.Key] = property.Value.ToString();
            }
            return dict;
        }
    }
}
