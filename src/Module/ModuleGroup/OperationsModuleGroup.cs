/*
 * Groups the users and roles commands under one operations heading with a fixed GUID; MainModule
 * attaches this group to the module.
 */
using Framework.Presentation.PWA.Shared.Interface;
using Framework.Presentation.PWAComponents.Command;
using Identity.PWA.Module.ModuleCommand;
using Identity.PWA.Pages.Roles;
using Identity.PWA.Pages.Users;

namespace Identity.PWA.Module.ModuleGroup
{
    public class OperationsModuleGroup : BaseModuleGroupCommand
    {
        public OperationsModuleGroup()
        {
            this.Caption = "عملیات";
            ID = new Guid("{0A6EBA0C-2FF6-4508-9E02-0BC6508CA9BF}");
        }

        public override void AddModuleCommands()
        {
            // Commands are added in this order, users first, then roles.
            AddModuleCommand(new UsersModulesCommand());
            AddModuleCommand(new RolesModulesCommand());
        }
    }
}
