/*
 * Shows and edits one role: a form for its display name and a checkbox tree of permissions built
 * from the application's modules, groups, commands and child roles. GetItems flattens that
 * hierarchy into TreeItem rows linked by parent ids, and it records in the shared selected list
 * which rows the role already holds. GetData loads a role and turns that list into the tree's
 * checked items, while CreateEmptyNewEntity and BindBaseData build the same tree with nothing
 * checked. The tree writes the user's ticks back into TreeCheckedItems. SaveData turns those into
 * permissions, adds the ancestors of each ticked node, and sends the role as JSON.
 */
using LormeTix.Modules.Identity.Application.DTO.Edit;
using LormeTix.Modules.Identity.Application.DTO.View;
using LormeTix.Modules.Identity.Presentation.Data;
using FrameworkPresentation.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

using Newtonsoft.Json;

using System.Linq;

using Framework.Presentation.PWAComponents.Command;
using Framework.Presentation.PWAComponents.Components;
using Framework.Presentation.PWAComponents.Components.Detail;
using Framework.Presentation.PWAComponents.Controls;
using Telerik.Blazor.Components;
using Telerik.SvgIcons;
using Framework.Presentation.PWA.Shared;
using Telerik.Blazor;
using Framework.Presentation.PWA.Shared.Interface;

namespace Identity.PWA.Pages.Roles
{
    /// <summary>
    /// Rows arrive as GetRolesDto and are cast in GetData, while the form edits a RoleDto held in
    /// CurrentEntity.
    /// </summary>
    public class RoleDetailPage : BaseEditableDetailComponent<GetRolesDto, RoleDto>
    {
        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree, so it is null until the tree has
        /// rendered once.
        /// </summary>
        public TelerikTreeView MainTelerikTreeView { get; set; }

        public List<TreeItem> TreeItems { get; set; }

        /// <summary>
        /// Every assignment in this class stores TreeItem nodes here, and SaveData depends on that
        /// by casting each element to TreeItem.
        /// </summary>
        public IEnumerable<object> TreeCheckedItems { get; set; } = new List<RolePermissionDto>();

        /// <summary>
        /// After each tree build every node is placed here, so the whole tree opens expanded.
        /// </summary>
        public IEnumerable<object> ExpandedItems { get; set; } = new List<object>();

        /// <summary>
        /// Bound to the tree's CheckParents parameter, and it stays false until GetData sets it
        /// after loading a role.
        /// </summary>
        public bool CheckParents { get; set; }

        /// <summary>
        /// GetItems fills this with the nodes whose ids match a stored permission, and GetData
        /// copies it into TreeCheckedItems; module nodes are never added.
        /// </summary>
        List<TreeItem> selected = new List<TreeItem>();

        /// <summary>
        /// Each instance is one row in the flat list the tree view binds to; the TreeViewBinding in
        /// BuildRenderTree reads Id, Parent and Text.
        /// </summary>
        public class TreeItem
        {
            public Guid Id { get; set; }

            /// <summary>
            /// Parent carries the parent's id for the tree binding, while ParentItem is the object
            /// link SaveData walks upward; both are null on module nodes.
            /// </summary>
            public Guid? Parent { get; set; }
            public TreeItem ParentItem { get; set; }

            public string Text { get; set; }
            public ISvgIcon Icon { get; set; }
            public bool HasChildren { get; set; }
            /// <summary>
            /// In every node GetItems builds, Tag.Permission equals the node's Id, and this
            /// instance is what SaveData sends.
            /// </summary>
            public RolePermissionDto Tag { get; set; }


            public TreeItem(Guid id, Guid? parent, TreeItem parentItem, string text, ISvgIcon icon, bool hasChildren, RolePermissionDto? tag = null)
            {
                Id = id;
                Parent = parent;
                ParentItem = parentItem;
                Text = text;
                Icon = icon;
                HasChildren = hasChildren;
                Tag = tag;
            }
        }

        /// <summary>
        /// The hierarchy is walked depth first, so each parent is added before its children. For
        /// example, one module holding one group with two commands, each having one child role,
        /// yields 1 + 1 + 2 + 2 = 6 items. When oldPermissions is null, nothing is selected.
        /// </summary>
        List<TreeItem> GetItems(List<RolePermissionDto>? oldPermissions)
        {
            var treeItems = new List<TreeItem>();
            // selected is a field reused on every build, so without clearing it, nodes from an
            // earlier tree would stay checked.
            selected.Clear();

            for (int i = 0; i < MainApplication.Modules.Count; i++)
            {
                var module = MainApplication.Modules[i];
                // A null parent makes each module a root node.
                var moduleNode = new TreeItem(module.ID, null, null, module.Name, null, true, new RolePermissionDto() { Permission = module.ID });

                treeItems.Add(moduleNode);

                foreach (var moduleGroup in module.ModuleGroups)
                {
                    var groupNode = new TreeItem(moduleGroup.ID, moduleNode.Id, moduleNode, moduleGroup.Caption, null, true, new RolePermissionDto() { Permission = moduleGroup.ID });
                    treeItems.Add(groupNode);

                    // Each node scans the whole oldPermissions list, so the cost grows with nodes
                    // times permissions.
                    if (oldPermissions != null && oldPermissions.Any(c => c.Permission == groupNode.Id))
                    {
                        selected.Add(groupNode);
                    }
                    // Every command must be a BaseModuleCommand, since as gives null otherwise and
                    // reading ID below would throw.
                    foreach (var moduleCommand in moduleGroup.ModuleCommands.Select(c => c as BaseModuleCommand))
                    {
                        var childModuleCommandNode = new TreeItem(moduleCommand.ID, groupNode.Id, groupNode, moduleCommand.Caption, null, true, new RolePermissionDto() { Permission = moduleCommand.ID });
                        treeItems.Add(childModuleCommandNode);

                        if (oldPermissions != null && oldPermissions.Any(c => c.Permission == childModuleCommandNode.Id))
                        {
                            selected.Add(childModuleCommandNode);
                        }

                        foreach (var role in moduleCommand.ChildRoles)
                        {
                            // Child roles are leaves, so HasChildren is false.
                            var roleNode = new TreeItem(role.ID, childModuleCommandNode.Id, childModuleCommandNode, role.Caption, null, false, new RolePermissionDto() { Permission = role.ID });
                            treeItems.Add(roleNode);

                            if (oldPermissions != null && oldPermissions.Any(c => c.Permission == roleNode.Id))
                            {
                                selected.Add(roleNode);
                            }
                        }

                    }
                }
            }
            return treeItems;
        }

        /// <summary>
        /// Only the first row is used, and its string Id is parsed as a long, so a non-numeric id
        /// throws FormatException before anything changes.
        /// </summary>
        public override async Task GetData(List<object> rows, CancellationToken cancellationToken)
        {
            var row = rows[0] as GetRolesDto;

            var role = await new RoleManager().GetRole(long.Parse(row.Id));
          
            // GetItems must run before selected is copied, because it clears and refills that
            // list.
            TreeItems = GetItems(role.Permissions.ToList());
            ExpandedItems = TreeItems.ToList();
            TreeCheckedItems = selected.ToList<object>();
            CurrentEntity = role;
            // Redraws the captured form so it shows the newly loaded CurrentEntity.
            MainTelerikForm.Refresh();
            // Set only after the stored checks are in place, so from then on the tree derives
            // parent checkbox states from their children.
            CheckParents = true;
            StateHasChanged();
        }

        /// <summary>
        /// The page is reset to a blank role and an unticked tree before the base class runs its
        /// own setup.
        /// </summary>
        public override void CreateEmptyNewEntity(bool setDefaultData = true)
        {
            CurrentEntity = new RoleDto();
            TreeItems = GetItems(null);
            // Starts a new role with no boxes ticked.
            TreeCheckedItems = new List<object>();
            ExpandedItems = TreeItems.ToList();
            StateHasChanged();
            base.CreateEmptyNewEntity(setDefaultData);
        }

        /// <summary>
        /// CurrentEntity is reset in every form state, but the tree is rebuilt only for a new role;
        /// otherwise it waits for GetData.
        /// </summary>
        public override async Task BindBaseData(CancellationToken cancellationToken)
        {
            CurrentEntity = new RoleDto();
            if (FormState == FormState.New)
            {
                TreeItems = GetItems(null);
                TreeCheckedItems = new List<object>();
                ExpandedItems = TreeItems.ToList();

                StateHasChanged();

            }
        }
        /// <summary>
        /// The anonymous wrapper makes the JSON body an object with a single RoleDto property.
        /// </summary>
        public override async Task<object> SaveData(CancellationToken cancellationToken)
        {
            var roleDto = new { RoleDto = CurrentEntity };

            // This starts with the Tags of the ticked nodes, in the order the tree reports them.
            var permissions = TreeCheckedItems.Select(c => (c as TreeItem).Tag).ToList();

            // Example: ticking only child role R under command C, group G and module M gives
            // permissions [R] and extras [C, G, M], and [R, C, G, M] is sent.
            var extraPermissions = new List<RolePermissionDto>();
            // Adds each checked item's ancestors. For example, ticking a child role adds its
            // command, group and module, and ticking a command adds its group and module. Extras
            // are deduplicated with Contains, because sibling items share the same parent Tag
            // instance, and those already checked are not added again.
            foreach (var item in TreeCheckedItems)
            {
                var check = item as TreeItem;
                // Module nodes have no ParentItem, so ticking only a module adds no extras.
                if (check.ParentItem != null)
                {
                    var ancestorPermission = check.ParentItem.Tag;

                    if (!extraPermissions.Contains(ancestorPermission))
                        extraPermissions.Add(ancestorPermission);

                    if (check.ParentItem.ParentItem != null && check.ParentItem.ParentItem.Tag != null)
                    {

                        ancestorPermission = check.ParentItem.ParentItem.Tag;

                        if (!extraPermissions.Contains(ancestorPermission))
                            extraPermissions.Add(ancestorPermission);

                        // A child role sits three levels below its module.
                        if (check.ParentItem.ParentItem.ParentItem != null)
                        {
                            ancestorPermission = check.ParentItem.ParentItem.ParentItem.Tag;

                            if (!extraPermissions.Contains(ancestorPermission))
                                extraPermissions.Add(ancestorPermission);
                        }
                    }
                }

            }
            // Except returns distinct values and leaves out any that equal an entry already in
            // permissions, such as an ancestor the user ticked directly.
            permissions.AddRange(extraPermissions.Except(permissions));

            roleDto.RoleDto.Permissions = permissions;

            string request = JsonConvert.SerializeObject(roleDto);

            HttpContent requestContent = new StringContent(request,
                                         System.Text.Encoding.UTF8,
                                         "application/json");

            // A new role is sent with POST, and any other form state with PUT, both to api/Roles,
            // before the base class finishes the save.
            await HttpRequestManager.PutPostQuery(FormState == FormState.New ? RequestType.Post : RequestType.Put, "api/Roles",
                                              requestContent, cancellationToken, "");


            return await base.SaveData(cancellationToken);
        }

        public override async Task<object> DeleteData(CancellationToken cancellationToken)
        {
            // The role is removed by the id of the entity currently loaded.
            await new RoleManager().DeleteRole(CurrentEntity.Id, cancellationToken);

            return await base.DeleteData(cancellationToken);
        }

        public override void RegisterCommands()
        {
            // DeleteCommand is registered under a fixed identifier string before the base class
            // adds its own commands.
            RegisterCommand(DeleteCommand, "{EDDAF796-10B3-489F-BED5-DD83E3109C2F}");

            base.RegisterCommands();
        }

        /// <summary>
        /// The render tree is built by hand, and each sequence number must stay constant for its
        /// call site so Blazor can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // This component reports viewport size changes to the base class handlers, which feed
            // the column counts used below.
            builder.OpenComponent<MediaQueryComponent>(0);
            builder.AddComponentParameter(1, "OnVeryLargeMediaQueryChange", EventCallback.Factory.Create<bool>(this, VeryLargeMediaQueryChange));
            builder.AddComponentParameter(2, "OnLargeMediaQueryChange", EventCallback.Factory.Create<bool>(this, LargeMediaQueryChange));
            builder.AddComponentParameter(3, "OnMediumMediaQueryChange", EventCallback.Factory.Create<bool>(this, MediumMediaQueryChange));
            builder.AddComponentParameter(4, "OnSmallMediaQueryChange", EventCallback.Factory.Create<bool>(this, SmallMediaQueryChange));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n\r\n");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "MainContainer auto");

            builder.OpenComponent<TelerikForm>(8);
            // The form binds to the CurrentEntity instance, so replacing that object needs a
            // refresh to be shown.
            builder.AddComponentParameter(9, "Model", CurrentEntity);
            builder.AddComponentParameter(10, "Columns", FormLayoutColumnsCount);
            builder.AddComponentParameter(11, "ColumnSpacing", "40px");
            builder.AddAttribute(12, "FormValidation", (RenderFragment)(validationBuilder =>
            {
                validationBuilder.OpenComponent<DataAnnotationsValidator>(13);
                validationBuilder.CloseComponent();
            }));
            builder.AddAttribute(14, "FormItems", (RenderFragment)(itemsBuilder =>
            {
                itemsBuilder.OpenComponent<FormGroup>(15);
                itemsBuilder.AddComponentParameter(16, "Columns", SubGroupLayoutColumnsCount);
                itemsBuilder.AddComponentParameter(17, "ColumnSpacing", "40px");
                itemsBuilder.AddComponentParameter(18, "Class", "no-headers-form");
                itemsBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(groupBuilder =>
                {
                    groupBuilder.OpenComponent<FormItem>(20);
                    // This binds the DisplayName property of the role being edited.
                    groupBuilder.AddComponentParameter(21, "Field", "DisplayName");
                    groupBuilder.AddComponentParameter(22, "LabelText", "عنوان:");
                    groupBuilder.CloseComponent();
                }));
                itemsBuilder.CloseComponent();
            }));
            // The empty fragment makes the form render no buttons of its own.
            builder.AddAttribute(23, "FormButtons", (RenderFragment)(buttonsBuilder => { }));
            // This capture supplies MainTelerikForm, which GetData refreshes.
            builder.AddComponentReferenceCapture(24, value => MainTelerikForm = (TelerikForm)value);
            builder.CloseComponent();
            builder.AddMarkupContent(25, "\r\n    ");

            builder.OpenComponent<TelerikTreeView>(26);
            // The tree nests this flat list by the Parent field named in the binding below.
            builder.AddComponentParameter(27, "Data", TreeItems);
            // Multiple mode with CheckChildren lets one tick on a parent also tick all of its
            // descendants.
            builder.AddComponentParameter(28, "CheckBoxMode", TreeViewCheckBoxMode.Multiple);
            builder.AddComponentParameter(29, "CheckParents", CheckParents);
            builder.AddComponentParameter(30, "CheckChildren", true);
            builder.AddComponentParameter(31, "CheckedItems", TreeCheckedItems);
            // These callbacks write the tree's state back into the fields, which is how SaveData
            // sees the user's ticks.
            builder.AddComponentParameter(32, "CheckedItemsChanged", EventCallback.Factory.Create<IEnumerable<object>>(this, value => TreeCheckedItems = value));
            builder.AddComponentParameter(33, "ExpandedItems", ExpandedItems);
            builder.AddComponentParameter(34, "ExpandedItemsChanged", EventCallback.Factory.Create<IEnumerable<object>>(this, value => ExpandedItems = value));
            builder.AddAttribute(35, "TreeViewBindings", (RenderFragment)(bindingsBuilder =>
            {
                bindingsBuilder.OpenComponent<TreeViewBinding>(36);
                bindingsBuilder.AddComponentParameter(37, "ParentIdField", "Parent");
                bindingsBuilder.AddComponentParameter(38, "IdField", "Id");
                bindingsBuilder.AddComponentParameter(39, "TextField", "Text");
                bindingsBuilder.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(40, value => MainTelerikTreeView = (TelerikTreeView)value);
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n\r\n \r\n\r\n");
            // These styles push form buttons to the end, hide the legend of the headerless group
            // and pad the main container.
            builder.AddMarkupContent(42, "<style>\r\n    .k-actions-start.k-form-buttons {\r\n        justify-content: flex-end;\r\n    }\r\n\r\n    .no-headers-form .k-form-legend {\r\n        display: none;\r\n    }\r\n\r\n    .MainContainer {\r\n        padding-left: 10px;\r\n        padding-right: 10px;\r\n    }\r\n</style>");
        }
    }
}
