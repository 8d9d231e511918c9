/*
 * Defines the menu command that opens UsersListPage at the Identity/Users route with no start
 * parameter, and declares create, edit and delete permissions under fixed GUIDs.
 */
using Framework.Presentation.PWAComponents.Command;
using Identity.PWA.Pages.Users;

namespace Identity.PWA.Module.ModuleCommand
{
    public class UsersModulesCommand : BaseModuleCommand
    {
        public UsersModulesCommand()
        {
            this.Caption = "کاربران";
            ID = new Guid("B30D150F-E149-4348-9EB3-C4D5114BA705");
        }
        public override string URL => "Identity/Users";
        public override object InitParameter => null;
        public override Type Type => typeof(UsersListPage);
        /// <summary>
        /// Each permission pairs a caption with its own GUID, distinct from the GUIDs of the roles
        /// command.
        /// </summary>
        public override void RegisterApplicationRoles()
        {
            RegisterApplicationRole("ایجاد", "{D7922F3D-2F07-4150-BC9E-AEB9E0253CE0}");
            RegisterApplicationRole("ویرایش", "{CCC3C331-2460-4553-8E41-87DFE6419A9D}");
            RegisterApplicationRole("حذف", "{7BAFD466-E5EA-4F87-9526-5F2377B46DD6}");
        }
    }
}
