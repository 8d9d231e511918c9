/*
 * Runs the login page. On a valid form submission it signs in through the authentication state
 * provider, copies the user's names into the token manager, and picks a working application and
 * domain from the ones the user may reach. GetAppAndDomains writes that choice into the shared
 * token manager, so later code reads the application and domain from there. After login, and on
 * first load when a token is already stored, it follows a "returnurl" query value only if the URL
 * has the same scheme, host and port as the app's base URI.
 */
using Framework.Common;
using Framework.Presentation.PWA.Shared.Extention;
using Framework.Presentation.PWAComponents.Components;
using FrameworkPresentation.Shared;
using Identity.PWA.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.Blazor;

namespace Identity.PWA.Shared;

[Route("/login")]
public partial class LoginRC : BaseComponent
{
    /// <summary>
    /// Reads the query string and navigates. Its BaseUri is also the reference point for
    /// IsLocalUrl.
    /// </summary>
    [Inject]
    public NavigationManager navigationManager { get; set; }
    [Inject]
    public LormeTix.Modules.Identity.Presentation.Data.IAuthenticateManager _AuthenticateManager { get; set; }
    [Inject]
    public ITokenManager _TokenManager { get; set; }

    /// <summary>
    /// HandleInvalidSubmit resets this to false.
    /// </summary>
    public bool ValidSubmit { get; set; }
    /// <summary>
    /// Fetches the user's info again and copies the name fields into the shared token manager. It
    /// then loads the applications the user may see and stores the chosen application and domain
    /// there. oldAppId is the preferred application; when null, the currently stored id is used.
    /// Any exception is absorbed, so values stored before the failing step stay as they were.
    /// </summary>
    private async Task GetAppAndDomains(Guid? oldAppId)
    {
        try
        {
            var userManager = new LormeTix.Modules.Identity.Presentation.Data.UserManager();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            var userInfo = await userManager.GetUserSimpleInfo(cancellationTokenSource.Token);
            FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.UserName = userInfo.UserName;
            FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.FirstName = userInfo.FirstName;
            FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.LastName = userInfo.LastName;

            // Starts as a fresh result, so the checks below have an object to read when neither
            // branch fetches anything.
            ServiceResult<List<LormeTix.Framework.Modules.App.Application.DTO.View.GetAllApplicationViewDTO>> apps = new ServiceResult<List<LormeTix.Framework.Modules.App.Application.DTO.View.GetAllApplicationViewDTO>>();
            if (userInfo.ApplicationId != null)
            {
                var appManager = new App.Presentation.Data.ApplicationManager();
                // DomainIds is comma-separated and empty entries are dropped, so "id1,,id2" gives
                // two Guids. Guid.Parse throws on a malformed entry, and the catch below absorbs
                // that.
                var domainIds = userInfo.DomainIds.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(c => Guid.Parse(c)).ToList();
                apps = await appManager.GetAllApplicationView(userInfo.ApplicationId.Value, domainIds, cancellationTokenSource.Token);
            }
            else
            {
                // With no bound application, the list is fetched only for admins. For anyone else
                // the result keeps its starting value.
                if (_TokenManager.UserIsAdmin)
                {
                    var appManager = new App.Presentation.Data.ApplicationManager();
                    var domainIds = userInfo.DomainIds.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(c => Guid.Parse(c)).ToList();
                    // Both filters are null here, so the call is not limited to one application or
                    // to a domain set.
                    apps = await appManager.GetAllApplicationView(null, null, cancellationTokenSource.Token);
                }
            }
            Guid? currentDomain = FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.GetDomainId();
            if (currentDomain.HasValue && currentDomain == Guid.Empty)
            {
                currentDomain = null;                
            }
            // Fallback for the preferred id, used when the caller has no application for the user.
            if (oldAppId == null)
            {
                oldAppId = FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.GetApplicationId();
            }


            if (apps.Result != null)
            {
                if (apps.Result != null && apps.Result.Count > 0)
                {
                    // The old application stays when the list still holds it; otherwise the first
                    // application returned does. Its first domain becomes the working selection.
                    var appId = apps.Result.Any(c => c.ApplicationId == oldAppId) ? oldAppId : apps.Result.First().ApplicationId;
                    // For example, with returned apps [A, B], oldAppId B keeps B, while oldAppId C
                    // switches to A.
                    FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.SetApplicationId(appId);
                    var currentApp = apps.Result.FirstOrDefault(c => c.ApplicationId == appId);
                    // The domain is only overwritten when the chosen app has at least one domain;
                    // otherwise the previously stored domain id remains.
                    if (currentApp != null && currentApp.Domains.Any())
                    {
                        FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.SetDomainId(currentApp.Domains.First().DomainId);
                    }
                }
                else
                {
                    // An empty list clears both the application and the domain.
                    FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.SetApplicationId(null);
                    FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.SetDomainId(null);
                }
            }
            else
            {
                // A missing list clears only the application id and leaves the stored domain
                // untouched.
                FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.SetApplicationId(null);
            }

        }
        catch (Exception e)
        {
        }
    }
    /// <summary>
    /// The form's valid-submit handler. AuthStateProvider must be a
    /// WebApiAuthenticationStateProvider; if it is not, the cast throws and the generic error
    /// dialog below is shown.
    /// </summary>
    private async void HandleValidSubmit()
    {
        try
        {
            if (await ((WebApiAuthenticationStateProvider)AuthStateProvider).LoginAsync(User.UserName, User.Password))
            {
                var userManager = new LormeTix.Modules.Identity.Presentation.Data.UserManager();
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                var userInfo = await userManager.GetUserSimpleInfo(cancellationTokenSource.Token);
                _TokenManager.UserName = userInfo.UserName;
                _TokenManager.FirstName = userInfo.FirstName;
                _TokenManager.LastName = userInfo.LastName;
                // The user's bound application is passed as the preferred one. When it is null,
                // GetAppAndDomains uses the stored application id instead.
                await GetAppAndDomains(userInfo.ApplicationId);
                
                // Only same-origin return URLs are followed. Otherwise the page stays and shows
                // the success message.
                if (navigationManager.TryGetQueryString<string>("returnurl", out var returnurl) && IsLocalUrl(returnurl))
                {
                    navigationManager.NavigateTo(returnurl,false,false);
                }

                // The handler returns void, so the renderer does not await it. The explicit
                // StateHasChanged is what makes the message appear after the awaits.
                SuccessMessage = "در حال انتقال...";
                StateHasChanged();
            }
            else
            {
                // LoginAsync returning false means the credentials were rejected, and an
                // error-type alert is shown.
                Global.AlertManager.ShowAlert("خطا", "نام کاربری و یا رمز عبور وارد شده اشتباه است", FrameworkPresentation.Shared.Global.AlertType.Error);
            }
        }
        catch (Exception e)
        {
            // Exceptions whose message contains "Service 401" get their own dialog text. All other
            // exceptions get a generic retry dialog.
            if (e.Message.Contains("Service 401"))
            {
                await Dialogs.AlertAsync("خطای ارتباط با سرور. در صورت تکرار با مسئول نرم افزار تماس بگیرید", "خطا");
            }
            else
            {
                await Dialogs.AlertAsync("خطایی رخ داده است، لطفا مجددا تلاش کنید", "خطا");
            }
            
        }
    }


    /// <summary>
    /// With a stored token, this refreshes the user's names and follows a local returnurl. A
    /// failure is ignored, so the login form stays in place.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        NeedLogin = false;
        if (!string.IsNullOrEmpty(_TokenManager.GetToken()))
        {
            try
            {
                var userManager = new LormeTix.Modules.Identity.Presentation.Data.UserManager();
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                var userInfo = await userManager.GetUserSimpleInfo(cancellationTokenSource.Token);
                FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.UserName = userInfo.UserName;
                FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.FirstName = userInfo.FirstName;
                FrameworkPresentation.Shared.Services.SharedApplication.TokenManager.LastName = userInfo.LastName;
                if (navigationManager.TryGetQueryString<string>("returnurl", out var returnurl) && IsLocalUrl(returnurl))
                {
                    navigationManager.NavigateTo(returnurl, false, false);
                }
            }
            catch
            {
            }
        }


    }
    /// <summary>
    /// Cast to WebApiAuthenticationStateProvider in HandleValidSubmit to perform the login.
    /// </summary>
    [Inject]
    AuthenticationStateProvider AuthStateProvider { get; set; }

    /// <summary>
    /// Resolves url against the base URI and then compares scheme, host and port, ignoring case. A
    /// relative "/orders" resolves onto the base host and passes. An absolute or protocol-relative
    /// URL that points at another host fails.
    /// </summary>
    private bool IsLocalUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }
        var baseUri = new Uri(navigationManager.BaseUri);
        if (!Uri.TryCreate(baseUri, url, out var target))
        {
            return false;
        }
        return Uri.Compare(target, baseUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    /// Clears any success message left from an earlier attempt.
    /// </summary>
    private void HandleInvalidSubmit()
    {
        SuccessMessage = string.Empty;
        ValidSubmit = false;
    }

    public ValidationEvent ValidationEvent { get; set; } = ValidationEvent.Change;
    public List<ValidationEvent> ValidationEvents { get; set; } = new List<ValidationEvent>
    {
        ValidationEvent.Change,
    };

    /// <summary>
    /// Set once login succeeds and cleared by an invalid submit.
    /// </summary>
    private string SuccessMessage = string.Empty;
    /// <summary>
    /// Bound to the form. UserName and Password go straight to LoginAsync.
    /// </summary>
    public LoginModel User { get; set; } = new LoginModel();
}
