using Framework.Presentation.PWA.Shared.Interface;
using Framework.Presentation.PWAComponents.Command;
using Microsoft.Extensions.DependencyInjection;

namespace Framework.Presentation.PWAComponents.Module.Base
{
    /// <summary>
    /// A menu module: its groups hold the commands that open pages.
    /// </summary>
    public abstract class BaseModule
    {
        public abstract Guid ID { get; }
        public abstract string Name { get; }
        public virtual bool IsVisible => true;
        public virtual bool NeedPreload => false;
        public virtual string CategoryName => "";
        public List<BaseModuleGroupCommand> ModuleGroups { get; } = new();

        public virtual void AddModuleCommands()
        {
        }

        public virtual void RegisterServices(IServiceCollection services)
        {
        }

        /// <summary>
        /// Adding a group runs its AddModuleCommands, which fills it.
        /// </summary>
        public void AddModuleCommand(BaseModuleGroupCommand group)
        {
            ModuleGroups.Add(group);
            group.AddModuleCommands();
        }
    }
}

namespace Framework.Presentation.PWAComponents.Command
{
    public abstract class BaseModuleGroupCommand
    {
        public string Caption { get; set; } = "";
        public Guid ID { get; set; }
        public List<IModuleCommand> ModuleCommands { get; } = new();

        public virtual void AddModuleCommands()
        {
        }

        /// <summary>
        /// Adding a command runs its RegisterApplicationRoles, which declares its permissions.
        /// </summary>
        public void AddModuleCommand(BaseModuleCommand command)
        {
            ModuleCommands.Add(command);
            command.RegisterApplicationRoles();
        }
    }

    public record ApplicationRole(Guid ID, string Caption);

    /// <summary>
    /// A menu entry that opens the page Type at URL; ChildRoles are the permissions it declares.
    /// </summary>
    public abstract class BaseModuleCommand : IModuleCommand
    {
        public string Caption { get; set; } = "";
        public Guid ID { get; set; }
        public abstract string URL { get; }
        public virtual object? InitParameter => null;
        public abstract Type Type { get; }
        public List<ApplicationRole> ChildRoles { get; } = new();

        public virtual void RegisterApplicationRoles()
        {
        }

        public void RegisterApplicationRole(string caption, string guidText)
        {
            ChildRoles.Add(new ApplicationRole(Guid.Parse(guidText), caption));
        }
    }

    /// <summary>
    /// A command button of a page, such as New, Edit, Delete or Save.
    /// </summary>
    public class PageCommand
    {
        public PageCommand(string caption, Func<Task> execute)
        {
            Caption = caption;
            Execute = execute;
        }

        public string Caption { get; }
        public Func<Task> Execute { get; }
    }
}
