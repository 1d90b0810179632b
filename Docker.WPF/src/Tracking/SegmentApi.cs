/*
 * Sends analytics track and identify calls as JSON posts to the analytics address. Each post runs
 * on a thread-pool task that the caller does not wait for. All calls from one instance carry the
 * same random anonymous id, created with the instance. Failures, including non-success status
 * codes, are logged as warnings and then dropped.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Docker.Core;
using Newtonsoft.Json;

namespace Docker.WPF.Tracking
{
    /// <summary>
    /// Posts each call in the background; a call that cannot be delivered is only logged.
    /// </summary>
    public class SegmentApi : IAnalytics
    {
        private readonly ILogger _logger = new Logger(typeof(SegmentApi));
        /// <summary>
        /// New for each instance, so two instances report as two different anonymous users.
        /// </summary>
        private readonly string _anonymousId = Guid.NewGuid().ToString();

        public void Track(AnalyticEvents analyticEvent, IDictionary<string, object> additionalProperties = null)
        {
            Send("track", new { anonymousId = _anonymousId, @event = analyticEvent.ToString(), properties = additionalProperties ?? new Dictionary<string, object>() });
        }

        public void Identify(IDictionary<IdentityKey, object> additionalTraits = null)
        {
            Send("identify", new { anonymousId = _anonymousId, traits = additionalTraits ?? new Dictionary<IdentityKey, object>() });
        }

        private void Send(string call, object body)
        {
            var url = $"{Urls.Analytics}/{call}";
            // Serialized on the caller's thread before the task starts, so later changes to the
            // caller's dictionary do not reach the body.
            var json = JsonConvert.SerializeObject(body);
            Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        var response = await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                        // Turns an error status into an exception so that the catch below logs it
                        // too.
                        response.EnsureSuccessStatusCode();
                    }
                }
                catch (Exception e)
                {
                    _logger.Warning($"Could not send analytics {call}: {e.Message}");
                }
            });
        }
    }
}
