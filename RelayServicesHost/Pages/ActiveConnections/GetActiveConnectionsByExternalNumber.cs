/*
 * Documentation page for GetActiveConnectionsByExternalNumber with a small test form underneath.
 * The user types a number into a DxTextBox bound to externalNumber and presses Get Data. The click
 * handler checks the injected licensing service and then either raises the license-error popup or
 * queries the API with the typed number, storing the first connection's formatted JSON in
 * jsonResult. The re-render that follows the button's event callback shows either outcome. The
 * popup stays in the render tree until its close link resets showLicenseError.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RelayServicesHost.Pages.ActiveConnections
{
    [Route("/Docs/GetActiveConnectionsByExternalNumber")]
    public class GetActiveConnectionsByExternalNumber : ComponentBase
    {
        /// <summary>
        /// Ends with the Try it heading, so the form table rendered right after this markup appears
        /// under it.
        /// </summary>
        private const string DocumentationMarkup = @"<h3><b>API:</b>GetActiveConnectionsByExternalNumber</h3>

<table style=""width:100%"">
    <tr>
        <td colspan=""2""><h5>Description</h5></td>
    </tr>
    <tr class=""doc"">
        <td colspan=""2"">
            Initiate to get a active connection call between a 3CX extension and another extension or outside number
        </td>
    </tr>

    <tr>
        <td>
            <br>
            <h5>REST / RPC</h5>
        </td>
    </tr>
    <tr class=""doc"">
        <td>Syntax:</td>
        <td>GetActiveConnectionsByExternalNumber/json</td>
    </tr>
    <tr class=""doc"">
        <td>Example:</td>
        <td>http://localhost:8800/api/GetActiveConnectionsByExternalNumber/{'externalNumber': '100','cloneDepth': '3' }</td>
    </tr>

    <tr>
        <td colspan=""2"">
            <br>
            <h5>Status Codes</h5>
        </td>
    </tr>
    <tr class=""doc"">
        <td>200 OK</td>
        <td>
            Successful Request
        </td>
    </tr>
    <tr class=""doc"">
        <td>403 Forbidden</td>
        <td>
            Relay is not licensed for this API.  Be sure the Relay is registered.<br>
        </td>
    </tr>
    <tr>
        <td colspan=""2"">
            <br>
            <h5>.Net Client</h5>
        </td>
    </tr>
    <tr class=""doc"">
        <td>Syntax</td>
        <td>GetActiveConnectionsByExternalNumber(string externalNumber, int cloneDepth)</td>
    </tr>
    <tr class=""doc"">
        <td>Example:</td>
        <td>
            client.GetActiveConnectionsByExternalNumber(100, 3);<br>
        </td>
    </tr>
    <tr>
        <td colspan=""2"">
            <br>
            <h5>Parameters</h5>
        </td>
    </tr>
    <tr class=""doc"">
        <td>Required</td>
        <td>
            externalNumber<br>
            Example: 100
            Description:  3CX extension number or outbount phone number
        </td>
    </tr>

    <tr class=""doc"">
        <td>Required</td>
        <td>
            cloneDepth<br>
            Example: 3
            Description:  clone depth of the extension.
        </td>

    </tr>
</table>

<br>
<h3 style=""color:dodgerblue"">Try it</h3>

";

        private const string NotesMarkup = @"
<br>

<h5>Notes:</h5>
<p>
    To use this API, the fillowing requirements must be met:<br>
    <ul>
        <li>The 3CX extension(s) must be registered and available</li>
        <li>Because the call is being initiated by the 3CX call control API (GetActiveConnectionsByExternalNumber) at least one outbound rule must permit calls from a non-extension</li>
        <li>The Relay must be registered</li>
    </ul>
</p>

";

        private const string LicenseErrorHeaderMarkup = @"<div class=""modal-header"">
    <span class=""oi oi-info circle"" style=""color:red""></span>
    <span style=""padding: 0 10px 0 10px; color:white""><b>License Error</b></span>
</div>
";

        private const string LicenseErrorMarkup = @"<p>
    Relay is not registered.
</p>
";

        private const string StyleMarkup = @"
<style>
    .modal-header {
        background-color: red;
        padding: 5px 0 5px 10px;
        border: 0;
    }
</style>";

        [Inject]
        private IApiMethods _apiMethods { get; set; }

        [Inject]
        private ILicensing _licensing { get; set; }

        /// <summary>
        /// Two-way bound to the text box and read by the click handler as typed, with no trimming
        /// or validation, so an empty box sends an empty string.
        /// </summary>
        private string externalNumber = string.Empty;
        private RelayServices.Data.TcxClones.ActiveConnection ac;
        /// <summary>
        /// Set only by a failed license check in the click handler and cleared only by the popup's
        /// close link.
        /// </summary>
        private bool showLicenseError = false;
        private string jsonResult = string.Empty;

        /// <summary>
        /// Lays out, in order: the documentation, a one-row form table, the JSON result, the notes,
        /// the optional popup and the style block. Each literal sequence number must stay unique
        /// within its builder so the diff between renders matches the right frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, DocumentationMarkup);

            builder.OpenElement(1, "table");
            builder.OpenElement(2, "tr");
            // Label and spacer cells are plain markup; the four Close calls after the button must
            // match the table, tr, td and button opened around them, or the form nests wrongly.
            builder.AddMarkupContent(3, "<td>ExternalNumber:</td>\r\n<td>&nbsp;</td>\r\n");
            builder.OpenElement(4, "td");
            builder.OpenComponent<DxTextBox>(5);
            builder.AddAttribute(6, "id", "tbNumber_to");
            builder.AddAttribute(7, "style", "width:150px;");
            // Text, TextChanged and TextExpression together give the DevExpress two-way binding:
            // the box shows the field, the lambda writes each change back, and the expression
            // identifies the bound field.
            builder.AddAttribute(8, "Text", externalNumber);
            builder.AddAttribute(9, "TextChanged", (Action<string>)(value => externalNumber = value));
            builder.AddAttribute(10, "TextExpression", (Expression<Func<string>>)(() => externalNumber));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(11, "<td>&nbsp;&nbsp;</td>\r\n<td>&nbsp;</td>\r\n");
            builder.OpenElement(12, "td");
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "btn btn-primary");
            // The callback targets this component, so after
            // PerformGetActiveConnectionsByExternalNumber returns, Blazor re-renders and shows
            // either the new JSON or the popup.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PerformGetActiveConnectionsByExternalNumber));
            builder.AddContent(16, "Get Data");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(17, "\r\n<br>\r\n");
            builder.OpenElement(18, "span");
            // Renders the formatted JSON as raw HTML; it stays empty until the first query that
            // passes the license check.
            builder.AddContent(19, (MarkupString)jsonResult);
            builder.CloseElement();
            builder.AddMarkupContent(20, NotesMarkup);

            if (showLicenseError)
            {
                builder.OpenComponent<DxPopup>(21);
                builder.AddAttribute(22, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(23, LicenseErrorHeaderMarkup);
                    header.OpenElement(24, "div");
                    header.AddAttribute(25, "class", "closer");
                    header.OpenElement(26, "a");
                    header.AddAttribute(27, "class", "close-button oi oi-x text-white");
                    header.AddAttribute(28, "href", "javascript:;");
                    header.AddAttribute(29, "aria-hidden", "true");
                    header.AddAttribute(30, "role", "button");
                    header.AddAttribute(31, "aria-label", "Close popup");
                    // Resetting the flag and letting the callback's re-render drop the DxPopup is
                    // the only way this popup closes.
                    header.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showLicenseError = false; }));
                    header.CloseElement();
                    header.CloseElement();
                }));
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(34, LicenseErrorMarkup);
                }));
                builder.CloseComponent();
            }

            // Supplies the red .modal-header rule for the popup header and is emitted on every
            // render.
            builder.AddMarkupContent(35, StyleMarkup);
        }

        /// <summary>
        /// Handles Get Data. A bad license key only raises the popup and leaves any earlier result
        /// on the page; otherwise the query runs and replaces jsonResult.
        /// </summary>
        private void PerformGetActiveConnectionsByExternalNumber()
        {
            if (_licensing.BadLicenseKey) showLicenseError = true;
            else
            {
                // Sends the typed number with 1 as the second argument and keeps only the first
                // connection; no match yields null, which is shown as null after serialization.
                ac = _apiMethods.GetActiveConnectionsByExternalNumber(externalNumber, 1).FirstOrDefault();
                jsonResult = _apiMethods.FormatJsonForHtmlDisplay(Newtonsoft.Json.JsonConvert.SerializeObject(ac));
            }
        }
    }
}
