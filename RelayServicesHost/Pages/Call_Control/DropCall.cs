/*
 * Shows the reference page for the DropCall API at /Docs/DropCall and lets a user try the call
 * from the browser. As the user types, two DevExpress text boxes write into callid and ext. The
 * button runs PerformDropCall, which checks the licensing flag first. It then either raises the
 * license-error popup or parses callid and passes both values to the injected API service. Whether
 * the popup is shown depends only on showLicenseError. The button sets it, the popup's close link
 * clears it, and because both handlers are EventCallbacks the page re-renders after each one.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;

using DevExpress.Blazor;

using TCX.Configuration;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace RelayServicesHost.Pages.Call_Control
{
    [Route("/Docs/DropCall")]
    public class DropCall : ComponentBase
    {
        /// <summary>
        /// Set by the Blazor service container when the component is created. If no IApiMethods is
        /// registered, the page cannot be built.
        /// </summary>
        [Inject]
        IApiMethods _apiMethods { get; set; }
        /// <summary>
        /// Queried on every button click rather than once, so a change in the license state shows
        /// up on the next click.
        /// </summary>
        [Inject]
        ILicensing _licensing { get; set; }

        /// <summary>
        /// Kept as text because the DxTextBox binds a string. It becomes an int only inside
        /// PerformDropCall.
        /// </summary>
        string callid = string.Empty;
        /// <summary>
        /// Bound to the "To Number" box and passed to DropCall exactly as typed, empty or not.
        /// </summary>
        string ext = string.Empty;
        /// <summary>
        /// While true, the popup frames are part of the render tree. It starts false, so the page
        /// first appears without the popup.
        /// </summary>
        bool showLicenseError = false;


        /// <summary>
        /// Runs on the "call" button. It changes state or calls the service but returns nothing,
        /// and no result is shown on the page.
        /// </summary>
        void PerformDropCall()
        {
            // The license check comes before parsing, so with a bad key nothing is parsed or sent.
            // Each click sets the flag to true again, even if the popup is already open.
            if (_licensing.BadLicenseKey)
                showLicenseError = true;
            else
            {
                // An empty or non-numeric call id such as "abc" makes no call. "100" becomes 100.
                if (int.TryParse(callid, out int id))
                    _apiMethods.DropCall(id, ext);
            }
        }

        /// <summary>
        /// Builds the page as a flat sequence of frames. Each sequence number is a fixed literal
        /// that only increases, which lets Blazor's diff match old and new frames when the page
        /// re-renders.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3><b>API:</b> DropCall</h3>\r\n\r\n");
            __builder.AddMarkupContent(1, "<table style=\"width:100%\">\r\n    <tr>\r\n        <td colspan=\"2\"><h5>Description</h5></td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td colspan=\"2\">\r\n            Initiate a call Drop between a 3CX extension and another extension or outside number\r\n        </td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td>\r\n            <br>\r\n            <h5>REST / RPC</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax:</td>\r\n        <td>DropCall/json</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>http://localhost:8800/api/DropCall/{'callid': '100', 'number_to': '5555550100' }</td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Status Codes</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>200 OK</td>\r\n        <td>\r\n            Successful Request\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>403 Forbidden</td>\r\n        <td>\r\n            Relay is not licensed for this API.  Be sure the Relay is registered.<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>.Net Client</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax</td>\r\n        <td>DropCall(int callid, string ext)</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>\r\n            client.DropCall(100, 5555550100);<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Parameters</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            callid<br>\r\n            Example: 101\r\n            Description:  3CX extension number or outbound phone number\r\n        </td>\r\n    </tr>\r\n\r\n    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            ext<br>\r\n            Example: 5555550100\r\n            Description:  3CX extension number or outbound phone number\r\n        </td>\r\n    </tr>\r\n</table>\r\n\r\n<br>\r\n");
            __builder.AddMarkupContent(2, "<h3 style=\"color:dodgerblue\">Try it</h3>\r\n\r\n");
            __builder.OpenElement(3, "table");
            __builder.AddMarkupContent(4, "\r\n    ");
            __builder.OpenElement(5, "tr");
            __builder.AddMarkupContent(6, "\r\n        ");
            __builder.AddMarkupContent(7, "<td>CallId:</td>\r\n        ");
            __builder.AddMarkupContent(8, "<td>&nbsp;</td>\r\n        ");
            __builder.OpenElement(9, "td");
            // The text box is an open component with three attributes. Text supplies the current
            // value, TextChanged writes the user's edit back into callid, and TextExpression names
            // the field for validation. Together they form a two-way binding.
            __builder.OpenComponent<DxTextBox>(10);
            __builder.AddAttribute(11, "id", "tbCallId");
            __builder.AddAttribute(12, "style", "width:75px;");
            __builder.AddAttribute(13, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(callid));
            // Without this setter, typing would never reach callid, and PerformDropCall would
            // always see the empty starting value.
            __builder.AddAttribute(14, "TextChanged", (Action<string>)(__value => callid = __value));
            __builder.AddAttribute(15, "TextExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => callid));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n        ");
            __builder.AddMarkupContent(17, "<td>&nbsp;&nbsp;</td>\r\n        ");
            __builder.AddMarkupContent(18, "<td>To Number:</td>\r\n        ");
            __builder.AddMarkupContent(19, "<td>&nbsp;</td>\r\n        ");
            __builder.OpenElement(20, "td");
            __builder.OpenComponent<DxTextBox>(21);
            __builder.AddAttribute(22, "id", "tbExt");
            __builder.AddAttribute(23, "style", "width:150px;");
            __builder.AddAttribute(24, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ext));
            // Same binding pattern as the CallId box, but targeting ext.
            __builder.AddAttribute(25, "TextChanged", (Action<string>)(__value => ext = __value));
            __builder.AddAttribute(26, "TextExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => ext));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n        ");
            __builder.AddMarkupContent(28, "<td>&nbsp;</td>\r\n        ");
            __builder.OpenElement(29, "td");
            __builder.OpenElement(30, "button");
            __builder.AddAttribute(31, "class", "btn btn-primary");
            // EventCallback.Factory.Create with this as the receiver makes Blazor re-render the
            // component after PerformDropCall returns. That is how a new showLicenseError value
            // turns into a visible popup.
            __builder.AddAttribute(32, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PerformDropCall));
            __builder.AddContent(33, "call");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\r\n    ");
            __builder.CloseElement();
            __builder.AddMarkupContent(35, "\r\n");
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n\r\n<br>\r\n");
            __builder.AddMarkupContent(37, "<h5>Notes:</h5>\r\n");
            __builder.AddMarkupContent(38, "<p>\r\n    To use this API, the fillowing requirements must be met:<br>\r\n    <ul>\r\n        <li>The 3CX extension(s) must be registered and available</li>\r\n        <li>Because the call is being initiated by the 3CX call control API (DropCall) at least one outbound rule must permit calls from a non-extension</li>\r\n        <li>The Relay must be registered</li>\r\n    </ul>\r\n</p>\r\n\r\n");
            // Example: with a bad key, clicking "call" sets the flag, and the next render inserts
            // frames 39 to 59. Frames 60 and 61 keep their numbers, so the diff only adds the
            // popup.
            if (showLicenseError)
            {
                __builder.AddContent(39, "    ");
                __builder.OpenComponent<DxPopup>(40);
                // HeaderTemplate is a RenderFragment that runs with its own builder, __builder2.
                // Its sequence numbers continue on from the outer ones and stay fixed.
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
                    // Clearing the flag here, followed by the re-render, removes the popup frames.
                    // Only this link closes the popup.
                    __builder2.AddAttribute(53, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (args) => showLicenseError = false));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(54, "\r\n            ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(55, "\r\n        ");
                }
                ));
                // ChildContent holds the popup body and is rebuilt each time the popup is
                // rendered.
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
            // This style gives the popup header a red background. The header div uses the
            // modal-header class.
            __builder.AddMarkupContent(61, "<style>\r\n    .modal-header {\r\n        background-color: red;\r\n        padding: 5px 0 5px 10px;\r\n        border: 0;\r\n    }\r\n</style>");
        }
    }
}
