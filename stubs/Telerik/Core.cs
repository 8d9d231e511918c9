// Stand-in for enums, icons, dialogs, grid columns and tree bindings of the Telerik UI suite (not served by any registry here): plain markup, real behaviour.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.Blazor.Components;

namespace Telerik.SvgIcons
{
    public interface ISvgIcon { }
}

namespace Telerik.Blazor
{
    /// <summary>
    /// Only Change is defined here; Telerik's ValidationEvent also has Input.
    /// </summary>
    public enum ValidationEvent { Change }
    public enum GridSelectionMode { Single, Multiple }
    public enum TreeViewCheckBoxMode { Multiple }

    public class DialogFactory
    {
        readonly TelerikRootComponent root;
        internal DialogFactory(TelerikRootComponent root) => this.root = root;
        public Task AlertAsync(string text, string title) => root.Alert(text, title);
    }
}

namespace Telerik.Blazor.Components
{
    static class R
    {
        public static object? Get(object? o, string? f) => o == null || f == null ? null : o.GetType().GetProperty(f)?.GetValue(o);
    }

    /// <summary>
    /// Paging and sorting are flat properties here with one sort field, unlike Telerik, whose
    /// GridReadEventArgs carries them in a DataSourceRequest under Request.
    /// </summary>
    public class GridReadEventArgs
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string? SortField { get; set; }
        public bool SortAscending { get; set; } = true;
        public IEnumerable? Data { get; set; }
        public int Total { get; set; }
    }

    public class GridRowClickEventArgs
    {
        public object? Item { get; set; }
    }

    interface IColumnHost { void Add(object c); }

    public abstract class GridColumnBase : ComponentBase
    {
        [CascadingParameter] internal IColumnHost? Host { get; set; }
        protected override void OnInitialized() => Host?.Add(this);
    }

    public class GridColumn : GridColumnBase
    {
        [Parameter] public string? Field { get; set; }
        [Parameter] public string? Title { get; set; }
    }

    public class GridCheckboxColumn : GridColumnBase
    {
        [Parameter] public bool SelectAll { get; set; }
        [Parameter] public bool CheckBoxOnlySelection { get; set; }
    }

    public class TreeViewBinding : ComponentBase
    {
        [CascadingParameter] TelerikTreeView? Tree { get; set; }
        [Parameter] public string? ParentIdField { get; set; }
        [Parameter] public string? IdField { get; set; }
        [Parameter] public string? TextField { get; set; }
        protected override void OnInitialized() => Tree?.Bind(this);
    }

    public class TelerikValidationMessage<T> : ValidationMessage<T> { }
}
