/*
 * Defines the menu command that opens RolesListPage at the Identity/Roles route with no start
 * parameter, and declares create, edit and delete permissions under fixed GUIDs.
 */
using Framework.Presentation.PWAComponents.Command;
using Identity.PWA.Pages.Roles;

namespace Identity.PWA.Module.ModuleCommand
{
    public class RolesModulesCommand : BaseModuleCommand
    {
        public RolesModulesCommand()
        {
            this.Caption = "نقش ها";
            ID = new Guid("6534CD74-01F5-4FE7-AD80-0402B3B6D37A");
        }
        public override string URL => "Identity/Roles";
        public override object InitParameter => null;
        public override Type Type => typeof(RolesListPage);
        /// <summary>
        /// RolesListPage passes the first two GUIDs to RegisterCommand, tying its new and edit
        /// commands to these permissions.
        /// </summary>
        public override void RegisterApplicationRoles()
        {
            RegisterApplicationRole("ایجاد", "{4D62CA15-7B17-4E68-BB28-ED749A945969}");
            RegisterApplicationRole("ویرایش", "{5FD3AE39-380F-4A2D-B44D-8A6E42BB6BFD}");
            RegisterApplicationRole("حذف", "{EDDAF796-10B3-489F-BED5-DD83E3109C2F}");
        }
    }
}
