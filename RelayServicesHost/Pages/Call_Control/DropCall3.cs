/*
 * Shows the reference page for the DropCall3 API at /Docs/DropCall3. This API takes an
 * ActiveConnection object instead of text fields. The "Try it" section contains only an empty
 * table, so the page has no input controls. PerformMakeCall follows the same license gate as the
 * other call-control pages: it raises the popup on a bad key and otherwise passes the ac field to
 * the injected service. The popup appears only while showLicenseError is true, and its close link
 * clears the flag again.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;

using DevExpress.Blazor;

using TCX.Configuration;


namespace RelayServicesHost.Pages.Call_Control
{
    [Route("/Docs/DropCall3")]
    public class DropCall3 : ComponentBase
    {
        /// <summary>
        /// Injected by the Blazor container. It provides DropCall3.
        /// </summary>
        [Inject]
        IApiMethods _apiMethods { get; set; }
        /// <summary>
        /// Its BadLicenseKey is checked before any API call.
        /// </summary>
        [Inject]
        ILicensing _licensing { get; set; }

        /// <summary>
        /// ActiveConnection is a reference type with no initializer, so its value starts as null.
        /// It is passed to DropCall3 exactly as it stands.
        /// </summary>
        ActiveConnection ac;
        /// <summary>
        /// When true, the DxPopup is included in the render tree.
        /// </summary>
        bool showLicenseError = false;

        /// <summary>
        /// Checks the license and then either flags the popup or calls DropCall3 with ac. It
        /// returns nothing.
        /// </summary>
        void PerformMakeCall()
        {
            if (_licensing.BadLicenseKey)
                showLicenseError = true;
            else
                _apiMethods.DropCall3(ac);
        }
        /// <summary>
        /// Builds the page with fixed sequence numbers 0 to 27. Because it has no bound inputs, the
        /// popup is the only part that changes between renders.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3><b>API:</b>DropCall3</h3>\r\n\r\n");
            __builder.AddMarkupContent(1, "<table style=\"width:100%\">\r\n    <tr>\r\n        <td colspan=\"2\"><h5>Description</h5></td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td colspan=\"2\">\r\n            Initiate a call drop between a 3CX extension and another extension or outside number\r\n        </td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td>\r\n            <br>\r\n            <h5>REST / RPC</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax:</td>\r\n        <td>DropCall3/json</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>http://localhost:8800/api/DropCall3/{'ac' }</td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Status Codes</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>200 OK</td>\r\n        <td>\r\n            Successful Request\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>403 Forbidden</td>\r\n        <td>\r\n            Relay is not licensed for this API.  Be sure the Relay is registered.<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>.Net Client</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax</td>\r\n        <td>DropCall3(TCX.Configuration.ActiveConnection ac)</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>\r\n            client.DropCall3(TCX.Configuration.ActiveConnection ac);<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Parameters</h5>\r\n        </td>\r\n    </tr>\r\n\r\n</table>\r\n\r\n    <br>\r\n    ");
            __builder.AddMarkupContent(2, "<h3 style=\"color:dodgerblue\">Try it</h3>\r\n\r\n    ");
            // The table is empty, so there is nothing for the user to type.
            __builder.AddMarkupContent(3, "<table>\r\n    </table>\r\n\r\n    <br>\r\n    ");
            __builder.AddMarkupContent(4, "<h5>Notes:</h5>\r\n    ");
            __builder.AddMarkupContent(5, "<p>\r\n        To use this API, the fillowing requirements must be met:<br>\r\n        <ul>\r\n            <li>The 3CX extension(s) must be registered and available</li>\r\n            <li>Because the call is being initiated by the 3CX call control API (DropCall3) at least one outbound rule must permit calls from a non-extension</li>\r\n            <li>The Relay must be registered</li>\r\n        </ul>\r\n    </p>\r\n\r\n");
            // When the flag is true, frames 6 to 25 are inserted. The style frames 26 and 27 keep
            // their numbers, so the diff adds or removes only the popup.
            if (showLicenseError)
            {
                __builder.OpenComponent<DxPopup>(6);
                // The header fragment runs with its own builder and continues the numbering from 8
                // to 21.
                __builder.AddAttribute(7, "HeaderTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.AddMarkupContent(8, "\r\n        ");
                    __builder2.AddMarkupContent(9, "<div class=\"modal-header\">\r\n            <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n            <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n        </div>\r\n        ");
                    __builder2.OpenElement(10, "div");
                    __builder2.AddAttribute(11, "class", "closer");
                    __builder2.AddMarkupContent(12, "\r\n            ");
                    __builder2.OpenElement(13, "a");
                    __builder2.AddAttribute(14, "class", "close-button oi oi-x text-white");
                    __builder2.AddAttribute(15, "href", "javascript:;");
                    __builder2.AddAttribute(16, "aria-hidden", "true");
                    __builder2.AddAttribute(17, "role", "button");
                    __builder2.AddAttribute(18, "aria-label", "Close popup");
                    // Clicking the close link sets the flag to false. The following re-render
                    // removes the popup.
                    __builder2.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (args) => showLicenseError = false));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(20, "\r\n        ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(21, "\r\n    ");
                }
                ));
                // A fixed body message is shown for the license error.
                __builder.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.AddMarkupContent(23, "\r\n        ");
                    __builder2.AddMarkupContent(24, "<p>\r\n            Relay is not registered.\r\n        </p>\r\n    ");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(25, "\r\n");
            }
            __builder.AddMarkupContent(26, "\r\n    ");
            // Gives the modal-header class in the popup header its red background.
            __builder.AddMarkupContent(27, "<style>\r\n        .modal-header {\r\n            background-color: red;\r\n            padding: 5px 0 5px 10px;\r\n            border: 0;\r\n        }\r\n    </style>");
        }
    }
}
