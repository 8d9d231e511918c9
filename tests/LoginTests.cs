/*
 * Drives the login page and the authentication state provider against the fixture's API.
 * SubmitLogin sets the URL, renders LoginRC inside MainLayout and submits without waiting, so each
 * test waits for its own outcome. The checks then read SharedApplication.TokenManager and the
 * context's Storage.
 */
using Bunit;
using FrameworkPresentation.Shared;
using FrameworkPresentation.Shared.Services;
using Identity.PWA.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[Collection("app")]
public class LoginTests
{
    private readonly ApiFixture _api;

    public LoginTests(ApiFixture api) => _api = api;

    /// <summary>
    /// returnUrl is appended raw to "login", so it must be empty or start with "?".
    /// </summary>
    private static IRenderedComponent<MainLayout> SubmitLogin(AppTestContext context, string returnUrl, string user, string password)
    {
        context.Services.GetRequiredService<NavigationManager>().NavigateTo("login" + returnUrl);
        var cut = context.Render<MainLayout>(p => p.Add(l => l.Body, body =>
        {
            body.OpenComponent<LoginRC>(0);
            body.CloseComponent();
        }));
        cut.Find("#min-length").Change(user);
        cut.Find("#required").Change(password);
        cut.Find("form").Submit();
        return cut;
    }

    [Fact]
    public void SigningInStoresTheSessionAndFollowsTheReturnUrl()
    {
        using var context = new AppTestContext(_api.Url);
        var navigation = context.Services.GetRequiredService<NavigationManager>();
        var cut = SubmitLogin(context, "?returnurl=Identity/Users", "admin", _api.AdminPassword);

        cut.WaitForAssertion(() => Assert.Equal("http://localhost/Identity/Users", navigation.Uri), TimeSpan.FromSeconds(10));
        var tokenManager = SharedApplication.TokenManager;
        Assert.Equal(("admin", "مدیر", "سیستم"), (tokenManager.UserName, tokenManager.FirstName, tokenManager.LastName));
        Assert.True(tokenManager.UserIsAdmin);
        Assert.All(new[] { "_t", "_r", "_c", "_a", "_d" }, key => Assert.True(context.Storage.ContainsKey(key)));
        Assert.NotNull(tokenManager.GetApplicationId());
        Assert.NotNull(tokenManager.GetDomainId());
    }

    [Fact]
    public void AWrongPasswordOrAStoppedApiIsReported()
    {
        using (var context = new AppTestContext(_api.Url))
        {
            var cut = SubmitLogin(context, "", "admin", "wrong-password");
            // A rejected password shows its text in the alert element and must leave no token
            // behind.
            cut.WaitForAssertion(() => Assert.Contains("نام کاربری و یا رمز عبور وارد شده اشتباه است", cut.Find("[role=alert]").TextContent), TimeSpan.FromSeconds(10));
            Assert.Null(SharedApplication.TokenManager.Token);
        }
        // Nothing is expected to answer at this address, so the failure is reported in a dialog
        // rather than in the form's alert.
        using (var context = new AppTestContext("http://127.0.0.1:9/"))
        {
            var cut = SubmitLogin(context, "", "admin", "admin123");
            cut.WaitForAssertion(() => Assert.Contains("خطایی رخ داده است، لطفا مجددا تلاش کنید", cut.Find(".k-dialog").TextContent), TimeSpan.FromSeconds(10));
        }
    }

    [Theory]
    [InlineData("Identity/Roles", "http://localhost/Identity/Roles")]
    [InlineData("http://localhost/Identity/Roles", "http://localhost/Identity/Roles")]
    [InlineData("http://other.example/x", null)]
    [InlineData("//other.example/x", null)]
    public void OnlyAReturnUrlOfThisOriginIsFollowed(string returnUrl, string? expected)
    {
        using var context = new AppTestContext(_api.Url);
        var navigation = context.Services.GetRequiredService<NavigationManager>();
        var cut = SubmitLogin(context, "?returnurl=" + Uri.EscapeDataString(returnUrl), "admin", _api.AdminPassword);

        cut.WaitForAssertion(() => Assert.Contains("در حال انتقال...", cut.Markup), TimeSpan.FromSeconds(10));
        // For a foreign returnurl, the URI must still be the login address that SubmitLogin
        // navigated to, so no navigation happens at all.
        Assert.Equal(expected ?? "http://localhost/login?returnurl=" + Uri.EscapeDataString(returnUrl), navigation.Uri);
    }

    [Fact]
    public async Task AStoredSessionIsRestoredUntilLogoutUnlessItsTokenIsNotAJwt()
    {
        string token;
        using (var context = new AppTestContext(_api.Url))
        {
            // Only the token from this sign-in is carried into the next context, so the restore
            // below rebuilds the session from _t alone.
            Assert.True(await context.SignIn("admin", _api.AdminPassword));
            token = context.Storage["_t"];
        }
        using (var context = new AppTestContext(_api.Url))
        {
            context.Storage["_t"] = token;
            var restored = (await context.Provider.GetAuthenticationStateAsync()).User;
            Assert.True(restored.Identity!.IsAuthenticated);
            Assert.Equal("admin", restored.FindFirst("name")!.Value);
            Task<AuthenticationState>? announced = null;
            // The task passed with the change event is kept so that the announced state can be
            // checked after LogoutAsync.
            context.Provider.AuthenticationStateChanged += state => announced = state;
            await context.Provider.LogoutAsync();
            Assert.False((await announced!).User.Identity!.IsAuthenticated);
            Assert.False((await context.Provider.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);
        }
        using (var context = new AppTestContext(_api.Url))
        {
            var raised = false;
            EventHandler handler = (_, _) => raised = true;
            // The event is static, so the handler is detached again before the assertions run.
            WebApiAuthenticationStateProvider.TokenIsNotValied += handler;
            context.Storage["_t"] = "\"not-a-jwt\"";
            var state = await context.Provider.GetAuthenticationStateAsync();
            WebApiAuthenticationStateProvider.TokenIsNotValied -= handler;
            Assert.False(state.User.Identity!.IsAuthenticated);
            Assert.True(raised);
            // The middle segment contains '-', a base64url character, and has no padding; its name
            // claim must still decode to ~~~?.
            Assert.Equal("~~~?", WebApiAuthenticationStateProvider.ParseClaimsFromJwt("e30.eyJuYW1lIjoifn5-PyJ9.x").Single(c => c.Type == "name").Value);
        }
    }
}
