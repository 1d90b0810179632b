/*
 * Maps Docker Hub's paged JSON responses onto typed classes and reads the user's organizations and
 * repositories. The DockerHubApi constructor hands the credential to the shared HTTP helper before
 * any request and keeps the username as the default namespace. Paging follows the server-supplied
 * NextUrl until it is null, either one page at a time through GetNextPageAsync or all at once in
 * GetAllOrgsAsync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Docker.Core;
using Newtonsoft.Json;

namespace Docker.WPF.DockerHub
{
    /// <summary>
    /// Generic envelope for one page of results; NextUrl is null on the last page, and the paging
    /// methods rely on that to stop.
    /// </summary>
    public class PaginatedResult<T>
    {
        [JsonProperty("count")]
        public int TotalCount { get; set; }
        [JsonProperty("next")]
        public string NextUrl { get; set; }
        [JsonProperty("previous")]
        public string PreviousUrl { get; set; }
        [JsonProperty("results")]
        public IList<T> Results { get; set; }
    }

    public class Organization
    {
        [JsonProperty("company")]
        public string Company { get; set; }
        [JsonProperty("date_joined")]
        public System.DateTimeOffset DateJoined { get; set; }
        [JsonProperty("full_name")]
        public string FullName { get; set; }
        [JsonProperty("gravatar_email")]
        public string GravatarEmail { get; set; }
        [JsonProperty("gravatar_url")]
        public string GravatarUrl { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("orgname")]
        public string OrgName { get; set; }
        [JsonProperty("profile_url")]
        public string ProfileUrl { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class Repo
    {
        [JsonProperty("can_edit")]
        public bool CanEdit { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("is_automated")]
        public bool IsAutomated { get; set; }
        [JsonProperty("is_private")]
        public bool IsPrivate { get; set; }
        /// <summary>
        /// Nullable, so a repository response with no update time still deserializes.
        /// </summary>
        [JsonProperty("last_updated")]
        public System.DateTimeOffset? LastUpdated { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("namespace")]
        public string Namespace { get; set; }
        [JsonProperty("pull_count")]
        public int PullCount { get; set; }
        [JsonProperty("repository_type")]
        public string RepositoryType { get; set; }
        [JsonProperty("star_count")]
        public int StarCount { get; set; }
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("user")]
        public string User { get; set; }
    }

    public class DockerHubApi
    {
        private readonly IHttpClientHelper _httpClientHelper;
        private readonly string _username;

        /// <summary>
        /// The credential is registered on the helper here, before any method below sends a
        /// request.
        /// </summary>
        public DockerHubApi(Credential credential, IHttpClientHelper httpClientHelper)
        {
            _httpClientHelper = httpClientHelper;
            _httpClientHelper.RegisterCredential(credential);
            _username = credential.User;
        }

        /// <summary>
        /// Returns only the first page of /v2/user/orgs/; further pages need GetNextPageAsync.
        /// </summary>
        public async Task<PaginatedResult<Organization>> GetTop25OrganizationsAsync()
        {
            return await _httpClientHelper.GetAndReadAsync<PaginatedResult<Organization>>(Urls.Hub + "/v2/user/orgs/");
        }

        /// <summary>
        /// Follows NextUrl until it is null and concatenates pages in order. For example, a first
        /// page with NextUrl set and a second page with NextUrl null means two requests, with the
        /// second page's results appended after the first.
        /// </summary>
        public async Task<IList<Organization>> GetAllOrgsAsync()
        {
            var orgs = new List<Organization>();
            var page = await GetTop25OrganizationsAsync();
            orgs.AddRange(page.Results);
            while (page.NextUrl != null)
            {
                page = await GetNextPageAsync(page);
                orgs.AddRange(page.Results);
            }

            return orgs;
        }

        /// <summary>
        /// A null orgName falls back to the logged-in username, and the name is escaped with
        /// Uri.EscapeDataString, so "my org" becomes "my%20org" in the path.
        /// </summary>
        public async Task<PaginatedResult<Repo>> GetTop25ReposAsync(string orgName = null)
        {
            return
                await _httpClientHelper.GetAndReadAsync<PaginatedResult<Repo>>(
                    $"{Urls.Hub}/v2/repositories/{System.Uri.EscapeDataString(orgName ?? _username)}/");
        }

        /// <summary>
        /// Returns null for a null page or one without a next URL; otherwise requests NextUrl
        /// exactly as the server gave it.
        /// </summary>
        public async Task<PaginatedResult<T>> GetNextPageAsync<T>(PaginatedResult<T> page)
        {
            if (page?.NextUrl == null)
                return null;

            return await _httpClientHelper.GetAndReadAsync<PaginatedResult<T>>(page.NextUrl);
        }
    }
}
