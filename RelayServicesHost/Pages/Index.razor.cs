/*
 * Renders the start page as a hand-built Blazor render tree: a version pill, a licensing pill
 * linking to /License, fixed setup and background text, two DevExpress popups and a style block.
 * OnInitializedAsync fetches relay versions through the injected AutoUpdate service. From the
 * static InstalledRelayVersion and AvailableRelayVersion it sets the pill texts, colour classes,
 * popup header colour and whether the warning popup opens at once. Clicking the version pill runs
 * ShowPopup, which opens whichever popup matches the comparison, and the Yes button in either
 * popup runs UpdateRelay. Both popups share helpers for their header, version table and buttons,
 * and each helper takes a base sequence number and uses fixed offsets from it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RelayServices.Utilities;
using DevExpress.Blazor;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace RelayServicesHost.Pages
{
    /// <summary>
    /// The Route attribute serves this component at /Index, and the Layout attribute wraps its
    /// output in MainLayout.
    /// </summary>
    [Layout(typeof(Shared.MainLayout))]
    [Route("/Index")]
    public class Index : ComponentBase
    {
        /// <summary>
        /// Blazor fills these injected properties after construction and before OnInitializedAsync
        /// runs, so they cannot be used from a constructor.
        /// </summary>
        [Inject] private ILogger<Index> _log { get; set; }
        [Inject] private IOptions<MySettings> _mySettings { get; set; }
        [Inject] private SharedUtilities _utils { get; set; }
        [Inject] private IApiMethods _apiMethods { get; set; }
        [Inject] private AutoUpdate _au { get; set; }
        [Inject] private ILicensing _licensing { get; set; }

        /// <summary>
        /// These flags and the colour/text fields below belong to one Index instance, so each
        /// user's page shows its own popups, wait label and status.
        /// </summary>
        private bool WarningPopupVisible { get; set; } = false;
        private bool VersionOKPopupVisible { get; set; } = false;
        private bool ShowPleaseWait { get; set; } = false;
        private bool BtnIsDisabled { get; set; } = false;

        /// <summary>
        /// Header background for both popups; BuildRenderTree writes it into the .modal-header CSS
        /// rule. Initialisation sets it to dodgerblue when up to date and goldenrod otherwise.
        /// </summary>
        private string popupColor = "goldenrod";

        /// <summary>
        /// Text and colour class of the version pill; the class is appended to "pill ", so
        /// bgColorRed gives class "pill bgColorRed". These defaults show until initialisation
        /// decides otherwise.
        /// </summary>
        private string updateRequired = "Up to date";
        private string updateColor = "bgColorGreen";
        /// <summary>
        /// Colour of the installed-version pill in both popups' version table; it starts red and
        /// turns green only when the versions compare as up to date.
        /// </summary>
        private string installedPillColor = "bgColorRed";
        
        /// <summary>
        /// Licensing pill text and colour; they keep these unregistered values unless
        /// initialisation finds BadLicenseKey false, which sets both to empty strings.
        /// </summary>
        private string licensingStatus = "Relay Not Registered";
        private string licensingupdateColor = "bgColorRed";



        /// <summary>
        /// Runs once per component instance. Because it awaits the version fetch, the first render
        /// shows the field defaults and ComponentBase renders again when the task completes,
        /// showing the computed state.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The comparison below reads the static version properties, so the fetch is
                // awaited before it.
                await _au.GetRelayVersions();

                if (_au.IsRelayUpToDate(AutoUpdate.InstalledRelayVersion, AutoUpdate.AvailableRelayVersion))
                {
                    WarningPopupVisible = false;
                    updateColor = "bgColorGreen";
                    updateRequired = "Up to date";
                    installedPillColor = "bgColorGreen";
                    popupColor = "dodgerblue";
                }
                else
                {
                    // When the versions do not compare as up to date, the warning popup opens on
                    // page load without any click, with red pills and a goldenrod header.
                    WarningPopupVisible = true;
                    updateColor = "bgColorRed";
                    updateRequired = "Update Available";
                    installedPillColor = "bgColorRed";
                    popupColor = "goldenrod";

                }

                // Only a false BadLicenseKey clears the licensing pill; the anchor still renders,
                // with class "pill " and two non-breaking spaces but no status text.
                if (!_licensing.BadLicenseKey)
                {
                    licensingStatus = "";
                    licensingupdateColor = "";
                }
            }
            catch (HttpRequestException ex)
            {
                // If the request fails, the pills keep their previous values, and the
                // licensing check above is skipped.
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Click handler for the version pill. It reuses the versions stored during initialisation
        /// without fetching again and sets exactly one of the two popup flags true. Any exception
        /// is logged by its message only and leaves both flags as they were.
        /// </summary>
        private void ShowPopup()
        {
            try
            {
                if (_au.IsRelayUpToDate(AutoUpdate.InstalledRelayVersion, AutoUpdate.AvailableRelayVersion))
                {
                    WarningPopupVisible = false;
                    VersionOKPopupVisible = true;
                }
                else
                {
                    WarningPopupVisible = true;
                    VersionOKPopupVisible = false;
                }
            }
            catch(Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Yes-button handler for both popups. Setting ShowPleaseWait and calling StateHasChanged
        /// before the await lets the wait label render while AutoUpdate_PerformUpdate is still
        /// running; both popups read the same flag, so the label appears in whichever one is open.
        /// </summary>
        private async Task UpdateRelay()
        {
            ShowPleaseWait = true;
            StateHasChanged();

            _log.LogInformation("User initiated Relay update process");
            await _au.AutoUpdate_PerformUpdate(true);
        }

        /// <summary>
        /// Each sequence number is a constant for its call site, which lets the renderer's diff
        /// match frames between renders. Helper calls use fixed ranges from their base:
        /// RenderPopupHeader at 32 uses 32 to 44, so ChildContent starts at 45. Any new frame needs
        /// a number outside every range already in use.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "float:right");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "pill " + updateColor);
            // An EventCallback whose receiver is this component re-renders it after ShowPopup
            // returns, which is what makes the chosen popup appear.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPopup));
            builder.AddContent(5, updateRequired);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n<br>\r\n");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", "float:right");
            builder.OpenElement(9, "a");
            builder.AddAttribute(10, "class", "pill " + licensingupdateColor);
            builder.AddAttribute(11, "href", "/License");
            builder.AddContent(12, "\u00A0\u00A0");
            builder.AddContent(13, licensingStatus);
            builder.CloseElement();
            builder.AddMarkupContent(14, "<br>");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n");

            builder.AddMarkupContent(16, "<h3>Set up the LanvoLix Relay (about 2 minutes):</h3>\r\n<hr>\r\n");
            builder.AddMarkupContent(17, "<p>\r\n    There are two steps required to setup the LanvoLix relay (1) register your license key, and (2) start the service.\r\n</p>\r\n\r\n");
            builder.AddMarkupContent(18, "<h4>1.  Register your license key</h4>\r\n");
            builder.AddMarkupContent(19, "<p>\r\n    When you purchased LanvoLix you received an email that includes your license key.  With this key, select \"License\" from the sidebar\r\n    and enter your license key and end-user contact information.&nbsp;&nbsp;<span style=\"color: blue; font-size:14px;\">\r\n        Note: Your LanvoLix license\r\n        must match your 3CX licnese (number of simultaneous calls)\r\n    </span>\r\n</p>\r\n\r\n");
            builder.AddMarkupContent(20, "<h4>2.  Start the Relay service</h4>\r\n\r\n");
            builder.AddMarkupContent(21, "<p>\r\n    To configure the Relay to start automatically when your server reboots, select \"Services\" from the sidebar.\r\n</p>\r\n\r\n<hr>\r\n\r\n");
            builder.AddMarkupContent(22, "<h3>Why do I need the LanvoLix Relay?</h3>\r\n\r\nThe LanvoLix Relay manages communication between our tools and the 3CX server, and provides an extensive API you can use for developing your own custom applications.\r\n<br>\r\n<br>\r\n");
            builder.AddMarkupContent(23, "<div class=\"flex-container\">\r\n    <div>Tools</div>\r\n    <span><img class=\"oi oi-arrow-thick-left\"></span>\r\n    <span><img class=\"oi oi-arrow-thick-right\"></span>\r\n    <div>Relay</div>\r\n    <span><img class=\"oi oi-arrow-thick-left\"></span>\r\n    <span><img class=\"oi oi-arrow-thick-right\"></span>\r\n    <div>3CX</div>\r\n</div>\r\n<br>\r\nThe Relay hosts two methods of communicating with 3CX.  It includes a REST/RPC style API for querying 3CX, and a Websockets (SignalR) API you can use to\r\nsubscribe to 3CX events.\r\n<br>\r\n<br>\r\n");
            builder.AddMarkupContent(24, "<h4>3CX Call Control API:&nbsp;&nbsp;&nbsp;Challenges</h4>\r\n");
            builder.AddMarkupContent(25, "<ul>\r\n    <li>\r\n        3CX limits the number of concurrent connections to the Call Control API to one connection!  This means you can only <b><i>reliably</i></b> have one 3rd party\r\n        application connected to the API.  That poses a challenge when you have multiple commercial and custom tools that need to communicate with 3CX simultaneously.<br>\r\n    </li>\r\n    <li>\r\n        The 3CX Call Control API only responds to requests from Localhost.  However, 3CX Support does not want any non-3CX software running directly on the 3CX server.\r\n        To overcome the conflicting requirements, a compromise is needed.\r\n    </li>\r\n</ul>\r\n\r\n");
            builder.AddMarkupContent(26, "<h4>LanvoLix Relay:&nbsp;&nbsp;&nbsp;Solutions</h4>\r\n");
            builder.AddMarkupContent(27, "<ul>\r\n    <li>\r\n        The LanvoLix Relay makes the one permitted connection to the 3CX Call Control API, then shares this connection with our applications.\r\n    </li>\r\n    <li>\r\n        Our Relay provides an extensive API that communicates over HTTP and Websockets.  This makes it possible for our application to communicate with the 3CX Call\r\n        Control API from anywhere, not just localhost.\r\n    </li>\r\n    <li>\r\n        Because our tools communicate with 3CX through our Relay, when 3CX makes changes to their API, we often times simply update the Relay and all our applications\r\n        become instantly compatible with the new version of 3CX.\r\n    </li>\r\n</ul>\r\n\r\n");

            // Warning popup: it holds the version table, the update prompt and, while
            // ShowPleaseWait is set, a wait label.
            builder.OpenComponent<DxPopup>(28);
            builder.AddAttribute(29, "Visible", WarningPopupVisible);
            // This two-way binding lets the DevExpress popup write back its visibility when it
            // closes itself, so the flag stays in step with what is shown.
            builder.AddAttribute(30, "VisibleChanged", new Action<bool>(value => WarningPopupVisible = value));
            // The close link only clears this popup's flag; it runs as an EventCallback on this
            // component, so the popup hides on the re-render that follows.
            builder.AddAttribute(31, "HeaderTemplate", (RenderFragment)(header =>
                RenderPopupHeader(header, 32, "Update Available", () => WarningPopupVisible = false)));
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(46, "\r\n        ");
                // The version table uses 47 to 67, leaving 68 as the next free number.
                RenderVersionTable(content, 47);
                content.AddMarkupContent(68, "\r\n        <br>\r\n\r\n        ");
                content.AddMarkupContent(69, "<p>\r\n            There is a newer version of the LorbeDor Relay available.  To get the latest updates and enhancements,\r\n            we recommend you update to the latest version of the Relay.<br>\r\n        </p>\r\n\r\n        ");
                content.AddMarkupContent(70, "<p>\r\n            Note: updating the relay will briefly take down your existing relay.  We suggest you perform the\r\n            update outside of production work hours.\r\n        </p>\r\n\r\n        <br>\r\n\r\n        Update your Relay now?&nbsp;&nbsp;&nbsp;\r\n        ");
                // No hides this popup through the lambda, and Yes always calls UpdateRelay; the
                // buttons use 71 to 81.
                RenderUpdateButtons(content, 71, () => WarningPopupVisible = false);
                content.AddMarkupContent(82, "\r\n");
                if (ShowPleaseWait)
                {
                    content.AddContent(83, "            ");
                    content.AddMarkupContent(84, "<label style=\"color:dodgerblue\">Starting update.  Please wait...</label>\r\n");
                }
                content.AddMarkupContent(85, "\r\n    ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(86, "\r\n\r\n");

            // Second popup, opened only by ShowPopup when the versions compare as up to date. It
            // offers a reinstall through the same update handler and repeats the first popup's
            // layout at higher sequence numbers: header 91 to 103, table 106 to 126, buttons 130
            // to 140.
            builder.OpenComponent<DxPopup>(87);
            builder.AddAttribute(88, "Visible", VersionOKPopupVisible);
            builder.AddAttribute(89, "VisibleChanged", new Action<bool>(value => VersionOKPopupVisible = value));
            builder.AddAttribute(90, "HeaderTemplate", (RenderFragment)(header =>
                RenderPopupHeader(header, 91, "Up To Date", () => VersionOKPopupVisible = false)));
            builder.AddAttribute(104, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(105, "\r\n        ");
                RenderVersionTable(content, 106);
                content.AddMarkupContent(127, "\r\n        <br>\r\n\r\n        ");
                content.AddMarkupContent(128, "<p>\r\n            You are currently running the most recent availalbe Relay.  No updates are required.  However, you can reinstall the relay if you wish.<br>\r\n        </p>\r\n\r\n        ");
                content.AddMarkupContent(129, "<p>\r\n            Note: updating the relay will briefly take down your existing relay.  We suggest you perform the\r\n            update outside of production work hours.\r\n        </p>\r\n\r\n        <br>\r\n\r\n        Update your Relay now?&nbsp;&nbsp;&nbsp;\r\n        ");
                RenderUpdateButtons(content, 130, () => VersionOKPopupVisible = false);
                content.AddMarkupContent(141, "&nbsp;&nbsp;\r\n");
                if (ShowPleaseWait)
                {
                    content.AddContent(142, "            ");
                    content.AddMarkupContent(143, "<label style=\"color:dodgerblue\"> Starting update, This might take serveral minutes.  Please wait...</label>\r\n");
                }
                content.AddMarkupContent(144, "\r\n    ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(145, "\r\n\r\n");

            // popupColor is placed into the CSS between two markup pieces, so the .modal-header
            // rule shared by both popup headers is rebuilt on every render after the colour
            // changes.
            builder.OpenElement(146, "style");
            builder.AddMarkupContent(147, "\r\n\r\n    .flex-container {\r\n        display: flex;\r\n        align-items: center;\r\n    }\r\n\r\n    .flex-container > div {\r\n        background-color: dodgerblue;\r\n        padding: 20px;\r\n        margin: 10px;\r\n        color: white;\r\n        font-weight: 400;\r\n    }\r\n\r\n    li {\r\n        padding-bottom: 15px;\r\n    }\r\n\r\n    .modal-header {\r\n        background-color: ");
            builder.AddContent(148, popupColor);
            builder.AddMarkupContent(149, ";\r\n        padding: 5px 0 5px 10px;\r\n        border: 0;\r\n    }\r\n\r\n");
            builder.CloseElement();
        }

        /// <summary>
        /// Writes a header div with an icon, the title and a close link, using seq to seq + 12, so
        /// callers must leave 13 numbers free. The title is concatenated into raw markup and is
        /// emitted as HTML rather than encoded text; both callers pass fixed literals.
        /// </summary>
        private void RenderPopupHeader(RenderTreeBuilder header, int seq, string title, Action close)
        {
            header.AddMarkupContent(seq, "\r\n        ");
            header.OpenElement(seq + 1, "div");
            header.AddAttribute(seq + 2, "class", "custom-header modal-header");
            header.AddMarkupContent(seq + 3, "\r\n            <img src=\"/css/lifebuoyWhite.svg\" class=\"lifebuoy\">\r\n            " + title + "\r\n            ");
            header.OpenElement(seq + 4, "a");
            header.AddAttribute(seq + 5, "class", "close-button oi oi-x text-white");
            // This href makes the anchor clickable without navigating anywhere; the onclick
            // callback carries the close action.
            header.AddAttribute(seq + 6, "href", "javascript:;");
            header.AddAttribute(seq + 7, "aria-hidden", "true");
            header.AddAttribute(seq + 8, "role", "button");
            header.AddAttribute(seq + 9, "aria-label", "Close popup");
            header.AddAttribute(seq + 10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
            header.CloseElement();
            header.AddMarkupContent(seq + 11, "\r\n        ");
            header.CloseElement();
            header.AddMarkupContent(seq + 12, "\r\n    ");
        }

        /// <summary>
        /// Two-row table of installed and latest versions using seq to seq + 20. It reads the
        /// static version properties on every render. The installed pill takes installedPillColor,
        /// and the latest pill is always green.
        /// </summary>
        private void RenderVersionTable(RenderTreeBuilder content, int seq)
        {
            content.OpenElement(seq, "table");
            content.AddMarkupContent(seq + 1, "\r\n            ");

            content.OpenElement(seq + 2, "tr");
            content.AddMarkupContent(seq + 3, "\r\n                ");
            content.AddMarkupContent(seq + 4, "<td>Installed Relay:</td>\r\n                ");
            content.AddMarkupContent(seq + 5, "<td>&nbsp;</td>\r\n                ");
            content.OpenElement(seq + 6, "td");
            content.OpenElement(seq + 7, "label");
            content.AddAttribute(seq + 8, "class", "pill " + installedPillColor);
            content.AddContent(seq + 9, AutoUpdate.InstalledRelayVersion);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(seq + 10, "\r\n            ");
            content.CloseElement();
            content.AddMarkupContent(seq + 11, "\r\n            ");

            content.OpenElement(seq + 12, "tr");
            content.AddMarkupContent(seq + 13, "\r\n                ");
            content.AddMarkupContent(seq + 14, "<td>Latest Relay:</td>\r\n                <td></td>\r\n                ");
            content.OpenElement(seq + 15, "td");
            content.OpenElement(seq + 16, "label");
            content.AddAttribute(seq + 17, "class", "pill bgColorGreen");
            content.AddContent(seq + 18, AutoUpdate.AvailableRelayVersion);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(seq + 19, "\r\n            ");
            content.CloseElement();

            content.AddMarkupContent(seq + 20, "\r\n        ");
            content.CloseElement();
        }

        /// <summary>
        /// Yes and No buttons using seq to seq + 10. Yes always calls UpdateRelay, and No runs the
        /// caller's decline action, which each popup uses to hide itself.
        /// </summary>
        private void RenderUpdateButtons(RenderTreeBuilder content, int seq, Action decline)
        {
            content.OpenElement(seq, "button");
            content.AddAttribute(seq + 1, "class", "btn btn-primary");
            content.AddAttribute(seq + 2, "type", "button");
            content.AddAttribute(seq + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateRelay));
            content.AddContent(seq + 4, "Yes");
            content.CloseElement();
            content.AddMarkupContent(seq + 5, "&nbsp;&nbsp;\r\n        ");
            content.OpenElement(seq + 6, "button");
            content.AddAttribute(seq + 7, "class", "btn btn-primary");
            content.AddAttribute(seq + 8, "type", "button");
            content.AddAttribute(seq + 9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, decline));
            content.AddContent(seq + 10, "No");
            content.CloseElement();
        }
    }
}
