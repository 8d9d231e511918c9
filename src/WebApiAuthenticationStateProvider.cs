/*
 * Blazor authentication state provider that signs users in through IAuthenticateManager and keeps
 * the access token, refresh token and permissions in two places at once: the ITokenManager in
 * memory and synchronous local storage under the keys "_t", "_r" and "_c". LoginAsync and
 * LogoutAsync change both places and then call NotifyAuthenticationStateChanged so that
 * subscribers pick up the new principal. GetAuthenticationStateAsync rebuilds the principal from
 * the claims inside the current JWT. A token that cannot be read raises the static
 * TokenIsNotValied event and yields an anonymous user.
 */
using LormeTix.Modules.Identity.Domain.Models.Jwt;
using LormeTix.Modules.Identity.Presentation.Data;
using Blazored.LocalStorage;
using Framework.Common;
using FrameworkPresentation.Shared;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;

public class LoginResult
{
    public string AccessToken { get; set; }
}
public class WebApiAuthenticationStateProvider : AuthenticationStateProvider
{
    private readonly HttpClient _httpClient;
    private readonly ILocalStorageService _localStorageService;
    private readonly ISyncLocalStorageService _syncLocalStorageService;
    private readonly IAuthenticateManager _AuthenticateManager;
    private readonly ITokenManager _TokenManager;
    /// <summary>
    /// Being static, it is shared by every instance, and it is raised with a null sender and null
    /// arguments.
    /// </summary>
    public static event EventHandler TokenIsNotValied;

    public WebApiAuthenticationStateProvider(HttpClient httpClient, ILocalStorageService localStorageService,
        ISyncLocalStorageService syncLocalStorageService, IAuthenticateManager authenticateManager,
        ITokenManager tokenManager
        )
    {
        _httpClient = httpClient;
        _localStorageService = localStorageService;
        _syncLocalStorageService = syncLocalStorageService;
        _AuthenticateManager = authenticateManager;
        _TokenManager = tokenManager;
    }

    /// <summary>
    /// Returns false on a null or failed result, and in that case it leaves the token manager and
    /// storage untouched.
    /// </summary>
    public async Task<bool> LoginAsync(string username, string password)
    {
        ServiceResult<AccessToken> accessToken = await _AuthenticateManager.Login(username, password);

        if (accessToken != null && accessToken.IsSuccess)
        {

            _TokenManager.Token = accessToken.Result.access_token;
            _TokenManager.RefreshToken = accessToken.Result.refresh_token;
            _TokenManager.Permissions = accessToken.Result.userInfo;

            _syncLocalStorageService.SetItem("_t", accessToken.Result.access_token);
            _syncLocalStorageService.SetItem("_r", accessToken.Result.refresh_token);
            _syncLocalStorageService.SetItem("_c", accessToken.Result.userInfo);

            // Unlike GetAuthenticationStateAsync, this principal carries the username and both raw
            // tokens as claims rather than the JWT's own claims. The non-null authentication type
            // "webApiLogin" is what makes IsAuthenticated true.
            ClaimsPrincipal principal = new ClaimsPrincipal(new ClaimsIdentity(new List<Claim>() {
                     new Claim(ClaimTypes.Name, username),
                new Claim("access_token", accessToken.Result.access_token),
                new Claim("refresh_token",accessToken.Result.refresh_token)
            }, "webApiLogin"));

            NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(principal)));

            return true;
        }
        else
        {
            if (accessToken != null)
            {
                var r = string.IsNullOrEmpty(accessToken.ErrorMessage);
            }

            return false;
        }

    }

    /// <summary>
    /// Clears the tokens and permissions from the token manager and storage, then announces an
    /// anonymous user.
    /// </summary>
    public async Task LogoutAsync()
    {
        // The chained assignment runs right to left, so all three values end up null.
        _TokenManager.Token = _TokenManager.RefreshToken = _TokenManager.Permissions = null;
        _syncLocalStorageService.RemoveItems(new[] { "_t", "_r", "_c" });
        // An identity with no authentication type reports IsAuthenticated as false, which is how
        // the anonymous user is represented.
        var principal = new ClaimsPrincipal(new ClaimsIdentity());
        NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(principal)));
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var token = _TokenManager.GetToken();
        var refreshToken = _TokenManager.GetRefreshToken();

        // The in-memory permissions are always overwritten from "_c" storage on each call, so a
        // value that exists only in memory is lost here.
        _TokenManager.Permissions = _syncLocalStorageService.GetItem<string>("_c");

        _TokenManager.ApplicationId = _TokenManager.GetApplicationId();

        // When the stored value reads as null, "_c" is rewritten as an empty string, so the key
        // exists after the first call and later reads return "" instead of null.
        if (_TokenManager.Permissions != null)
        {
            _syncLocalStorageService.SetItem("_c", _TokenManager.Permissions);
        }
        else
        {
            _syncLocalStorageService.SetItem("_c", "");
        }

        try
        {
            ClaimsIdentity identity;
            // Any non-empty token counts as signed in, and the identity carries the claims read
            // from the token.
            if (!string.IsNullOrEmpty(token))
            {
                // An unreadable token throws here and falls into the catch below, which signs the
                // user out.
                var claims = this.GetClaimsFromToken(token);

                identity = new ClaimsIdentity(claims, "custom_authentication");
            }
            else
                identity = new ClaimsIdentity();

            // Everything is built synchronously, and awaiting Task.FromResult only wraps the
            // finished state.
            return await Task.FromResult(new AuthenticationState(new ClaimsPrincipal(identity)));

        }
        catch (Exception ex)
        {

            // The null check avoids invoking an event that has no subscribers.
            if (TokenIsNotValied != null)
                TokenIsNotValied(null, null);


            var identity = new ClaimsIdentity();

            return await Task.FromResult(new AuthenticationState(new ClaimsPrincipal(identity)));

        }
    }



    /// <summary>
    /// Strips a "Bearer " prefix and parses the token with ReadToken, which decodes it without
    /// validating a signature. It returns the token's claims, or null when the parsed result is not
    /// a JwtSecurityToken. Malformed input throws, and GetAuthenticationStateAsync depends on that
    /// exception to sign the user out.
    /// </summary>
    public IEnumerable<Claim> GetClaimsFromToken(string jwtToken)
    {
        JwtSecurityTokenHandler jwtTokenHandler = new JwtSecurityTokenHandler();
        JwtSecurityToken jwtSecurityToken = jwtTokenHandler.ReadToken(jwtToken.Replace("Bearer ", string.Empty)) as JwtSecurityToken;

        if (jwtToken != null)
        {
            foreach (var claim in jwtSecurityToken.Claims)
            {
                var type = claim.Type;
                var value = claim.Value;
            }
        }
        if (jwtSecurityToken != null)
            return jwtSecurityToken.Claims;
        else
            return null;
    }

    /// <summary>
    /// Takes the middle, dot-separated segment, which is the payload, then decodes it as base64url
    /// and turns each top-level JSON property into a claim using the value's ToString. A nested
    /// array therefore becomes a single claim holding its JSON text. Input with no dot throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
    {
        var payload = jwt.Split('.')[1];
        var jsonBytes = ParseBase64WithoutPadding(payload);
        var keyValuePairs = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonBytes);
        return keyValuePairs.Select(kvp => new Claim(kvp.Key, kvp.Value.ToString()));
    }

    /// <summary>
    /// Base64url payloads use '-' and '_' for '+' and '/' and drop trailing padding; a length of 10
    /// gets "==" to reach 12, and a length that is a multiple of four needs none.
    /// </summary>
    private static byte[] ParseBase64WithoutPadding(string base64)
    {
        switch (base64.Length % 4)
        {
            case 2: base64 += "=="; break;
            // A length of 11 gets a single "=" to reach 12. A remainder of 1 matches no case, so
            // Convert.FromBase64String throws FormatException.
            case 3: base64 += "="; break;
        }
        return Convert.FromBase64String(base64.Replace('-', '+').Replace('_', '/'));
    }

    private record getAdmin
    {
        public string UserName { get; set; }
        public string Password { get; set; }

    }

}
