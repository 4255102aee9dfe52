/*
 * Renders a static index page at /Recordings that lists recording-related API names under three
 * headings: REST/RPC, .Net Client and Events. The render tree is built from constant markup
 * strings, with no injected services, fields or lifecycle overrides, so every render produces
 * identical output. Only the Recordings entry links to a real documentation route
 * (/GetRecordings). Every other entry points to /NoDocs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RelayServicesHost.Pages.Recordings
{
    [Route("/Recordings")]
    public class Recordings : ComponentBase
    {
        /// <summary>
        /// Each section is a single AddMarkupContent call with a constant sequence number from 0 to
        /// 6. Adding a section means taking new numbers rather than reusing one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Recording Related APIs</h3>\r\n<br>\r\n");

            builder.AddMarkupContent(1, "<h5>REST / RPC</h5>\r\n");
            // The oi classes select Open Iconic icons, and the two &nbsp; entities put space
            // between each icon and its label.
            builder.AddMarkupContent(2,
                "<article>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;DeleteRecordingFile</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;GetRecording</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/GetRecordings\">&nbsp;&nbsp;Recordings</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;RecordCall</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;UpdateExtRecordCalls</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;MoveAllRecordings</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;GetAllRecordingsPathByExtension</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;GetRecordingRootPath</a><br>\r\n" +
                "\r\n" +
                "</article>\r\n<br>\r\n<br>\r\n");

            builder.AddMarkupContent(3, "<h5>.Net Client</h5>\r\n");
            // Mirrors the REST list entry for entry and in the same order, using method-call
            // names. GetAllRecordings() here corresponds to Recordings above, but it links to
            // /NoDocs.
            builder.AddMarkupContent(4,
                "<article>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;DeleteRecordingFile()</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;GetRecording()</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;GetAllRecordings()</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;RecordCall()</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;UpdateExtRecordCalls()</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;MoveAllRecordings()</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;GetAllRecordingsPathByExtension()</a><br>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;GetRecordingRootPath()</a><br>\r\n" +
                "    \r\n" +
                "</article>\r\n<br>\r\n");

            builder.AddMarkupContent(5, "<h5>Events</h5>\r\n");
            // Holds only one event entry, with no trailing <br> inside the article.
            builder.AddMarkupContent(6,
                "<article>\r\n" +
                "    <a class=\"oi oi-volume-high\" href=\"/NoDocs\">&nbsp;&nbsp;RecordingWatcher()</a>\r\n" +
                "</article>\r\n\r\n<br>");
        }
    }
}
