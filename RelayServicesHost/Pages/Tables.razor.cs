/*
 * Renders a static page at /Tables with a note about record limits and one link per name in
 * TableNames, each pointing to /Table/{name}. The link markup is built only once, by
 * BuildTableLinks, while the type's static fields are initialized. Every render reuses that same
 * string as raw markup.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RelayServices.Data.Models;

namespace RelayServicesHost.Pages
{
    [Route("/Tables")]
    public class Tables : ComponentBase
    {
        /// <summary>
        /// Array order is the order the links appear on the page. Names are inserted unescaped into
        /// both href and link text, so an entry containing quotes or HTML characters would break
        /// the markup.
        /// </summary>
        private static readonly string[] TableNames =
        {
            "announcement", "audiofeed", "audiofeedcontent", "blacklist", "calendar", "calendarhours",
            "callcent_ag_dropped_calls", "callcent_ag_queuestatus", "callcent_queuecalls", "calldetails", "callhistory3",
            "chat_conversation", "chat_conversation_member", "chat_dest2chat_mess", "chat_history_mess", "chat_message",
            "chat_participant", "chat_results", "cl_calls", "cl_participants", "cl_party_info", "cl_segments",
            "codec", "codec2gateway", "conferenceplaceextension", "conferenceplaceproperties", "devinfo", "dn",
            "dngrp", "dnprop", "dnrange2rule", "eventlog", "eventmessage", "extblf", "extdevice", "extension",
            "extensionforward", "extensionrule2profile", "externalline", "faxextension", "fwdprofile", "gateway",
            "gatewaytplvalue", "grp", "grpprop", "gwpar", "gwpar2gateway", "gwpar2parvalue", "gwparvalue",
            "holiday", "inboundrule", "ivr", "ivrmenuitem", "meetingsession", "myphone_callhistory_v14",
            "outboundroute", "outboundrule", "parameter", "parkextension", "phonebook", "phonedevice", "prompt",
            "promptlang", "provider", "prstorage", "queue", "queue2dn", "queue2managerdn", "recording_participant",
            "recordings", "ringgroup", "ringgroup2dn", "routepoint", "rule2grp", "rule2line", "rulecalltype",
            "rulecondition", "rulehours", "s_push", "s_qcallback", "s_reporterconfig", "s_reportrequest", "s_sbc",
            "s_scheduledconf", "s_wakeupcalls", "s_wmqueue", "specialmenu", "tenant", "tenantprop", "users",
            "voicemail"
        };

        /// <summary>
        /// Static field initializers run in textual order. If this field moved above TableNames,
        /// BuildTableLinks would read null and type initialization would fail.
        /// </summary>
        private static readonly string TableLinks = BuildTableLinks();

        /// <summary>
        /// Concatenates one anchor line per name inside a single article element. An empty
        /// TableNames would yield just "&lt;article&gt;\r\n&lt;/article&gt;".
        /// </summary>
        private static string BuildTableLinks()
        {
            var html = new StringBuilder("<article>\r\n");
            foreach (var name in TableNames)
            {
                // Each name appears twice, once in the route and once as the link text, for
                // example "dn" gives href="/Table/dn" and text "&nbsp;dn".
                html.Append("    <a class=\"oi oi-spreadsheet\" href=\"/Table/")
                    .Append(name)
                    .Append("\">&nbsp;")
                    .Append(name)
                    .Append("</a><br>\r\n");
            }
            // Written without a trailing line break, so whatever follows on the page begins
            // directly after the closing tag.
            html.Append("</article>");
            return html.ToString();
        }

        /// <summary>
        /// Three fixed markup blocks use sequence numbers 0 to 2. TableLinks is inserted as raw
        /// HTML, not encoded text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>3CX Tables</h3>\r\n\r\n");
            // The 500-record limit described here is explanatory text only; nothing on this page
            // enforces it.
            builder.AddMarkupContent(1, "<p>\r\n    The maximum number of records returned by this REST API is 500.  If you want additional records, you must supply \r\n    a starting index > 0.  We limit the number of records returned at one time to minimize the impact on the 3CX server.\r\n</p>\r\n\r\n");
            builder.AddMarkupContent(2, TableLinks);
        }
    }
}
