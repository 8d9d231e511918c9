/*
 * Base classes for Blazor pages: sign-in gating, permission-filtered command buttons, and a
 * Telerik grid list that hosts a detail popup. BaseComponent checks authentication on init and, if
 * the user gets through, lets the page register its commands. BaseListComponent holds the open
 * detail's parameters and raises Changed so a listener can show or hide the popup. The generic
 * list reads grid pages through GetData, opens the detail for New, Edit or a double-clicked row,
 * and can rebind the grid when the detail closes. MediaQueryComponent reports the window's width
 * band once.
 */
using Framework.Common;
using Framework.Presentation.PWAComponents.Command;
using Framework.Presentation.PWAComponents.Controls;
using FrameworkPresentation.Shared;
using FrameworkPresentation.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Framework.Presentation.PWAComponents.Components
{
    public class BaseComponent : ComponentBase
    {
        [CascadingParameter]
        public DialogFactory Dialogs { get; set; } = null!;
        [Inject]
        protected NavigationManager Navigation { get; set; } = null!;
        [Inject]
        protected AuthenticationStateProvider AuthenticationProvider { get; set; } = null!;

        /// <summary>
        /// While true, an anonymous user is sent to the sign-in page with this page as returnurl.
        /// </summary>
        public bool NeedLogin { get; set; } = true;
        protected bool SignedIn { get; private set; }
        public List<PageCommand> Commands { get; } = new();

        public virtual string GetPageTitle() => "";

        public virtual void RegisterCommands()
        {
        }

        /// <summary>
        /// Offers the command only to an admin or to a user whose stored permissions hold guidText.
        /// </summary>
        public void RegisterCommand(PageCommand command, string guidText)
        {
            var tokenManager = SharedApplication.TokenManager;
            // Each comma-separated entry that parses as a Guid is compared with guidText, so other
            // entries are ignored, and admins skip the check entirely. guidText goes through
            // Guid.Parse only when an entry is compared, so malformed text throws at that point
            // and never for an admin.
            if (tokenManager.UserIsAdmin || (tokenManager.Permissions ?? "").Split(',')
                    .Any(p => Guid.TryParse(p, out var permission) && permission == Guid.Parse(guidText)))
            {
                Commands.Add(command);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            SignedIn = (await AuthenticationProvider.GetAuthenticationStateAsync()).User.Identity?.IsAuthenticated == true;
            if (NeedLogin && !SignedIn)
            {
                // The base-relative path is escaped whole, query included: users?page=2 gives
                // login?returnurl=users%3Fpage%3D2.
                Navigation.NavigateTo("login?returnurl=" + Uri.EscapeDataString(Navigation.ToBaseRelativePath(Navigation.Uri)));
                return;
            }
            // This is reached only after the sign-in check, so a redirected page registers no
            // commands.
            RegisterCommands();
        }
    }

    public class ListState
    {
        public int PageSize { get; set; } = 10;
        public int CurrentPage { get; set; } = 1;
    }

    /// <summary>
    /// What the module page needs of any list: its detail and the popup that shows it.
    /// </summary>
    public abstract class BaseListComponent : BaseComponent
    {
        /// <summary>
        /// Static and keyed by the concrete list type, so every instance of one list page shares
        /// one ListState.
        /// </summary>
        private static readonly Dictionary<Type, ListState> ListStates = new();

        public virtual bool DetialIsPopup => false;
        public virtual Type? DetailComponentType { get; }
        public string PopupLargeWidth { get; set; } = "50%";
        public string PopupWidth { get; private set; } = "50%";

        /// <summary>
        /// The open detail's parameters; null while no detail is open.
        /// </summary>
        public Dictionary<string, object?>? DetailParameters { get; private set; }
        public event Action? Changed;

        /// <summary>
        /// Paging of this list, kept for the app's life.
        /// </summary>
        public ListState OldListState => ListStates.TryGetValue(GetType(), out var state) ? state : ListStates[GetType()] = new ListState();

        public virtual void SetPopupSize()
        {
            PopupWidth = PopupLargeWidth;
        }

        protected void OpenDetail(FormState formState, List<object> rows)
        {
            SetPopupSize();
            // The keys match the [Parameter] names of BaseEditableDetailComponent. Passing this
            // list as ListComponent lets the detail close itself later.
            DetailParameters = new() { ["FormState"] = formState, ["Rows"] = rows, ["ListComponent"] = this };
            Changed?.Invoke();
        }

        public async Task CloseDetail(bool rebind)
        {
            // The popup is hidden and listeners are told before the grid reloads. Rebinding
            // happens only when asked for, as after a save or delete.
            DetailParameters = null;
            Changed?.Invoke();
            if (rebind)
            {
                await Rebind();
            }
        }

        protected abstract Task Rebind();
    }

    public abstract class BaseListComponent<T> : BaseListComponent where T : class
    {
        protected BaseListComponent()
        {
            // New hands the detail an empty row list, which the detail reads as nothing to load.
            NewCommand = new PageCommand("جدید", () =>
            {
                OpenDetail(FormState.New, new List<object>());
                return Task.CompletedTask;
            });
            EditCommand = new PageCommand("ویرایش", () =>
            {
                // Only the first selected item is edited; with no selection, nothing opens.
                var row = SelectedItems.FirstOrDefault();
                if (row != null)
                {
                    OpenDetail(FormState.Edit, new List<object> { row });
                }
                return Task.CompletedTask;
            });
        }

        public PageCommand NewCommand { get; }
        public PageCommand EditCommand { get; }
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public long IdToFind { get; set; }
        public IEnumerable<T> SelectedItems { get; set; } = new List<T>();
        public FenvitorGrid<T>? MainGridRef { get; set; }

        public abstract Task<ServiceResult<List<T>>> GetData(string? searchTerm, int pageNumber, int pageSize, string? sortBy, bool isAssendinng, CancellationToken cancellationToken);

        public async Task ReadItems(GridReadEventArgs args)
        {
            CurrentPage = args.Page;
            PageSize = args.PageSize;
            var result = await GetData(null, args.Page, args.PageSize, args.SortField, args.SortAscending, default);
            // Total, not this page's row count, drives the grid's pager.
            args.Data = result.Result;
            args.Total = result.Total;
        }

        /// <summary>
        /// A double-click does what Edit does, so it needs Edit's permission.
        /// </summary>
        public async Task OnRowDoubleClickHandler(GridRowClickEventArgs args)
        {
            // EditCommand is in Commands only if the page registered it, so without Edit rights a
            // double-click does nothing. The clicked row becomes the selection first, so Edit
            // opens that row.
            if (Commands.Contains(EditCommand) && args.Item is T row)
            {
                SelectedItems = new List<T> { row };
                await EditCommand.Execute();
            }
        }

        protected override Task Rebind() => MainGridRef?.Rebind() ?? Task.CompletedTask;
    }
}

namespace Framework.Presentation.PWAComponents.Controls
{
    public class FenvitorGrid<T> : TelerikGrid<T>
    {
    }

    /// <summary>
    /// Tells once, after the first render, which width range the window is in.
    /// </summary>
    public class MediaQueryComponent : ComponentBase
    {
        [Inject]
        private IJSRuntime JS { get; set; } = null!;
        [Parameter]
        public EventCallback<bool> OnVeryLargeMediaQueryChange { get; set; }
        [Parameter]
        public EventCallback<bool> OnLargeMediaQueryChange { get; set; }
        [Parameter]
        public EventCallback<bool> OnMediumMediaQueryChange { get; set; }
        [Parameter]
        public EventCallback<bool> OnSmallMediaQueryChange { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The width is read once through JavaScript, so later resizes are not reported.
                var width = await JS.InvokeAsync<int>("eval", "window.innerWidth");
                // The four bands cover every width exactly once, so exactly one callback gets
                // true: at 1000 pixels Large is true and the other three are false.
                await OnVeryLargeMediaQueryChange.InvokeAsync(width >= 1200);
                await OnLargeMediaQueryChange.InvokeAsync(width >= 992 && width < 1200);
                await OnMediumMediaQueryChange.InvokeAsync(width >= 768 && width < 992);
                await OnSmallMediaQueryChange.InvokeAsync(width < 768);
            }
        }
    }
}
