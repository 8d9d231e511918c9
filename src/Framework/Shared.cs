/*
 * Session state, alerts and the HTTP layer shared by every page. TokenManager holds the token, the
 * refresh token and the selected application and domain in memory, and reads them back from
 * synchronous local storage on demand. HttpRequestManager reads the token through
 * SharedApplication.TokenManager to sign each request to the API at BaseUrl, so BaseUrl must be
 * set before the first call.
 */
using Blazored.LocalStorage;
using System.Net.Http.Headers;

namespace FrameworkPresentation.Shared
{
    /// <summary>
    /// CreateOrUpdateUser posts only for New and puts for Add and Edit, and the detail base starts
    /// an empty entity only for New.
    /// </summary>
    public enum FormState { New, Add, Edit }

    public interface ITokenManager
    {
        string? Token { get; set; }
        string? RefreshToken { get; set; }
        string? Permissions { get; set; }
        Guid? ApplicationId { get; set; }
        string? UserName { get; set; }
        string? FirstName { get; set; }
        string? LastName { get; set; }
        bool UserIsAdmin { get; }
        string? GetToken();
        string? GetRefreshToken();
        Guid? GetApplicationId();
        void SetApplicationId(Guid? applicationId);
        Guid? GetDomainId();
        void SetDomainId(Guid? domainId);
    }

    /// <summary>
    /// Holds the signed-in session; each getter falls back to browser storage, so a reload restores it.
    /// </summary>
    public class TokenManager : ITokenManager
    {
        private readonly ISyncLocalStorageService _storage;
        private Guid? _domainId;

        public TokenManager(ISyncLocalStorageService storage) => _storage = storage;

        public string? Token { get; set; }
        public string? RefreshToken { get; set; }
        public string? Permissions { get; set; }
        public Guid? ApplicationId { get; set; }
        public string? UserName { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }

        /// <summary>
        /// Read from the "admin" claim of the token that sign-in returned.
        /// </summary>
        public bool UserIsAdmin
        {
            get
            {
                try
                {
                    // This is worked out from the token on every read, not cached. Any exception
                    // while parsing the token counts as not admin.
                    return WebApiAuthenticationStateProvider.ParseClaimsFromJwt(GetToken() ?? "")
                        .Any(c => c.Type == "admin" && c.Value.Equals("true", StringComparison.OrdinalIgnoreCase));
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// ??= reads storage only while the field is null, so a stored value is loaded once.
        /// Assigning Token directly does not write storage.
        /// </summary>
        public string? GetToken() => Token ??= _storage.GetItem<string>("_t");
        public string? GetRefreshToken() => RefreshToken ??= _storage.GetItem<string>("_r");
        public Guid? GetApplicationId() => ApplicationId ??= _storage.GetItem<Guid?>("_a");
        public Guid? GetDomainId() => _domainId ??= _storage.GetItem<Guid?>("_d");

        /// <summary>
        /// Unlike Token, the application and domain ids are also written to storage, so they
        /// survive a reload.
        /// </summary>
        public void SetApplicationId(Guid? applicationId)
        {
            ApplicationId = applicationId;
            _storage.SetItem("_a", applicationId);
        }

        public void SetDomainId(Guid? domainId)
        {
            _domainId = domainId;
            _storage.SetItem("_d", domainId);
        }
    }

    public static class Global
    {
        public enum AlertType { Error }

        /// <summary>
        /// Alerts waiting to be shown; the layout lists them and hears AlertsChanged.
        /// </summary>
        public static class AlertManager
        {
            /// <summary>
            /// Static, so alerts are shared app-wide; ShowAlert appends first and then notifies.
            /// </summary>
            public static List<(string Title, string Text, AlertType Type)> Alerts { get; } = new();
            public static event Action? AlertsChanged;

            public static void ShowAlert(string title, string text, AlertType type)
            {
                Alerts.Add((title, text, type));
                AlertsChanged?.Invoke();
            }
        }
    }

    public enum RequestType { Post, Put }

    /// <summary>
    /// Calls the API at BaseUrl with the signed-in user's bearer token. A failed status throws an
    /// exception whose message holds "Service" and the status code.
    /// </summary>
    public static class HttpRequestManager
    {
        /// <summary>
        /// One HttpClient serves all calls. The token goes on each request, not on the client's
        /// default headers.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        public static string BaseUrl { get; set; } = "";

        public static async Task<string> PutPostQuery(RequestType requestType, string url, HttpContent content, CancellationToken cancellationToken, string query)
        {
            // query is appended to url exactly as given, with no separator added.
            var request = new HttpRequestMessage(requestType == RequestType.Put ? HttpMethod.Put : HttpMethod.Post, url + query) { Content = content };
            return await Send(request, cancellationToken);
        }

        public static async Task<T> GetQuery<T>(string url, CancellationToken cancellationToken) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<T>(await Send(new HttpRequestMessage(HttpMethod.Get, url), cancellationToken))!;

        public static Task<string> DeleteQuery(string url, CancellationToken cancellationToken) =>
            Send(new HttpRequestMessage(HttpMethod.Delete, url), cancellationToken);

        private static async Task<string> Send(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Relative URLs are resolved against BaseUrl by Uri rules: a base path of /svc/ gives
            // /svc/api/Users, while /svc without the trailing slash gives /api/Users. An empty
            // BaseUrl makes new Uri throw.
            request.RequestUri = new Uri(new Uri(BaseUrl), request.RequestUri!.OriginalString);
            // SharedApplication.TokenManager is filled when the DI container builds ITokenManager
            // in Program.AddServices. While it is null, requests go out without a bearer header.
            var token = Services.SharedApplication.TokenManager?.GetToken();
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            var response = await Client.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                // The response body is not read on failure, so callers get only the status code in
                // the exception.
                throw new HttpRequestException($"Service {(int)response.StatusCode}", null, response.StatusCode);
            }
            return await response.Content.ReadAsStringAsync(cancellationToken);
        }
    }
}

namespace FrameworkPresentation.Shared.Services
{
    public static class SharedApplication
    {
        /// <summary>
        /// Program.AddServices fills this as a side effect when the scoped ITokenManager is built.
        /// </summary>
        public static ITokenManager TokenManager { get; set; } = null!;
    }
}
