/*
 * Shows users in a single-selection, pageable, sortable grid whose rows open UserDetailPage as a
 * popup. The grid's OnRead callback is wired to ReadItems, and GetData fetches one page of users
 * through a new UserManager using the component's CurrentPage, PageSize and IdToFind. The grid's
 * page and selection are read from and written back to OldListState and SelectedItems. Its page
 * size is also read from OldListState. New and edit commands are registered before the base
 * registrations.
 */
using LormeTix.Framework.Modules.App.Application.DTO;
using LormeTix.Modules.Identity.Application.DTO.View;
using LormeTix.Modules.Identity.Presentation.Data;
using Framework.Common;
using Framework.Presentation.PWAComponents.Command;
using Framework.Presentation.PWAComponents.Components;
using Framework.Presentation.PWAComponents.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Identity.PWA.Pages.Users
{
    [Route("/Identity/Users1")]

    public class UsersListPage :
        BaseListComponent<GetUserDto>
    {
        /// <summary>
        /// Together with DetailComponentType, selects UserDetailPage as the detail view and shows
        /// it in a popup.
        /// </summary>
        public override bool DetialIsPopup => true;
        public override Type DetailComponentType => typeof(UserDetailPage);
        public override string GetPageTitle()
        {
            return "کاربران";
        }

        /// <summary>
        /// Widens the large popup to three quarters of the window, assigned before the base call so
        /// the value is already set when that call runs.
        /// </summary>
        public override void SetPopupSize()
        {
            PopupLargeWidth = "75%";
            base.SetPopupSize();
        }

        /// <summary>
        /// Page number and size come from CurrentPage and PageSize, with IdToFind passed last; a
        /// null or empty sortBy falls back to UserName, so sortBy "" with isAssendinng true sorts
        /// by UserName ascending.
        /// </summary>
        public override async Task<ServiceResult<List<GetUserDto>?>> GetData(string? searchTerm,
                                                                              int pageNumber,
                                                                              int pageSize,
                                                                              string? sortBy,
                                                                              bool isAssendinng,
                                                                              CancellationToken cancellationToken)
        {
            return await new UserManager().GetAllUsers(CurrentPage,
                                              PageSize,
                                              string.IsNullOrEmpty(sortBy) ? "UserName" : sortBy,
                                              isAssendinng,
                                              IdToFind);
        }

        public override void RegisterCommands()
        {
            // Each command gets a fixed identifier string, then base.RegisterCommands adds its own
            // registrations.
            RegisterCommand(NewCommand, "{D7922F3D-2F07-4150-BC9E-AEB9E0253CE0}");
            RegisterCommand(EditCommand, "{CCC3C331-2460-4553-8E41-87DFE6419A9D}");
            base.RegisterCommands();
        }

        /// <summary>
        /// Builds the grid by hand; the sequence numbers stay constant so Blazor's diffing can
        /// match frames across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FenvitorGrid<GetUserDto>>(0);
            builder.AddComponentParameter(1, "SelectionMode", GridSelectionMode.Single);
            builder.AddComponentParameter(2, "OnRead", EventCallback.Factory.Create<GridReadEventArgs>(this, ReadItems));
            builder.AddComponentParameter(3, "OnRowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowDoubleClickHandler));
            builder.AddComponentParameter(4, "Pageable", true);
            builder.AddComponentParameter(5, "PageSize", OldListState.PageSize);
            builder.AddComponentParameter(6, "Sortable", true);
            // SelectedItems and SelectedItemsChanged form a two-way binding: the callback stores
            // the grid's new selection on the component.
            builder.AddComponentParameter(7, "SelectedItems", SelectedItems);
            builder.AddComponentParameter(8, "SelectedItemsChanged",
                EventCallback.Factory.Create<IEnumerable<GetUserDto>>(this, (IEnumerable<GetUserDto> items) => { SelectedItems = items; }));
            // Page is bound two-way to OldListState.CurrentPage, so a page change made in the grid
            // is kept on that state object.
            builder.AddComponentParameter(9, "Page", OldListState.CurrentPage);
            builder.AddComponentParameter(10, "PageChanged",
                EventCallback.Factory.Create<int>(this, (int page) => { OldListState.CurrentPage = page; }));
            // Three columns bound to UserName, FirstName and LastName; the markup between them is
            // whitespace only.
            builder.AddAttribute(11, "GridColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(12);
                columns.AddComponentParameter(13, "Field", "UserName");
                columns.AddComponentParameter(14, "Title", "نام کاربری");
                columns.CloseComponent();
                columns.AddMarkupContent(15, "\r\n        ");
                columns.OpenComponent<GridColumn>(16);
                columns.AddComponentParameter(17, "Field", "FirstName");
                columns.AddComponentParameter(18, "Title", "نام");
                columns.CloseComponent();
                columns.AddMarkupContent(19, "\r\n        ");
                columns.OpenComponent<GridColumn>(20);
                columns.AddComponentParameter(21, "Field", "LastName");
                columns.AddComponentParameter(22, "Title", "نام خانوادگی");
                columns.CloseComponent();
            }));
            // Stores a typed reference to the rendered grid in MainGridRef.
            builder.AddComponentReferenceCapture(23, grid => { MainGridRef = (FenvitorGrid<GetUserDto>)grid; });
            builder.CloseComponent();
        }
    }
}
