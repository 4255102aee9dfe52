/*
 * Renders a reference page for looking up active connections by ring group, with a live result
 * fetched once when the component initializes. OnInitializedAsync checks licensing, then either
 * sets showLicenseError or stores the first connection returned for clone depth 3 as formatted
 * JSON in jsonResult. BuildRenderTree writes the fixed reference HTML, a Try it heading, the
 * jsonResult markup, the notes and, when flagged, a license popup. No form follows the heading, so
 * new data comes only with a new instance of the page. The popup's close link clears the flag
 * again.
 */
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RelayServicesHost.Pages.ActiveConnections
{
    /// <summary>
    /// Blazor maps this path to the component; its markup comes only from the BuildRenderTree
    /// override.
    /// </summary>
    [Route("/Docs/GetActiveConnectionsByRingGroup")]
    public class GetActiveConnectionsByRingGroup : ComponentBase
    {
        /// <summary>
        /// Injected before OnInitializedAsync runs, which uses both services.
        /// </summary>
        [Inject] private IApiMethods _apiMethods { get; set; }
        [Inject] private ILicensing _licensing { get; set; }
        /// <summary>
        /// Set during initialization on a bad key and cleared by the popup's close link; it
        /// controls whether the popup is rendered.
        /// </summary>
        private bool showLicenseError = false;
        /// <summary>
        /// First connection from the initial lookup, or null when the lookup returned none.
        /// </summary>
        private RelayServices.Data.TcxClones.ActiveConnection ac;
        /// <summary>
        /// Raw HTML for the result span; it stays empty when the license check fails.
        /// </summary>
        private string jsonResult = string.Empty;

        /// <summary>
        /// Sequence numbers must be constants that increase in source order, with each Open call
        /// closed in nesting order; a new frame needs its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3><b>API:</b>GetActiveConnectionsByRingGroup</h3>\r\n\r\n");
            // The reference table is one markup frame, so its text can change without affecting
            // any sequence numbers.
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
                "        <td>GetActiveConnectionsByRingGroup/json</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>http://localhost:8800/api/GetActiveConnectionsByRingGroup/{'cloneDepth': '3' }</td>\r\n" +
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
                "        <td>GetActiveConnectionsByRingGroup(int cloneDepth)</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>\r\n" +
                "            client.GetActiveConnectionsByRingGroup(3);<br>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "    <tr>\r\n" +
                "        <td colspan=\"2\">\r\n" +
                "            <br>\r\n" +
                "            <h5>Parameters</h5>\r\n" +
                "        </td>\r\n" +
                "    </tr>\r\n" +
                "\r\n" +
                "</table>\r\n" +
                "\r\n" +
                "<br>\r\n");
            builder.AddMarkupContent(2, "<h3 style=\"color:dodgerblue\">Try it</h3>\r\n\r\n\r\n");

            builder.OpenElement(3, "span");
            // The MarkupString cast inserts the formatted JSON as HTML instead of escaped text; an
            // empty string renders nothing.
            builder.AddContent(4, (MarkupString)jsonResult);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n<br>\r\n");
            builder.AddMarkupContent(6, "<h5>Notes:</h5>\r\n");
            builder.AddMarkupContent(7,
                "<p>\r\n" +
                "    To use this API, the fillowing requirements must be met:<br>\r\n" +
                "    <ul>\r\n" +
                "        <li>The 3CX extension(s) must be registered and available</li>\r\n" +
                "        <li>Because the call is being initiated by the 3CX call control API (GetActiveConnectionsByRingGroup) at least one outbound rule must permit calls from a non-extension</li>\r\n" +
                "        <li>The Relay must be registered</li>\r\n" +
                "    </ul>\r\n" +
                "</p>\r\n\r\n");

            // The popup is part of the tree only while the flag is true; clearing it and
            // re-rendering removes the popup.
            if (showLicenseError)
            {
                builder.AddContent(8, "    ");
                builder.OpenComponent<DxPopup>(9);
                // The header fragment runs when DxPopup renders it and draws the red title bar
                // plus a close link.
                builder.AddAttribute(10, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(11, "\r\n            ");
                    header.AddMarkupContent(12,
                        "<div class=\"modal-header\">\r\n" +
                        "                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n" +
                        "                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n" +
                        "            </div>\r\n            ");
                    header.OpenElement(13, "div");
                    header.AddAttribute(14, "class", "closer");
                    header.AddMarkupContent(15, "\r\n                ");
                    header.OpenElement(16, "a");
                    header.AddAttribute(17, "class", "close-button oi oi-x text-white");
                    // Following this href does nothing, so the click only runs the onclick
                    // callback.
                    header.AddAttribute(18, "href", "javascript:;");
                    header.AddAttribute(19, "aria-hidden", "true");
                    header.AddAttribute(20, "role", "button");
                    header.AddAttribute(21, "aria-label", "Close popup");
                    // With this as receiver, Blazor re-renders after the flag is cleared, so the
                    // popup disappears.
                    header.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showLicenseError = false));
                    header.CloseElement();
                    header.AddMarkupContent(23, "\r\n            ");
                    header.CloseElement();
                    header.AddMarkupContent(24, "\r\n        ");
                }));
                builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(26, "\r\n            ");
                    content.AddMarkupContent(27, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(28, "\r\n");
            }

            builder.AddMarkupContent(29, "\r\n");
            // Styles the .modal-header class used by the popup header; it is emitted on every
            // render.
            builder.AddMarkupContent(30,
                "<style>\r\n" +
                "    .modal-header {\r\n" +
                "        background-color: red;\r\n" +
                "        padding: 5px 0 5px 10px;\r\n" +
                "        border: 0;\r\n" +
                "    }\r\n" +
                "</style>");
        }

        /// <summary>
        /// Runs once per component instance. The body completes without awaiting, so jsonResult is
        /// already set for the first render. An exception from the lookup is not caught here.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // With a bad key no lookup is made and jsonResult stays empty, so only the popup
            // shows.
            if (_licensing.BadLicenseKey) showLicenseError = true;
            else
            {
                // Passes a clone depth of 3 and keeps only the first connection; an empty result
                // makes ac null.
                ac = _apiMethods.GetActiveConnectionsByRingGroup(3).FirstOrDefault();
                // Serializing a null ac gives the text null, which is then formatted and shown
                // like any other result.
                jsonResult = _apiMethods.FormatJsonForHtmlDisplay(Newtonsoft.Json.JsonConvert.SerializeObject(ac));
            }
        }
    }
}
