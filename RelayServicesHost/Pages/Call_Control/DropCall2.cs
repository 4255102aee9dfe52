/*
 * Shows the reference page for the DropCall2 API at /Docs/DropCall2 and lets a user try it. Two
 * DevExpress text boxes feed the dn_from and number_to fields through two-way bindings. The "call"
 * button runs PerformDropCall2, which reads the licensing flag before anything else. On a bad key
 * it sets showLicenseError, which makes the next render include a DxPopup. On a good key it passes
 * dn_from and a Connected status to the injected API service. The popup's close link clears the
 * flag, and the re-render that follows takes the popup out of the page.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;

using DevExpress.Blazor;

using TCX.Configuration;


namespace RelayServicesHost.Pages.Call_Control
{
    [Route("/Docs/DropCall2")]
    public class DropCall2 : ComponentBase
    {
        /// <summary>
        /// Injected by Blazor after construction. It is the only route from this page to the call
        /// operation.
        /// </summary>
        [Inject]
        IApiMethods _apiMethods { get; set; }
        /// <summary>
        /// BadLicenseKey is read fresh on each click.
        /// </summary>
        [Inject]
        ILicensing _licensing { get; set; }

        /// <summary>
        /// Filled from the "From Extension" box and passed to DropCall2 as entered. Unlike
        /// DropCall's callid, it gets no numeric parsing here, so an empty or non-numeric value is
        /// still sent.
        /// </summary>
        string  dn_from = string.Empty;
        /// <summary>
        /// Filled from the "To Number" box through the TextChanged setter.
        /// </summary>
        string  number_to = string.Empty;
        /// <summary>
        /// Controls whether the license-error popup is placed in the render tree. It starts false.
        /// </summary>
        bool showLicenseError = false;

        /// <summary>
        /// Handler for the "call" button. It returns nothing and does not display the service's
        /// outcome.
        /// </summary>
        void PerformDropCall2()
        {
            // On a bad key, the method exits without touching the API service.
            if (_licensing.BadLicenseKey)
                showLicenseError = true;
            else
                _apiMethods.DropCall2(dn_from, ConnectionStatus.Connected);
        }
        /// <summary>
        /// Lays out the documentation markup, the "Try it" table and the optional popup. Fixed,
        /// increasing sequence numbers let Blazor update only the frames that changed between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3><b>API:</b> DropCall2</h3>\r\n\r\n");
            __builder.AddMarkupContent(1, "<table style=\"width:100%\">\r\n    <tr>\r\n        <td colspan=\"2\"><h5>Description</h5></td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td colspan=\"2\">\r\n            Initiate a call between a 3CX extension and another extension or outside number\r\n        </td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td>\r\n            <br>\r\n            <h5>REST / RPC</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax:</td>\r\n        <td>DropCall2/json</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>http://localhost:8800/api/DropCall2/{'dn_from': '100', 'number_to': '5555550100' }</td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Status Codes</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>200 OK</td>\r\n        <td>\r\n            Successful Request\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>403 Forbidden</td>\r\n        <td>\r\n            Relay is not licensed for this API.  Be sure the Relay is registered.<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>.Net Client</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax</td>\r\n        <td>DropCall2(string dn_number, string to_number)</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>\r\n            client.DropCall2(100, 5555550100);<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Parameters</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            dn_number<br>\r\n            Example: 101\r\n            Description:  3CX extension number\r\n        </td>\r\n    </tr>\r\n\r\n    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            to_number<br>\r\n            Example: 5555550100\r\n            Description:  3CX extension number or outbount phone number\r\n        </td>\r\n    </tr>\r\n</table>\r\n\r\n<br>\r\n");
            __builder.AddMarkupContent(2, "<h3 style=\"color:dodgerblue\">Try it</h3>\r\n\r\n");
            __builder.OpenElement(3, "table");
            __builder.AddMarkupContent(4, "\r\n    ");
            __builder.OpenElement(5, "tr");
            __builder.AddMarkupContent(6, "\r\n        ");
            __builder.AddMarkupContent(7, "<td>From Extension:</td>\r\n        ");
            __builder.AddMarkupContent(8, "<td>&nbsp;</td>\r\n        ");
            __builder.OpenElement(9, "td");
            // Text, TextChanged and TextExpression together bind this DxTextBox both ways to
            // dn_from. Each edit is stored in the field before any button click.
            __builder.OpenComponent<DxTextBox>(10);
            __builder.AddAttribute(11, "id", "tbDn_from");
            __builder.AddAttribute(12, "style", "width:75px;");
            __builder.AddAttribute(13, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(dn_from));
            // Without this setter, dn_from would remain an empty string no matter what the user
            // typed.
            __builder.AddAttribute(14, "TextChanged", (Action<string>)(__value => dn_from = __value));
            __builder.AddAttribute(15, "TextExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => dn_from));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n        ");
            __builder.AddMarkupContent(17, "<td>&nbsp;&nbsp;</td>\r\n        ");
            __builder.AddMarkupContent(18, "<td>To Number:</td>\r\n        ");
            __builder.AddMarkupContent(19, "<td>&nbsp;</td>\r\n        ");
            __builder.OpenElement(20, "td");
            // Same binding for number_to. The 150px width suits longer outside numbers, while the
            // extension box uses 75px.
            __builder.OpenComponent<DxTextBox>(21);
            __builder.AddAttribute(22, "id", "tbNumber_to");
            __builder.AddAttribute(23, "style", "width:150px;");
            __builder.AddAttribute(24, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(number_to));
            __builder.AddAttribute(25, "TextChanged", (Action<string>)(__value => number_to = __value));
            __builder.AddAttribute(26, "TextExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => number_to));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n        ");
            __builder.AddMarkupContent(28, "<td>&nbsp;</td>\r\n        ");
            __builder.OpenElement(29, "td");
            __builder.OpenElement(30, "button");
            __builder.AddAttribute(31, "class", "btn btn-primary");
            // Passing this to EventCallback.Factory.Create makes the component re-render after the
            // handler runs. That re-render is what shows or hides the popup.
            __builder.AddAttribute(32, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PerformDropCall2));
            __builder.AddContent(33, "call");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\r\n    ");
            __builder.CloseElement();
            __builder.AddMarkupContent(35, "\r\n");
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n\r\n<br>\r\n");
            __builder.AddMarkupContent(37, "<h5>Notes:</h5>\r\n");
            __builder.AddMarkupContent(38, "<p>\r\n    To use this API, the fillowing requirements must be met:<br>\r\n    <ul>\r\n        <li>The 3CX extension(s) must be registered and available</li>\r\n        <li>Because the call is being initiated by the 3CX call control API (DropCall2) at least one outbound rule must permit calls from a non-extension</li>\r\n        <li>The Relay must be registered</li>\r\n    </ul>\r\n</p>\r\n\r\n");
            // Example: the key is bad and the user clicks "call". The flag becomes true, and on
            // re-render frames 39 to 59 appear, while frames 60 and 61 keep their positions in the
            // diff.
            if (showLicenseError)
            {
                __builder.AddContent(39, "    ");
                __builder.OpenComponent<DxPopup>(40);
                // HeaderTemplate builds the red title bar plus a close link, using a nested
                // builder whose numbers carry on from the outer sequence.
                __builder.AddAttribute(41, "HeaderTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.AddMarkupContent(42, "\r\n            ");
                    __builder2.AddMarkupContent(43, "<div class=\"modal-header\">\r\n                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n            </div>\r\n            ");
                    __builder2.OpenElement(44, "div");
                    __builder2.AddAttribute(45, "class", "closer");
                    __builder2.AddMarkupContent(46, "\r\n                ");
                    __builder2.OpenElement(47, "a");
                    __builder2.AddAttribute(48, "class", "close-button oi oi-x text-white");
                    __builder2.AddAttribute(49, "href", "javascript:;");
                    __builder2.AddAttribute(50, "aria-hidden", "true");
                    __builder2.AddAttribute(51, "role", "button");
                    __builder2.AddAttribute(52, "aria-label", "Close popup");
                    // Sets the flag back to false. After the re-render, the popup frames are
                    // removed until the next failed license check.
                    __builder2.AddAttribute(53, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (args) => showLicenseError = false));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(54, "\r\n            ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(55, "\r\n        ");
                }
                ));
                // The popup body always shows the same fixed message.
                __builder.AddAttribute(56, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.AddMarkupContent(57, "\r\n            ");
                    __builder2.AddMarkupContent(58, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        ");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(59, "\r\n");
            }
            __builder.AddMarkupContent(60, "\r\n");
            // Styles the modal-header class used by the popup header.
            __builder.AddMarkupContent(61, "<style>\r\n    .modal-header {\r\n        background-color: red;\r\n        padding: 5px 0 5px 10px;\r\n        border: 0;\r\n    }\r\n</style>");
        }
    }
}
