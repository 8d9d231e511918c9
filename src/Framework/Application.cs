/*
 * Keeps the app-wide list of menu modules and reads typed values from the page's query string.
 * RegisterModule lets the module build its command groups and their permissions, then add its
 * services, and only then lists it.
 */
using Framework.Presentation.PWAComponents.Module.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Framework.Presentation.PWA.Shared
{
    /// <summary>
    /// The registered modules; the menu and the role tree are built from them.
    /// </summary>
    public static class MainApplication
    {
        public static List<BaseModule> Modules { get; } = new();

        public static void RegisterModule(BaseModule module, IServiceCollection services)
        {
            module.AddModuleCommands();
            module.RegisterServices(services);
            Modules.Add(module);
        }
    }
}

namespace Framework.Presentation.PWA.Shared.Interface
{
    public interface IModuleCommand
    {
        string Caption { get; }
        string URL { get; }
        Type Type { get; }
    }
}

namespace Framework.Presentation.PWA.Shared.Extention
{
    public static class NavigationManagerExtention
    {
        /// <summary>
        /// For ?id=7&amp;Name=a+b%2B, the key name returns "a b+", because plus turns into a space
        /// before unescaping while %2B stays a plus. The first matching key wins and pairs without
        /// = are skipped. A value that Convert.ChangeType cannot make into T throws rather than
        /// returning false.
        /// </summary>
        public static bool TryGetQueryString<T>(this NavigationManager navigationManager, string key, out T value)
        {
            foreach (var pair in new Uri(navigationManager.Uri).Query.TrimStart('?').Split('&'))
            {
                var parts = pair.Split('=', 2);
                if (parts.Length == 2 && Uri.UnescapeDataString(parts[0]).Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    value = (T)Convert.ChangeType(Uri.UnescapeDataString(parts[1].Replace('+', ' ')), typeof(T));
                    return true;
                }
            }
            value = default!;
            return false;
        }
    }
}
