/*
 * Drives the Users page through create, edit and delete and through its failure paths. Results are
 * checked with UserManager and AuthenticateManager calls, not only through the markup. Roles and
 * users needed up front are made through AppTestContext.Post. FillNewUser opens the new-user popup
 * and fills in the names, leaving the password and the roles to each test.
 */
using Bunit;
using Identity.PWA.Shared;
using LormeTix.Modules.Identity.Presentation.Data;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("app")]
public class UserPagesTests
{
    private readonly ApiFixture _api;

    public UserPagesTests(ApiFixture api) => _api = api;

    /// <summary>
    /// The new role's id is read as a string from the result field of the response.
    /// </summary>
    private static async Task<string> CreateRole(string name) =>
        (string)JObject.Parse(await AppTestContext.Post("api/Roles", new { RoleDto = new { DisplayName = name } }))["result"]!;

    private static void FillNewUser(IRenderedComponent<ModulePage> page, string firstName, string lastName, string userName)
    {
        page.FindWithText("h3 + .commands > button", "جدید").Click();
        page.WaitForElement("#FirstName");
        page.Settled().Find("#FirstName").Change(firstName);
        page.Find("#LastName").Change(lastName);
        page.Find("#UserName").Change(userName);
    }

    [Fact]
    public async Task AUserIsCreatedEditedAndDeletedThroughThePages()
    {
        using var context = new AppTestContext(_api.Url);
        Assert.True(await context.SignIn("admin", _api.AdminPassword));
        // roleIds keeps creation order, and the later comparison with the sorted stored ids
        // assumes that 0-user-a got the smaller id.
        var roleIds = new[] { await CreateRole("0-user-a"), await CreateRole("0-user-b") }.Select(long.Parse).ToList();
        var page = context.RenderModulePage("Users");

        FillNewUser(page, "Sara", "Ahmadi", "sara");
        page.Find("#pass").Change("secret1");
        // Ticking the checkbox in both role rows gives the new user two roles.
        page.FindWithText(".popup tbody tr", "0-user-a").QuerySelector("input")!.Change(true);
        page.FindWithText(".popup tbody tr", "0-user-b").QuerySelector("input")!.Change(true);
        page.FindWithText(".popup .commands > button", "ذخیره").Click();
        page.WaitForAssertion(() => Assert.Contains("Ahmadi", page.Find("table").TextContent));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".popup")));

        page.FindWithText("tbody tr", "sara").DoubleClick();
        page.WaitForAssertion(() => Assert.Equal("Sara", page.Find("#FirstName").GetAttribute("value")));
        // The edit form shows a fixed mask in a password input, not the stored password.
        Assert.Equal(("******", "password"), (page.Find("#pass").GetAttribute("value"), page.Find("#pass").GetAttribute("type")));
        // Both assigned roles must come back as selected rows.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".popup tbody tr.k-selected").Count));
        page.Settled().Find("#LastName").Change("Karimi");
        page.FindWithText(".popup .commands > button", "ذخیره").Click();
        page.WaitForAssertion(() => Assert.Contains("Karimi", page.Find("table").TextContent));
        var user = (await new UserManager().GetAllUsers(1, 10, "UserName", true, 0)).Result!.Single(u => u.UserName == "sara");
        Assert.Equal(roleIds, (await new UserManager().GetUser(user.Id)).UserRoleIds.OrderBy(id => id));
        // Only the last name changed, so the original password still logs in: saving without a new
        // password keeps the old one.
        Assert.True((await new AuthenticateManager().Login("sara", "secret1")).IsSuccess);

        page.FindWithText("tbody tr", "sara").DoubleClick();
        page.WaitForAssertion(() => Assert.Equal("Karimi", page.Find("#LastName").GetAttribute("value")));
        page.Settled().Find("#pass").Change("secret2");
        page.FindWithText(".popup .commands > button", "ذخیره").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".popup")));
        // After a new password is saved, only that password is accepted.
        Assert.False((await new AuthenticateManager().Login("sara", "secret1")).IsSuccess);
        Assert.True((await new AuthenticateManager().Login("sara", "secret2")).IsSuccess);

        page.FindWithText("tbody tr", "sara").DoubleClick();
        page.WaitForAssertion(() => Assert.Equal("Karimi", page.Find("#LastName").GetAttribute("value")));
        page.FindWithText(".popup .commands > button", "حذف").Click();
        page.WaitForAssertion(() => Assert.DoesNotContain("sara", page.Find("table").TextContent));
    }

    [Fact]
    public async Task AUserRemovedMeanwhileIsReportedAndNotOpened()
    {
        using var context = new AppTestContext(_api.Url);
        Assert.True(await context.SignIn("admin", _api.AdminPassword));
        // The user is made through the API so that the page lists it before it is deleted.
        var id = (long)JObject.Parse(await AppTestContext.Post("api/Users", new { UserName = "0gone", FirstName = "G", LastName = "G", Password = "gonepw1" }))["result"]!;
        // The page is rendered inside MainLayout because the error dialog is looked for in the
        // layout's markup.
        var layout = context.Render<MainLayout>(p => p.Add(l => l.Body, body =>
        {
            body.OpenComponent<ModulePage>(0);
            body.AddAttribute(1, "Area", "Identity");
            body.AddAttribute(2, "Name", "Users");
            body.CloseComponent();
        }));
        var page = layout.FindComponent<ModulePage>();
        // The row is found before the delete, so the double-click targets a user who is no longer
        // stored.
        var row = page.FindWithText("tbody tr", "0gone");
        await new UserManager().DeleteUser(id, default);

        row.DoubleClick();
        layout.WaitForAssertion(() => Assert.Contains("خطایی رخ داده است", layout.Find(".k-dialog").TextContent), TimeSpan.FromSeconds(10));
        // After the dialog is dismissed, no popup must be open.
        layout.Find(".k-dialog-ok").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".popup")));
    }

    [Fact]
    public async Task ANewUserWithoutAPasswordIsNotSaved()
    {
        using var context = new AppTestContext(_api.Url);
        Assert.True(await context.SignIn("admin", _api.AdminPassword));
        var page = context.RenderModulePage("Users");

        FillNewUser(page, "Nima", "Nouri", "nima");
        page.FindWithText(".popup .commands > button", "ذخیره").Click();

        // Saving without a password shows the password-required message, and the user must not be
        // stored.
        page.WaitForAssertion(() => Assert.Contains("رمز عبور الزامی است", page.Find(".popup").TextContent));
        Assert.DoesNotContain((await new UserManager().GetAllUsers(1, 100, "UserName", true, 0)).Result!, u => u.UserName == "nima");
    }
}
