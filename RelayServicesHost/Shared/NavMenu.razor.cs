/*
 * Renders the side navigation: a top bar with a logo link and a toggler button, then a DevExpress
 * tree view of navigation nodes inside a div whose collapse class follows collapseNavMenu. The
 * toggler and any click inside the menu div both flip that flag, so picking a node also collapses
 * the menu again. Selecting a node stores its text in SelectedGroup. Most nodes come from AddNode,
 * which uses four consecutive sequence numbers per node.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System;
using DevExpress.Blazor;
using System.ComponentModel;

namespace RelayServicesHost.Shared
{
    public class NavMenu : ComponentBase
    {
        /// <summary>
        /// Starts true, so the menu begins collapsed. NavMenuCssClass maps true to "collapse" and
        /// false to null, and Blazor omits an attribute whose value is null, so the expanded menu
        /// div has no class at all.
        /// </summary>
        private bool collapseNavMenu = true;

        private string NavMenuCssClass => collapseNavMenu ? "collapse" : null;

        private string SelectedGroup = "none";

        /// <summary>
        /// Called from both the toggler button and the menu div; as an EventCallback on this
        /// component, it is followed by a re-render that applies the new class.
        /// </summary>
        private void ToggleNavMenu()
        {
            collapseNavMenu = !collapseNavMenu;
        }

        /// <summary>
        /// The tree view calls this through a plain Action rather than an EventCallback, so no
        /// re-render follows on its own. InvokeAsync queues StateHasChanged on the component's
        /// dispatcher so the new SelectedGroup is rendered.
        /// </summary>
        private void SelectionChanged(TreeViewNodeEventArgs e)
        {
            SelectedGroup = e.NodeInfo.Text;
            InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<style>\r\n    .nav-link dxbs-clickable {\r\n        padding-left: 0px !important;\r\n        padding-right: 0px !important;\r\n    }\r\n\r\n    .nav nav-pills flex-column {\r\n        margin: 0px !important;\r\n    }\r\n</style>\r\n");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "top-row pl-4 navbar navbar-dark");
            builder.AddMarkupContent(3, "\r\n    ");
            builder.AddMarkupContent(4, "<a class=\"navbar-brand\" href><img src=\"/LanvoLix.png\" alt=\"LanvoLix\"></a>\r\n    ");
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "navbar-toggler");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavMenu));
            builder.AddMarkupContent(8, "\r\n        <span class=\"navbar-toggler-icon\"></span>\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n");
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n\r\n");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", NavMenuCssClass);
            builder.AddAttribute(13, "style", "height: 100vh;");
            // A click anywhere in this div, a tree node included, bubbles up to this handler and
            // toggles the menu.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavMenu));
            builder.AddMarkupContent(15, "\r\n\r\n    ");

            builder.OpenComponent<DxTreeView>(16);
            builder.AddAttribute(17, "AllowSelectNodes", true);
            builder.AddAttribute(18, "SelectionChanged", new Action<TreeViewNodeEventArgs>(SelectionChanged));
            // Six top-level nodes: five built by AddNode and an API Doc group with three children.
            // Each AddNode call uses seq to seq + 3: Home at 21 uses 21 to 24, so the next frame
            // is 25, and Certificate at 67 ends at 70.
            builder.AddAttribute(19, "Nodes", (RenderFragment)(nodes =>
            {
                nodes.AddMarkupContent(20, "\r\n            ");
                AddNode(nodes, 21, "Home", "oi oi-home", "Index");
                nodes.AddMarkupContent(25, "\r\n            ");
                AddNode(nodes, 26, "License", "oi oi-list", "License");
                nodes.AddMarkupContent(30, "\r\n            ");
                AddNode(nodes, 31, "Services", "oi oi-cog", "Services");
                nodes.AddMarkupContent(35, "\r\n            ");
                AddNode(nodes, 36, "Logs", "oi oi-eye", "Logs");
                nodes.AddMarkupContent(40, "\r\n\r\n            ");

                // Built inline rather than with AddNode because it holds its own child nodes and
                // has no NavigateUrl itself.
                nodes.OpenComponent<DxTreeViewNode>(41);
                nodes.AddAttribute(42, "IconCssClass", "oi oi-book");
                nodes.AddAttribute(43, "AllowSelectNodes", "true");
                nodes.AddAttribute(44, "Text", "API Doc");
                nodes.AddAttribute(45, "Nodes", (RenderFragment)(docs =>
                {
                    docs.AddMarkupContent(46, "\r\n                    ");
                    docs.OpenComponent<DxTreeViewNode>(47);
                    docs.AddAttribute(48, "Text", "Rest API");
                    docs.AddAttribute(49, "IconCssClass", "oi oi-book");
                    docs.AddAttribute(50, "NavigateUrl", "docs/index.html");
                    docs.AddAttribute(51, "NavigateUrlExpression", "test");
                    docs.AddAttribute(52, "style", "        padding-top: 0px;\r\n        padding-bottom: 0px;\r\n        margin-left: 0px !important;\r\n        margin-right: 0px;");
                    docs.CloseComponent();
                    docs.AddMarkupContent(53, "\r\n                    ");
                    docs.OpenComponent<DxTreeViewNode>(54);
                    docs.AddAttribute(55, "Text", "SQL API");
                    docs.AddAttribute(56, "IconCssClass", "oi oi-book");
                    docs.AddAttribute(57, "NavigateUrl", "SQLTest");
                    docs.AddAttribute(58, "style", "padding-top: 0px; padding-bottom: 0px; margin-left: 0px; margin-right: 0px;");
                    docs.CloseComponent();
                    docs.AddMarkupContent(59, "\r\n                    ");
                    docs.OpenComponent<DxTreeViewNode>(60);
                    docs.AddAttribute(61, "Text", "Events API");
                    docs.AddAttribute(62, "IconCssClass", "oi oi-book");
                    docs.AddAttribute(63, "NavigateUrl", "RelayEventsDoc");
                    docs.AddAttribute(64, "style", "padding-top: 0px; padding-bottom: 0px; margin-left: 0px; margin-right: 0px;");
                    docs.CloseComponent();
                    docs.AddMarkupContent(65, "\r\n                ");
                }));
                nodes.CloseComponent();

                nodes.AddMarkupContent(66, "\r\n            ");
                AddNode(nodes, 67, "Certificate", "oi oi-lock-locked", "Certificate");
                nodes.AddMarkupContent(71, "\r\n        ");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(72, "\r\n");
            builder.CloseElement();
        }

        /// <summary>
        /// Static because it reads no component state; each call uses four sequence numbers from
        /// seq, and callers must leave them free.
        /// </summary>
        private static void AddNode(RenderTreeBuilder nodes, int seq, string text, string iconCssClass, string navigateUrl)
        {
            nodes.OpenComponent<DxTreeViewNode>(seq);
            nodes.AddAttribute(seq + 1, "Text", text);
            nodes.AddAttribute(seq + 2, "IconCssClass", iconCssClass);
            nodes.AddAttribute(seq + 3, "NavigateUrl", navigateUrl);
            nodes.CloseComponent();
        }
    }
}
