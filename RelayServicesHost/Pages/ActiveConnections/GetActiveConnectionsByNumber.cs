/*
 * Renders a reference page for looking up active connections by number, plus a small form that
 * runs the lookup live. BuildRenderTree writes fixed HTML describing the call, then two text boxes
 * bound to extNumber and statusText and a Get Data button. A click runs
 * PerformGetActiveConnectionsByNumber, which checks licensing, turns the status text into a
 * ConnectionStatus, queries _apiMethods and stores the formatted JSON in jsonResult. The next
 * render shows that value as raw markup. On a bad key the handler sets showLicenseError instead,
 * the render adds a popup, and the popup's close link clears the flag again.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TCX.Configuration;

namespace RelayServicesHost.Pages.ActiveConnections
{
    /// <summary>
    /// Blazor maps this path to the component; all of its UI comes from the BuildRenderTree
    /// override below, so every element and attribute change is made there in C#.
    /// </summary>
    [Route("/Docs/GetActiveConnectionsByNumber")]
    public class GetActiveConnectionsByNumber : ComponentBase
    {
        /// <summary>
        /// Supplied by dependency injection before the component runs; _apiMethods performs the
        /// lookup and the JSON formatting.
        /// </summary>
        [Inject] private IApiMethods _apiMethods { get; set; }
        /// <summary>
        /// Read on every click to decide whether the lookup may run at all.
        /// </summary>
        [Inject] private ILicensing _licensing { get; set; }
        /// <summary>
        /// Current text of the ExtNumber box, updated by its TextChanged callback and passed
        /// unchanged as the number to look up; empty until the user types.
        /// </summary>
        private string extNumber = string.Empty;
        /// <summary>
        /// Raw text of the FilterStatus box; it becomes a ConnectionStatus only when the button is
        /// clicked, so invalid text causes no error until then.
        /// </summary>
        private string statusText = string.Empty;
        /// <summary>
        /// When true, the render adds the license-error popup; the click handler sets it on a bad
        /// key and the popup's close link clears it.
        /// </summary>
        private bool showLicenseError = false;
        /// <summary>
        /// First connection from the last successful lookup, or null when the lookup returned
        /// nothing; it is kept only so it can be serialized into jsonResult.
        /// </summary>
        private RelayServices.Data.TcxClones.ActiveConnection ac;
        /// <summary>
        /// HTML shown under the form: formatted JSON after a lookup, or the encoded exception
        /// message after a failure. It is emitted as raw markup, so anything assigned here must
        /// already be HTML.
        /// </summary>
        private string jsonResult = string.Empty;

        /// <summary>
        /// The integer on each builder call is a sequence number that Blazor uses to match frames
        /// between renders. The numbers must be constants that increase in source order, and each
        /// Open call must be closed in nesting order, so a new frame needs its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3><b>API:</b>GetActiveConnectionsByNumber</h3>\r\n\r\n");
            // The whole reference table is a single markup frame, so its text can change without
            // touching any sequence numbers.
            builder.AddMarkupContent(1,
                "<table style=\"width:100%\">\r\n" +
                "    <tr>\r\n" +
                "        <td colspan=\"2\"><h5>Description</h5></td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td colspan=\"2\">\r\n" +
                "            Initiate to get a active connection call between a 3CX extension and another extension or outside number\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "\r\n" +
                "    <tr>\r\n" +
                "        <td>\r\n" +
                "            <br>\r\n" +
                "            <h5>REST / RPC</h5>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Syntax:</td>\r\n" +
                "        <td>GetActiveConnectionsByNumber/json</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>http://localhost:8800/api/GetActiveConnectionsByNumber/{ 'extNumber': '15550100199', 'filterByStatus:' '2', 'cloneDepth': '3'}</td>\r\n" +
                "    </tr>\r\n" +
                "\r\n" +
                "    <tr>\r\n" +
                "        <td colspan=\"2\">\r\n" +
                "            <br>\r\n" +
                "            <h5>Status Codes</h5>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>200 OK</td>\r\n" +
                "        <td>\r\n" +
                "            Successful Request\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>403 Forbidden</td>\r\n" +
                "        <td>\r\n" +
                "            Relay is not licensed for this API.  Be sure the Relay is registered.<br>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr>\r\n" +
                "        <td colspan=\"2\">\r\n" +
                "            <br>\r\n" +
                "            <h5>.Net Client</h5>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Syntax</td>\r\n" +
                "        <td>GetActiveConnectionsByNumber(string extNumber, ConnectionStatus filterByStatus, int cloneDepth)</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>\r\n" +
                "            client.GetActiveConnectionsByNumber(100, 2, 3);<br>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr>\r\n" +
                "        <td colspan=\"2\">\r\n" +
                "            <br>\r\n" +
                "            <h5>Parameters</h5>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Required</td>\r\n" +
                "        <td>\r\n" +
                "            extNumber<br>\r\n" +
                "            Example: 100\r\n" +
                "            Description:  3CX extension number or outbount phone number\r\n" +
                "        </td>\r\n" +
                "\r\n" +
                "    </tr>\r\n" +
                "    <tr>\r\n" +
                "        <td>\r\n" +
                "            filterByStatus<br>\r\n" +
                "            <br>\r\n" +
                "            Undefined = 0,\r\n" +
                "            <br>\r\n" +
                "            Dialing = 1,\r\n" +
                "            <br>\r\n" +
                "            Ringing = 2,\r\n" +
                "            <br>\r\n" +
                "            Connected = 3,\r\n" +
                "            <br>\r\n" +
                "            Hold = 4,\r\n" +
                "            <br>\r\n" +
                "            Held = 5\r\n" +
                "            <br>\r\n" +
                "            Example: Connected =3\r\n" +
                "            Description: Connection status of the extesion\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Required</td>\r\n" +
                "        <td>\r\n" +
                "            cloneDepth<br>\r\n" +
                "            Example: 3\r\n" +
                "            Description:  clone depth of the extension.\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "</table>\r\n" +
                "\r\n" +
                "<br>\r\n");
            builder.AddMarkupContent(2, "<h3 style=\"color:dodgerblue\">Try it</h3>\r\n\r\n");

            // The Try it form is a one-row table: the ExtNumber box, the FilterStatus box, then
            // the Get Data button.
            builder.OpenElement(3, "table");
            builder.AddMarkupContent(4, "\r\n    ");
            builder.OpenElement(5, "tr");
            builder.AddMarkupContent(6, "\r\n        ");
            builder.AddMarkupContent(7, "<td>ExtNumber:</td>\r\n        ");
            builder.AddMarkupContent(8, "<td>&nbsp;</td>\r\n        ");
            builder.OpenElement(9, "td");
            // Text feeds the current value in, TextChanged writes each edit back to extNumber, and
            // TextExpression names the bound field; all three must refer to the same field or the
            // box and the field drift apart.
            builder.OpenComponent<DxTextBox>(10);
            builder.AddAttribute(11, "id", "tbExt_num");
            builder.AddAttribute(12, "style", "width:75px;");
            builder.AddAttribute(13, "Text", extNumber);
            builder.AddAttribute(14, "TextChanged", new Action<string>(value => extNumber = value));
            builder.AddAttribute(15, "TextExpression", (Expression<Func<string>>)(() => extNumber));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n        ");
            builder.AddMarkupContent(17, "<td>&nbsp;&nbsp;</td>\r\n        ");
            builder.AddMarkupContent(18, "<td>FilterStatus</td>\r\n        ");
            builder.OpenElement(19, "td");
            // Same two-way binding pattern as the ExtNumber box, but bound to statusText.
            builder.OpenComponent<DxTextBox>(20);
            builder.AddAttribute(21, "id", "tbFilter_num");
            builder.AddAttribute(22, "style", "width:75px;");
            builder.AddAttribute(23, "Text", statusText);
            builder.AddAttribute(24, "TextChanged", new Action<string>(value => statusText = value));
            builder.AddAttribute(25, "TextExpression", (Expression<Func<string>>)(() => statusText));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n        ");
            builder.AddMarkupContent(27, "<td>&nbsp;&nbsp;</td>\r\n        ");
            builder.AddMarkupContent(28, "<td>&nbsp;</td>\r\n      \r\n        ");
            builder.OpenElement(29, "td");
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "class", "btn btn-primary");
            // Creating the callback with this as receiver makes Blazor re-render this component
            // after the handler returns, which is how a new jsonResult or the license popup
            // appears.
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PerformGetActiveConnectionsByNumber));
            builder.AddContent(33, "Get Data");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n");
            builder.CloseElement();

            builder.AddMarkupContent(36, "\r\n<br>\r\n");
            builder.OpenElement(37, "span");
            // The MarkupString cast inserts the HTML from FormatJsonForHtmlDisplay as markup
            // instead of escaped text; it is empty on the first render, so nothing shows until a
            // click.
            builder.AddContent(38, (MarkupString)jsonResult);
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n<br>\r\n");
            builder.AddMarkupContent(40, "<h5>Notes:</h5>\r\n");
            builder.AddMarkupContent(41,
                "<p>\r\n" +
                "    To use this API, the fillowing requirements must be met:<br>\r\n" +
                "    <ul>\r\n" +
                "        <li>The 3CX extension(s) must be registered and available</li>\r\n" +
                "        <li>Because the call is being initiated by the 3CX call control API (GetActiveConnectionsByNumber) at least one outbound rule must permit calls from a non-extension</li>\r\n" +
                "        <li>The Relay must be registered</li>\r\n" +
                "    </ul>\r\n" +
                "</p>\r\n\r\n");

            // The popup exists in the render tree only while showLicenseError is true, so clearing
            // the flag and re-rendering removes it.
            if (showLicenseError)
            {
                builder.AddContent(42, "    ");
                builder.OpenComponent<DxPopup>(43);
                // HeaderTemplate and ChildContent are RenderFragments: the lambdas run later with
                // their own builder when DxPopup renders them.
                builder.AddAttribute(44, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(45, "\r\n            ");
                    header.AddMarkupContent(46,
                        "<div class=\"modal-header\">\r\n" +
                        "                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n" +
                        "                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n" +
                        "            </div>\r\n            ");
                    header.OpenElement(47, "div");
                    header.AddAttribute(48, "class", "closer");
                    header.AddMarkupContent(49, "\r\n                ");
                    header.OpenElement(50, "a");
                    header.AddAttribute(51, "class", "close-button oi oi-x text-white");
                    // Following this href does nothing, so a click only runs the onclick callback,
                    // which clears showLicenseError and re-renders without the popup.
                    header.AddAttribute(52, "href", "javascript:;");
                    header.AddAttribute(53, "aria-hidden", "true");
                    header.AddAttribute(54, "role", "button");
                    header.AddAttribute(55, "aria-label", "Close popup");
                    header.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showLicenseError = false));
                    header.CloseElement();
                    header.AddMarkupContent(57, "\r\n            ");
                    header.CloseElement();
                    header.AddMarkupContent(58, "\r\n        ");
                }));
                builder.AddAttribute(59, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(60, "\r\n            ");
                    content.AddMarkupContent(61, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(62, "\r\n");
            }

            builder.AddMarkupContent(63, "\r\n");
            // Styles the .modal-header class used in the popup header as a red bar; it is emitted
            // on every render, whether or not the popup is shown.
            builder.AddMarkupContent(64,
                "<style>\r\n" +
                "    .modal-header {\r\n" +
                "        background-color: red;\r\n" +
                "        padding: 5px 0 5px 10px;\r\n" +
                "        border: 0;\r\n" +
                "    }\r\n" +
                "</style>");
        }

        /// <summary>
        /// Click handler for Get Data. It stops at the license check when the key is bad. Otherwise
        /// it parses the status, runs the lookup for extNumber and replaces jsonResult with the
        /// formatted first result or the error message. For example, typing 100 and 3 leads to
        /// GetActiveConnectionsByNumber("100", (ConnectionStatus)3, 1).
        /// </summary>
        private void PerformGetActiveConnectionsByNumber()
        {
            // With a bad key no lookup is made and jsonResult keeps whatever it showed before;
            // only the popup appears.
            if (_licensing.BadLicenseKey) showLicenseError = true;
            else
            {
                try
                {
                    // Enum.Parse accepts either a member name ("Connected") or its numeric text ("3"),
                    // and matching is case-sensitive. Empty or unknown text throws, and the catch below
                    // shows the message. A number outside the defined members still parses as an
                    // unnamed value.
                    ConnectionStatus connectionStatus = (ConnectionStatus)Enum.Parse(typeof(ConnectionStatus), statusText);
                    // The clone depth is fixed at 1 here. Only the first connection is kept, and
                    // an empty sequence gives null.
                    ac = _apiMethods.GetActiveConnectionsByNumber(extNumber, connectionStatus,1).FirstOrDefault();

                    // JsonConvert.SerializeObject(null) returns the text null, so an empty result
                    // is shown as null instead of throwing.
                    jsonResult = _apiMethods.FormatJsonForHtmlDisplay(Newtonsoft.Json.JsonConvert.SerializeObject(ac));
                }
                catch (Exception ex)
                {
                    // Bad input, such as an empty or unknown status, is shown in place of a result.
                    jsonResult = System.Net.WebUtility.HtmlEncode(ex.Message);
                }
            }
        }
    }
}
