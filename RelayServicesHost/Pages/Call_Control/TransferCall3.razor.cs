/*
 * Renders a documentation page for the TransferCall3 operation together with a small form that
 * invokes it. Two text boxes write into dn_from and number_to. The button's handler reads those
 * fields and either calls the injected API service or, when the licensing service reports a bad
 * key, sets showLicenseError instead. That flag is the only state deciding whether BuildRenderTree
 * adds the error popup, and the popup's close link clears it again.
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
    /// Registers the page at /Docs/TransferCall3, so a link with that href reaches it.
    /// </summary>
    [Route( "/Docs/TransferCall3" )]
    public class TransferCall3 : ComponentBase
    {
        /// <summary>
        /// Filled by the dependency injection container before the first render, so the click
        /// handler can use both services without null checks. A service that is not registered
        /// makes component activation throw.
        /// </summary>
        [Inject]
        IApiMethods _apiMethods { get; set; }
        [Inject]
        ILicensing  _licensing  { get; set; }
        /// <summary>
        /// Starts empty rather than null so the text box shows a blank value. It then holds
        /// whatever the user last typed, written back through the TextChanged callback.
        /// </summary>
        string dn_from = string.Empty;
        string number_to = string.Empty;

        /// <summary>
        /// Runs on the button click, and the license check comes first. For example, a click with
        /// BadLicenseKey true and fields "100" and "5550100199" makes no API call and only opens
        /// the popup on the following re-render. Inputs are passed exactly as typed, empty strings
        /// included.
        /// </summary>
        void PerformTransferCall3()
        {
            if ( _licensing.BadLicenseKey )
                showLicenseError = true;
            else
                _apiMethods.TransferCall3(dn_from, number_to);
        }

        /// <summary>
        /// Set only by PerformTransferCall3 and cleared only by the popup's close link; a later
        /// licensed click does not reset it.
        /// </summary>
        bool showLicenseError = false;

        /// <summary>
        /// Sequence numbers are literal constants fixed per call site, and the renderer uses them
        /// to match old and new trees. They must stay in source order and must not be computed or
        /// reused, or diffing may pair the wrong elements.
        /// </summary>
        protected override void BuildRenderTree( RenderTreeBuilder builder )
        {
            builder.AddMarkupContent( 0, "<h3><b>API:</b> TransferCall3</h3>\r\n\r\n" );
            builder.AddMarkupContent( 1, "<table style=\"width:100%\">\r\n    <tr>\r\n        <td colspan=\"2\"><h5>Description</h5></td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td colspan=\"2\">\r\n            Initiate a call between a 3CX extension and another extension or outside number\r\n        </td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td>\r\n            <br>\r\n            <h5>REST / RPC</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax:</td>\r\n        <td>TransferCall3/json</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>http://localhost:8800/api/TransferCall3/{'extNumber': '100', 'toNumber': '5550100199' }</td>\r\n    </tr>\r\n\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Status Codes</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>200 OK</td>\r\n        <td>\r\n            Successful Request\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>403 Forbidden</td>\r\n        <td>\r\n            Relay is not licensed for this API.  Be sure the Relay is registered.<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>.Net Client</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Syntax</td>\r\n        <td>TransferCall3( string extNumber, string toNumber)</td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>\r\n            client.TransferCall3(100, 5550100199);<br>\r\n        </td>\r\n    </tr>\r\n    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Parameters</h5>\r\n        </td>\r\n    </tr>\r\n    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            extNumber<br>\r\n            Example: 101\r\n            Description:  3CX extension number\r\n        </td>\r\n    </tr>\r\n\r\n    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            toNumber<br>\r\n            Example: 5550100199\r\n            Description:  3CX extension number or outbount phone number\r\n        </td>\r\n    </tr>\r\n</table>\r\n\r\n<br>\r\n" );
            builder.AddMarkupContent( 2, "<h3 style=\"color:dodgerblue\">Try it</h3>\r\n\r\n" );

            // The Try it row is built element by element rather than as one markup string because
            // it contains components and an event handler, which static markup cannot carry.
            builder.OpenElement( 3, "table" );
            builder.AddMarkupContent( 4, "\r\n    " );
            builder.OpenElement( 5, "tr" );
            builder.AddMarkupContent( 6, "\r\n        " );
            builder.AddMarkupContent( 7, "<td>From Extension:</td>\r\n        " );
            builder.AddMarkupContent( 8, "<td>&nbsp;</td>\r\n        " );

            builder.OpenElement( 9, "td" );
            // Text, TextChanged and TextExpression together form a two-way binding. The box shows
            // dn_from, each edit writes back to it, and the expression identifies the bound field
            // for editing support.
            builder.OpenComponent<DxTextBox>( 10 );
            builder.AddAttribute( 11, "id", "tbDn_from" );
            builder.AddAttribute( 12, "style", "width:75px;" );
            builder.AddAttribute( 13, "Text", dn_from );
            builder.AddAttribute( 14, "TextChanged", new Action<string>( value => dn_from = value ) );
            builder.AddAttribute( 15, "TextExpression", (Expression<Func<string>>)( () => dn_from ) );
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent( 16, "\r\n        " );
            builder.AddMarkupContent( 17, "<td>&nbsp;&nbsp;</td>\r\n        " );
            builder.AddMarkupContent( 18, "<td>To Number:</td>\r\n        " );
            builder.AddMarkupContent( 19, "<td>&nbsp;</td>\r\n        " );

            builder.OpenElement( 20, "td" );
            builder.OpenComponent<DxTextBox>( 21 );
            builder.AddAttribute( 22, "id", "tbNumber_to" );
            builder.AddAttribute( 23, "style", "width:150px;" );
            builder.AddAttribute( 24, "Text", number_to );
            builder.AddAttribute( 25, "TextChanged", new Action<string>( value => number_to = value ) );
            builder.AddAttribute( 26, "TextExpression", (Expression<Func<string>>)( () => number_to ) );
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent( 27, "\r\n        " );
            builder.AddMarkupContent( 28, "<td>&nbsp;</td>\r\n        " );

            builder.OpenElement( 29, "td" );
            builder.OpenElement( 30, "button" );
            builder.AddAttribute( 31, "class", "btn btn-primary" );
            // Creating the callback with this as receiver makes the component re-render after the
            // handler returns. That is what lets a change to showLicenseError appear without an
            // explicit StateHasChanged call.
            builder.AddAttribute( 32, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, PerformTransferCall3 ) );
            builder.AddContent( 33, "call" );
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent( 34, "\r\n    " );
            builder.CloseElement();
            builder.AddMarkupContent( 35, "\r\n" );
            builder.CloseElement();

            builder.AddMarkupContent( 36, "\r\n\r\n<br>\r\n" );
            builder.AddMarkupContent( 37, "<h5>Notes:</h5>\r\n" );
            builder.AddMarkupContent( 38, "<p>\r\n    To use this API, the fillowing requirements must be met:<br>\r\n    <ul>\r\n        <li>The 3CX extension(s) must be registered and available</li>\r\n        <li>Because the call is being initiated by the 3CX call control API (TransferCall3) at least one outbound rule must permit calls from a non-extension</li>\r\n        <li>The Relay must be registered</li>\r\n    </ul>\r\n</p>\r\n\r\n" );

            // The popup exists in the tree only while the flag is true. Sequence numbers 39 to 59
            // belong to this branch, so the trailing markup keeps numbers 60 and 61 in both cases.
            if ( showLicenseError )
            {
                builder.AddContent( 39, "    " );
                builder.OpenComponent<DxPopup>( 40 );
                builder.AddAttribute( 41, "HeaderTemplate", (RenderFragment)( header =>
                {
                    header.AddMarkupContent( 42, "\r\n            " );
                    header.AddMarkupContent( 43, "<div class=\"modal-header\">\r\n                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n            </div>\r\n            " );
                    header.OpenElement( 44, "div" );
                    header.AddAttribute( 45, "class", "closer" );
                    header.AddMarkupContent( 46, "\r\n                " );
                    header.OpenElement( 47, "a" );
                    header.AddAttribute( 48, "class", "close-button oi oi-x text-white" );
                    header.AddAttribute( 49, "href", "javascript:;" );
                    header.AddAttribute( 50, "aria-hidden", "true" );
                    header.AddAttribute( 51, "role", "button" );
                    header.AddAttribute( 52, "aria-label", "Close popup" );
                    // Clearing the flag here, again through an EventCallback on this component,
                    // triggers a re-render in which the branch above is skipped and the popup
                    // disappears.
                    header.AddAttribute( 53, "onclick", EventCallback.Factory.Create<MouseEventArgs>( this, () => showLicenseError = false ) );
                    header.CloseElement();
                    header.AddMarkupContent( 54, "\r\n            " );
                    header.CloseElement();
                    header.AddMarkupContent( 55, "\r\n        " );
                } ) );
                builder.AddAttribute( 56, "ChildContent", (RenderFragment)( content =>
                {
                    content.AddMarkupContent( 57, "\r\n            " );
                    content.AddMarkupContent( 58, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        " );
                } ) );
                builder.CloseComponent();
                builder.AddMarkupContent( 59, "\r\n" );
            }

            builder.AddMarkupContent( 60, "\r\n" );
            // Colours the popup header red; it is emitted on every render, whether or not the
            // popup is shown.
            builder.AddMarkupContent( 61, "<style>\r\n    .modal-header {\r\n        background-color: red;\r\n        padding: 5px 0 5px 10px;\r\n        border: 0;\r\n    }\r\n</style>" );
        }
    }
}
