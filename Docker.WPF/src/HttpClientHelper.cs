/*
 * Sends HTTP requests whose replies are read as JSON and adds an Authorization header from the
 * last registered credential, if any. Each call creates and disposes its own HttpClient, so the
 * header applies only to that call. Both methods share status handling: a 401 becomes
 * UnauthorizedAccessException and other failures throw. The POST method catches everything and
 * returns default(T), while the GET method lets the exception reach the caller.
 */
using Docker.Core;
using Docker.WPF.DockerHub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using System.Text;

namespace Docker.WPF
{
    /// <summary>
    /// Sends JSON requests over HTTP, authorized with the registered credential.
    /// </summary>
    public class HttpClientHelper : IHttpClientHelper
    {
        private Credential _credential;

        public void RegisterCredential(Credential credential)
        {
            _credential = credential;
        }

        /// <summary>
        /// The body is serialized with Json.NET and sent as a UTF-8 application/json POST. Any
        /// exception, including a 401 or a failed deserialization, yields default(T).
        /// </summary>
        public async Task<T> DoJsonRequestAsync<T>(string url, object body)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    Authorize(client);

                    string serializedBody;
                    using (var stringWriter = new StringWriter())
                    {
                        var serializer = new JsonSerializer();
                        serializer.Serialize(stringWriter, body);
                        serializedBody = stringWriter.ToString();
                    }

                    var response = await client.PostAsync(url, new StringContent(serializedBody, Encoding.UTF8, "application/json"));
                    HandleStatusCode(response);

                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsAsync<T>();
                    }
                }
                catch
                {
                }

                return default(T);
            }
        }

        public async Task<T> GetAndReadAsync<T>(string url)
        {
            using (var client = new HttpClient())
            {
                Authorize(client);
                var response = await client.GetAsync(url);
                HandleStatusCode(response);

                return await response.Content.ReadAsAsync<T>();
            }
        }
        /// <summary>
        /// The 401 test runs before EnsureSuccessStatusCode so that case gets its own exception
        /// type; every other non-success status throws HttpRequestException.
        /// </summary>
        private void HandleStatusCode(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new System.UnauthorizedAccessException();
            }

            response.EnsureSuccessStatusCode();
        }

        void Authorize(HttpClient httpClient)
        {
            // With no credential registered, the request goes out without an Authorization header.
            if (_credential != null)
            {
                httpClient.DefaultRequestHeaders.Authorization = _credential.AsAuthenticationHeader();
            }
        }
    }
}
