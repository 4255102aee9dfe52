/*
 * Renders a fixed documentation page for the GetActiveConnection call and shows one active
 * connection, fetched through the injected API service, as formatted JSON. OnInitializedAsync
 * fills jsonResult, and BuildRenderTree reads it on every render, placing it between the
 * documentation table and the notes. A license-error popup is drawn only while showLicenseError is
 * true; its close link clears the flag, and the re-render that follows the event callback removes
 * the popup. The page text comes from constant markup strings, and a style block is emitted last
 * so the popup header gets its red background.
 */
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RelayServicesHost.Pages.ActiveConnections
{
    [Route("/Docs/GetActiveConnection")]
    public class GetActiveConnection : ComponentBase
    {
        /// <summary>
        /// Added as raw markup, so it is not escaped and must stay well-formed HTML; the doubled
        /// quotes are verbatim-string escapes that each produce one double-quote character.
        /// </summary>
        private const string DocumentationMarkup = @"<h3><b>API:</b>GetActiveConnection</h3>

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
        <td>GetActiveConnection/json</td>
    </tr>
    <tr class=""doc"">
        <td>Example:</td>
        <td>http://localhost:8800/api/GetActiveConnection/{'cloneDepth': '3' }</td>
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
        <td>GetActiveConnection(int cloneDepth)</td>
    </tr>
    <tr class=""doc"">
        <td>Example:</td>
        <td>
            client.GetActiveConnection(3);<br>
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
            cloneDepth<br>
            Example: 3
            Description:  clone depth of the extension.
        </td>
    </tr>

</table>
<br>
";

        private const string NotesMarkup = @"
<br>

<h5>Notes:</h5>
<p>
    To use this API, the fillowing requirements must be met:<br>
    <ul>
        <li>The 3CX extension(s) must be registered and available</li>
        <li>Because the call is being initiated by the 3CX call control API (GetActiveConnection) at least one outbound rule must permit calls from a non-extension</li>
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

        /// <summary>
        /// Emitted on every render, not only with the popup, so the .modal-header rule that colors
        /// the LicenseErrorHeaderMarkup div red is already present when the popup opens.
        /// </summary>
        private const string StyleMarkup = @"
<style>
    .modal-header {
        background-color: red;
        padding: 5px 0 5px 10px;
        border: 0;
    }
</style>
";

        /// <summary>
        /// Filled by Blazor dependency injection before initialization runs; it supplies both the
        /// data query and the HTML formatting of its JSON.
        /// </summary>
        [Inject]
        private IApiMethods _apiMethods { get; set; }

        [Inject]
        private ILicensing _licensing { get; set; }

        private string cloneDepth = string.Empty;
        private RelayServices.Data.TcxClones.ActiveConnection ac;
        /// <summary>
        /// Decides whether the DxPopup is part of the render tree at all; the popup's close link
        /// sets it back to false.
        /// </summary>
        private bool showLicenseError = false;
        /// <summary>
        /// Holds the HTML produced by FormatJsonForHtmlDisplay; it starts empty, so the result span
        /// renders with no content until it is filled.
        /// </summary>
        private string jsonResult = string.Empty;

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor's diff can match frames between
        /// renders; the numbers inside the header and content fragments belong to those fragments'
        /// own builders. New frames need new literal numbers, not reused or computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, DocumentationMarkup);
            builder.OpenElement(1, "span");
            // Cast to MarkupString so the formatted JSON renders as HTML instead of escaped text.
            builder.AddContent(2, (MarkupString)jsonResult);
            builder.CloseElement();
            builder.AddMarkupContent(3, NotesMarkup);

            if (showLicenseError)
            {
                builder.OpenComponent<DxPopup>(4);
                builder.AddAttribute(5, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(6, LicenseErrorHeaderMarkup);
                    header.OpenElement(7, "div");
                    header.AddAttribute(8, "class", "closer");
                    header.OpenElement(9, "a");
                    header.AddAttribute(10, "class", "close-button oi oi-x text-white");
                    header.AddAttribute(11, "href", "javascript:;");
                    header.AddAttribute(12, "aria-hidden", "true");
                    header.AddAttribute(13, "role", "button");
                    header.AddAttribute(14, "aria-label", "Close popup");
                    // Clearing the flag is enough to close the popup: the callback is bound to
                    // this component, so Blazor re-renders it after the handler and the if-branch
                    // drops the DxPopup.
                    header.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showLicenseError = false; }));
                    header.CloseElement();
                    header.CloseElement();
                }));
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(17, LicenseErrorMarkup);
                }));
                builder.CloseComponent();
            }

            builder.AddMarkupContent(18, StyleMarkup);
        }

        /// <summary>
        /// Runs once when the component is first initialized; with no await inside, it finishes
        /// synchronously, so the first render already shows the result.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Passes 1 as the argument and keeps only the first returned connection; an empty
            // result gives null, which Json.NET serializes as the text null.
            ac = _apiMethods.GetActiveConnection(1).FirstOrDefault();
            jsonResult = _apiMethods.FormatJsonForHtmlDisplay(Newtonsoft.Json.JsonConvert.SerializeObject(ac));
        }
    }
}
