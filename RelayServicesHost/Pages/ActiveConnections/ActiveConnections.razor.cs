/*
 * Renders a fixed index page of API names in two groups. The REST / RPC entries each link to their
 * own /Docs/ page, while every .Net Client entry links to the single /NoDocs route. No fields,
 * parameters or injected services are involved, so every render produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace RelayServicesHost.Pages.ActiveConnections
{
    /// <summary>
    /// Makes this component a routable page at /ActiveConnections; without the attribute it could
    /// only be used nested inside another component.
    /// </summary>
    [Route("/ActiveConnections")]
    public class ActiveConnections : ComponentBase
    {
        /// <summary>
        /// Emits five static markup blocks with sequence numbers 0 to 4. Because nothing varies
        /// between renders, the diff after the first render finds no changes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Active Connections Related APIs</h3>\r\n<br>\r\n");
            builder.AddMarkupContent(1, "<h5>REST / RPC</h5>\r\n");
            // Each href is resolved by the router against the Route attributes of page components.
            // Renaming a documentation page's route therefore also requires editing the matching
            // link here.
            builder.AddMarkupContent(2, "<article>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetActiveConnection\">&nbsp;&nbsp;GetActiveConnection</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetActiveConnectionsByExternalNumber\">&nbsp;&nbsp;GetActiveConnectionsByExternalNumber</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetActiveConnectionsByIVR\">&nbsp;&nbsp;GetActiveConnectionsByIVR</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetActiveConnectionsByNumber\">&nbsp;&nbsp;GetActiveConnectionsByNumber</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetActiveConnectionsByQueue\">&nbsp;&nbsp;GetActiveConnectionsByQueue</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetActiveConnectionsByRingGroup\">&nbsp;&nbsp;GetActiveConnectionsByRingGroup</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetAgentActiveConnection\">&nbsp;&nbsp;GetAgentActiveConnection</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetAllActiveConnectionsEverywhere\">&nbsp;&nbsp;GetAllActiveConnectionsEverywhere</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetAllActiveConnectionsEverywhere\">&nbsp;&nbsp;GetAllActiveConnectionsEverywhere</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/Docs/GetMatchingCall\">&nbsp;&nbsp;GetMatchingCall</a><br>\r\n</article>\r\n<br>\r\n<br>\r\n");
            builder.AddMarkupContent(3, "<h5>.Net Client</h5>\r\n");
            // All client entries share the /NoDocs target, so they differ only in their visible
            // text.
            builder.AddMarkupContent(4, "<article>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetActiveConnection()</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetActiveConnectionsByExternalNumber()</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetActiveConnectionsByIVR()</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetActiveConnectionsByNumber()</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetActiveConnectionsByQueue()</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetActiveConnectionsByRingGroup()</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetAgentActiveConnection()</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetAllActiveConnectionsEverywhere()</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetAllActiveConnectionsEverywhere()</a><br>\r\n    <a class=\"oi oi-phone\" href=\"/NoDocs\">&nbsp;&nbsp;GetMatchingCall()</a><br>\r\n</article>\r\n<br>");
        }
    }
}
