/*
 * Renders a fixed index page at /CallControl that links to the call-control API reference pages.
 * It has no fields, parameters or injected services, so the output is identical on every render.
 * The page holds two lists of names: one for the REST/RPC forms and one for the .Net client
 * methods.
 */
using RelayServices;
using Microsoft.AspNetCore.Components;


using Serilog;

using Microsoft.Extensions.Configuration;
using System.Net.Http;

namespace RelayServicesHost.Pages.Call_Control
{
    /// <summary>
    /// The RouteAttribute lets the Blazor router pick this component for the /CallControl path.
    /// </summary>
    [Route("/CallControl")]
    public class CallControl : ComponentBase
    {
        /// <summary>
        /// BuildRenderTree only adds markup frames, each with its own constant sequence number from
        /// 0 to 4, so diffing between renders finds nothing to update.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>Call Control Related APIs</h3>\r\n<br>\r\n");
            __builder.AddMarkupContent(1, "<h5>REST / RPC</h5>\r\n");
            // Each REST/RPC entry points to a /Docs/ path with the same name, such as
            // /Docs/DropCall, which matches the RouteAttribute of a page like DropCall.
            __builder.AddMarkupContent(2, @"<article>
    <a class=""oi oi-phone"" href=""/Docs/BargeInCall"">&nbsp;&nbsp;BargeInCall</a><br>
    <a class=""oi oi-phone"" href=""/Docs/DropCall"">&nbsp;&nbsp;DropCall</a><br>
    <a class=""oi oi-phone"" href=""/Docs/DropCall2"">&nbsp;&nbsp;DropCall2</a><br>
    <a class=""oi oi-phone"" href=""/Docs/DropCallWithExtension"">&nbsp;&nbsp;DropCallWithExtension</a><br>
    <a class=""oi oi-phone"" href=""/Docs/Listen2"">&nbsp;&nbsp;Listen2</a><br>
    <a class=""oi oi-phone"" href=""/Docs/MakeCall"">&nbsp;&nbsp;MakeCall</a><br>
    <a class=""oi oi-phone"" href=""/Docs/MakeCallPlayFile"">&nbsp;&nbsp;MakeCallPlayFile</a><br>
    <a class=""oi oi-phone"" href=""/Docs/TransferCall"">&nbsp;&nbsp;TransferCall</a><br>
    <a class=""oi oi-phone"" href=""/Docs/TransferCall2"">&nbsp;&nbsp;TransferCall2</a><br>
    <a class=""oi oi-phone"" href=""/Docs/TransferCall3"">&nbsp;&nbsp;TransferCall3</a><br>
    <a class=""oi oi-phone"" href=""/Docs/WhisperTo2"">&nbsp;&nbsp;WhisperTo2</a><br>
</article>
<br>
<br>
");
            __builder.AddMarkupContent(3, "<h5>.Net Client</h5>\r\n");
            // Every .Net Client entry shares the single /NoDocs target, so these names lead to no
            // per-method page.
            __builder.AddMarkupContent(4, @"<article>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;BargeInCall()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;DropCall()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;DropCall2()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;DropCall3()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;DropCallWithExtension()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;Listen2()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;MakeCall()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;MakeCallPlayFile()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;TransferCall()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;TransferCall2()</a><br>
    <a class=""oi oi-phone"" href=""/NoDocs"">&nbsp;&nbsp;WhisperTo2()</a><br>
</article>
<br>");
        }
    }
}
