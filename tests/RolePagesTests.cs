/*
 * Drives the Roles page's permission tree and checks what RoleManager stores. Tick and Ticked work
 * on the rendered tree items. SaveNewRole fills and saves the popup, then reloads the role by
 * name, and Stored turns its permissions into lowercase Guid strings. Together the tests show that
 * saving stores each ticked node plus its ancestors, and that only stored permissions come back
 * ticked.
 */
using Bunit;
using Identity.PWA.Shared;
using LormeTix.Modules.Identity.Application.DTO.Edit;
using LormeTix.Modules.Identity.Presentation.Data;
using Xunit;

[Collection("app")]
public class RolePagesTests
{
    /// <summary>
    /// These are lowercase because Stored compares against Guid.ToString output, which prints
    /// lowercase digits.
    /// </summary>
    private const string UsersCreate = "d7922f3d-2f07-4150-bc9e-aeb9e0253ce0", RolesCreate = "4d62ca15-7b17-4e68-bb28-ed749a945969",
        RolesEdit = "5fd3ae39-380f-4a2d-b44d-8a6e42bb6bfd", RolesDelete = "eddaf796-10b3-489f-bed5-dd83e3109c2f",
        UsersCommand = "b30d150f-e149-4348-9eb3-c4d5114ba705", RolesCommand = "6534cd74-01f5-4fe7-ad80-0402b3b6d37a", Group = "0a6eba0c-2ff6-4508-9e02-0bc6508ca9bf",
        Module = "35707fb1-4bc1-4384-a608-7cd4b9db0d86";
    private readonly ApiFixture _api;

    public RolePagesTests(ApiFixture api) => _api = api;

    private static void Tick(IRenderedComponent<ModulePage> page, string command, string leaf)
    {
        // Picks the last item in document order whose own span label equals command, so among
        // items sharing that label the later one wins. The leaf is then the first nested item
        // whose text contains leaf, and its checkbox is set.
        var commandNode = page.Settled().FindAll("li.k-treeview-item").Last(li => li.Children.Any(c => c.LocalName == "span" && c.TextContent == command));
        commandNode.QuerySelectorAll("li").First(li => li.TextContent.Contains(leaf)).QuerySelector("input")!.Change(true);
    }

    private static string[] Ticked(IRenderedComponent<ModulePage> page) =>
        page.FindAll("li.k-treeview-item > input:checked").Select(i => i.NextElementSibling!.TextContent).ToArray();

    private static async Task<RoleDto> SaveNewRole(IRenderedComponent<ModulePage> page, string title, Action<IRenderedComponent<ModulePage>> tick)
    {
        page.FindWithText("h3 + .commands > button", "جدید").Click();
        page.WaitForElement("#DisplayName");
        page.Settled().Find("#DisplayName").Change(title);
        tick(page);
        page.FindWithText(".popup .commands > button", "ذخیره").Click();
        page.FindWithText("tbody tr", title);
        // Looks up the saved role by name in the first page of 100 rows, then reloads it by its
        // string Id to get the permissions.
        var row = (await new RoleManager().GetAllRoles(1, 100, "Name", true, 0)).Result!.Single(r => r.Name == title);
        return await new RoleManager().GetRole(long.Parse(row.Id));
    }

    private static HashSet<string> Stored(RoleDto role) => role.Permissions.Select(p => p.Permission.ToString()).ToHashSet();

    [Fact]
    public async Task ARoleIsCreatedWithItsTickedPermissionsAndReopened()
    {
        using var context = new AppTestContext(_api.Url);
        Assert.True(await context.SignIn("admin", _api.AdminPassword));
        var page = context.RenderModulePage("Roles");

        var role = await SaveNewRole(page, "0-role-created", p =>
        {
            p.WaitForAssertion(() => Assert.Equal(10, p.FindAll("li.k-treeview-item").Count));
            Tick(p, "کاربران", "ایجاد");
            Tick(p, "نقش ها", "حذف");
        });

        // Two leaves were ticked, yet six ids are stored: each leaf's command, the shared group
        // and the module are added as ancestors.
        Assert.Equal(new HashSet<string> { UsersCreate, RolesDelete, UsersCommand, RolesCommand, Group, Module }, Stored(role));
        page.FindWithText("tbody tr", "0-role-created").DoubleClick();
        page.WaitForAssertion(() => Assert.Equal(new[] { "عملیات", "کاربران", "ایجاد", "نقش ها", "حذف" }, Ticked(page)));
        Assert.Equal("0-role-created", page.Find("#DisplayName").GetAttribute("value"));
    }

    [Fact]
    public async Task OnlyStoredPermissionsAreTickedAndSavingAddsTheTickedNodesAncestors()
    {
        using var context = new AppTestContext(_api.Url);
        Assert.True(await context.SignIn("admin", _api.AdminPassword));
        await AppTestContext.Post("api/Roles", new { RoleDto = new { DisplayName = "0-role-edit-only", Permissions = new[] { new { Permission = RolesEdit } } } });
        var page = context.RenderModulePage("Roles");

        page.FindWithText("tbody tr", "0-role-edit-only").DoubleClick();
        // Posted with RolesEdit alone, the role opens with just that leaf ticked and no ancestors.
        page.WaitForAssertion(() => Assert.Equal(new[] { "ویرایش" }, Ticked(page)));
        Tick(page, "نقش ها", "ایجاد");
        page.FindWithText(".popup .commands > button", "ذخیره").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".popup")));
        var row = (await new RoleManager().GetAllRoles(1, 100, "Name", true, 0)).Result!.Single(r => r.Name == "0-role-edit-only");
        // Ticking create adds it, together with RolesCommand, Group and Module, to the stored edit
        // permission.
        Assert.Equal(new HashSet<string> { RolesEdit, RolesCreate, RolesCommand, Group, Module }, Stored(await new RoleManager().GetRole(long.Parse(row.Id))));

        var untouched = await SaveNewRole(page, "0-role-untouched", _ => { });
        // With nothing ticked, no ancestors are added either, so the role stores no permissions.
        Assert.Empty(untouched.Permissions);
    }
}
