/*
 * Checks that the list page's command buttons follow the signed-in user's permissions. The admin
 * creates a role that grants only the Users create id, plus a user who holds that role. The admin
 * then sees both commands, while that user sees only the first and cannot open a row.
 */
using Bunit;
using FrameworkPresentation.Shared;
using Identity.PWA.Shared;
using LormeTix.Modules.Identity.Application.DTO.Edit;
using LormeTix.Modules.Identity.Presentation.Data;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("app")]
public class PermissionTests
{
    private readonly ApiFixture _api;

    public PermissionTests(ApiFixture api) => _api = api;

    private static string[] PageCommands(IRenderedComponent<ModulePage> page) =>
        page.FindAll("h3 + .commands > button").Select(b => b.TextContent).ToArray();

    [Fact]
    public async Task AListOffersTheAdminEveryCommandAndOthersOnlyWhatTheirRolesGrant()
    {
        using (var admin = new AppTestContext(_api.Url))
        {
            Assert.True(await admin.SignIn("admin", _api.AdminPassword));
            // The role id is read from the result field of the POST response, and 0gate gets the
            // role through UserRoleIds.
            var roleId = (long)JObject.Parse(await AppTestContext.Post("api/Roles", new { RoleDto = new { DisplayName = "0-gate", Permissions = new[] { new { Permission = "D7922F3D-2F07-4150-BC9E-AEB9E0253CE0" } } } }))["result"]!;
            await new UserManager().CreateOrUpdateUser(new UserDto { UserName = "0gate", FirstName = "G", LastName = "G", UserRoleIds = { roleId } }, "gatepw1", FormState.New);
            var adminPage = admin.RenderModulePage("Users");
            adminPage.WaitForAssertion(() => Assert.Equal(new[] { "جدید", "ویرایش" }, PageCommands(adminPage)));
        }

        using var context = new AppTestContext(_api.Url);
        Assert.True(await context.SignIn("0gate", "gatepw1"));
        var page = context.RenderModulePage("Users");
        // Double-clicking a row would open the edit popup; without the edit permission, none must
        // appear.
        page.FindWithText("tbody tr", "0gate").DoubleClick();

        Assert.Equal(new[] { "جدید" }, PageCommands(page));
        Assert.Empty(page.Settled().FindAll(".popup"));
        var rolesPage = context.RenderModulePage("Roles");
        rolesPage.FindWithText("tbody tr", "0-gate");
        Assert.Empty(PageCommands(rolesPage));
    }
}
