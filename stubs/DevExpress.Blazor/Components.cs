// Stand-in for the DevExpress Blazor components: each renders plain HTML; attributes that are not
// parameters go onto its root element.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.Blazor
{
    public enum SizeMode { Small, Medium, Large }

    public enum CheckType { Checkbox, Switch }

    public enum BindValueMode { OnLostFocus, OnInput }

    public abstract class DxComponent : ComponentBase
    {
        [Parameter(CaptureUnmatchedValues = true)] public IDictionary<string, object> Attributes { get; set; }
    }

    public class DxPopup : DxComponent
    {
        /// <summary>
        /// Visible defaults to true here, so the popup shows until it is closed. In DevExpress it
        /// defaults to false.
        /// </summary>
        [Parameter] public bool Visible { get; set; } = true;
        [Parameter] public Action<bool> VisibleChanged { get; set; }
        [Parameter] public RenderFragment HeaderTemplate { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public RenderFragment FooterTemplate { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible) return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dx-popup");
            builder.AddMultipleAttributes(2, Attributes);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "dx-popup-header");
            builder.AddContent(5, HeaderTemplate);
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "dx-popup-close");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Visible = false; VisibleChanged?.Invoke(false); }));
            builder.AddContent(9, "×");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "dx-popup-body");
            builder.AddContent(12, ChildContent);
            builder.CloseElement();
            builder.AddContent(13, FooterTemplate);
            builder.CloseElement();
        }
    }

    public class DxTextBox : DxComponent
    {
        [Parameter] public string Text { get; set; }
        [Parameter] public Action<string> TextChanged { get; set; }
        [Parameter] public Expression<Func<string>> TextExpression { get; set; }
        [Parameter] public string NullText { get; set; }
        [Parameter] public bool Password { get; set; }
        /// <summary>When the text is written back; the stand-in writes it back on every input.</summary>
        [Parameter] public BindValueMode BindValueMode { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "form-control");
            builder.AddAttribute(2, "type", Password ? "password" : "text");
            builder.AddAttribute(3, "placeholder", NullText);
            builder.AddMultipleAttributes(4, Attributes);
            builder.AddAttribute(5, "value", Text);
            builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { Text = (string)e.Value; TextChanged?.Invoke(Text); }));
            builder.CloseElement();
        }
    }

    public class DxSpinEdit<T> : DxComponent
    {
        [Parameter] public T Value { get; set; }
        [Parameter] public Action<T> ValueChanged { get; set; }
        [Parameter] public Expression<Func<T>> ValueExpression { get; set; }
        [Parameter] public T MinValue { get; set; }
        [Parameter] public T MaxValue { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "number");
            builder.AddAttribute(2, "min", MinValue?.ToString());
            builder.AddAttribute(3, "max", MaxValue?.ToString());
            builder.AddMultipleAttributes(4, Attributes);
            builder.AddAttribute(5, "value", Value?.ToString());
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                Value = (T)Convert.ChangeType(e.Value, typeof(T));
                ValueChanged?.Invoke(Value);
            }));
            builder.CloseElement();
        }
    }

    public class DxCheckBox<T> : DxComponent
    {
        [Parameter] public T Checked { get; set; }
        [Parameter] public Action<T> CheckedChanged { get; set; }
        [Parameter] public CheckType CheckType { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", CheckType == CheckType.Switch ? "dx-switch" : "dx-checkbox");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddMultipleAttributes(4, Attributes);
            builder.AddAttribute(5, "checked", Equals(Checked, true));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                Checked = (T)(object)(e.Value is bool b && b);
                CheckedChanged?.Invoke(Checked);
            }));
            builder.CloseElement();
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }
    }

    public class DxComboBox<TData, TValue> : DxComponent
    {
        [Parameter] public IEnumerable<TData> Data { get; set; }
        [Parameter] public TData SelectedItem { get; set; }
        [Parameter] public Action<TData> SelectedItemChanged { get; set; }
        [Parameter] public TValue Value { get; set; }
        [Parameter] public Action<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
        /// <summary>
        /// AllowUserInput and SizeMode are ignored. A plain select takes no typed value, unlike
        /// DevExpress with AllowUserInput set.
        /// </summary>
        [Parameter] public bool AllowUserInput { get; set; }
        [Parameter] public SizeMode SizeMode { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string InputStyle { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var items = (Data ?? Enumerable.Empty<TData>()).ToList();
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", CssClass);
            builder.AddAttribute(2, "style", InputStyle);
            builder.AddMultipleAttributes(3, Attributes);
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                SelectedItem = items[int.Parse((string)e.Value)];
                SelectedItemChanged?.Invoke(SelectedItem);
                if (SelectedItem is TValue value)
                {
                    Value = value;
                    ValueChanged?.Invoke(value);
                }
            }));
            for (int i = 0; i < items.Count; i++)
            {
                builder.OpenElement(5, "option");
                builder.AddAttribute(6, "value", i.ToString());
                builder.AddAttribute(7, "selected", Equals(items[i], SelectedItem) || Equals(items[i], Value));
                builder.AddContent(8, items[i]?.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    public class DxTreeView : DxComponent
    {
        [Parameter] public bool AllowSelectNodes { get; set; }
        [Parameter] public Action<TreeViewNodeEventArgs> SelectionChanged { get; set; }
        [Parameter] public RenderFragment Nodes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "dx-treeview");
            builder.AddMultipleAttributes(2, Attributes);
            builder.OpenComponent<CascadingValue<DxTreeView>>(3);
            builder.AddAttribute(4, "Value", this);
            builder.AddAttribute(5, "IsFixed", true);
            builder.AddAttribute(6, "ChildContent", Nodes);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    public class DxTreeViewNode : DxComponent
    {
        [CascadingParameter] public DxTreeView TreeView { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public string IconCssClass { get; set; }
        [Parameter] public string NavigateUrl { get; set; }
        [Parameter] public RenderFragment Nodes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddMultipleAttributes(1, Attributes);
            builder.OpenElement(2, NavigateUrl == null ? "span" : "a");
            builder.AddAttribute(3, "href", NavigateUrl);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => TreeView?.SelectionChanged?.Invoke(new TreeViewNodeEventArgs(new TreeViewNodeInfo { Text = Text }))));
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", IconCssClass);
            builder.CloseElement();
            builder.AddContent(7, " " + Text);
            builder.CloseElement();
            if (Nodes != null)
            {
                builder.OpenElement(8, "ul");
                builder.AddContent(9, Nodes);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    public class TreeViewNodeInfo
    {
        public string Text { get; set; }
    }

    public class TreeViewNodeEventArgs : EventArgs
    {
        public TreeViewNodeEventArgs(TreeViewNodeInfo nodeInfo) => NodeInfo = nodeInfo;
        public TreeViewNodeInfo NodeInfo { get; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DevExpressServiceCollectionExtensions
    {
        /// <summary>The stand-in components need no services.</summary>
        public static IServiceCollection AddDevExpressBlazor(this IServiceCollection services) => services;
    }
}
