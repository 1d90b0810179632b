/*
 * Declares the HTTP helper the hub code uses: register a credential, then send JSON requests or
 * GET requests whose responses are read as type T.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.di;
using Docker.WPF.DockerHub;
using Newtonsoft.Json;

namespace Docker.WPF
{
    [ImplementedBy(typeof(HttpClientHelper))]
    public interface IHttpClientHelper
    {
        void RegisterCredential(Credential credential);
        Task<T> DoJsonRequestAsync<T>(string url, object body);
        Task<T> GetAndReadAsync<T>(string url);
    }
}
