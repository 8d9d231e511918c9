/*
 * Describes a visible, preloaded module in the system category, attaches the operations group
 * holding the users and roles commands, and registers the authentication manager for injection.
 */
using LormeTix.Modules.Identity.Presentation.Data;
using Framework.Presentation.PWA.Shared.Interface;
using Framework.Presentation.PWAComponents.Command;
using Framework.Presentation.PWAComponents.Module.Base;
using Identity.PWA.Module.ModuleGroup;
using Microsoft.Extensions.DependencyInjection;

namespace Identity.PWA.Module
{
    public class MainModule : BaseModule
    {
        /// <summary>
        /// The identity is a fixed GUID, so it stays the same across runs.
        /// </summary>
        public override Guid ID =>
            new Guid("{35707FB1-4BC1-4384-A608-7CD4B9DB0D86}");
        public override string Name => "کاربران";
        public override bool IsVisible => true;
        public override bool NeedPreload => true;
        public override string CategoryName => "سیستم";
        public override void AddModuleCommands()
        {
            AddModuleCommand(new OperationsModuleGroup());
        }
        public override void RegisterServices(IServiceCollection services)
        {
            // Transient, so each resolution of IAuthenticateManager gets a new
            // AuthenticateManager.
            services.AddTransient<IAuthenticateManager, AuthenticateManager>();
        }
    }
}
