/*
 * Starts the Blazor WebAssembly app: it mounts the root component, adds the app's services and
 * runs. AddServices wires local storage, authorization, the token manager and the authentication
 * state provider, registers the module, and takes the API base address from the ApiUrl setting.
 */
using Blazored.LocalStorage;
using Framework.Presentation.PWA.Shared;
using FrameworkPresentation.Shared;
using FrameworkPresentation.Shared.Services;
using Identity.PWA.Module;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<Identity.PWA.Start.App>("#app");
// This HttpClient points at the app's own host. API calls use HttpRequestManager's own client and
// BaseUrl instead.
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
Program.AddServices(builder.Services, builder.Configuration["ApiUrl"]!);
await builder.Build().RunAsync();

public partial class Program
{
    /// <summary>
    /// The app's services, its module and the API address; the tests join the app the same way.
    /// </summary>
    public static void AddServices(IServiceCollection services, string apiUrl)
    {
        services.AddBlazoredLocalStorage();
        services.AddAuthorizationCore();
        // Building ITokenManager also publishes the instance through the static
        // SharedApplication.TokenManager, which RegisterCommand and HttpRequestManager read.
        services.AddScoped<ITokenManager>(sp => SharedApplication.TokenManager = new TokenManager(sp.GetRequiredService<ISyncLocalStorageService>()));
        services.AddScoped<AuthenticationStateProvider, WebApiAuthenticationStateProvider>();
        MainApplication.RegisterModule(new MainModule(), services);
        HttpRequestManager.BaseUrl = apiUrl;
    }
}
