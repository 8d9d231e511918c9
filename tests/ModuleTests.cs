/*
 * Checks what Program.AddServices registers: one module in MainApplication.Modules with one group,
 * two commands and their permission ids, plus an IAuthenticateManager service. Clearing the list
 * first keeps modules from any earlier registration out of Assert.Single.
 */
using Framework.Presentation.PWA.Shared;
using Framework.Presentation.PWAComponents.Command;
using LormeTix.Modules.Identity.Presentation.Data;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[Collection("app")]
public class ModuleTests
{
    [Fact]
    public void RegisteringMainModuleFillsTheMenuAndItsPermissions()
    {
        MainApplication.Modules.Clear();
        var services = new ServiceCollection();
        Program.AddServices(services, "http://127.0.0.1:1/");

        var module = Assert.Single(MainApplication.Modules);
        Assert.Equal(("سیستم", "کاربران"), (module.CategoryName, module.Name));
        var group = Assert.Single(module.ModuleGroups);
        Assert.Equal("عملیات", group.Caption);
        var commands = group.ModuleCommands.Cast<BaseModuleCommand>().ToList();
        Assert.Equal(new[] { "Identity/Users", "Identity/Roles" }, commands.Select(c => c.URL));
        // Guid.ToString prints lowercase digits, so each id is uppercased to match these literals,
        // and the ids must come in ChildRoles order.
        Assert.Equal(new[] { "D7922F3D-2F07-4150-BC9E-AEB9E0253CE0", "CCC3C331-2460-4553-8E41-87DFE6419A9D", "7BAFD466-E5EA-4F87-9526-5F2377B46DD6" },
            commands[0].ChildRoles.Select(r => r.ID.ToString().ToUpperInvariant()));
        Assert.Equal(new[] { "4D62CA15-7B17-4E68-BB28-ED749A945969", "5FD3AE39-380F-4A2D-B44D-8A6E42BB6BFD", "EDDAF796-10B3-489F-BED5-DD83E3109C2F" },
            commands[1].ChildRoles.Select(r => r.ID.ToString().ToUpperInvariant()));
        Assert.Contains(services, s => s.ServiceType == typeof(IAuthenticateManager));
    }
}
