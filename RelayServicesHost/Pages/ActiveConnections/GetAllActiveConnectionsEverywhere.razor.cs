/*
 * Renders a help page for listing active connections by status, followed by a one-field form that
 * calls the same service. The FilterStatus box writes statusText, and the Get Data button runs
 * PerformGetAllActiveConnectionsEverywhere. That handler stores either formatted JSON of the first
 * returned connection or an encoded error message in jsonResult, which the page renders as raw
 * HTML. If the license key is bad, it sets showLicenseError instead, which adds a popup whose
 * close link clears the flag.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace RelayServicesHost.Pages.ActiveConnections
{
    /// <summary>
    /// Served at /Docs/GetAllActiveConnectionsEverywhere with no route parameters; the status
    /// filter is the only input.
    /// </summary>
    [Route("/Docs/GetAllActiveConnectionsEverywhere")]
    public class GetAllActiveConnectionsEverywhere : ComponentBase
    {

        #region Instances

        /// <summary>
        /// Provides the listing call and the JSON-to-HTML formatting; Blazor sets it before the
        /// component first renders.
        /// </summary>
        [Inject]
        private IApiMethods _apiMethods { get; set; }

        /// <summary>
        /// Only BadLicenseKey is read, once per click, to decide whether the service is called at
        /// all.
        /// </summary>
        [Inject]
        private ILicensing _licensing { get; set; }

        #endregion Instances

        #region Private Properties

        /// <summary>
        /// Holds the status filter as typed; it is parsed into the enum only when the button is
        /// clicked, so invalid text stays here unchanged until then.
        /// </summary>
        private string statusText = string.Empty;
        /// <summary>
        /// True only between a click that meets a bad license key and a click on the popup's close
        /// link.
        /// </summary>
        private bool showLicenseError = false;
        /// <summary>
        /// Holds the first connection from the latest successful call, or null when none matched.
        /// </summary>
        private RelayServices.Data.TcxClones.ActiveConnection ac;
        /// <summary>
        /// Rendered as raw HTML in the result span, so only formatted JSON or encoded text should
        /// be stored here.
        /// </summary>
        private string jsonResult = string.Empty;

        #endregion Private Properties

        #region Rendering

        /// <summary>
        /// Blazor uses the sequence numbers to diff renders. Each call site keeps its own fixed
        /// number, and the numbers ascend through the method, the popup branch included. New nodes
        /// take fresh numbers rather than renumbering old ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3><b>API:</b>GetAllActiveConnectionsEverywhere</h3>\r\n\r\n");
            // The status names and numbers in this block are static text, not read from the enum,
            // so changing the enum does not change what this page lists.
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
                "        <td>GetAllActiveConnectionsEverywhere/json</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>http://localhost:8800/api/GetAllActiveConnectionsEverywhere/{'filterByStatus': '2' , 'cloneDepth': '3' }</td>\r\n" +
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
                "        <td>GetAllActiveConnectionsEverywhere(ConnectionStatus filterByStatus, int cloneDepth)</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>\r\n" +
                "            client.GetAllActiveConnectionsEverywhere(3);<br>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr>\r\n" +
                "        <td colspan=\"2\">\r\n" +
                "            <br>\r\n" +
                "            <h5>Parameters</h5>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "\r\n" +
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
                "\r\n" +
                "\r\n" +
                "</table>\r\n" +
                "\r\n" +
                "<br>\r\n");
            builder.AddMarkupContent(2, "<h3 style=\"color:dodgerblue\">Try it</h3>\r\n\r\n");

            // The form is built node by node because its cell holds a component and a click
            // handler, which a markup string cannot carry.
            builder.OpenElement(3, "table");
            builder.AddMarkupContent(4, "\r\n    ");
            builder.OpenElement(5, "tr");
            builder.AddMarkupContent(6, "\r\n      \r\n        ");
            builder.AddMarkupContent(7, "<td>FilterStatus</td>\r\n        ");

            // The box writes into statusText through TextChanged and reads it back as Text, so the
            // typed filter persists across re-renders. TextExpression points at the same field,
            // per Blazor's binding convention.
            builder.OpenElement(8, "td");
            builder.OpenComponent<DxTextBox>(9);
            builder.AddAttribute(10, "id", "tbFilter_num");
            builder.AddAttribute(11, "style", "width:75px;");
            builder.AddAttribute(12, "Text", statusText);
            builder.AddAttribute(13, "TextChanged", new Action<string>(value => statusText = value));
            builder.AddAttribute(14, "TextExpression", (Expression<Func<string>>)(() => statusText));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(15, "\r\n        ");
            builder.AddMarkupContent(16, "<td>&nbsp;&nbsp;</td>\r\n        ");
            builder.AddMarkupContent(17, "<td>&nbsp;</td>\r\n\r\n        ");

            builder.OpenElement(18, "td");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "btn btn-primary");
            // Created with this component as receiver, so Blazor re-renders after the handler and
            // the new result or popup appears.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PerformGetAllActiveConnectionsEverywhere));
            builder.AddContent(22, "Get Data");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(23, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n");
            builder.CloseElement();

            builder.AddMarkupContent(25, "\r\n<br>\r\n\r\n");
            builder.OpenElement(26, "span");
            // MarkupString inserts jsonResult unescaped; before the first click it is empty and
            // renders nothing.
            builder.AddContent(27, new MarkupString(jsonResult));
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n<br>\r\n");
            builder.AddMarkupContent(29, "<h5>Notes:</h5>\r\n");
            builder.AddMarkupContent(30,
                "<p>\r\n" +
                "    To use this API, the fillowing requirements must be met:<br>\r\n" +
                "    <ul>\r\n" +
                "        <li>The 3CX extension(s) must be registered and available</li>\r\n" +
                "        <li>Because the call is being initiated by the 3CX call control API (GetAllActiveConnectionsEverywhere) at least one outbound rule must permit calls from a non-extension</li>\r\n" +
                "        <li>The Relay must be registered</li>\r\n" +
                "    </ul>\r\n" +
                "</p>\r\n" +
                "\r\n");

            // The popup is part of the tree only while the flag is set, so clearing the flag
            // removes it entirely on the next render.
            if (showLicenseError)
            {
                builder.AddContent(31, "    ");
                builder.OpenComponent<DxPopup>(32);
                builder.AddAttribute(33, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(34, "\r\n            ");
                    header.AddMarkupContent(35,
                        "<div class=\"modal-header\">\r\n" +
                        "                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n" +
                        "                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n" +
                        "            </div>\r\n            ");
                    header.OpenElement(36, "div");
                    header.AddAttribute(37, "class", "closer");
                    header.AddMarkupContent(38, "\r\n                ");
                    header.OpenElement(39, "a");
                    header.AddAttribute(40, "class", "close-button oi oi-x text-white");
                    header.AddAttribute(41, "href", "javascript:;");
                    header.AddAttribute(42, "aria-hidden", "true");
                    header.AddAttribute(43, "role", "button");
                    header.AddAttribute(44, "aria-label", "Close popup");
                    // The only place the shown code clears the flag; the re-render that follows
                    // drops the popup.
                    header.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showLicenseError = false));
                    header.CloseElement();
                    header.AddMarkupContent(46, "\r\n            ");
                    header.CloseElement();
                    header.AddMarkupContent(47, "\r\n        ");
                }));
                builder.AddAttribute(48, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(49, "\r\n            ");
                    content.AddMarkupContent(50, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(51, "\r\n");
            }

            builder.AddMarkupContent(52, "\r\n");
            // The popup header style is emitted on every render, whether or not a popup is
            // present.
            builder.AddMarkupContent(53,
                "<style>\r\n" +
                "    .modal-header {\r\n" +
                "        background-color: red;\r\n" +
                "        padding: 5px 0 5px 10px;\r\n" +
                "        border: 0;\r\n" +
                "    }\r\n" +
                "</style>");
        }

        #endregion Rendering

        #region Private Methods

        /// <summary>
        /// Handles the Get Data click. With a bad license key, it only raises the popup flag and
        /// leaves the previous result displayed. Otherwise it parses the filter, calls the service
        /// with a fixed second argument of 1, and formats the first connection for display. Any
        /// exception along the way is caught, and its message replaces the result.
        /// </summary>
        private void PerformGetAllActiveConnectionsEverywhere()
        {
            if (_licensing.BadLicenseKey)
                showLicenseError = true;
            else
            {
                try
                {
                    // Enum.Parse takes a case-sensitive name or a number. Empty or unknown text
                    // throws, and the catch below shows why. An unnamed number such as "9" still parses.
                    TCX.Configuration.ConnectionStatus tcxStatus = (TCX.Configuration.ConnectionStatus)Enum.Parse(typeof(TCX.Configuration.ConnectionStatus), statusText);
                    // Only the first connection of the returned sequence is kept; when nothing
                    // matches the filter, FirstOrDefault yields null.
                    ac = _apiMethods.GetAllActiveConnectionsEverywhere(tcxStatus, 1).FirstOrDefault();

                    // A null ac serializes to the text null, so an empty listing still shows
                    // output instead of throwing.
                    jsonResult = _apiMethods.FormatJsonForHtmlDisplay(JsonConvert.SerializeObject(ac));
                }
                catch (Exception ex)
                {
                    // Bad input, such as an empty or unknown status, is shown in place of a result.
                    jsonResult = System.Net.WebUtility.HtmlEncode(ex.Message);
                }
            }
        }

        #endregion Private Methods
    }
}
