/*
 * Documentation page for GetActiveConnectionsByIVR with a two-field test form. The IVRNumber and
 * ExternalParty text boxes write each edit back into fields of the same names. The Get Data button
 * runs PerformGetActiveConnectionsByIVR, which either raises the license-error popup or sends both
 * strings to the API and stores the first returned connection as formatted JSON. The button's
 * event callback re-renders the component, so the JSON span or the popup appears at once. The
 * popup's close link is the only thing that clears showLicenseError.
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
    [Route("/Docs/GetActiveConnectionsByIVR")]
    public class GetActiveConnectionsByIVR : ComponentBase
    {
        /// <summary>
        /// Static documentation followed by the Try it heading; the two text boxes rendered after
        /// it map to the IVRNumber and ExternalParty parameters listed in the table.
        /// </summary>
        private const string DocumentationMarkup = @"<h3><b>API:</b>GetActiveConnectionsByIVR</h3>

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
        <td>GetActiveConnectionsByIVR/json</td>
    </tr>
    <tr class=""doc"">
        <td>Example:</td>
        <td>http://localhost:8800/api/GetActiveConnectionsByIVR/{ 'IVRNumber': '15555550123', 'ExternalParty': '5555550123'}</td>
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
        <td>GetActiveConnectionsByIVR(string IVRNumber, string ExternalParty)</td>
    </tr>
    <tr class=""doc"">
        <td>Example:</td>
        <td>
            client.GetActiveConnectionsByIVR(15555550123, 5555550123);<br>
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
            IVRNumber<br>
            Example: 15555550123
            Description:  3CX extension number or outbount phone number
        </td>

    </tr>

    <tr class=""doc"">
        <td>Required</td>
        <td>
            ExternalParty<br>
            Example: 5555550187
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
        <li>Because the call is being initiated by the 3CX call control API (GetActiveConnectionsByIVR) at least one outbound rule must permit calls from a non-extension</li>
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
        /// Bound to the narrower first text box; like ExternalParty it starts empty and is passed
        /// to the API exactly as typed, so an untouched box sends an empty string.
        /// </summary>
        private string IVRNumber = string.Empty;
        private string ExternalParty = string.Empty;
        private RelayServices.Data.TcxClones.ActiveConnection ac;
        /// <summary>
        /// Set only when the click handler finds a bad license key and cleared only by the popup's
        /// close link.
        /// </summary>
        private bool showLicenseError = false;
        private string jsonResult = string.Empty;

        /// <summary>
        /// Renders the documentation, a one-row form with two bound text boxes and a button, the
        /// JSON result, the notes, the optional popup and the style block. Sequence numbers are
        /// literal and unique within each builder so the diff can match frames between renders; new
        /// frames need new numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, DocumentationMarkup);

            builder.OpenElement(1, "table");
            builder.OpenElement(2, "tr");
            // Each label and spacer is a separate cell in the same row, so the row holds the IVR
            // label and box, a gap, the external party label and box, and then the button cell.
            builder.AddMarkupContent(3, "<td>IVRNumber:</td>\r\n<td>&nbsp;</td>\r\n");
            builder.OpenElement(4, "td");
            builder.OpenComponent<DxTextBox>(5);
            builder.AddAttribute(6, "id", "tbIVR_num");
            builder.AddAttribute(7, "style", "width:75px;");
            // Text shows the field, TextChanged writes every edit back into it, and TextExpression
            // names the bound field, which together give two-way binding for this DevExpress box.
            builder.AddAttribute(8, "Text", IVRNumber);
            builder.AddAttribute(9, "TextChanged", (Action<string>)(value => IVRNumber = value));
            builder.AddAttribute(10, "TextExpression", (Expression<Func<string>>)(() => IVRNumber));
            builder.CloseComponent();
            builder.CloseElement();
            // A single markup block closes the visual gap after the first box and adds the second
            // label, keeping both inputs on one row.
            builder.AddMarkupContent(11, "<td>&nbsp;&nbsp;</td>\r\n<td>ExternalParty:</td>\r\n<td>&nbsp;</td>\r\n");
            builder.OpenElement(12, "td");
            builder.OpenComponent<DxTextBox>(13);
            builder.AddAttribute(14, "id", "tbExternal_num");
            builder.AddAttribute(15, "style", "width:150px;");
            // Same binding pattern as the IVR box but writing to ExternalParty, so both values are
            // current when the button handler reads them.
            builder.AddAttribute(16, "Text", ExternalParty);
            builder.AddAttribute(17, "TextChanged", (Action<string>)(value => ExternalParty = value));
            builder.AddAttribute(18, "TextExpression", (Expression<Func<string>>)(() => ExternalParty));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(19, "<td>&nbsp;</td>\r\n");
            builder.OpenElement(20, "td");
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "btn btn-primary");
            // Bound to this component, so after PerformGetActiveConnectionsByIVR returns, Blazor
            // re-renders and the span or popup reflects the new state.
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PerformGetActiveConnectionsByIVR));
            builder.AddContent(24, "Get Data");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(25, "\r\n<br>\r\n");
            builder.OpenElement(26, "span");
            // Renders the formatted JSON as raw HTML; it is empty until a query passes the license
            // check.
            builder.AddContent(27, (MarkupString)jsonResult);
            builder.CloseElement();
            builder.AddMarkupContent(28, NotesMarkup);

            if (showLicenseError)
            {
                builder.OpenComponent<DxPopup>(29);
                builder.AddAttribute(30, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(31, LicenseErrorHeaderMarkup);
                    header.OpenElement(32, "div");
                    header.AddAttribute(33, "class", "closer");
                    header.OpenElement(34, "a");
                    header.AddAttribute(35, "class", "close-button oi oi-x text-white");
                    header.AddAttribute(36, "href", "javascript:;");
                    header.AddAttribute(37, "aria-hidden", "true");
                    header.AddAttribute(38, "role", "button");
                    header.AddAttribute(39, "aria-label", "Close popup");
                    // Closing works only by clearing the flag; the callback's re-render then drops
                    // the whole DxPopup from the tree.
                    header.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showLicenseError = false; }));
                    header.CloseElement();
                    header.CloseElement();
                }));
                builder.AddAttribute(41, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(42, LicenseErrorMarkup);
                }));
                builder.CloseComponent();
            }

            // Emitted every render so the red .modal-header rule is ready whenever the popup
            // opens.
            builder.AddMarkupContent(43, StyleMarkup);
        }

        /// <summary>
        /// A bad license key only shows the popup and keeps any earlier result visible; otherwise
        /// both typed strings are sent and jsonResult is replaced.
        /// </summary>
        private void PerformGetActiveConnectionsByIVR()
        {
            if (_licensing.BadLicenseKey) showLicenseError = true;
            else
            {
                // Keeps only the first connection the API returns; an empty result gives null,
                // which serializes to the text null and is displayed as such.
                ac = _apiMethods.GetActiveConnectionsByIVR(IVRNumber, ExternalParty).FirstOrDefault();
                jsonResult = _apiMethods.FormatJsonForHtmlDisplay(Newtonsoft.Json.JsonConvert.SerializeObject(ac));
            }
        }
    }
}
