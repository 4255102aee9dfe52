/*
 * Renders a static documentation page at /GetRecordings for an API that lists recordings, then
 * appends an HTML table that describes a data model class. During initialization the table markup
 * is fetched from the injected API service through BuildClassHtmlTable. It is stored in classHtml,
 * and BuildRenderTree emits it unescaped after the fixed documentation block. OnInitializedAsync
 * contains no await, so it finishes synchronously and classHtml is already filled when the first
 * render happens.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RelayServicesHost.Pages.Recordings
{
    [Route("/GetRecordings")]
    public class GetRecordings : ComponentBase
    {
        /// <summary>
        /// Emitted through AddMarkupContent as raw markup, not escaped text, so any edit must stay
        /// valid HTML or the page layout breaks.
        /// </summary>
        private const string Documentation =
            "<table style=\"width=100%\">\r\n" +
            "    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Description</h5>\r\n        </td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td colspan=\"2\">\r\n" +
            "            Gets a list of recordings for all extensions or for the specified extension number.\r\n\r\n" +
            "            Note:  This method may return a significant amount of data.  Consider filtering the return data by specifying a 3CX extension number.\r\n" +
            "        </td>\r\n    </tr>\r\n\r\n" +
            "    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>REST / RPC</h5>\r\n        </td>\r\n    </tr>\r\n\r\n" +
            "    <tr class=\"doc\">\r\n        <td>Syntax</td>\r\n        <td>Recordings/[extension]</td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>Method</td>\r\n        <td>GET</td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>Examples</td>\r\n        <td>\r\n" +
            "            http://localhost:8800/api/recordings<br>\r\n" +
            "            http://localhost:8800/api/recordings/101\r\n" +
            "        </td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>Return</td>\r\n        <td>\r\n            JSON list of strings\r\n        </td>\r\n    </tr>\r\n" +
            "    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Status Codes</h5>\r\n        </td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>200 OK</td>\r\n        <td>\r\n            Successful Request\r\n        </td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>403 Forbidden</td>\r\n        <td>\r\n            Relay is not licensed for this API.  Be sure the Relay is registered.<br>\r\n        </td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>404 Not found</td>\r\n        <td>\r\n            No recordings found<br>\r\n        </td>\r\n    </tr>\r\n" +
            "    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>.Net Client</h5>\r\n        </td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>Syntax</td>\r\n        <td>GetRecordings(string [extension])</td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>Examples:</td>\r\n        <td>\r\n" +
            "            List&ltRecordings&gt recordings = client.GetRecordings();<br>\r\n" +
            "            List&ltRecordings&gt recordings = client.GetRecordings(“101”)\r\n" +
            "        </td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>Return</td>\r\n        <td>\r\n            List&ltstring&gt\r\n        </td>\r\n    </tr>\r\n" +
            "    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Parameters</h5>\r\n        </td>\r\n    </tr>\r\n" +
            "    <tr class=\"doc\">\r\n        <td>Optional</td>\r\n        <td>\r\n            [extension number]<br>\r\n            Example: 101\r\n        </td>\r\n    </tr>\r\n" +
            "</table>\r\n<br>\r\n";

        /// <summary>
        /// The framework fills this from dependency injection before OnInitializedAsync runs. The
        /// null! initializer only satisfies nullable analysis.
        /// </summary>
        [Inject]
        private IApiMethods api { get; set; } = null!;
        /// <summary>
        /// Copied from the injected property at initialization and read only inside
        /// OnInitializedAsync.
        /// </summary>
        private IApiMethods _api = null!;
        /// <summary>
        /// Starts empty so that the MarkupString built in BuildRenderTree never wraps null.
        /// </summary>
        private string classHtml = string.Empty;

        /// <summary>
        /// Sequence numbers 0 to 4 are fixed constants that Blazor's diffing matches between
        /// renders. They must stay unique and keep their order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3><b>TASK:</b>&nbsp;&nbsp;Get Recordings</h3>\r\n\r\n");
            builder.AddMarkupContent(1, Documentation);
            builder.AddMarkupContent(2, "<h5>recording Class</h5>\r\n");
            // Wrapping the string in MarkupString makes the renderer insert the tags from
            // BuildClassHtmlTable as elements rather than showing them as literal text.
            builder.AddContent(3, new MarkupString(classHtml));
            builder.AddMarkupContent(4, "\r\n<br>");
        }

        protected override async Task OnInitializedAsync()
        {
            _api = api;

            // The argument is a fully qualified type name string. What the resulting table
            // contains is decided by BuildClassHtmlTable, not here.
            classHtml = _api.BuildClassHtmlTable("RelayServices.Data.Models.recordings");
        }
    }
}
