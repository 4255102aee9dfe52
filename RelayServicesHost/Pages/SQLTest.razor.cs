/*
 * Renders a page at /SQLTest where the user enters a database connection string and presses a
 * button to test it. The text box writes each change into ConnectionString. The button runs
 * TestSqlConnection, which sets spinning and calls the injected service on a thread-pool thread.
 * It then stores either the service's returned string or the exception message in jsonResult.
 * While spinning is set, the result cell shows a wait message instead. A DevExpress license-error
 * popup is part of the render tree only while showLicenseError is true, and its close link clears
 * that flag.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Blazored.SessionStorage;
using DevExpress.Blazor;
using RelayServices.Utilities;
using Newtonsoft.Json;
using System.Net.Mail;

namespace RelayServicesHost.Pages
{
    [Route("/SQLTest")]
    public class SQLTest : ComponentBase
    {
        /// <summary>
        /// The service that performs the actual connection test. The framework assigns it before
        /// the component first renders.
        /// </summary>
        [Inject]
        private IApiMethods _apiMethods { get; set; } = null!;
        [Inject]
        private ILicensing _licensing { get; set; } = null!;

        /// <summary>
        /// True only between the start and the end of TestSqlConnection. BuildRenderTree reads it
        /// to choose between the wait message and jsonResult.
        /// </summary>
        private bool spinning = false;
        /// <summary>
        /// Holds the text box value exactly as typed and is passed unchanged to the service. An
        /// empty box sends an empty string.
        /// </summary>
        private string ConnectionString = string.Empty;
        /// <summary>
        /// Decides whether the popup is added to the render tree at all. The popup's close link
        /// sets it back to false.
        /// </summary>
        private bool showLicenseError = false;
        /// <summary>
        /// Holds the outcome of the last test. It is empty before the first click, so the result
        /// cell starts blank.
        /// </summary>
        private string jsonResult = string.Empty;

        /// <summary>
        /// Sequence numbers are hard-coded from 0 to 63. The conditional popup keeps its own fixed
        /// range (41 to 61), so diffing lines up the same whether the popup is shown or hidden.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3><b>API:</b> SQL Test</h3>\r\n<br>\r\n");
            builder.AddMarkupContent(1, "<h3 style=\"color:dodgerblue\">Test Here</h3>\r\n\r\n");

            builder.OpenElement(2, "table");
            builder.AddAttribute(3, "style", "width:100%");
            builder.AddMarkupContent(4, "\r\n    ");

            builder.OpenElement(5, "tr");
            builder.AddMarkupContent(6, "\r\n        ");
            builder.AddMarkupContent(7, "<td width=\"120px\">Connection String:</td>\r\n\r\n        ");
            builder.OpenElement(8, "td");
            // Text, TextChanged and TextExpression together form the usual binding triple.
            // TextExpression tells the component which field it is bound to.
            builder.OpenComponent<DxTextBox>(9);
            builder.AddAttribute(10, "id", "ConnectionString");
            builder.AddAttribute(11, "NullText", "Enter Connection String...");
            builder.AddAttribute(12, "style", "width:100%;");
            builder.AddAttribute(13, "Text", ConnectionString);
            builder.AddAttribute(14, "TextChanged", new Action<string>(value => ConnectionString = value));
            builder.AddAttribute(15, "TextExpression", (Expression<Func<string>>)(() => ConnectionString));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n\r\n\r\n        ");
            builder.OpenElement(17, "td");
            builder.AddAttribute(18, "width", "130px");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "btn btn-primary btn-outline-primary float-right search");
            // Creating the callback with this as receiver makes the component re-render when
            // TestSqlConnection yields at its await, which shows the wait message, and again when
            // the task finishes.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TestSqlConnection));
            builder.AddContent(22, "Test Connection");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n    ");
            builder.CloseElement();

            builder.AddMarkupContent(24, "\r\n    ");
            builder.AddMarkupContent(25, "<tr>\r\n        <td></td>\r\n        <td colspan=\"2\"> Example: Data Source=mydomain.com\\SQLEXPRESS;Initial Catalog=3CX Emergency Notifier;User ID=myuser;Password=mypassword;</td>\r\n    </tr>\r\n    <br>\r\n    ");

            builder.OpenElement(26, "tr");
            builder.AddMarkupContent(27, "\r\n        ");
            builder.AddMarkupContent(28, "<td>Result:</td>\r\n        ");
            builder.OpenElement(29, "td");
            builder.AddAttribute(30, "colspan", "2");
            builder.AddAttribute(31, "style", "color:dodgerblue");
            builder.AddAttribute(32, "Expanded", "true");
            builder.AddMarkupContent(33, "\r\n            ");
            // AddContent HTML-encodes the string, so a result or exception message containing tags
            // appears as plain text.
            builder.AddContent(34, spinning ? "Testing Please wait..." : jsonResult.ToString());
            builder.AddMarkupContent(35, "\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n    ");
            builder.CloseElement();

            builder.AddMarkupContent(37, "\r\n");
            builder.CloseElement();

            builder.AddMarkupContent(38, "\r\n\r\n<br>\r\n<br>\r\n");
            builder.AddMarkupContent(39, "<h5>Notes:</h5>\r\n");
            builder.AddMarkupContent(40, "<p>\r\n    To use this API, the fillowing requirements must be met:<br>\r\n    <ul>\r\n        <li>The Relay must be registered</li>\r\n        <li>The SQL Server must be configured to allow Remote connections</li>\r\n    </ul>\r\n</p>\r\n\r\n");

            // When the flag is false, sequence numbers 41 to 61 are skipped entirely rather than
            // renumbered.
            if (showLicenseError)
            {
                builder.AddContent(41, "    ");
                builder.OpenComponent<DxPopup>(42);
                // The nested fragment writes through its own builder (header) but continues the
                // outer numbering. New elements here need numbers that are unused in the whole
                // method.
                builder.AddAttribute(43, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(44, "\r\n            ");
                    header.AddMarkupContent(45, "<div class=\"modal-header\">\r\n                <span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\n                <span style=\"padding: 0 10px 0 10px; color:white\"><b>License Error</b></span>\r\n            </div>\r\n            ");
                    header.OpenElement(46, "div");
                    header.AddAttribute(47, "class", "closer");
                    header.AddMarkupContent(48, "\r\n                ");
                    header.OpenElement(49, "a");
                    header.AddAttribute(50, "class", "close-button oi oi-x text-white");
                    header.AddAttribute(51, "href", "javascript:;");
                    header.AddAttribute(52, "aria-hidden", "true");
                    header.AddAttribute(53, "role", "button");
                    header.AddAttribute(54, "aria-label", "Close popup");
                    // Setting the flag to false inside an EventCallback triggers a re-render,
                    // which drops the popup from the tree.
                    header.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showLicenseError = false));
                    header.CloseElement();
                    header.AddMarkupContent(56, "\r\n            ");
                    header.CloseElement();
                    header.AddMarkupContent(57, "\r\n        ");
                }));
                builder.AddAttribute(58, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(59, "\r\n            ");
                    content.AddMarkupContent(60, "<p>\r\n                Relay is not registered.\r\n            </p>\r\n        ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(61, "\r\n");
            }

            builder.AddMarkupContent(62, "\r\n");
            builder.AddMarkupContent(63, "<style>\r\n    .modal-header {\r\n        background-color: red;\r\n        padding: 5px 0 5px 10px;\r\n        border: 0;\r\n    }\r\n</style>");
        }

        /// <summary>
        /// Setting spinning before the await lets the first re-render show the wait message.
        /// Resetting it after the await means the final re-render shows jsonResult.
        /// </summary>
        private async Task TestSqlConnection()
        {
            spinning = true;

            // Moves the blocking service call off the render thread. jsonResult is written on the
            // pool thread but only read after this await returns.
            await Task.Run(() => LongOperation());

            spinning = false;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Catches every exception and turns it into the displayed message, so the awaiting code
        /// always reaches the line that resets spinning.
        /// </summary>
        private void LongOperation()
        {
            try
            {
                jsonResult = _apiMethods.TestSqlConnection(ConnectionString);
            }
            catch (Exception ex)
            {
                jsonResult = ex.Message;
            }
        }
    }
}
