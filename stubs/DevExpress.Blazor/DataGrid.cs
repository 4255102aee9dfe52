// Stand-in for the DevExpress Blazor data grid: an HTML table with paging, cell decoration and
// New/Edit/Delete through the grid's row callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor
{
    public enum PagerNavigationMode { Auto, InputBox, NumericButtons }

    public enum DataGridColumnSortOrder { None, Ascending, Descending }

    public enum DataGridTextAlign { Left, Center, Right }

    public class DataGridHtmlDataCellDecorationEventArgs<T>
    {
        public DataGridHtmlDataCellDecorationEventArgs(string field, T dataItem)
        {
            Field = field;
            DataItem = dataItem;
        }

        public string Field { get; }
        public T DataItem { get; }
        public string Style { get; set; }
        public string CssClass { get; set; }
    }

    public interface IDataGrid
    {
        void AddColumn(DxDataGridColumnBase column);
    }

    public abstract class DxDataGridColumnBase : DxComponent
    {
        [CascadingParameter] public IDataGrid Grid { get; set; }
        [Parameter] public string Field { get; set; }
        [Parameter] public string Caption { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public bool Visible { get; set; } = true;

        protected override void OnInitialized() => Grid?.AddColumn(this);

        protected override void BuildRenderTree(RenderTreeBuilder builder) { }
    }

    public class DxDataGridColumn : DxDataGridColumnBase
    {
        [Parameter] public DataGridTextAlign TextAlignment { get; set; }
    }

    public class DxDataGridDateEditColumn : DxDataGridColumnBase
    {
        [Parameter] public string DisplayFormatString { get; set; }
        [Parameter] public string EditFormatString { get; set; }
        [Parameter] public DataGridColumnSortOrder SortOrder { get; set; }
    }

    public class DxDataGridCommandColumn : DxDataGridColumnBase
    {
        [Parameter] public bool ClearFilterButtonVisible { get; set; }
    }

    public class DxDataGrid<T> : DxComponent, IDataGrid
    {
        private readonly List<DxDataGridColumnBase> columns = new List<DxDataGridColumnBase>();
        private List<T> rows = new List<T>();
        private int page;
        private bool editing;
        private T editedItem;
        private Dictionary<string, object> editValues;

        [Parameter] public IEnumerable<T> Data { get; set; }
        [Parameter] public Func<CancellationToken, Task<IEnumerable<T>>> DataAsync { get; set; }
        [Parameter] public RenderFragment Columns { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public int PageSize { get; set; } = 10;
        [Parameter] public bool ShowPager { get; set; } = true;
        /// <summary>
        /// ShowSearchBox, ShowFilterRow, PagerNavigationMode and the page size selector settings
        /// are ignored. DevExpress renders a search box, a filter row and a page size selector when
        /// these are set.
        /// </summary>
        [Parameter] public bool ShowSearchBox { get; set; }
        [Parameter] public bool ShowFilterRow { get; set; }
        [Parameter] public bool PageSizeSelectorVisible { get; set; }
        [Parameter] public int[] PageSizeSelectorItems { get; set; }
        [Parameter] public PagerNavigationMode PagerNavigationMode { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public Action<DataGridHtmlDataCellDecorationEventArgs<T>> HtmlDataCellDecoration { get; set; }
        [Parameter] public Func<T, Task> RowRemovingAsync { get; set; }
        [Parameter] public Func<T, IDictionary<string, object>, Task> RowUpdatingAsync { get; set; }
        [Parameter] public Func<IDictionary<string, object>, Task> RowInsertingAsync { get; set; }

        public void AddColumn(DxDataGridColumnBase column)
        {
            columns.Add(column);
            StateHasChanged();
        }

        protected override async Task OnParametersSetAsync() => await Reload();

        private async Task Reload()
        {
            rows = (DataAsync != null ? await DataAsync(CancellationToken.None) : Data)?.ToList() ?? new List<T>();
        }

        private object Value(T item, string field) => typeof(T).GetProperty(field)?.GetValue(item);

        private string Text(T item, DxDataGridColumnBase column)
        {
            var value = Value(item, column.Field);
            var format = (column as DxDataGridDateEditColumn)?.DisplayFormatString;
            return format != null && value is IFormattable formattable ? formattable.ToString(format, null) : value?.ToString();
        }

        private IEnumerable<T> Sorted()
        {
            var sort = columns.OfType<DxDataGridDateEditColumn>().FirstOrDefault(c => c.SortOrder != DataGridColumnSortOrder.None);
            if (sort == null) return rows;
            return sort.SortOrder == DataGridColumnSortOrder.Descending
                ? rows.OrderByDescending(r => Value(r, sort.Field))
                : rows.OrderBy(r => Value(r, sort.Field));
        }

        private void StartEdit(T item, bool isNew)
        {
            editing = true;
            editedItem = item;
            editValues = columns.Where(c => c.Field != null).ToDictionary(c => c.Field, c => isNew ? null : Value(item, c.Field));
            if (isNew) editedItem = default;
        }

        private async Task SaveEdit(bool isNew)
        {
            editing = false;
            if (isNew)
            {
                if (RowInsertingAsync != null) await RowInsertingAsync(editValues);
            }
            else if (RowUpdatingAsync != null)
            {
                var changed = editValues.Where(v => !Equals(v.Value, Value(editedItem, v.Key))).ToDictionary(v => v.Key, v => v.Value);
                await RowUpdatingAsync(editedItem, changed);
            }
            await Reload();
        }

        private async Task Remove(T item)
        {
            if (RowRemovingAsync != null) await RowRemovingAsync(item);
            await Reload();
        }

        private void Button(RenderTreeBuilder builder, string text, Func<Task> onClick)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-link btn-sm");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(3, text);
            builder.CloseElement();
        }

        private void EditRow(RenderTreeBuilder builder, bool isNew)
        {
            builder.OpenElement(0, "tr");
            foreach (var column in columns.Where(c => c.Visible))
            {
                builder.OpenElement(1, "td");
                if (column is DxDataGridCommandColumn)
                {
                    Button(builder, "Save", () => SaveEdit(isNew));
                    Button(builder, "Cancel", () => { editing = false; return Task.CompletedTask; });
                }
                else
                {
                    builder.OpenElement(2, "input");
                    builder.AddAttribute(3, "value", editValues[column.Field]?.ToString());
                    // Edited values stay as the browser's strings, so RowInsertingAsync and
                    // RowUpdatingAsync receive strings, where DevExpress editors give values of
                    // the field's type.
                    builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => editValues[column.Field] = e.Value));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<IDataGrid>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", Columns ?? ChildContent);
            builder.CloseComponent();

            builder.OpenElement(4, "table");
            builder.AddAttribute(5, "class", "table table-sm " + CssClass);
            builder.AddMultipleAttributes(6, Attributes);
            builder.OpenElement(7, "thead");
            builder.OpenElement(8, "tr");
            foreach (var column in columns.Where(c => c.Visible))
            {
                builder.OpenElement(9, "th");
                builder.AddAttribute(10, "style", column.Width == null ? null : "width:" + column.Width);
                if (column is DxDataGridCommandColumn)
                    Button(builder, "New", () => { StartEdit(default, true); return Task.CompletedTask; });
                else
                    builder.AddContent(11, column.Caption ?? column.Field);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "tbody");
            if (editing && editedItem == null) EditRow(builder, true);
            foreach (var item in Sorted().Skip(page * PageSize).Take(PageSize))
            {
                if (editing && Equals(item, editedItem))
                {
                    EditRow(builder, false);
                    continue;
                }
                builder.OpenElement(13, "tr");
                foreach (var column in columns.Where(c => c.Visible))
                {
                    builder.OpenElement(14, "td");
                    if (column is DxDataGridCommandColumn)
                    {
                        Button(builder, "Edit", () => { StartEdit(item, false); return Task.CompletedTask; });
                        Button(builder, "Delete", () => Remove(item));
                    }
                    else
                    {
                        var decoration = new DataGridHtmlDataCellDecorationEventArgs<T>(column.Field, item);
                        HtmlDataCellDecoration?.Invoke(decoration);
                        builder.AddAttribute(15, "style", decoration.Style);
                        builder.AddAttribute(16, "class", decoration.CssClass);
                        builder.AddContent(17, Text(item, column));
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            int pages = (rows.Count + PageSize - 1) / Math.Max(PageSize, 1);
            if (ShowPager && pages > 1)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "dx-pager");
                Button(builder, "<", () => { page = Math.Max(0, page - 1); return Task.CompletedTask; });
                builder.AddContent(20, $" {page + 1} / {pages} ");
                Button(builder, ">", () => { page = Math.Min(pages - 1, page + 1); return Task.CompletedTask; });
                builder.CloseElement();
            }
        }
    }
}
