/*
 * Renders a documentation page for the WhisperTo2 operation with an inline form to try it. Text
 * boxes bind to the extension and whisperTo fields. The call button runs PerformWhisperTo2, which
 * consults the licensing service before passing both fields to the API service. A bad license key
 * sets showLicenseError instead of calling, and BuildRenderTree shows a popup while that flag
 * holds. The popup's close link resets the flag, so the flag alone carries state between renders.
 */
using System;
using System.Linq.Expressions;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace RelayServicesHost.Pages.Call_Control
{
    /// <summary>
    /// Makes the component reachable at /Docs/WhisperTo2 through the router.
    /// </summary>
    [Route( "/Docs/WhisperTo2" )]
    public class WhisperTo2 : ComponentBase
    {
        /// <summary>
        /// Injected by the container before rendering. Both services are used only inside the click
        /// handler, never while building the tree.
        /// </summary>
        [Inject]
        IApiMethods _apiMethods { get; set; }
        [Inject]
        ILicensing  _licensing  { get; set; }
        /// <summary>
        /// Initialised to an empty string so the bound text box starts blank. The field holds the
        /// latest typed value, written back through the TextChanged callback.
        /// </summary>
        string extension = string.Empty;
        string whisperTo = string.Empty;

        /// <summary>
        /// The license check precedes the call, so with a bad key nothing reaches the API service.
        /// For instance, extension "100" and whisperTo "5550100199" with BadLicenseKey true produce
        /// only the popup on the next render; with a good key both strings are passed unchanged,
        /// even if empty.
        /// </summary>
        void PerformWhisperTo2()
        {
            if ( _licensing.BadLicenseKey )
                showLicenseError = true;
            else
                _apiMethods.WhisperTo2(extension, whisperTo);
        }

        /// <summary>
        /// Becomes true only in PerformWhisperTo2 and false only through the popup's close link. A
        /// licensed click while the popup is open leaves it open.
        /// </summary>
        bool showLicenseError = false;

        /// <summary>
        /// Each call site carries a fixed sequence number that the diffing algorithm uses to pair
        /// elements across renders. Numbers must increase in source order and stay constant, so
        /// inserting content means renumbering what follows rather than reusing a value.
        /// </summary>
        protected override void BuildRenderTree( RenderTreeBuilder builder )
        {
            builder.AddMarkupContent( 0, "<h3>WhisperTo2</h3>\r\n\r\n\r\n" );
            builder.AddMarkupContent( 1, "<h3><b>API:</b> WhisperTo2</h3>\r\n\r\n" );
            builder.AddMarkupContent( 2, "<table style=\"width:100%\">\r\n    <tr>\r\n        <td colspan=\"2\"><h5>Description</h5></td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td colspan=\"2\">\r\n            Initiate a call between a 3CX extension and another extension or outside number\r\n        </td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td>\r\n            <br>\r\n            <h5>REST / RPC</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax:</td>\r\n        <td>WhisperTo2/json</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>http://localhost:8800/api/WhisperTo2/{'extNumber': '100', 'whisperTo': '5550100199' }</td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Status Codes</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>200 OK</td>\r\n        <td>\r\n            Successful Request\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>403 Forbidden</td>\r\n        <td>\r\n            Relay is not licensed for this API.  Be sure the Relay is registered.<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>.Net Client</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax</td>\r\n        <td>WhisperTo2(string extNumber, string whisperTo)</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>\r\n            client.MakeCall(100, 5550100199);<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Parameters</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            extNumber<br>\r\n            Example: 101\r\n            Description:  3CX extension number\r\n        </td>\r\n    </tr>\r\n\r\n    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            whisperTo<br>\r\n            Example: 5550100199\r\n            Description:  3CX extension number or outbount phone number\r\n        </td>\r\n    </tr>\r\n</table>\r\n\r\n<br>\r\n" );
            builder.AddMarkupContent( 3, "<h3 style=\"color:dodgerblue\">Try it</h3>\r\n\r\n" );

            // The form is built with explicit OpenElement calls because the row mixes DevExpress
            // components and an event handler with plain cells. Every OpenElement or OpenComponent
            // needs its matching close in reverse order.
            builder.OpenElement( 4, "table" );
            builder.AddMarkupContent( 5, "\r\n    " );
            builder.OpenElement( 6, "tr" );
            builder.AddMarkupContent( 7, "\r\n        " );
            builder.AddMarkupContent( 8, "<td>Extension:</td>\r\n        " );
            builder.AddMarkupContent( 9, "<td>&nbsp;</td>\r\n        " );

            builder.OpenElement( 10, "td" );
            // The Text, TextChanged and TextExpression attributes reproduce a two-way binding. The
            // box displays extension, each edit updates it, and the expression tells the component
            // which field it edits.
            builder.OpenComponent<DxTextBox>( 11 );
            builder.AddAttribute( 12, "id", "tbExtension" );
            builder.AddAttribute( 13, "style", "width:75px;" );
            builder.AddAttribute( 14, "Text", extension );
            builder.AddAttribute( 15, "TextChanged", new Action<string>( value => extension = value ) );
            builder.AddAttribute( 16, "TextExpression", (Expression<Func<string>>)( () => extension ) );
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent( 17, "\r\n        " );
            builder.AddMarkupContent( 18, "<td>&nbsp;&nbsp;</td>\r\n        " );
            builder.AddMarkupContent( 19, "<td>whisperTo:</td>\r\n        " );
            builder.AddMarkupContent( 20, "<td>&nbsp;</td>\r\n        " );

            builder.OpenElement( 21, "td" );
            builder.OpenComponent<DxTextBox>( 22 );
            builder.AddAttribute( 23, "id", "tbNumber_whisper" );
            builder.AddAttribute( 24, "style", "width:150px;" );
            builder.AddAttribute( 25, "Text", whisperTo );
            builder.AddAttribute( 26, "TextChanged", new Action<string>( value => whisperTo = value ) );
            builder.AddAttribute( 27, "TextExpression", (Expression<Func<string>>)( () => whisperTo ) );
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent( 28, "\r\n        " );
            builder.AddMarkupContent( 29, "<td>&nbsp;</td>\r\n        " );

            builder.OpenElement( 30, "td" );
            builder.OpenElement( 31, "button" );
            builder.AddAttribute( 32, "class", "btn btn-primary" );
            // The callback is created with this as receiver, so after PerformWhisperTo2 returns
            // the component re-renders. That is how a newly set showLicenseError shows the popup
            // without calling StateHasChanged.
            builder.AddAttribute( 33, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, PerformWhisperTo2 ) );
            builder.AddContent( 34, "call" );
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent( 35, "\r\n    " );
            // Closes the row first and then the table, matching the order in which they were
            // opened.
            builder.CloseElement();
            builder.AddMarkupContent( 36, "\r\n" );
            builder.CloseElement();

            builder.AddMarkupContent( 37, "\r\n\r\n<br>\r\n" );
            builder.AddMarkupContent( 38, "<h5>Notes:</h5>\r\n" );
            builder.AddMarkupContent( 39, "<p>\r\n    To use this API, the fillowing requirements must be met:<br>\r\n    <ul>\r\n        <li>The 3CX extension(s) must be registered and available</li>\r\n        <li>Because the call is being initiated by the 3CX call control API (WhisperTo2) at least one outbound rule must permit calls from a non-extension</li>\r\n        <li>The Relay must be registered</li>\r\n    </ul>\r\n</p>\r\n\r\n" );

            // The popup is added only while the flag is true. Numbers 40 to 60 are used only in
            // this branch, and the closing markup keeps 61 and 62 either way, so the diff lines up
            // in both states.
            if ( showLicenseError )
            {
                builder.AddContent( 40, "    " );
                builder.OpenComponent<DxPopup>( 41 );
                // The header is a render fragment that the popup invokes with its own builder,
                // building the title bar and a close link.
                builder.AddAttribute( 42, "HeaderTemplate", (RenderFragment)( header =>
                {
                    header.AddMarkupContent( 43, "\r\n            " );
                    header.AddMarkupContent( 44, "<div class=\"modal-header\">\r\n                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n            </div>\r\n            " );
                    header.OpenElement( 45, "div" );
                    header.AddAttribute( 46, "class", "closer" );
                    header.AddMarkupContent( 47, "\r\n                " );
                    header.OpenElement( 48, "a" );
                    header.AddAttribute( 49, "class", "close-button oi oi-x text-white" );
                    header.AddAttribute( 50, "href", "javascript:;" );
                    header.AddAttribute( 51, "aria-hidden", "true" );
                    header.AddAttribute( 52, "role", "button" );
                    header.AddAttribute( 53, "aria-label", "Close popup" );
                    // Setting the flag to false through an EventCallback re-renders this page,
                    // which skips the branch above and removes the popup.
                    header.AddAttribute( 54, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, () => showLicenseError = false ) );
                    header.CloseElement();
                    header.AddMarkupContent( 55, "\r\n            " );
                    header.CloseElement();
                    header.AddMarkupContent( 56, "\r\n        " );
                } ) );
                builder.AddAttribute( 57, "ChildContent", (RenderFragment)( content =>
                {
                    content.AddMarkupContent( 58, "\r\n            " );
                    content.AddMarkupContent( 59, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        " );
                } ) );
                builder.CloseComponent();
                builder.AddMarkupContent( 60, "\r\n" );
            }

            builder.AddMarkupContent( 61, "\r\n" );
            // Colours the popup header red; the style block is emitted on every render, not only
            // when the popup is shown.
            builder.AddMarkupContent( 62, "<style>\r\n    .modal-header {\r\n        background-color: red;\r\n        padding: 5px 0 5px 10px;\r\n        border: 0;\r\n    }\r\n</style>" );
        }
    }
}
