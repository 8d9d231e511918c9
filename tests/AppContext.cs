/*
 * Runs the identity API in-process and renders app pages with bUnit against it. ApiFixture builds
 * and starts the API once for the "app" collection, and each AppTestContext registers services
 * through Program.AddServices with that API's URL. The context routes localStorage calls into an
 * in-memory dictionary, so values the app writes can be read back. ModulePageExtensions wait for
 * rendered content to appear and stop changing before a test acts on it.
 */
extern alias api;
using Bunit;
using Framework.Presentation.PWA.Shared;
using FrameworkPresentation.Shared;
using Identity.PWA.Shared;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<ApiFixture>
{
}

/// <summary>
/// The API stand-in, started once on 127.0.0.1 for the whole collection.
/// </summary>
public class ApiFixture : IAsyncLifetime
{
    public WebApplication Api { get; private set; } = null!;
    /// <summary>
    /// The bound address is read back from the running host, so Url is only valid after
    /// InitializeAsync has run.
    /// </summary>
    public string Url => Api.Urls.First() + "/";
    public string AdminPassword => Api.Configuration["Admin:Password"]!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system pick a free port.
        Api = api::IdentityApi.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await Api.StartAsync();
    }

    public Task DisposeAsync() => Api.StopAsync();
}

/// <summary>
/// A bUnit context joined as Program joins the app, with the browser's local storage kept in Storage.
/// </summary>
public class AppTestContext : BunitContext
{
    public Dictionary<string, string> Storage { get; } = new();

    public AppTestContext(string apiUrl)
    {
        // Loose mode makes JS calls that have no setup return default values instead of failing
        // the test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.AddInvocationHandler(new StorageGetItem(Storage));
        // The assignment inside the matcher writes the key and value into Storage as a side
        // effect, and comparing the result with null makes the predicate true.
        JSInterop.SetupVoid(i => i.Identifier == "localStorage.setItem" && (Storage[(string)i.Arguments[0]!] = (string)i.Arguments[1]!) != null).SetVoidResult();
        // The non-short-circuit "| true" keeps the predicate true even when Remove finds no key
        // and returns false.
        JSInterop.SetupVoid(i => i.Identifier == "localStorage.removeItem" && Storage.Remove((string)i.Arguments[0]!) | true).SetVoidResult();
        // Modules is static, so it is cleared before AddServices runs again for this context.
        MainApplication.Modules.Clear();
        Program.AddServices(Services, apiUrl);
    }

    public WebApiAuthenticationStateProvider Provider => (WebApiAuthenticationStateProvider)Services.GetRequiredService<AuthenticationStateProvider>();

    public Task<bool> SignIn(string user, string password) => Provider.LoginAsync(user, password);

    public IRenderedComponent<ModulePage> RenderModulePage(string name) =>
        Render<ModulePage>(p => p.Add(page => page.Area, "Identity").Add(page => page.Name, name));

    public static Task<string> Post(string url, object body) =>
        HttpRequestManager.PutPostQuery(RequestType.Post, url, new StringContent(JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json"), default, "");

    private sealed class StorageGetItem : JSRuntimeInvocationHandlerBase<string?>
    {
        private readonly Dictionary<string, string> _storage;

        public StorageGetItem(Dictionary<string, string> storage) : base(i => i.Identifier == "localStorage.getItem", false) => _storage = storage;

        protected override Task<string?> HandleAsync(JSRuntimeInvocation invocation)
        {
            base.HandleAsync(invocation);
            // A missing key yields null.
            return Task.FromResult(_storage.GetValueOrDefault((string)invocation.Arguments[0]!));
        }
    }
}

public static class ModulePageExtensions
{
    /// <summary>
    /// Waits for the element of selector that holds text, such as a command button or a grid row.
    /// </summary>
    public static AngleSharp.Dom.IElement FindWithText(this IRenderedComponent<ModulePage> page, string selector, string text)
    {
        // Retries until a matching element exists, and throws if the wait times out.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(selector), e => e.TextContent.Contains(text)));
        // The element is looked up again after Settled, so it comes from the final markup.
        return page.Settled().FindAll(selector).First(e => e.TextContent.Contains(text));
    }

    /// <summary>
    /// Waits until the markup, event handler ids included, stops changing, so no event goes to a stale handler.
    /// </summary>
    public static IRenderedComponent<ModulePage> Settled(this IRenderedComponent<ModulePage> page)
    {
        string markup;
        do
        {
            markup = page.Markup;
            // The loop ends only when two reads taken 150 ms apart match, and it blocks the test
            // thread while it waits.
            Thread.Sleep(150);
        }
        while (markup != page.Markup);
        return page;
    }
}
