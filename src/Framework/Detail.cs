/*
 * Base for a detail form that a list opens to edit a TEdit entity in a Telerik form. Init checks
 * sign-in, starts an empty entity for New and runs BindBaseData. After the first render, the
 * passed rows are loaded and DataBound runs. Save and Delete call the overridable SaveData or
 * DeleteData, then close the detail through the list, which rebinds its grid.
 */
using Framework.Presentation.PWAComponents.Command;
using FrameworkPresentation.Shared;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace Framework.Presentation.PWAComponents.Components.Detail
{
    /// <summary>
    /// A detail opened by a list: New starts an empty entity, a row is loaded after the first
    /// render. Save validates, saves, closes and rebinds the list; Delete deletes, closes and rebinds.
    /// </summary>
    public abstract class BaseEditableDetailComponent<TView, TEdit> : BaseComponent where TEdit : class
    {
        protected BaseEditableDetailComponent()
        {
            SaveCommand = new PageCommand("ذخیره", async () =>
            {
                // With no form reference or an invalid form, Save does nothing. An exception from
                // SaveData skips CloseDetail, so the detail stays open.
                if (MainTelerikForm?.IsValid() == true)
                {
                    await SaveData(default);
                    await ListComponent!.CloseDetail(true);
                }
            });
            DeleteCommand = new PageCommand("حذف", async () =>
            {
                await DeleteData(default);
                await ListComponent!.CloseDetail(true);
            });
        }

        [Parameter]
        public FormState FormState { get; set; }
        [Parameter]
        public List<object> Rows { get; set; } = new();
        [Parameter]
        public BaseListComponent? ListComponent { get; set; }

        public PageCommand SaveCommand { get; }
        public PageCommand DeleteCommand { get; }
        public TEdit CurrentEntity { get; set; } = null!;
        public TelerikForm? MainTelerikForm { get; set; }
        public int FormLayoutColumnsCount { get; set; } = 1;
        public int SubGroupLayoutColumnsCount { get; set; } = 1;

        public virtual Task GetData(List<object> rows, CancellationToken cancellationToken) => Task.CompletedTask;

        public virtual void CreateEmptyNewEntity(bool setDefaultData = true)
        {
        }

        public virtual Task BindBaseData(CancellationToken cancellationToken) => Task.CompletedTask;

        public virtual Task<object> SaveData(CancellationToken cancellationToken) => Task.FromResult<object>(CurrentEntity);

        public virtual Task<object> DeleteData(CancellationToken cancellationToken) => Task.FromResult<object>(CurrentEntity);

        public virtual Task DataBound() => Task.CompletedTask;

        /// <summary>
        /// Only Save is offered by default; a page that offers Delete must add DeleteCommand
        /// itself.
        /// </summary>
        public override void RegisterCommands()
        {
            Commands.Add(SaveCommand);
        }

        public void VeryLargeMediaQueryChange(bool matches) => SetColumns(matches, 3);
        public void LargeMediaQueryChange(bool matches) => SetColumns(matches, 2);
        public void MediumMediaQueryChange(bool matches) => SetColumns(matches, 2);
        public void SmallMediaQueryChange(bool matches) => SetColumns(matches, 1);

        /// <summary>
        /// Only a true match writes, so the single true callback from MediaQueryComponent decides
        /// the count: 3 sub-group columns when very large, 2 when large or medium, and 1 when
        /// small.
        /// </summary>
        private void SetColumns(bool matches, int subGroupColumns)
        {
            if (matches)
            {
                SubGroupLayoutColumnsCount = subGroupColumns;
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            if (FormState == FormState.New)
            {
                CreateEmptyNewEntity();
            }
            await BindBaseData(default);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Rows from Edit are loaded here, after the first render. StateHasChanged is needed
            // because Blazor does not re-render after OnAfterRenderAsync on its own. New passes no
            // rows and skips this.
            if (firstRender && Rows.Count > 0)
            {
                await GetData(Rows, default);
                await DataBound();
                StateHasChanged();
            }
        }
    }
}
