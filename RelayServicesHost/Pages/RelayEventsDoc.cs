/*
 * Renders a routable Blazor page of fixed documentation markup, built by hand with a
 * RenderTreeBuilder, and lets the user copy the top-level files of a server-side wwwroot folder
 * into the browser. Clicking the first download icon runs DownLoadFiles. That method resolves the
 * folder into the path field, lists its files, and hands each one to SaveZip. SaveZip reads the
 * bytes, encodes them as base64 and passes them to SaveAsBase64, which calls a browser-side
 * SaveFile function through the injected JsRuntime. Files are sent one after another, and each is
 * awaited before the next is read. Everything else on the page is constant HTML and a style block,
 * so the rendered output never depends on component state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace RelayServicesHost.Pages
{
    /// <summary>
    /// Maps the component to the /RelayEventsDoc route, so the router creates it when that path is
    /// visited; Blazor route matching ignores case. The class derives directly from ComponentBase
    /// and overrides BuildRenderTree itself instead of using a .razor template. Every frame,
    /// sequence number and element nesting below is therefore written out explicitly and must be
    /// kept consistent by hand when the markup is edited.
    /// </summary>
    [Route("/RelayEventsDoc")]
    public class RelayEventsDoc : ComponentBase
    {
        /// <summary>
        /// Folder that DownLoadFiles resolves before it lists files. It starts as null and is
        /// rewritten on every click, so it only holds a meaningful value during and after a
        /// download run.
        /// </summary>
        private string path;
        public MySettings _mySettings;

        /// <summary>
        /// Emits the whole page in one pass. Each call carries a literal sequence number, 0 through
        /// 28, rising in source order. The renderer diffs successive renders by these numbers, so
        /// they must stay unique and fixed per call site. A call inserted between two existing ones
        /// needs a number between theirs, or the calls after it must be renumbered. Only the
        /// anchor's click callback is built from code; all other content is constant text, so the
        /// structure and text are the same on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Page header. AddMarkupContent inserts the string as raw HTML without encoding, so
            // the verbatim literal's doubled quotes become ordinary quotes in the output. Any
            // angle brackets in the string are parsed as tags, not shown as text.
            builder.AddMarkupContent(0, @"<div class=""content-header"">
    <h3>Relay Events Documentation</h3>
</div>
");
            // Spacer div whose only content is a non-breaking space, so it still takes up one line
            // of height.
            builder.AddMarkupContent(1, @"<div id=""spacerDiv"">&nbsp;</div>

");
            // Opens the first of five nested elements: the container div, the row div, the styled
            // div, the paragraph and the download anchor. Each OpenElement here is matched by one
            // of the five CloseElement calls further down, taken in reverse order. Dropping or
            // adding one shifts which element the later content lands in.
            builder.OpenElement(2, "div");
            // An AddAttribute call must come straight after its OpenElement and before any child
            // content, such as the whitespace markup on the next line. Otherwise the builder
            // throws, because attributes can no longer be attached to that element.
            builder.AddAttribute(3, "class", "container");
            // These short markup strings of line breaks and spaces reproduce the indentation of a
            // source template as text nodes between the elements. They add only whitespace and
            // carry no visible content.
            builder.AddMarkupContent(4, "\r\n    ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");
            builder.AddMarkupContent(7, "\r\n        ");
            // Third nesting level: a div inside the row, given its own inline spacing.
            builder.OpenElement(8, "div");
            // The inline style gives this div a 12px bottom gap and full width, the same values
            // the second download block uses further down, so the two rows line up alike.
            builder.AddAttribute(9, "style", "padding-bottom: 12px;width:100%;");
            builder.AddMarkupContent(10, "\r\n            ");
            builder.OpenElement(11, "p");
            // block_ is defined in the style block emitted at sequence 26. That block is rendered
            // later in the same page, but the class still applies once the whole page is in the
            // DOM.
            builder.AddAttribute(12, "class", "block_");
            // Caption text of the row, placed before the anchor inside the same paragraph so the
            // icon follows it on the same line.
            builder.AddMarkupContent(13, "\r\n                Get Latest RelayServices Data and RelayServices Shared dll's :\r\n                ");
            // Opens the download anchor. Its four attributes follow immediately at sequences 15 to
            // 18, before any child content, as the builder requires.
            builder.OpenElement(14, "a");
            // Font icon classes and a pointer cursor make the anchor look clickable. It has no
            // href, so the browser does nothing on its own, and a click reaches the page only
            // through the onclick callback below.
            builder.AddAttribute(15, "class", "fa fa-download btn");
            builder.AddAttribute(16, "style", "cursor: pointer; ");
            // Wraps DownLoadFiles in an EventCallback with this component as the receiver. Blazor
            // then routes the browser click through the component's event handling, which asks the
            // component to re-render once the handler returns control. The MouseEventArgs from the
            // click are not passed on, because the overload chosen takes a method with no
            // parameters.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownLoadFiles));
            builder.AddAttribute(18, "download", "test");
            // Link content: two non-breaking spaces, then the download icon image, loaded by a
            // path relative to the page's URL.
            builder.AddMarkupContent(19, "\r\n                    &nbsp;&nbsp<img src=\"../download_zip.png\" style=\"padding-left:10px;\">\r\n                ");
            // Closes the anchor. The next four CloseElement calls close, in order, the paragraph
            // (sequence 11), the styled div (8), the row div (5) and the container div (2).
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n");
            builder.CloseElement();
            // Whitespace after the closed container, separating it from the next markup frame.
            builder.AddMarkupContent(24, "\r\n");
            // Second download row, written as a single static markup string instead of builder
            // calls. Its anchor has an href and a download attribute, so the browser fetches the
            // sample archive itself and never calls into the component. Changing this download
            // means editing the string, not the C# methods below. The long run of non-breaking
            // spaces pushes the icon to the right of the caption.
            builder.AddMarkupContent(25, @"<div class=""container"">
    <div class=""row"">
        <div style=""padding-bottom: 12px;width:100%;"">
            <p class=""block_"">
                Relay Event Sample project (.Net FrameWork 4.7.2) :
                <a class=""fa fa-download btn"" style=""cursor: pointer; "" href=""https://files.example/relaytemp/RelayServicesTester.zip"" download=""RelayServicesTester"">
                    &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<img src=""../download_zip.png"" style=""padding-left:10px;"">
                </a>
            </p>
        </div>
    </div>
</div>
");
            // Style rules for the documentation markup that follows. The style element sits in the
            // page body, so browsers apply its rules to the whole document while this page is
            // shown, not only to this component. An element elsewhere in the app that uses one of
            // these class names is restyled too. The doubled quotes around the font name are the
            // verbatim string's escape and render as ordinary quotes. The @page rule affects only
            // printed output.
            builder.AddMarkupContent(26, @"<style>
    .block_ {
        display: block;
        font-size: 1.41667em;
        font-weight: bold;
        line-height: 1.2;
        margin-bottom: 10pt;
        margin-left: 0;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-left: 0;
        padding-right: 0;
        padding-top: 0
    }

    .block_1 {
        display: block;
        line-height: 1.2;
        margin-bottom: 10pt;
        margin-left: 0;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-left: 0;
        padding-right: 0;
        padding-top: 0
    }

    .block_2 {
        display: list-item;
        line-height: 1.2;
        margin-bottom: 0;
        margin-left: 36pt;
        padding-bottom: 0;
        padding-top: 0
    }

    .block_3 {
        display: list-item;
        line-height: 1.2;
        margin-bottom: 0;
        margin-left: 36pt;
        margin-top: 0;
        padding-bottom: 0;
        padding-top: 0
    }

    .block_4 {
        display: block;
        font-family: serif;
        font-size: 0.75em;
        line-height: 1.15;
        margin-bottom: 10pt;
        margin-left: 36pt;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-left: 0;
        padding-right: 0;
        padding-top: 0
    }

    .block_5 {
        display: list-item;
        line-height: 1.2;
        margin-bottom: 10pt;
        margin-left: 36pt;
        padding-bottom: 0;
        padding-top: 0
    }

    .block_6 {
        display: block;
        line-height: 1.2;
        margin-bottom: 10pt;
        margin-left: 18pt;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-left: 0;
        padding-right: 0;
        padding-top: 0
    }

    .block_7 {
        display: list-item;
        line-height: 1.2;
        margin-bottom: 0;
        margin-left: 54pt;
        margin-top: 0;
        padding-bottom: 0;
        padding-top: 0
    }

    .block_8 {
        display: list-item;
        line-height: 1.2;
        margin-bottom: 10pt;
        margin-left: 54pt;
        margin-top: 0;
        padding-bottom: 0;
        padding-top: 0
    }

    .block_9 {
        display: list-item;
        line-height: 1.2;
        margin-bottom: 10pt;
        margin-left: 36pt;
        margin-top: 0;
        padding-bottom: 0;
        padding-top: 0
    }

    .block_10 {
        display: block;
        font-family: serif;
        font-size: 0.75em;
        line-height: 1.15;
        margin-bottom: 10pt;
        margin-left: 0;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-left: 0;
        padding-right: 0;
        padding-top: 0
    }

    .block_11 {
        display: block;
        line-height: 1.2;
        margin-bottom: 10pt;
        margin-left: 0;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-left: 0;
        padding-right: 0;
        padding-top: 0;
        page-break-after: always
    }

    .block_12 {
        display: block;
        line-height: 1.2;
        margin-bottom: 10pt;
        margin-left: 36pt;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-left: 0;
        padding-right: 0;
        padding-top: 0
    }

    .block_13 {
        color: #76923C;
        display: block;
        line-height: 1.2;
        margin-bottom: 10pt;
        margin-left: 0;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-left: 0;
        padding-right: 0;
        padding-top: 0
    }

    .calibre {
        display: block;
        font-family: ""Calibri"", sans-serif;
        font-size: 1em;
        margin-bottom: 0;
        margin-left: 5pt;
        margin-right: 5pt;
        margin-top: 0;
        padding-left: 0;
        padding-right: 0
    }

    .calibre1 {
        line-height: 1.2;
        white-space: pre-wrap
    }

    .calibre2 {
        display: block;
        line-height: 1.2
    }

    .calibre3 {
        font-weight: bold;
        line-height: 1.2
    }

    .calibre4 {
        display: block;
        line-height: 1.2;
        page-break-after: always
    }

    .list_ {
        display: block;
        list-style-type: disc;
        margin-bottom: 0;
        margin-left: 0;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-right: 0;
        padding-top: 0;
        padding-left: 0
    }

    .list_1 {
        display: block;
        list-style-type: decimal;
        margin-bottom: 0;
        margin-left: 0;
        margin-right: 0;
        margin-top: 0;
        padding-bottom: 0;
        padding-right: 0;
        padding-top: 0;
        padding-left: 0
    }

    .tab {
        line-height: 1.2;
        white-space: pre
    }

    .text_ {
        color: #76923C;
        line-height: 1.2
    }

    @page {
        margin-bottom: 5pt;
        margin-top: 5pt
    }
</style>


");
            // Main documentation body as one fixed HTML string. It covers an introduction,
            // prerequisites, setup steps with a sample settings file and package list, then sample
            // C# declarations, construction, handler wiring, hub subscription and empty handler
            // bodies. Code samples are paragraph text styled by the classes above.
            // AddMarkupContent does no encoding, so any sample code added here that contains angle
            // brackets or ampersands must be written as HTML entities, or it will be parsed as
            // markup. List items set value attributes so numbering continues across separate
            // ordered lists; for example, the third list starts at 3 although it is a new list.
            builder.AddMarkupContent(27, @"<div class=""calibre"" id=""calibre_link-0"">
    <p class=""block_"">Introduction</p>
    <p class=""block_1"">The Corvex API includes the ability to subscribe to 3CX and file system events<span class=""calibre1""> using SignalR.  While it is also possible to subscribe to events using </span>Websockets (underlying technology implemented by SignalR), using Websockets directly is outside the scope of this document. <br class=""calibre2""><br class=""calibre2"">The following instructions assume you are developing a .Net Core 3.1 solution in C#<span class=""calibre1""> using Visual Studio.  </span></p>
    <p class=""block_"">Prerequisites</p>
    <ul class=""list_"">
        <li class=""block_2"">Visual Studio 2019</li>
        <li class=""block_3"">.NET Core 3.1</li>
        <li class=""block_3"">3CX Version V16</li>
        <li class=""block_3"">Latest Version of <b class=""calibre3"">RelayServices.Shared.dll (.Net Standard 2.1)</b></li>
        <li class=""block_3"">Latest Version of Corvex Relay</li>
    </ul>
    <p class=""block_4"">&nbsp;</p>
    <p class=""block_"">Create a new project</p>
    <ol class=""list_1"">
        <li class=""block_5"">Create a new .Net Core C# Class Library project in Visual Studio.<br class=""calibre2"">&nbsp;</li>
    </ol>
    <p class=""block_1"">{</p>
    <p class=""block_1""><span class=""calibre1"">  ""</span>Serilog"": {</p>
    <p class=""block_1""><span class=""calibre1"">    ""Using"": [</span></p>
    <p class=""block_1""><span class=""calibre1"">      ""</span>Serilog.Sinks.Console""</p>
    <p class=""block_1""><span class=""calibre1"">    ],</span></p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>MinimumLevel"": ""Information"",</p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>WriteTo"": [</p>
    <p class=""block_1""><span class=""calibre1"">      {</span></p>
    <p class=""block_1""><span class=""calibre1"">        ""Name"": ""Console""</span></p>
    <p class=""block_1""><span class=""calibre1"">      },</span></p>
    <p class=""block_1""><span class=""calibre1"">      {</span></p>
    <p class=""block_1""><span class=""calibre1"">        ""Name"": ""File"",</span></p>
    <p class=""block_1""><span class=""calibre1"">        ""</span>Args"": {</p>
    <p class=""block_1""><span class=""calibre1"">          ""</span>path"": ""./logs/log.txt"",</p>
    <p class=""block_1""><span class=""calibre1"">          ""</span>rollingInterval"": ""Day"",</p>
    <p class=""block_1""><span class=""calibre1"">          ""</span>retainedFileCountLimit"": 7</p>
    <p class=""block_1""><span class=""calibre1"">        }</span></p>
    <p class=""block_1""><span class=""calibre1"">      }</span></p>
    <p class=""block_1""><span class=""calibre1"">    ],</span></p>
    <p class=""block_1""><span class=""calibre1"">    ""Enrich"": [</span></p>
    <p class=""block_1""><span class=""calibre1"">      ""</span>FromLogContext""</p>
    <p class=""block_1""><span class=""calibre1"">    ]</span></p>
    <p class=""block_1""><span class=""calibre1"">  },</span></p>
    <p class=""block_1""><span class=""calibre1"">  ""</span>AppSettings"": {</p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>RelayServicesDnsName"": ""LocalHost"",</p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>RelayServicesPort"": ""8900"",</p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>RelayServicesProtocol"": ""http"",</p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>ApiVersion"": ""api""</p>
    <p class=""block_1""><span class=""calibre1"">  }</span></p>
    <p class=""block_1"">}</p>
    <p class=""block_1"">""Enrich"": [</p>
    <p class=""block_1""><span class=""calibre1"">      ""</span>FromLogContext""</p>
    <p class=""block_1""><span class=""calibre1"">    ]</span></p>
    <p class=""block_1""><span class=""calibre1"">  },</span></p>
    <p class=""block_1""><span class=""calibre1"">  ""</span>AppSettings"": {</p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>RelayServicesDnsName"": ""LocalHost"",</p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>RelayServicesPort"": ""8800"",</p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>RelayServicesProtocol"": ""http"",</p>
    <p class=""block_1""><span class=""calibre1"">    ""</span>ApiVersion"": ""api""</p>
    <p class=""block_1""><span class=""calibre1"">  }</span></p>
    <p class=""block_1"">}</p>
    <ol class=""list_1"">
        <li value=""2"" class=""block_5"">Add an appsetings.json file to your project with the following contents:</li>
    </ol>
    <p class=""block_6""></p>
    <ol class=""list_1"">
        <li value=""3"" class=""block_2"">In your project, add the following nuget packages:<br class=""calibre2"">&nbsp;</li>
    </ol>
    <ul class=""list_"">
        <li class=""block_7"">Microsoft.Extensions.Configuration.FileExtensions</li>
        <li class=""block_7"">Serilog.Sinks.File</li>
        <li class=""block_7"">Microsoft.Extensions.Configuration</li>
        <li class=""block_7"">Serilog.Settings.Configuration</li>
        <li class=""block_7"">Microsoft.Extensions.Configuration.Json</li>
        <li class=""block_8"">Serilog.Sinks.Console<br class=""calibre2"">&nbsp;</li>
    </ul>
    <p class=""block_"">Connect to Relay and Subscribe to Events</p>
    <ol class=""list_1"">
        <li value=""4"" class=""block_2"">Create a new class file (.cs) with the desired class level variables, objects and handlers<span class=""calibre1"">.  </span>It is only necessary to add the events needed for your specific requirements.</li>
        <li class=""block_9"">Create Class level Variables</li>
    </ol>

    <p class=""block_1""><span class=""text_"">//Relay init<span class=""calibre1"">  </span></span><span class=""text_""><br class=""calibre2""></span>public static Client rsClient { get; set; }</p>
    <p class=""block_1""><span class=""text_"">// Watchers<br class=""calibre2""></span>private RecordingEvents recordingEvents;<br class=""calibre2"">private VoicemailEvents voicemailEvents;<br class=""calibre2"">private CdrEvents cdrEvents;<br class=""calibre2""><br class=""calibre2""><span class=""text_"">// Presence<br class=""calibre2""></span>private PresenceUpdateEvents presenceUpdateEvents;</p>
    <p class=""block_1""><span class=""text_"">// Queue Login Status<br class=""calibre2""></span>private QueueLoginStatusUpdateEvents queueLoginStatusUpdateEvents;</p>
    <p class=""block_1""><span class=""text_"">// Generic 3CX Events <br class=""calibre2""></span>private TcxInsertEvents tcxInsertEvents;<span class=""text_""><br class=""calibre2""></span>private TcxUpdateEvents tcxUpdateEvents;<span class=""text_""><br class=""calibre2""></span>private TcxDeleteEvents tcxDeleteEvents;</p>
    <p class=""block_1""><span class=""text_"">// Connection Events<br class=""calibre2""></span>private ConnectionInsertEvents connectionInsertEvents;<span class=""text_""><br class=""calibre2""></span>private ConnectionUpdateEvents connectionUpdateEvents;<span class=""text_""><br class=""calibre2""></span>private ConnectionDeleteEvents connectionDeleteEvents;</p>
    <p class=""block_1""><span class=""text_"">// DN Events<br class=""calibre2""></span>private DnInsertEvents dnInsertEvents;<span class=""text_""><br class=""calibre2""></span>private DnUpdateEvents dnUpdateEvents;<span class=""text_""><br class=""calibre2""></span>private DnDeleteEvents dnDeleteEvents;</p>
    <p class=""block_1""><span class=""text_"">// Forward Profile Events<br class=""calibre2""></span>private FwdProfileInsertEvents fwdProfileInsertEvents;<span class=""text_""><br class=""calibre2""></span>private FwdProfileUpdateEvents fwdProfileUpdateEvents;<span class=""text_""><br class=""calibre2""></span>private FwdProfileDeleteEvents fwdProfileDeleteEvents;</p>
    <p class=""block_1""><span class=""text_"">// Group Events<br class=""calibre2""></span>private GroupInsertEvents groupInsertEvents;<br class=""calibre2"">private GroupUpdateEvents groupUpdateEvents;<br class=""calibre2"">private GroupDeleteEvents groupDeleteEvents;</p>
    <p class=""block_1""><span class=""text_"">// Parameter Events<br class=""calibre2""></span>private ParameterInsertEvents parameterInsertEvents;<span class=""text_""><br class=""calibre2""></span>private ParameterUpdateEvents parameterUpdateEvents;<span class=""text_""><br class=""calibre2""></span>private ParameterDeleteEvents parameterDeleteEvents;</p>

    <p class=""block_1""><span class=""text_"">// Registration Events<br class=""calibre2""></span>private RegistrationInsertEvents RegistrationInsertEvents;<span class=""text_""><br class=""calibre2""></span>private RegistrationUpdateEvents RegistrationUpdateEvents;<span class=""text_""><br class=""calibre2""></span>private RegistrationDeleteEvents RegistrationDeleteEvents;</p>
    <p class=""block_1""><span class=""text_"">// OutboundRule Events<br class=""calibre2""></span>private OutboundRuleInsertEvents OutboundRuleInsertEvents;<span class=""text_""><br class=""calibre2""></span>private OutboundRuleUpdateEvents OutboundRuleUpdateEvents;<span class=""text_""><br class=""calibre2""></span>private OutboundRuleDeleteEvents OutboundRuleDeleteEvents;</p>

    <p class=""block_11"">&nbsp;</p>
    <p class=""block_"">Instantiate Objects</p>
    <p class=""block_""></p>
    <p class=""block_1""><span class=""text_"">//Instantiate a new Relay Client object<br class=""calibre2""></span>rsClient = new Client();</p>
    <p class=""block_1""><span class=""text_"">// Setup file system watchers<br class=""calibre2""></span>recordingEvents = new RecordingEvents();<br class=""calibre2"">voicemailEvents = new VoicemailEvents();<br class=""calibre2"">cdrEvents = new CdrEvents();</p>
    <p class=""block_1""><span class=""text_"">// Presence<br class=""calibre2""></span>presenceUpdateEvents = new PresenceUpdateEvents();</p>
    <p class=""block_1""><span class=""text_"">// Queue Login Status<br class=""calibre2""></span>queueLoginStatusUpdateEvents = new QueueLoginStatusUpdateEvents();</p>
    <p class=""block_1""><span class=""text_"">// 3CX Events<br class=""calibre2""></span>tcxInsertEvents = new TcxInsertEvents();<span class=""text_""><br class=""calibre2""></span>tcxUpdateEvents = new TcxUpdateEvents();<span class=""text_""><br class=""calibre2""></span>tcxDeleteEvents = new TcxDeleteEvents();</p>
    <p class=""block_1""><span class=""text_"">// Connection Events<br class=""calibre2""></span>connectionInsertEvents = new ConnectionInsertEvents();<br class=""calibre2"">connectionUpdateEvents = new ConnectionUpdateEvents();<br class=""calibre2"">connectionDeleteEvents = new ConnectionDeleteEvents();</p>
    <p class=""block_1""><span class=""text_"">// DN Events<br class=""calibre2""></span>dnInsertEvents = new DnInsertEvents();<span class=""text_""><br class=""calibre2""></span>dnUpdateEvents = new DnUpdateEvents();<span class=""text_""><br class=""calibre2""></span>dnDeleteEvents = new DnDeleteEvents();</p>
    <p class=""block_1""><span class=""text_"">// Forward Profile Events<br class=""calibre2""></span>fwdProfileInsertEvents = new FwdProfileInsertEvents();<br class=""calibre2"">fwdProfileUpdateEvents = new FwdProfileUpdateEvents();<br class=""calibre2"">fwdProfileDeleteEvents = new FwdProfileDeleteEvents();</p>
    <p class=""block_1""><span class=""text_"">// Group Events<br class=""calibre2""></span>groupInsertEvents = new GroupInsertEvents();<span class=""text_""><br class=""calibre2""></span>groupUpdateEvents = new GroupUpdateEvents();<span class=""text_""><br class=""calibre2""></span>groupDeleteEvents = new GroupDeleteEvents();</p>
    <p class=""block_1""><span class=""text_"">// Parameter Events<br class=""calibre2""></span>parameterInsertEvents = new ParameterInsertEvents();<span class=""text_""><br class=""calibre2""></span>parameterUpdateEvents = new ParameterUpdateEvents();<span class=""text_""><br class=""calibre2""></span>parameterDeleteEvents = new ParameterDeleteEvents();</p>

    <p class=""block_1""><span class=""text_"">// Registration Events<br class=""calibre2""></span>RegistrationInsertEvents = new RegistrationInsertEvents();<span class=""text_""><br class=""calibre2""></span>RegistrationUpdateEvents = new RegistrationUpdateEvents();<span class=""text_""><br class=""calibre2""></span>RegistrationDeleteEvents = new RegistrationDeleteEvents();</p>
    <p class=""block_1""><span class=""text_"">// OutboundRule Events<br class=""calibre2""></span>OutboundRuleInsertEvents = new OutboundRuleInsertEvents();<span class=""text_""><br class=""calibre2""></span>OutboundRuleUpdateEvents = new OutboundRuleUpdateEvents();<span class=""text_""><br class=""calibre2""></span>OutboundRuleDeleteEvents = new OutboundRuleDeleteEvents();</p>


    <p class=""block_11"">&nbsp;</p>
    <p class=""block_"">Create Handlers</p>
    <p class=""block_1""><span class=""text_"">// File System Watcher Events<br class=""calibre2""></span>recordingEvents.RecordingEvent += HandleRecordingEvent;<span class=""text_""><br class=""calibre2""></span>voicemailEvents.VoicemailEvent += HandleVoicemailEvent;<span class=""text_""><br class=""calibre2""></span>cdrEvents.CdrEvent += HandleCdrEvent;</p>
    <p class=""block_1""><span class=""text_"">// Presence Events<br class=""calibre2""></span>presenceUpdateEvents.UpdateEvent += HandlePresenceUpdateEvent;</p>
    <p class=""block_1""><span class=""text_"">// Queue Login Status Events<br class=""calibre2""></span>queueLoginStatusUpdateEvents.UpdateEvent += HandleQueueLoginStatusUpdateEvent;</p>
    <p class=""block_1""><span class=""text_"">// 3CX Generic Events<br class=""calibre2""></span>tcxInsertEvents.InsertEvent += HandleTcxInsertEvent;<span class=""text_""><br class=""calibre2""></span>tcxUpdateEvents.UpdateEvent += HandleTcxUpdateEvent;<span class=""text_""><br class=""calibre2""></span>tcxDeleteEvents.DeleteEvent += HandleTcxDeleteEvent;</p>
    <p class=""block_1""><span class=""text_"">// Connection Events<br class=""calibre2""></span>connectionInsertEvents.InsertEvent += HandleConnectionInsertEvent;<span class=""text_""><br class=""calibre2""></span>connectionUpdateEvents.UpdateEvent += HandleConnectionUpdateEvent;<span class=""text_""><br class=""calibre2""></span>connectionDeleteEvents.DeleteEvent += HandleConnectionDeleteEvent;</p>
    <p class=""block_1""><span class=""text_"">// DN Events<br class=""calibre2""></span>dnInsertEvents.InsertEvent += HandleDnInsertEvent;<span class=""text_""><br class=""calibre2""></span>dnUpdateEvents.UpdateEvent += HandleDnUpdateEvent;<span class=""text_""><br class=""calibre2""></span>dnDeleteEvents.DeleteEvent += HandleDnDeleteEvent;</p>
    <p class=""block_1""><span class=""text_"">// Forward Profile Events<br class=""calibre2""></span>fwdProfileInsertEvents.InsertEvent += HandleFwdProfileInsertEvent;<span class=""text_""><br class=""calibre2""></span>fwdProfileUpdateEvents.UpdateEvent += HandleFwdProfileUpdateEvent;<span class=""text_""><br class=""calibre2""></span>fwdProfileDeleteEvents.DeleteEvent += HandleFwdProfileDeleteEvent;</p>
    <p class=""block_1""><span class=""text_"">// Group Events<br class=""calibre2""></span>groupInsertEvents.InsertEvent += HandleGroupInsertEvent;<span class=""text_""><br class=""calibre2""></span>groupUpdateEvents.UpdateEvent += HandleGroupUpdateEvent;<span class=""text_""><br class=""calibre2""></span>groupDeleteEvents.DeleteEvent += HandleGroupDeleteEvent;</p>
    <p class=""block_1""><span class=""text_"">// Parameter Events<br class=""calibre2""></span>parameterInsertEvents.InsertEvent += HandleParameterInsertEvent;<span class=""text_""><br class=""calibre2""></span>parameterUpdateEvents.UpdateEvent += HandleParameterUpdateEvent;<span class=""text_""><br class=""calibre2""></span>parameterDeleteEvents.DeleteEvent += HandleParameterDeleteEvent</p>

    <p class=""block_1""><span class=""text_"">// Registration Events<br class=""calibre2""></span>RegistrationInsertEvents.InsertEvent += HandleRegistrationInsertEvent;<span class=""text_""><br class=""calibre2""></span>RegistrationUpdateEvents.UpdateEvent += HandleRegistrationUpdateEvent;<span class=""text_""><br class=""calibre2""></span>RegistrationDeleteEvents.DeleteEvent += HandleRegistrationDeleteEvent</p>
    <p class=""block_1""><span class=""text_"">// OutboundRule Events<br class=""calibre2""></span>OutboundRuleInsertEvents.InsertEvent += HandleOutboundRuleInsertEvent;<span class=""text_""><br class=""calibre2""></span>OutboundRuleUpdateEvents.UpdateEvent += HandleOutboundRuleUpdateEvent;<span class=""text_""><br class=""calibre2""></span>OutboundRuleDeleteEvents.DeleteEvent += HandleOutboundRuleDeleteEvent</p>


    <p class=""block_11"">&nbsp;</p>
    <p class=""block_"">Subscribe to SignalR Events</p>
    <p class=""block_1""><span class=""text_"">// File System Watchers<br class=""calibre2""></span>await recordingEvents.ConnectToHub();<br class=""calibre2"">await voicemailEvents.ConnectToHub();<br class=""calibre2"">await cdrEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// Presence<br class=""calibre2""></span>await presenceUpdateEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// Queue Login Status<br class=""calibre2""></span>await queueLoginStatusUpdateEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// 3CX Generic events<br class=""calibre2""></span>await tcxInsertEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await tcxUpdateEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await tcxDeleteEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// Connection<br class=""calibre2""></span>await connectionInsertEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await connectionUpdateEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await connectionDeleteEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// DN<br class=""calibre2""></span>await dnInsertEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await dnUpdateEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await dnDeleteEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// Forward Profile<br class=""calibre2""></span>await fwdProfileInsertEvents.ConnectToHub();<br class=""calibre2"">await fwdProfileUpdateEvents.ConnectToHub();<br class=""calibre2"">await fwdProfileDeleteEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// Group<br class=""calibre2""></span>await groupInsertEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await groupUpdateEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await groupDeleteEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// Parameter<br class=""calibre2""></span>await parameterInsertEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await parameterUpdateEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await parameterDeleteEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// Registration<br class=""calibre2""></span>await RegistrationInsertEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await RegistrationUpdateEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await RegistrationDeleteEvents.ConnectToHub();</p>
    <p class=""block_1""><span class=""text_"">// OutboundRule<br class=""calibre2""></span>await OutboundRuleInsertEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await OutboundRuleUpdateEvents.ConnectToHub();<span class=""text_""><br class=""calibre2""></span>await OutboundRuleDeleteEvents.ConnectToHub();</p>

    <p class=""block_11"">&nbsp;</p>
    <p class=""block_"">Implement Handlers</p>
    <p class=""block_1""><span class=""text_"">// File System Watchers<br class=""calibre2""></span>private void HandleRecordingEvent(object sender, RecordingEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleVoicemailEvent(object sender, VoicemailEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleCdrEvent(object sender, CdrEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1""><span class=""text_"">// Presence<br class=""calibre2""></span>private void HandlePresenceUpdateEvent(object sender, PresenceEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1""><span class=""text_"">// Queue Login Status<br class=""calibre2""></span>private void HandleQueueLoginStatusUpdateEvent(object sender, QueueLoginStatusUpdateEventArgs e)<span class=""text_""><br class=""calibre2""></span>{ <span class=""text_""><br class=""calibre2""></span>}</p>
    <p class=""block_1""><span class=""text_"">// Generic 3CX events</span><br class=""calibre2"">private void HandleTcxInsertEvent(object sender, NotificationEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleTcxUpdateEvent(object sender, NotificationEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleTcxDeleteEvent(object sender, NotificationEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1""><span class=""text_"">// Connection<br class=""calibre2""></span>private void ShowConnectionEvent(ConnectionEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleConnectionInsertEvent(object sender, ConnectionEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleConnectionUpdateEvent(object sender, ConnectionEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleConnectionDeleteEvent(object sender, ConnectionEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1""><span class=""text_"">// DN<br class=""calibre2""></span>private void ShowDnEvent(DnEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleDnInsertEvent(object sender, DnEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleDnUpdateEvent(object sender, DnEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleDnDeleteEvent(object sender, DnEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1""><span class=""text_"">// Forward Profile<br class=""calibre2""></span>private void ShowFwdProfileEvent(FwdProfileEventArgs e)<span class=""text_""><br class=""calibre2"">{<br class=""calibre2"">}</span></p>
    <p class=""block_1"">private void HandleFwdProfileInsertEvent(object sender, FwdProfileEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleFwdProfileUpdateEvent(object sender, FwdProfileEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}<br class=""calibre2""><br class=""calibre2"">private void HandleFwdProfileDeleteEvent(object sender, FwdProfileEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}<br class=""calibre2""><br class=""calibre2""><span class=""text_"">// Group<br class=""calibre2""></span>private void ShowGroupEvent(GroupEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleGroupInsertEvent(object sender, GroupEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleGroupUpdateEvent(object sender, GroupEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleGroupDeleteEvent(object sender, GroupEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <span class=""text_

          "">// Parameter</span>
    <p class=""block_1"">private void ShowParameterEvent(ParameterEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleParameterInsertEvent(object sender, ParameterEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleParameterUpdateEvent(object sender, ParameterEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleParameterDeleteEvent(object sender, ParameterEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <span class=""text_"">// Registration</span>
    <p class=""block_1"">private void HandleRegistrationInsertEvent(object sender, RegistrationEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleRegistrationUpdateEvent(object sender, RegistrationEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleRegistrationDeleteEvent(object sender, RegistrationEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <span class=""text_"">// OutboundRule</span>
    <p class=""block_1"">private void HandleOutboundRuleInsertEvent(object sender, OutboundRuleEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleOutboundRuleUpdateEvent(object sender, OutboundRuleEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>
    <p class=""block_1"">private void HandleOutboundRuleDeleteEvent(object sender, OutboundRuleEventArgs e)<br class=""calibre2"">{<br class=""calibre2"">}</p>

    <p class=""block_11"">&nbsp;</p>

    <br>

</div>

");
            // Closing section: a short worked example of subscribing to one kind of event,
            // followed by notes on what that event means. It is a separate markup frame with its
            // own sequence number, so it can be edited or removed without touching the main body
            // string. It uses the same class names as the main body and so picks up the same
            // styling.
            builder.AddMarkupContent(28, @"<div class=""calibre"" id=""calibre_link-0"">
    <p class=""block_"">Example:</p>
    <p class=""block_"">The following simplified example demonstrates how to subscribe to new phone call events:<br class=""calibre1"">&nbsp;</p>
    <p class=""block_1"">public class MyLibrary<br class=""calibre1"">{<br class=""calibre1""><span class=""calibre2"">        public static RelayServicesClient rsClient { get; set; } </span></p>
    <p class=""block_1""><span class=""calibre2"">        </span><span class=""text_"">// Connection Events<br class=""calibre1""></span><span class=""calibre2"">        private ConnectionInsertEvents connectionInsertEvents;</span></p>
    <p class=""block_1""><span class=""calibre2"">        public Library()</span><span class=""calibre2"">{</span><br class=""calibre1""><span class=""text_""><span class=""calibre2"">            // Initialize connection to Relay</span></span><span class=""calibre2"">            </span>rsClient = new RelayServicesClient();</p>
    <p class=""block_1""><span class=""calibre2"">            </span><span class=""text_"">// Insert Event<br class=""calibre1""></span><span class=""calibre2"">            </span>connectionInsertEvents = new ConnectionInsertEvents();</p>
    <p class=""block_1""><span class=""calibre2"">           </span><span class=""text_"">// Insert Handler<br class=""calibre1""></span><span class=""calibre2"">           </span>connectionInsertEvents.InsertEvent += HandleConnectionInsertEvent;</p>
    <p class=""block_1""><span class=""text_""><span class=""calibre2"">//Subscribe to SignalR event</span></span><span class=""calibre2"">          </span>await connectionInsertEvents.ConnectToHub();<br class=""calibre1""><span class=""calibre2"">      </span><span class=""calibre2"">  }</span></p>
    <p class=""block_1""><span class=""text_""><span class=""calibre2"">// Handle Event</span></span><span class=""calibre2"">private void HandleConnectionInsertEvent(object sender, ConnectionEventArgs e) </span><span class=""calibre2"">        {</span><span class=""calibre2"">}</span><br class=""calibre1"">}</p>
    <p class=""block_1"">&nbsp;</p>
    <p class=""block_"">Notes:</p>
    <p class=""block_5"">""Connection"" events are phone call events</p>
    <p class=""block_5"">The ""Insert"" event is fired when a new phone call is created</p>

</div>");
        }

        /// <summary>
        /// Injected by the framework after construction and before the first render. SaveAsBase64
        /// uses this instance for the browser call, so it is set by the time any click can reach
        /// DownLoadFiles.
        /// </summary>
        [Inject] public IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Click handler that sends each file in the Client_dll folder under wwwroot to the
        /// browser. It first resolves the folder into the path field, then lists the folder's
        /// top-level files. For each file it awaits SaveZip before moving on, so only one file is
        /// read and sent at a time. The browser receives the files in the order Directory.GetFiles
        /// returns them, which the file system decides and which is not sorted. An empty folder
        /// produces no browser calls.
        /// </summary>
        public async void DownLoadFiles()
        {

            // The process working directory, which depends on how the host was launched. The
            // folder is found relative to it, not to any configured content root.
            string getCurrentDir = Directory.GetCurrentDirectory();
            try
            {
                // Picks the path separator from the form of the current path: a backslash anywhere
                // means Windows-style paths. For example, a working directory of C:\apps\host
                // gives C:\apps\host\wwwroot\Client_dll, while /srv/host gives
                // /srv/host/wwwroot/Client_dll.
                if (getCurrentDir.Contains("\\"))
                {
                     path = Directory.GetCurrentDirectory() + "\\wwwroot\\Client_dll";
                }
                else
                {
                     path = Directory.GetCurrentDirectory() + "/wwwroot/Client_dll";
                }
            
                // Returns the full paths of the files directly inside the folder; subfolders and
                // the files within them are not included.
                string[] files = Directory.GetFiles(path);
                foreach (string file in files)
                {
                    // Keeps only the last path segment, so the browser gets a bare name such as
                    // lib.dll instead of the server's folder layout.
                    var fileName = Path.GetFileName(file);
                    // Awaited inside the loop, so each file's read and browser call finish before
                    // the next file is opened. Only one file's bytes are handled at a time, and
                    // the browser calls do not overlap.
                    await SaveZip(fileName, file);
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Reads one whole file into a byte array and passes it, encoded as base64, to SaveAsBase64
        /// under the given name. The whole file is held in memory before encoding, so memory use
        /// grows with file size.
        /// </summary>
        private async Task SaveZip(string fileName, string filePath)
        {
            // ReadAllBytes opens, reads and closes the file in a single call, so no file handle
            // stays open across the await that follows.
            byte[] dllbyetes = System.IO.File.ReadAllBytes(filePath);
            // Base64 turns every 3 bytes into 4 characters and pads the last group. A 300,000-byte
            // file becomes a 400,000-character string, and a 10-byte file becomes 16 characters:
            // three full groups plus one padded group.
            await SaveAsBase64(fileName, Convert.ToBase64String(dllbyetes));
        }

        /// <summary>
        /// Calls the browser-side JavaScript function named SaveFile, with the file name first and
        /// the base64 text second. The function is looked up by name on the browser's global scope
        /// when the call is made, so the hosting page must already have loaded it. If it is missing
        /// or throws, the returned task faults with a JSException. InvokeVoidAsync ignores any
        /// value the function returns.
        /// </summary>
        public async Task SaveAsBase64(string fileName, string base64String)
        {
            // Arguments are serialized to JSON for the interop call. The file contents therefore
            // travel as one plain string, which is why the bytes are base64-encoded before this
            // point; a larger file means a larger message.
            await JsRuntime.InvokeVoidAsync(
                "SaveFile",
                    fileName,
                    base64String);
        }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        private List<string> fileList = new List<string>();
    }
}
