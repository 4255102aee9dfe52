/*
 * Renders a help page for looking up one agent's active connection, followed by a form that calls
 * the same lookup through the injected API service. BuildRenderTree writes static help markup,
 * then three text boxes bound to callId, agentExtension and statusText, a Get Data button, and a
 * span for the result. While showLicenseError is set, it also writes a license popup. A click runs
 * PerformGetAgentActiveConnection, which either raises the popup flag or parses the inputs, calls
 * the service and stores formatted JSON or an encoded error in jsonResult. Blazor re-renders after
 * the handler, so the span and popup show whatever state the click left.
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
    /// Served at /Docs/GetAgentActiveConnection with no route parameters, so all input comes from
    /// the text boxes.
    /// </summary>
    [Route("/Docs/GetAgentActiveConnection")]
    public class GetAgentActiveConnection : ComponentBase
    {
        #region Instances

        /// <summary>
        /// Provides the lookup call and the JSON-to-HTML formatting used for display; Blazor sets
        /// it before the component first renders.
        /// </summary>
        [Inject] 
        private IApiMethods _apiMethods { get; set; }

        /// <summary>
        /// Only BadLicenseKey is read, once per click, to choose between calling the service and
        /// showing the popup.
        /// </summary>
        [Inject] 
        private ILicensing _licensing { get; set; }

        #endregion Instances

        #region Private Properties

        /// <summary>
        /// Raw text from the CallId box; it is converted to int only at click time, so non-numeric
        /// text is kept here until then and fails there.
        /// </summary>
        private string callId = string.Empty;
        /// <summary>
        /// Text from the FilterStatus box, parsed into the connection status enum on every click.
        /// </summary>
        private string statusText = string.Empty;
        /// <summary>
        /// Passed to the service exactly as typed, with no conversion or trimming.
        /// </summary>
        private string agentExtension = string.Empty;
        /// <summary>
        /// Set when a click meets a bad license key and cleared only by the popup's close link; the
        /// popup exists in the render tree only while this is true.
        /// </summary>
        private bool showLicenseError = false;
        /// <summary>
        /// Holds the first connection from the latest successful call, or null when the service
        /// returned none; the shown code reads it only to serialize it within the same click.
        /// </summary>
        private RelayServices.Data.TcxClones.ActiveConnection ac;
        /// <summary>
        /// Inserted into the result span as raw markup, so it must already be HTML: formatted JSON
        /// on success or an HTML-encoded message on failure.
        /// </summary>
        private string jsonResult = string.Empty;

        #endregion Private Properties

        #region Rendering

        /// <summary>
        /// Blazor uses the fixed sequence numbers to match nodes between renders. Each call site
        /// must keep its number, and the numbers should ascend through the method, including inside
        /// the if block. When adding nodes, give them new numbers rather than renumbering existing
        /// ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3><b>API:</b>GetAgentActiveConnection</h3>\r\n\r\n");
            // The help table is one static markup block that reads no component state, so edits
            // here cannot affect the form below.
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
                "        <td>GetAgentActiveConnection/json</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>http://localhost:8800/api/GetAgentActiveConnection/{ 'callerId': '15550100100', 'agentExtension': '5550100100'}</td>\r\n" +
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
                "        <td>GetAgentActiveConnection(string callerId, string agentExtension)</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>\r\n" +
                "            client.GetAgentActiveConnection(15550100100, 5550100100);<br>\r\n" +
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
                "            callerId<br>\r\n" +
                "            Example: 15550100100\r\n" +
                "            Description:  3CX extension number or outbount phone number\r\n" +
                "        </td>\r\n" +
                "\r\n" +
                "    </tr>\r\n" +
                "\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Required</td>\r\n" +
                "        <td>\r\n" +
                "            agentExtension<br>\r\n" +
                "            Example: 5550100200\r\n" +
                "            Description:  3CX extension number or outbount phone number\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Required</td>\r\n" +
                "        <td>\r\n" +
                "            connectionState<br>\r\n" +
                "            Example: Connected\r\n" +
                "            Description:  status of extension\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "\r\n" +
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

            // The form is built element by element, unlike the help text, because its cells hold
            // components and a click handler that a markup string cannot carry.
            builder.OpenElement(3, "table");
            builder.AddMarkupContent(4, "\r\n    ");
            builder.OpenElement(5, "tr");
            builder.AddMarkupContent(6, "\r\n        ");
            builder.AddMarkupContent(7, "<td>CallId:</td>\r\n        ");
            builder.AddMarkupContent(8, "<td>&nbsp;</td>\r\n        ");

            builder.OpenElement(9, "td");
            // Binding is done by hand. Text feeds the field's current value in, TextChanged writes
            // each edit back, and TextExpression names the field for the component's binding
            // support. Without TextChanged, typed text would be lost on the next render.
            builder.OpenComponent<DxTextBox>(10);
            builder.AddAttribute(11, "id", "tbCallId_num");
            builder.AddAttribute(12, "style", "width:75px;");
            builder.AddAttribute(13, "Text", callId);
            builder.AddAttribute(14, "TextChanged", new Action<string>(value => callId = value));
            builder.AddAttribute(15, "TextExpression", (Expression<Func<string>>)(() => callId));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(16, "\r\n        ");
            builder.AddMarkupContent(17, "<td>&nbsp;&nbsp;</td>\r\n        ");
            builder.AddMarkupContent(18, "<td>AgentExtension:</td>\r\n        ");
            builder.AddMarkupContent(19, "<td>&nbsp;</td>\r\n        ");

            builder.OpenElement(20, "td");
            // Same binding pattern as the CallId box, over agentExtension.
            builder.OpenComponent<DxTextBox>(21);
            builder.AddAttribute(22, "id", "tbAgentExtension_num");
            builder.AddAttribute(23, "style", "width:150px;");
            builder.AddAttribute(24, "Text", agentExtension);
            builder.AddAttribute(25, "TextChanged", new Action<string>(value => agentExtension = value));
            builder.AddAttribute(26, "TextExpression", (Expression<Func<string>>)(() => agentExtension));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(27, "\r\n        ");
            builder.AddMarkupContent(28, "<td>&nbsp;</td>\r\n        ");
            builder.AddMarkupContent(29, "<td>FilterStatus</td>\r\n        ");
            builder.AddMarkupContent(30, "<td>&nbsp;</td>\r\n        ");

            builder.OpenElement(31, "td");
            // The handler parses this box's text as an enum member name such as Connected or as a
            // number such as 3.
            builder.OpenComponent<DxTextBox>(32);
            builder.AddAttribute(33, "id", "tbFilter_num");
            builder.AddAttribute(34, "style", "width:75px;");
            builder.AddAttribute(35, "Text", statusText);
            builder.AddAttribute(36, "TextChanged", new Action<string>(value => statusText = value));
            builder.AddAttribute(37, "TextExpression", (Expression<Func<string>>)(() => statusText));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(38, "\r\n        ");
            builder.AddMarkupContent(39, "<td>&nbsp;&nbsp;</td>\r\n        ");

            builder.OpenElement(40, "td");
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "class", "btn btn-primary");
            // The callback is created with this component as receiver, so Blazor re-renders the
            // page after the handler returns and the new jsonResult or popup appears.
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PerformGetAgentActiveConnection));
            builder.AddContent(44, "Get Data");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(45, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n");
            builder.CloseElement();

            builder.AddMarkupContent(47, "\r\n<br>\r\n");
            builder.OpenElement(48, "span");
            // MarkupString makes Blazor insert jsonResult as HTML instead of escaping it; the
            // empty initial value renders nothing.
            builder.AddContent(49, new MarkupString(jsonResult));
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n<br>\r\n");
            builder.AddMarkupContent(51, "<h5>Notes:</h5>\r\n");
            builder.AddMarkupContent(52,
                "<p>\r\n" +
                "    To use this API, the fillowing requirements must be met:<br>\r\n" +
                "    <ul>\r\n" +
                "        <li>The 3CX extension(s) must be registered and available</li>\r\n" +
                "        <li>Because the call is being initiated by the 3CX call control API (GetAgentActiveConnection) at least one outbound rule must permit calls from a non-extension</li>\r\n" +
                "        <li>The Relay must be registered</li>\r\n" +
                "    </ul>\r\n" +
                "</p>\r\n" +
                "\r\n");

            // The popup is added to the tree only while the flag is set, so clearing the flag
            // removes it on the next render rather than hiding it.
            if (showLicenseError)
            {
                builder.AddContent(53, "    ");
                builder.OpenComponent<DxPopup>(54);
                builder.AddAttribute(55, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(56, "\r\n            ");
                    header.AddMarkupContent(57,
                        "<div class=\"modal-header\">\r\n" +
                        "                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n" +
                        "                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n" +
                        "            </div>\r\n            ");
                    header.OpenElement(58, "div");
                    header.AddAttribute(59, "class", "closer");
                    header.AddMarkupContent(60, "\r\n                ");
                    header.OpenElement(61, "a");
                    header.AddAttribute(62, "class", "close-button oi oi-x text-white");
                    header.AddAttribute(63, "href", "javascript:;");
                    header.AddAttribute(64, "aria-hidden", "true");
                    header.AddAttribute(65, "role", "button");
                    header.AddAttribute(66, "aria-label", "Close popup");
                    // Setting the flag false here, with this component as receiver, triggers a
                    // re-render that drops the popup.
                    header.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showLicenseError = false));
                    header.CloseElement();
                    header.AddMarkupContent(68, "\r\n            ");
                    header.CloseElement();
                    header.AddMarkupContent(69, "\r\n        ");
                }));
                builder.AddAttribute(70, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(71, "\r\n            ");
                    content.AddMarkupContent(72, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(73, "\r\n");
            }

            builder.AddMarkupContent(74, "\r\n");
            // The popup header style is emitted on every render, even when no popup is shown.
            builder.AddMarkupContent(75,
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
        /// Handles the Get Data click. A bad license key only raises the popup flag and leaves the
        /// previous jsonResult on screen. Otherwise it parses the status, converts the call id, and
        /// calls the service with a fixed last argument of 3. Any exception from parsing,
        /// conversion, the service or formatting goes to the catch and replaces the result.
        /// </summary>
        private void PerformGetAgentActiveConnection()
        {
            if (_licensing.BadLicenseKey)
                showLicenseError = true;
            else
            {
                try
                {
                    // Enum.Parse accepts a case-sensitive member name or a number. Empty or unknown
                    // text throws, and the catch below shows why. A number with no named member, e.g. "9",
                    // parses without error.
                    TCX.Configuration.ConnectionStatus tcxStatus = (TCX.Configuration.ConnectionStatus)Enum.Parse(typeof(TCX.Configuration.ConnectionStatus), statusText);
                    // Convert.ToInt32 throws on empty or non-numeric text such as "12a", and on
                    // values beyond int range such as 3000000000, so only ids up to 2147483647
                    // reach the service. Only the first returned connection is kept; with no
                    // match, FirstOrDefault yields null.
                    ac = _apiMethods.GetAgentActiveConnection(Convert.ToInt32(callId), agentExtension, tcxStatus, 3).FirstOrDefault();
                    // JsonConvert.SerializeObject turns a null ac into the text null, so an empty
                    // lookup still displays output instead of throwing.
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
