/*
 * Lists roles in a grid that allows single selection, paging and sorting, and opens a role's
 * detail as a popup RoleDetailPage. The grid's reads go to the base ReadItems handler, and GetData
 * fetches a page of roles from RoleManager. The page size and current page come from OldListState,
 * and page changes are written back to it. The selection travels through SelectedItems, and the
 * rendered grid is kept in MainGridRef.
 */
using LormeTix.Modules.Identity.Application.DTO.View;
using LormeTix.Modules.Identity.Presentation.Data;
using Framework.Common;
using Framework.Presentation.PWAComponents.Command;
using Framework.Presentation.PWAComponents.Components;
using Framework.Presentation.PWAComponents.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Identity.PWA.Pages.Roles
{
    public class RolesListPage : BaseListComponent<GetRolesDto>
    {
        public override bool DetialIsPopup => true;
        public override Type DetailComponentType { get; } = typeof(RoleDetailPage);
        public override string GetPageTitle() => "نقش ها";
        public override async Task<ServiceResult<List<GetRolesDto>>> GetData(
            string? searchTerm,
            int pageNumber,
            int pageSize,
            string? sortBy,
            bool isAssendinng,
            CancellationToken cancellationToken)
        {
            // Pages by the component's CurrentPage and filters by IdToFind; a null or empty sortBy
            // falls back to Name, so sortBy "" sorts by role name.
            return await new RoleManager().GetAllRoles(CurrentPage, pageSize, string.IsNullOrEmpty(sortBy) ? "Name" : sortBy, isAssendinng, IdToFind, default);
        }
        public override void RegisterCommands()
        {
            // These GUIDs match the create and edit permissions that RolesModulesCommand
            // registers; base registration runs after them.
            RegisterCommand(NewCommand, "{4D62CA15-7B17-4E68-BB28-ED749A945969}");
            RegisterCommand(EditCommand, "{5FD3AE39-380F-4A2D-B44D-8A6E42BB6BFD}");
            base.RegisterCommands();
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FenvitorGrid<GetRolesDto>>(0);
            builder.AddComponentParameter(1, "SelectionMode", GridSelectionMode.Single);
            // Sequence numbers are fixed literals so Blazor can match render-tree frames between
            // renders.
            builder.AddComponentParameter(2, "OnRead", EventCallback.Factory.Create<GridReadEventArgs>(this, ReadItems));
            builder.AddComponentParameter(3, "OnRowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowDoubleClickHandler));
            builder.AddComponentParameter(4, "Pageable", true);
            builder.AddComponentParameter(5, "PageSize", OldListState.PageSize);
            builder.AddComponentParameter(6, "Sortable", true);
            builder.AddComponentParameter(7, "SelectedItems", SelectedItems);
            builder.AddComponentParameter(8, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<GetRolesDto>>(this, value => SelectedItems = value));
            builder.AddComponentParameter(9, "Page", OldListState.CurrentPage);
            // Writing the new page back to OldListState keeps it in step with the grid, and the
            // next render passes it back as Page.
            builder.AddComponentParameter(10, "PageChanged", EventCallback.Factory.Create<int>(this, value => OldListState.CurrentPage = value));
            builder.AddAttribute(11, "GridColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(12);
                columns.AddComponentParameter(13, "Field", "Name");
                columns.AddComponentParameter(14, "Title", "عنوان");
                columns.CloseComponent();
            }));
            // After render, stores the grid in MainGridRef, cast to the role grid type.
            builder.AddComponentReferenceCapture(15, value => MainGridRef = (FenvitorGrid<GetRolesDto>)value);
            builder.CloseComponent();
        }
    }
}
