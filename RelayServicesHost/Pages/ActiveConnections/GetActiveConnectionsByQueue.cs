/*
 * Renders a reference page for looking up active connections by queue, with a live result fetched
 * once when the component initializes. OnInitializedAsync checks licensing, then either sets
 * showLicenseError or stores the first returned connection as formatted JSON in jsonResult.
 * BuildRenderTree then writes the fixed reference HTML, the jsonResult markup, the notes and, when
 * flagged, a license popup. There is no input form, so new data comes only with a new instance of
 * the page. The popup's close link clears the flag and re-renders without it.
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
    /// Blazor maps this path to the component; all markup comes from the BuildRenderTree override.
    /// </summary>
    [Route("/Docs/GetActiveConnectionsByQueue")]
    public class GetActiveConnectionsByQueue : ComponentBase
    {
        /// <summary>
        /// Injected before OnInitializedAsync runs, which reads both services.
        /// </summary>
        [Inject] private IApiMethods _apiMethods { get; set; }
        [Inject] private ILicensing _licensing { get; set; }
        /// <summary>
        /// Set during initialization on a bad key and cleared by the popup's close link; it decides
        /// whether the popup is part of the render.
        /// </summary>
        private bool showLicenseError = false;
        /// <summary>
        /// First connection from the initial lookup, or null when none was returned.
        /// </summary>
        private RelayServices.Data.TcxClones.ActiveConnection ac;
        /// <summary>
        /// Raw HTML for the result span; it stays empty when the license check fails, so the page
        /// then shows no result.
        /// </summary>
        private string jsonResult = string.Empty;

        /// <summary>
        /// Sequence numbers start at 0 and are separate from the other pages; within this method
        /// they must stay constant and increase in source order, with each Open call closed in
        /// nesting order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3><b>API:</b>GetActiveConnectionsByQueue</h3>\r\n\r\n");
            // The reference table is a single markup frame, so its text can change without
            // renumbering anything.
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
                "        <td>GetActiveConnectionsByQueue/json</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>http://localhost:8800/api/GetActiveConnectionsByQueue</td>\r\n" +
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
                "        <td>GetActiveConnectionsByQueue()</td>\r\n" +
                "    </tr>\r\n" +
                "    <tr class=\"doc\">\r\n" +
                "        <td>Example:</td>\r\n" +
                "        <td>\r\n" +
                "            client.GetActiveConnectionsByQueue();<br>\r\n" +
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

            builder.OpenElement(2, "span");
            // Rendered as raw markup, so the string from FormatJsonForHtmlDisplay is inserted
            // without encoding.
            builder.AddContent(3, (MarkupString)jsonResult);
            builder.CloseElement();
            builder.AddMarkupContent(4, "\r\n<br>\r\n");
            builder.AddMarkupContent(5, "<h5>Notes:</h5>\r\n");
            builder.AddMarkupContent(6,
                "<p>\r\n" +
                "    To use this API, the fillowing requirements must be met:<br>\r\n" +
                "    <ul>\r\n" +
                "        <li>The 3CX extension(s) must be registered and available</li>\r\n" +
                "        <li>Because the call is being initiated by the 3CX call control API (GetActiveConnectionsByQueue) at least one outbound rule must permit calls from a non-extension</li>\r\n" +
                "        <li>The Relay must be registered</li>\r\n" +
                "    </ul>\r\n" +
                "</p>\r\n\r\n");

            // The popup is built only while the flag is true; clearing the flag and re-rendering
            // removes it.
            if (showLicenseError)
            {
                builder.AddContent(7, "    ");
                builder.OpenComponent<DxPopup>(8);
                // The header fragment runs when DxPopup renders it, drawing the red title bar and
                // a close link.
                builder.AddAttribute(9, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(10, "\r\n            ");
                    header.AddMarkupContent(11,
                        "<div class=\"modal-header\">\r\n" +
                        "                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n" +
                        "                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n" +
                        "            </div>\r\n            ");
                    header.OpenElement(12, "div");
                    header.AddAttribute(13, "class", "closer");
                    header.AddMarkupContent(14, "\r\n                ");
                    header.OpenElement(15, "a");
                    header.AddAttribute(16, "class", "close-button oi oi-x text-white");
                    // Following this href does nothing, so the click only runs the onclick
                    // callback.
                    header.AddAttribute(17, "href", "javascript:;");
                    header.AddAttribute(18, "aria-hidden", "true");
                    header.AddAttribute(19, "role", "button");
                    header.AddAttribute(20, "aria-label", "Close popup");
                    // Created with this as receiver, so clearing the flag triggers a re-render
                    // that drops the popup.
                    header.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showLicenseError = false));
                    header.CloseElement();
                    header.AddMarkupContent(22, "\r\n            ");
                    header.CloseElement();
                    header.AddMarkupContent(23, "\r\n        ");
                }));
                builder.AddAttribute(24, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(25, "\r\n            ");
                    content.AddMarkupContent(26, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(27, "\r\n");
            }

            builder.AddMarkupContent(28, "\r\n");
            // Styles the .modal-header class used in the popup header; it is emitted on every
            // render.
            builder.AddMarkupContent(29,
                "<style>\r\n" +
                "    .modal-header {\r\n" +
                "        background-color: red;\r\n" +
                "        padding: 5px 0 5px 10px;\r\n" +
                "        border: 0;\r\n" +
                "    }\r\n" +
                "</style>");
        }

        /// <summary>
        /// Runs once per component instance. The body has no awaits and calls the API
        /// synchronously, so the result is already set when the first render runs. An exception
        /// from the lookup is not caught here and leaves initialization.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // With a bad key the API is never called and jsonResult stays empty.
            if (_licensing.BadLicenseKey) showLicenseError = true;
            else
            {
                // No arguments are passed; an empty result makes ac null, which serializes to the
                // text null.
                ac = _apiMethods.GetActiveConnectionsByQueue().FirstOrDefault();
                // The formatted JSON replaces the empty initial value and is what the span shows.
                jsonResult = _apiMethods.FormatJsonForHtmlDisplay(Newtonsoft.Json.JsonConvert.SerializeObject(ac));
            }
        }
    }
}
