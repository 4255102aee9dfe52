/*
 * Blazor page at /Docs/GetMatchingCall that documents the GetMatchingCall API and offers a form to
 * try it. The render tree is built by hand from static HTML constants, two DxTextBox inputs bound
 * to internalExtension and externalNumber, and a button wired to PerformGetMatchingCall. With a
 * bad license key the handler sets showLicenseError, and the next render adds a DxPopup. Otherwise
 * it fetches an ActiveConnection and stores its formatted JSON in jsonResult, which is rendered as
 * raw markup. Because the callbacks target this component, Blazor re-renders it after each click.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq.Expressions;
using RelayServices.Data.TcxClones;
using Newtonsoft.Json;

using RelayServicesHost.Pages;

namespace RelayServicesHost.Pages.ActiveConnections
{
    [Route("/Docs/GetMatchingCall")]
    public class GetMatchingCall : ComponentBase
    {
      /// <summary>
      /// Bound to the first text box; starts empty and is passed to the API exactly as typed.
      /// </summary>
      private string internalExtension = string.Empty;
      private string externalNumber = string.Empty;
      /// <summary>
      /// Set by a click with a bad license key; while true the popup is rendered, and the popup's
      /// close link clears it.
      /// </summary>
      private bool showLicenseError = false;


      /// <summary>
      /// Last API result, kept only so it can be serialized into jsonResult.
      /// </summary>
      ActiveConnection ac;

      /// <summary>
      /// Holds output that is already formatted, and it is rendered as raw markup rather than
      /// escaped text.
      /// </summary>
      string jsonResult = string.Empty;

      [Inject]
      IApiMethods _apiMethods { get; set; }

      [Inject]
      ILicensing _licensing { get; set; }

      /// <summary>
      /// These constants are emitted verbatim through AddMarkupContent without encoding, so their
      /// contents reach the page as HTML.
      /// </summary>
      private const string HeaderMarkup = "<h3><b>API:</b>GetMatchingCall</h3>\r\n\r\n";

      /// <summary>
      /// Describes the REST syntax, status codes, .NET client call and parameters, shown before the
      /// Try it form.
      /// </summary>
      private const string DocumentationMarkup =
        "<table style=\"width:100%\">\r\n" +
        "    <tr>\r\n        <td colspan=\"2\"><h5>Description</h5></td>\r\n    </tr>\r\n" +
        "    <tr class=\"doc\">\r\n        <td colspan=\"2\">\r\n            Initiate to get a active connection call between a 3CX extension and another extension or outside number\r\n        </td>\r\n    </tr>\r\n\r\n" +
        "    <tr>\r\n        <td>\r\n            <br>\r\n            <h5>REST / RPC</h5>\r\n        </td>\r\n    </tr>\r\n" +
        "    <tr class=\"doc\">\r\n        <td>Syntax:</td>\r\n        <td>GetMatchingCall/json</td>\r\n    </tr>\r\n" +
        "    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>http://localhost:8800/api/GetMatchingCall/{ 'internalExtension': '15550100123', 'ExternalParty': '5550100199'}</td>\r\n    </tr>\r\n\r\n" +
        "    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Status Codes</h5>\r\n        </td>\r\n    </tr>\r\n" +
        "    <tr class=\"doc\">\r\n        <td>200 OK</td>\r\n        <td>\r\n            Successful Request\r\n        </td>\r\n    </tr>\r\n" +
        "    <tr class=\"doc\">\r\n        <td>403 Forbidden</td>\r\n        <td>\r\n            Relay is not licensed for this API.  Be sure the Relay is registered.<br>\r\n        </td>\r\n    </tr>\r\n" +
        "    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>.Net Client</h5>\r\n        </td>\r\n    </tr>\r\n" +
        "    <tr class=\"doc\">\r\n        <td>Syntax</td>\r\n        <td>GetMatchingCall(string internalExtension, string externalNumber)</td>\r\n    </tr>\r\n" +
        "    <tr class=\"doc\">\r\n        <td>Example:</td>\r\n        <td>\r\n            client.GetMatchingCall(15550100123, 5550100199);<br>\r\n        </td>\r\n    </tr>\r\n" +
        "    <tr>\r\n        <td colspan=\"2\">\r\n            <br>\r\n            <h5>Parameters</h5>\r\n        </td>\r\n    </tr>\r\n" +
        "    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            InternalExtension<br>\r\n            Example: 15550100123\r\n            Description:  3CX extension number or outbount phone number\r\n        </td>\r\n\r\n    </tr>\r\n\r\n" +
        "    <tr class=\"doc\">\r\n        <td>Required</td>\r\n        <td>\r\n            ExternalParty<br>\r\n            Example: 5550100199\r\n            Description:  clone depth of the extension.\r\n        </td>\r\n    </tr>\r\n" +
        "</table>\r\n\r\n<br>\r\n";

      private const string TryItMarkup = "<h3 style=\"color:dodgerblue\">Try it</h3>\r\n\r\n";

      private const string NotesMarkup =
        "<p>\r\n    To use this API, the fillowing requirements must be met:<br>\r\n    <ul>\r\n" +
        "        <li>The 3CX extension(s) must be registered and available</li>\r\n" +
        "        <li>Because the call is being initiated by the 3CX call control API (GetMatchingCall) at least one outbound rule must permit calls from a non-extension</li>\r\n" +
        "        <li>The Relay must be registered</li>\r\n    </ul>\r\n</p>\r\n\r\n";

      /// <summary>
      /// Used only in the popup header template, ahead of the close link.
      /// </summary>
      private const string PopupHeaderMarkup =
        "<div class=\"modal-header\">\r\n" +
        "                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n" +
        "                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n" +
        "            </div>\r\n            ";

      /// <summary>
      /// Appended at the end of every render and gives the popup header its red background.
      /// </summary>
      private const string StyleMarkup =
        "<style>\r\n    .modal-header {\r\n        background-color: red;\r\n        padding: 5px 0 5px 10px;\r\n        border: 0;\r\n    }\r\n</style>";

      /// <summary>
      /// Each sequence number is a fixed literal per call site, so Blazor's diff can match frames
      /// across renders. A new frame needs an unused increasing number, not renumbering by
      /// position.
      /// </summary>
      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
        builder.AddMarkupContent(0, HeaderMarkup);
        builder.AddMarkupContent(1, DocumentationMarkup);
        builder.AddMarkupContent(2, TryItMarkup);

        // One table row holding two labelled text boxes and the button.
        builder.OpenElement(3, "table");
        builder.AddMarkupContent(4, "\r\n    ");
        builder.OpenElement(5, "tr");
        builder.AddMarkupContent(6, "\r\n        ");
        builder.AddMarkupContent(7, "<td>InternalExtension:</td>\r\n        ");
        builder.AddMarkupContent(8, "<td>&nbsp;</td>\r\n        ");

        builder.OpenElement(9, "td");
        // Text, TextChanged and TextExpression together form a two-way binding: each change writes
        // the box value into internalExtension, and the next render feeds it back.
        builder.OpenComponent<DxTextBox>(10);
        builder.AddAttribute(11, "id", "tbinternal_num");
        builder.AddAttribute(12, "style", "width:75px;");
        builder.AddAttribute(13, "Text", internalExtension);
        builder.AddAttribute(14, "TextChanged", new Action<string>(value => internalExtension = value));
        builder.AddAttribute(15, "TextExpression", (Expression<Func<string>>)(() => internalExtension));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(16, "\r\n        ");
        builder.AddMarkupContent(17, "<td>&nbsp;&nbsp;</td>\r\n        ");
        builder.AddMarkupContent(18, "<td>ExternalNumber:</td>\r\n        ");
        builder.AddMarkupContent(19, "<td>&nbsp;</td>\r\n        ");

        builder.OpenElement(20, "td");
        builder.OpenComponent<DxTextBox>(21);
        // Same shape as the first box, but wider and bound to externalNumber.
        builder.AddAttribute(22, "id", "tbExternal_num");
        builder.AddAttribute(23, "style", "width:150px;");
        builder.AddAttribute(24, "Text", externalNumber);
        builder.AddAttribute(25, "TextChanged", new Action<string>(value => externalNumber = value));
        builder.AddAttribute(26, "TextExpression", (Expression<Func<string>>)(() => externalNumber));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(27, "\r\n        ");
        builder.AddMarkupContent(28, "<td>&nbsp;</td>\r\n        ");

        builder.OpenElement(29, "td");
        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "class", "btn btn-primary");
        // The factory accepts the parameterless method, so the mouse event arguments are
        // discarded.
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PerformGetMatchingCall));
        builder.AddContent(33, "Get Data");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(34, "\r\n    ");
        // Closes the tr and then the table, pairing with the two opens above.
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n");
        builder.CloseElement();

        builder.AddMarkupContent(36, "\r\n<br>\r\n");
        builder.OpenElement(37, "span");
        // MarkupString lets the HTML produced by FormatJsonForHtmlDisplay take effect; an empty
        // jsonResult renders an empty span.
        builder.AddContent(38, new MarkupString(jsonResult));
        builder.CloseElement();
        builder.AddMarkupContent(39, "\r\n<br>\r\n");
        builder.AddMarkupContent(40, "<h5>Notes:</h5>\r\n");
        builder.AddMarkupContent(41, NotesMarkup);

        // The popup exists in the tree only on renders where showLicenseError is true.
        if (showLicenseError)
        {
          builder.AddContent(42, "    ");
          builder.OpenComponent<DxPopup>(43);
          // Replaces the popup's default header with the red title markup and a close link.
          builder.AddAttribute(44, "HeaderTemplate", (RenderFragment)(header =>
          {
            header.AddMarkupContent(45, "\r\n            ");
            header.AddMarkupContent(46, PopupHeaderMarkup);
            header.OpenElement(47, "div");
            header.AddAttribute(48, "class", "closer");
            header.AddMarkupContent(49, "\r\n                ");
            header.OpenElement(50, "a");
            header.AddAttribute(51, "class", "close-button oi oi-x text-white");
            header.AddAttribute(52, "href", "javascript:;");
            header.AddAttribute(53, "aria-hidden", "true");
            header.AddAttribute(54, "role", "button");
            header.AddAttribute(55, "aria-label", "Close popup");
            // Clearing the flag removes the popup on the re-render this callback triggers.
            header.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showLicenseError = false));
            header.CloseElement();
            header.AddMarkupContent(57, "\r\n            ");
            header.CloseElement();
            header.AddMarkupContent(58, "\r\n        ");
          }));
          builder.AddAttribute(59, "ChildContent", (RenderFragment)(content =>
          {
            content.AddMarkupContent(60, "\r\n            ");
            content.AddMarkupContent(61, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        ");
          }));
          builder.CloseComponent();
          builder.AddMarkupContent(62, "\r\n");
        }

        builder.AddMarkupContent(63, "\r\n");
        // Emitted last, after the optional popup, on every render.
        builder.AddMarkupContent(64, StyleMarkup);
      }


      /// <summary>
      /// A bad license only raises the popup; the API is not called and the previous jsonResult
      /// stays on screen.
      /// </summary>
      private void PerformGetMatchingCall()
      {
        if (_licensing.BadLicenseKey)
          showLicenseError = true;
        else
        {
          // Both inputs are passed as typed, even when empty. A null result still serializes, to
          // the text null, before formatting.
          ac = _apiMethods.GetMatchingCall(internalExtension, externalNumber);
          jsonResult = _apiMethods.FormatJsonForHtmlDisplay(JsonConvert.SerializeObject(ac));
        }
      }
    }
}
