/*
 * Renders and drives a settings page with four cards: the relay's web server bindings, a daily
 * auto-update schedule, an IP allow-list with its on/off switch, and switches for event publishing
 * and the recording, voicemail and CDR file watchers. On initialization it copies values from the
 * shared settings object into page fields and form models, and asks the host utilities whether the
 * relay service or daemon is running. The settings handlers write a changed value both to
 * appsettings.json through the helpers service and to the in-memory settings, so the two stay in
 * step without reloading configuration. Saving the bindings form and confirming the restriction
 * switch both end in Restart, which launches an external restarter process with this process's id.
 * The markup is built by hand in BuildRenderTree from small helpers that each open their own
 * render-tree region.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Win32;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using RelayServicesHost.Data;
using System.Dynamic;
using System.Collections.Generic;
using Microsoft.OpenApi.Expressions;
using RelayServices.Utilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Hosting;
using System.Net;
using System.Net.Http;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components.Forms;
using System.Linq;
using DevExpress.Blazor;
using System.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Routing;

namespace RelayServicesHost.Pages
{
    /// <summary>
    /// Derives straight from ComponentBase and overrides BuildRenderTree, so all markup for this
    /// page comes from this class.
    /// </summary>
    [Route("/Services")]
    public class Services : ComponentBase
    {
        /// <summary>
        /// Read only to copy the IP whitelist string into the shared settings; all later list edits
        /// work on the settings copy.
        /// </summary>
        [Inject]
        private IConfiguration _configuration { get; set; }

        [Inject]
        private ILogger<Services> _log { get; set; }

        /// <summary>
        /// IOptions is a singleton, so Value is one shared object; this page mutates it in place
        /// and any other holder of the same options sees those changes.
        /// </summary>
        [Inject]
        private IOptions<MySettings> _mySettings { get; set; }

        /// <summary>
        /// Used at initialization to ask whether the relay daemon (Linux) or Windows service is
        /// running.
        /// </summary>
        [Inject]
        private RelayServices.Utilities.SharedUtilities _utils { get; set; }

        [Inject]
        private IHostApplicationLifetime appLifetime { get; set; }

        /// <summary>
        /// UpdateAppSettings(section, key, value, file) is the single path by which this page
        /// persists a change to appsettings.json.
        /// </summary>
        [Inject]
        private IHelpers _helpers { get; set; }

        /// <summary>
        /// Supplies the installed and available relay versions and starts or stops the daily update
        /// schedule.
        /// </summary>
        [Inject]
        private AutoUpdate _autoUpdate { get; set; }

        /// <summary>
        /// Each watcher exposes StartWatcher to begin and a watcher member that is disposed to stop
        /// it.
        /// </summary>
        [Inject]
        private IVoicemailWatcher _voicemailWatcher { get; set; }

        [Inject]
        private IRecordingWatcher _recordingWatcher { get; set; }

        [Inject]
        private ICdrWatcher _cdrWatcher { get; set; }

        //Relay
        private string relayButtonText = string.Empty;
        /// <summary>
        /// Text of the relay status pill: "Running", "Stopped" or "Restarting".
        /// </summary>
        private string relayStatus = string.Empty;
        /// <summary>
        /// CSS class appended after "pill" for the relay status: bgColorGreen, bgColorRed or
        /// bgColorGold.
        /// </summary>
        private string relayStatusBgColor = string.Empty;
        /// <summary>
        /// Text of the red error label in the relay form.
        /// </summary>
        private string relayError = string.Empty;

        // Auto Update
        private string autoUpdateButtonText = string.Empty;
        /// <summary>
        /// Text of the auto-update status pill: "Running" or "Stopped".
        /// </summary>
        private string autoUpdateStatus = string.Empty;
        /// <summary>
        /// CSS class for the auto-update pill, green when enabled and red when disabled.
        /// </summary>
        private string autoUpdateStatusBgColor = string.Empty;
        /// <summary>
        /// Text of the red error label in the auto-update form.
        /// </summary>
        private string autoUpdateError = string.Empty;

        /// <summary>
        /// Card title and footer text for the relay; chosen per platform during initialization.
        /// </summary>
        private string relayServiceName = string.Empty;

        // watchers
        private bool VoicemailWatcherEnable = false;
        /// <summary>
        /// The watcher flags mirror the saved settings and drive the switch states; the change
        /// handlers compare against them to ignore events that do not change anything.
        /// </summary>
        private bool RecordingWatcherEnable = false;
        private bool CdrWatcherEnable = false;
        /// <summary>
        /// Mirrors the saved event-publishing flag; only EventsCheckedChanged changes it.
        /// </summary>
        private bool TcxEventsEnable = false;

        /// <summary>
        /// Mirrors RestrictionEnable from settings and sets the restriction switch's checked state.
        /// </summary>
        private bool RestrictByIp = false;

        /// <summary>
        /// Set by UpdateRestrictIP to whether the last candidate address parsed; when false the
        /// whitelist is left unchanged.
        /// </summary>
        private bool IsIP = true;

        /// <summary>
        /// Each popup flag feeds a DxPopup's Visible parameter, and its VisibleChanged setter
        /// writes it back when the popup closes itself.
        /// </summary>
        bool RelayPopupVisible { get; set; } = false;
        bool AutoUpdatePopupVisible { get; set; } = false;
        bool IPRestrictionPopupVisible { get; set; } = false;
        bool EventsStatusPopupVisible { get; set; } = false;
        bool NotImplementedPopupVisible { get; set; } = false;
        /// <summary>
        /// Visibility of the confirmation popup that guards the IP restriction switch.
        /// </summary>
        bool PopupVisible { get; set; } = false;
        /// <summary>
        /// Inserted into the page style as the background-color of .modal-header; every help
        /// handler sets it to dodgerblue.
        /// </summary>
        string popupColor = "dodgerblue";
        /// <summary>
        /// Installed-version pill class, set at initialization: green when the installed relay is
        /// current, red otherwise.
        /// </summary>
        string installedPillColor = "bgColorGreen";
        /// <summary>
        /// CSS visibility value for the warning label in the confirmation popup; ShowPopup resets
        /// it to "hidden" and an attempt to enable with an empty list sets "visible".
        /// </summary>
        string visible = "hidden";

        /// <summary>
        /// Model of the relay EditForm; seeded from settings so the submit handler can spot changes
        /// by comparing field by field.
        /// </summary>
        RelayServiceModel relayServiceModel = new RelayServiceModel();
        /// <summary>
        /// Model of the auto-update EditForm, seeded from the saved hour, minute and enabled flag.
        /// </summary>
        AutoUpdateServiceModel autoUpdateServiceModel = new AutoUpdateServiceModel();

        private string size { get; set; }

        /// <summary>
        /// Non-breaking-space div used for vertical spacing both inside help texts and between
        /// cards.
        /// </summary>
        private const string SpacerDiv = "<div id=\"spacerDiv\">&nbsp;</div>\r\n";
        /// <summary>
        /// Raw header markup shared by three help popups: an icon followed by "Help".
        /// </summary>
        private const string HelpHeaderTitle = "<img src=\"/css/lifebuoyWhite.svg\" class=\"lifebuoy\">\r\nHelp\r\n";

        /// <summary>
        /// Fixed HTML for the relay help popup; it goes through AddMarkupContent, so its tags
        /// render as markup rather than escaped text.
        /// </summary>
        private const string RelayHelpText =
            "<h4>Web Server Bindings</h4>\r\n" +
            "The Relay’s built-in web server (Kestrel) only binds to IP addresses, not to domain names (with a few exceptions).\r\n" +
            "You can use “*” to represent 0.0.0.0, or “localhost” to represent 127.0.0.1.  You can also specify IPV6 addresses.\r\n" +
            "You cannot use a FQDN like “pbx.mydomain.com”.  Each URL should be separated with a comma(,).\r\n<br>" +
            SpacerDiv +
            "If you wish to secure the Relay using SSL/TLS, all you have to do is ensure one of the URLs specified uses “https”.\r\n" +
            "Remember if you want both http and https support, you will need at least two entries each with their own port number (see example below).\r\n<br>" +
            SpacerDiv +
            "Default value:  http://*:8800,https://*:8801\r\n<br>\r\n" +
            SpacerDiv +
            "The Relay does not require it’s own certificate.  Since the Relay is running on the same server as 3CX, we can share the same certificate files.\r\n" +
            "The Relay will look for the required .pem files in the default 3CX folder structure.\r\n" +
            "If you want to override the default path, you can specify the path in the appsettings.json file located in the root folder of the Relay.\r\n<br>" +
            SpacerDiv +
            "Remember, our tools talk to the Relay over TCP using the protocol and port you specify in the web server bindings field.\r\n<br>" +
            SpacerDiv +
            "Also, remember to configure your firewall to port forward TCP for the configured ports.\r\n" +
            "This includes the Windows firewall (if the Relay is installed on Windows), or IPTables (3CX V16 update 6 and older) or NFTables (3CX V16 Update 7 and newer) if the Relay is installed on Linux).\r\n<br>" +
            SpacerDiv +
            "Important!  If you wish to enforce API token authorization (JWT), you MUST implement SSL/TLS to ensure passing of credentials is encrypted.\r\n<br>" +
            SpacerDiv;

        /// <summary>
        /// Fixed HTML for the auto-update help popup, explaining the 24-hour hour field and the
        /// start/stop button.
        /// </summary>
        private const string AutoUpdateHelpText =
            "<h4>Update Time</h4>\r\n" +
            "The Relay Auto-Update service checks for software updates daily.  If an update is found, the service will download the latest available Relay and install the update.<br>\r\n<br>\r\n" +
            "You can enter the hour and minute that the service checks for updates.  Pressing the \"Start\" button saves your settings and starts the service.  To disable the service,\r\n" +
            "simply press the button to stop the service.<br>\r\n<br>\r\n" +
            "Note:  The \"Hour\" field assumes a 24-hour clock.  For example, to configure the service to perform updates at 5:00 P.M., enter 17 in the hour field.<br>\r\n<br>\r\n" +
            "Default Value: Disabled, 23:59\r\n";

        /// <summary>
        /// Opening text of the restriction confirmation popup; it ends with the restart question
        /// because the Yes and No buttons are rendered straight after it.
        /// </summary>
        private const string RestrictionConfirmText =
            "<p>\r\nActivating IP restrictions increases the security of the Relay by limiting what devices can communicate with the Relay API and web portal.\r\n" +
            "At a minimum, you must include the IP of the LanvoLix server.<br>\r\n</p>\r\n" +
            "<p>\r\nNote: We suggest you perform the\r\nupdate the changes outside of production work hours.\r\n</p>\r\n" +
            "<p>\r\nFor the changes to take effect, a reboot of the Relay will be required.  We recommend you perform this step outside of regular business hours.\r\n</p>\r\n\r\n" +
            "Restart your Relay now?&nbsp;&nbsp;&nbsp;\r\n";

        /// <summary>
        /// Fixed HTML for the IP restriction help popup, including that localhost access stays
        /// allowed.
        /// </summary>
        private const string IPRestrictionHelpText =
            "<h4>Enable IP Restrictions</h4>\r\n" +
            "<p>\r\nAs a security measure, it is prudent (where feasible) to limit what devices can access your Relay.\r\n" +
            "Normally you would restrict what IP addresses are permitted to communicate with your relay at your firewall.\r\n</p>\r\n\r\n" +
            "<p>\r\nHowever, if your firewall does not support this feature, or you do not know how to implement this feature in your firewall,\r\n" +
            "you can easily implement this restriction at the Relay.\r\n</p>\r\n" +
            "<p>\r\nBy restricting what IP addresses can communicate with the Relay,\r\n" +
            "you block hackers access even if they obtain passwords and authorization tokens.\r\n</p>\r\n" +
            "<p>\r\nIf you enable this feature, only the authorized IP addresses will be able to access the Relay.\r\n" +
            "At this time we do not support entering ranges of IP addresses.\r\n</p>\r\n" +
            "<p>\r\nTo authorize an IP address (device) to access the Relay, press the <strong>\"New\"</strong> button.\r\n" +
            "You can also edit or delete existing entries using the <strong>\"Edit\"</strong> and <strong>\"Delete\"</strong> buttons.\r\n</p>\r\n<br>\r\n" +
            "Note:  Regardless of configured IP address restrictions, we do allow access to the Relay from localhost.\r\n<br>\r\n";

        /// <summary>
        /// Fixed HTML for the events help popup.
        /// </summary>
        private const string EventsHelpText =
            "<h4>Enable 3CX Events</h4>\r\n" +
            "<p>\r\nThe Relay can <strong>\"publish\"</strong> 3CX events to client applications using SignalR (websockets under the covers).\r\n" +
            "The Relay can publish phone call events, as well as file events (<b>new recordings, voicemails, and CDR files</b>).\r\n" +
            "These events are enabled by default,\r\n" +
            "but can be disabled at the recommendation of LanvoLix support if not needed by any of the tools you have installed.\r\n" +
            "Disabling unused events will reduce the resources required by the Relay.\r\n</p>\r\n";

        /// <summary>
        /// Ends mid-declaration at "background-color: " so BuildRenderTree can drop popupColor in
        /// between; with "dodgerblue" the result reads "background-color: dodgerblue;".
        /// </summary>
        private const string PageStyleStart =
            "\r\n    .btmlistbox .dx-listbox-scrollable{\r\n        margin-top: -201px !important;\r\n    }\r\n" +
            "    .modal-header {\r\n        background-color: ";

        /// <summary>
        /// Starts with the semicolon that closes the background-color declaration, then the rest of
        /// the modal and list box overrides.
        /// </summary>
        private const string PageStyleEnd =
            ";\r\n        padding: 5px 0 5px 10px;\r\n        border: 0;\r\n    }\r\n" +
            "    .modal-footer{\r\n        display:block !important;\r\n    }\r\n" +
            "    .modal-content{\r\n        top:23px !important;\r\n    }\r\n";

        /// <summary>
        /// Runs once before first render; everything the cards show is derived here, and any
        /// failure is logged and rethrown.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Copies the whitelist from configuration before anything reads it; LoadDataAsync
                // and UpdateRestrictIP work only from this settings copy.
                _mySettings.Value.WhiteList = _configuration.GetValue<string>("IpRestriction:WhiteList");

                // Awaited first so InstalledRelayVersion and AvailableRelayVersion are filled in
                // before the up-to-date comparison at the end of this method.
                await this._autoUpdate.GetRelayVersions();                                  // Check for AutoUpdate
                // Forms open with the saved values, and the submit handlers detect edits by
                // comparing the models back against these same settings.
                relayServiceModel.WebServerBindings = _mySettings.Value.WebServerBindings;
                relayServiceModel.RelayPort = _mySettings.Value.RelayServicesPort;

                autoUpdateServiceModel.AutoUpdateHour = _mySettings.Value.AutoUpdateHour;
                autoUpdateServiceModel.AutoUpdateMinute = _mySettings.Value.AutoUpdateMinute;
                autoUpdateServiceModel.AutoUpdateEnabled = _mySettings.Value.AutoUpdateEnabled;

                VoicemailWatcherEnable = _mySettings.Value.VoicemailWatcherEnable;
                RecordingWatcherEnable = _mySettings.Value.RecordingWatcherEnable;
                CdrWatcherEnable = _mySettings.Value.CdrWatcherEnable;
                TcxEventsEnable = _mySettings.Value.TcxEventsEnable;

                RestrictByIp = _mySettings.Value.RestrictionEnable;
                // Reused for two different states: first whether the relay process is running,
                // then whether auto-update is enabled.
                bool running = false;

                // Platform detection starts here
                if (_mySettings.Value.Platform == OSPlatform.Linux)
                {
                    // On Linux the relay runs as a daemon, so its running state comes from the
                    // daemon check.
                    running = _utils.IsDaemonRunning();

                    SetRelayServiceControlsState(running);

                    // Auto-update "running" is taken from the saved enabled flag, not from
                    // inspecting a process.
                    running = _mySettings.Value.AutoUpdateEnabled;

                    SetAutoUpdateServiceControlsState(running);

                    // Shown as the relay card title and in the confirmation popup footer.
                    relayServiceName = "3CX LanvoLix Daemon";


                }
                else
                {
                    // Any platform other than Linux is treated as Windows and checked as a Windows
                    // service.
                    running = _utils.WinServiceIsRunning();
                    SetRelayServiceControlsState(running);

                    // Auto Update Service
                    running = _mySettings.Value.AutoUpdateEnabled;
                    // As on Linux, the auto-update state comes from the saved flag.
                    SetAutoUpdateServiceControlsState(running);

                    relayServiceName = "3CX LanvoLix Relay Services";
                }

                // The installed-version pill turns red when IsRelayUpToDate reports the installed
                // version is behind the available one.
                if (_autoUpdate.IsRelayUpToDate(AutoUpdate.InstalledRelayVersion, AutoUpdate.AvailableRelayVersion)) installedPillColor = "bgColorGreen"; else installedPillColor = "bgColorRed";

            }
            catch (Exception ex)
            {
                // Only the message is logged here; the stack trace travels with the rethrown
                // exception.
                _log.LogError(ex.Message);
                // Rethrows so the failure surfaces through the framework's error handling rather
                // than leaving a half-filled page.
                throw;
            }
        }

        /// <summary>
        /// Hands the restart to a separate restarter executable, passing "relay restart" and this
        /// process's id, so the restart can finish after this process ends. Errors are only logged
        /// and not returned to the caller.
        /// </summary>
        private void Restart()
        {
            try
            {
                // Install folder of the relay; the restarter executable is looked up inside it.
                var path = string.Empty;
                if (_mySettings.Value.Platform == OSPlatform.Windows)
                {
                    // Fixed Windows install folder, written with forward slashes.
                    path = @"C:/Program Files/LanvoLix/3CX LanvoLix Relay";

                }
                else
                {
                    // On Linux a new SharedUtilities instance runs a shell command asking systemd
                    // to restart the relay unit before the restarter is launched as well.
                    SharedUtilities BashCmd = new SharedUtilities();
                    BashCmd.BashCmd("sudo systemctl restart lanvolix_relay.service");
                    // Fixed Linux install folder.
                    path = "/opt/lanvolix/relay";
                }

                // Its Id is passed to the restarter so that process can tell which relay instance
                // to restart.
                Process currentProcess = Process.GetCurrentProcess();

                // Restarter file name with no extension; ".exe" is appended below for Windows,
                // after this path has been logged.
                var restarterPath = path + "/RelayServices.Restart";
                
                _log.LogDebug("Restarter path: {0}", restarterPath);

                if (_mySettings.Value.Platform == OSPlatform.Windows) restarterPath += ".exe";

                Process p = new Process();
                p.StartInfo.FileName = restarterPath;
                // For a process id of 4120 the arguments read "relay restart 4120".
                p.StartInfo.Arguments = $"relay restart {currentProcess.Id}";
                // Starts the restarter and returns at once without waiting for it.
                p.Start();

                _log.LogInformation("Started {restarter} and initiated shutdown", restarterPath);

            }
            catch (Exception ex)
            {
                // Failures to launch land here; the status pill is left showing "Restarting".
                _log.LogError(ex.Message);

            }

        }

        /// <summary>
        /// Runs only after the EditForm's data-annotation validation passes. Each field is written
        /// only if it differs from settings, but the restart below happens even when nothing
        /// changed.
        /// </summary>
        private async Task HandleRelayValidSubmit()
        {
            try
            {
                // Bindings
                if (relayServiceModel.WebServerBindings != _mySettings.Value.WebServerBindings)
                {
                    // Persists the new bindings text and then updates the in-memory copy so later
                    // comparisons see the saved value.
                    _helpers.UpdateAppSettings("AppSettings", "WebServerBindings", relayServiceModel.WebServerBindings, "appsettings.json");
                    _mySettings.Value.WebServerBindings = relayServiceModel.WebServerBindings;
                }

                // Port
                if (relayServiceModel.RelayPort != _mySettings.Value.RelayServicesPort)
                {
                    // The port is stored in the file as text and in settings as the model's value.
                    _helpers.UpdateAppSettings("AppSettings", "RelayServicesPort", relayServiceModel.RelayPort.ToString(), "appsettings.json");
                    _mySettings.Value.RelayServicesPort = relayServiceModel.RelayPort;
                }


                // Force a restart.
                relayStatusBgColor = "bgColorGold";
                // Shows the gold "Restarting" pill while the relay goes down.
                relayStatus = "Restarting";
                // Redraws before the delay so the "Restarting" pill reaches the browser before
                // Restart runs.
                StateHasChanged();

                // One-second pause giving the render time to be sent before the restart starts.
                await Task.Delay(1000);
                Restart();
            }
            catch (Exception ex)
            {
                // Failures in saving or restarting are logged; the UI is not told.
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Saves the schedule and toggles the service in one submit: the current button label says
        /// which way to toggle, and the hour and minute are saved either way.
        /// </summary>
        private async Task HandleAutoUpdateValidSubmit()
        {
            try
            {
                // Set initial state and read current settings.
                bool newAutoUpdateEnabled = false;

                // The label is the intent: "Start" means the service is currently stopped, so this
                // submit enables it; "Stop" leaves newAutoUpdateEnabled false. Example: button
                // "Start", hour 3 → AutoUpdateHour "3" and AutoUpdateEnabled "True" are saved, the
                // button turns to "Stop", and AutoUpdate_Start(3, minute) runs.
                if (autoUpdateButtonText == "Start") newAutoUpdateEnabled = true;

                // Hour and minute are saved even when the submit disables the service, so the next
                // start uses them.
                if (autoUpdateServiceModel.AutoUpdateHour != _mySettings.Value.AutoUpdateHour)
                {
                    _helpers.UpdateAppSettings("AppSettings", "AutoUpdateHour", autoUpdateServiceModel.AutoUpdateHour.ToString(), "appsettings.json");
                    _mySettings.Value.AutoUpdateHour = autoUpdateServiceModel.AutoUpdateHour;
                }

                if (autoUpdateServiceModel.AutoUpdateMinute != _mySettings.Value.AutoUpdateMinute)
                {
                    _helpers.UpdateAppSettings("AppSettings", "AutoUpdateMinute", autoUpdateServiceModel.AutoUpdateMinute.ToString(), "appsettings.json");
                    _mySettings.Value.AutoUpdateMinute = autoUpdateServiceModel.AutoUpdateMinute;
                }

                // bool.ToString writes "True" or "False" into the file.
                if (newAutoUpdateEnabled != _mySettings.Value.AutoUpdateEnabled)
                {
                    _helpers.UpdateAppSettings("AppSettings", "AutoUpdateEnabled", newAutoUpdateEnabled.ToString(), "appsettings.json");
                    _mySettings.Value.AutoUpdateEnabled = newAutoUpdateEnabled;
                }

                bool isEnabled = false;
                // Reads back the saved flag, which now holds the intended state.
                isEnabled = _mySettings.Value.AutoUpdateEnabled;
                // Flips the label, status and pill colour so the next submit toggles the other
                // way.
                SetAutoUpdateServiceControlsState(isEnabled);

                // Starts the schedule at the saved hour and minute, or stops it.
                if (isEnabled)
                    _autoUpdate.AutoUpdate_Start(_mySettings.Value.AutoUpdateHour, _mySettings.Value.AutoUpdateMinute);
                else
                    _autoUpdate.AutoUpdate_Stop();

                // Redraws so the new label and pill show at once.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // If saving throws, the rest is skipped, so the scheduler and labels keep their
                // previous state.
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Starts or stops the voicemail watcher when its switch changes, then saves the new state.
        /// </summary>
        private void VoiceMailWatcherCheckedChanged(bool value)
        {
            try
            {
                // Ignores the event when the switch already matches the current flag.
                if (VoicemailWatcherEnable == value) return; // No change

                // The watcher is started before anything is saved, so if StartWatcher throws, the
                // catch logs it and neither the file nor the flags change.
                if (value)
                {
                    // Changed from 'false' to 'true'
                    _voicemailWatcher.StartWatcher();
                    // Persisted under the VoicemailWatcher section, not AppSettings.
                    _helpers.UpdateAppSettings("VoicemailWatcher", "VoicemailWatcherEnable", value.ToString(), "appsettings.json");
                    VoicemailWatcherEnable = value;
                    _log.LogInformation("Started Voicemail watcher");
                }
                else
                {
                    // Changed from 'true' to 'false'
                    _voicemailWatcher.watcher.Dispose();
                    // Saved only after the watcher has been disposed.
                    _helpers.UpdateAppSettings("VoicemailWatcher", "VoicemailWatcherEnable", value.ToString(), "appsettings.json");
                    VoicemailWatcherEnable = value;
                    _log.LogInformation("Disposed Voicemail watcher");
                }

                // Shared settings are updated after either branch so other readers see the new
                // state.
                _mySettings.Value.VoicemailWatcherEnable = value;
                StateHasChanged();

            }
            catch (Exception e)
            {
                // Logs the whole exception text, stack trace included, with a fixed prefix.
                _log.LogError("Service Page Voicemail watcher" + e);
            }
        }



        /// <summary>
        /// Seeds the grid's new-row values with one fixed entry; Dictionary.Add throws if that key
        /// is already present.
        /// </summary>
        private Task OnInitNewRow(Dictionary<string, object> values)
        {
            values.Add("Forecast", "Warm");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Deletes the row's address through UpdateRestrictIP, blocking on Result until the update
        /// finishes, and returns the rebuilt rows.
        /// </summary>
        public async Task<RestrictIP[]> OnRowRemoving(RestrictIP dataItem) => Task.Run(() => UpdateRestrictIP(dataItem.IPAddress, "OnRowDelete")).Result;

        /// <summary>
        /// Applies a grid edit; the dictionary holds only the fields the user changed.
        /// </summary>
        public async Task<RestrictIP[]> OnRowUpdating(RestrictIP dataItem, IDictionary<string, object> newValue)
        {
            // Replaces the old address with the edited IPAddress value.
            if (newValue.Count != 0)
                return Task.Run(() => UpdateRestrictIP(dataItem.IPAddress, "OnRowUpdate", newValue["IPAddress"].ToString())).Result;
            else
                return Task.Run(() => UpdateRestrictIP(dataItem.IPAddress, "OnRowUpdate")).Result;

        }

        /// <summary>
        /// Adds the typed address, blocking until UpdateRestrictIP returns the rebuilt rows.
        /// </summary>
        public async Task<RestrictIP[]> OnRowInserting(IDictionary<string, object> newValue) => Task.Run(() => UpdateRestrictIP(newValue["IPAddress"].ToString(), "OnRowInsert")).Result;


        /// <summary>
        /// Applies one insert, update or delete to the semicolon-separated whitelist in settings,
        /// saves it, rebuilds IPArray and SafeList, and returns the grid rows. Any other onRow
        /// value, or an address that fails to parse, changes nothing but still runs the save and
        /// rebuild; any exception gives null.
        /// </summary>
        public async Task<RestrictIP[]> UpdateRestrictIP(string ipAddress, string onRow, string newValue = "")
        {
            var whiteList= _configuration.GetValue<string>("IPRestriction:WhiteList");

            try
            {
                IPAddress tempIp;
                try
                {
                    if (onRow == "OnRowUpdate") tempIp = IPAddress.Parse(newValue);
                    else tempIp = IPAddress.Parse(ipAddress);
                    IsIP = true;
                }
                catch (Exception)
                {
                    // With IsIP false, no branch below runs and the whitelist stays as it was.
                    IsIP = false;
                }

                if (IsIP)
                    if (onRow == "OnRowInsert")
                    {
                        if (_mySettings.Value.WhiteList != null)
                        {
                            // Split gives whole entries, so an address already present is not
                            // added again.
                            if (!_mySettings.Value.WhiteList.Split(';').Contains(ipAddress))
                            {

                                _mySettings.Value.WhiteList = _mySettings.Value.WhiteList + ipAddress + ";";
                            }
                        }
                        else
                        {
                            _mySettings.Value.WhiteList = _mySettings.Value.WhiteList + ipAddress + ";";
                        }
                    }
                    else if (onRow == "OnRowUpdate")
                    {
                        // Whole entries are matched, so an address inside a longer one is left alone.
                        if (_mySettings.Value.WhiteList.Split(';').Contains(ipAddress)) _mySettings.Value.WhiteList = string.Join(";", _mySettings.Value.WhiteList.Split(';').Select(w => w == ipAddress ? newValue : w));
                    }
                    else if (onRow == "OnRowDelete")
                    {
                        _mySettings.Value.WhiteList = string.Join(";", _mySettings.Value.WhiteList.Split(';').Where(w => w != ipAddress));
                    }

                // Update WhiteList
                _helpers.UpdateAppSettings("IPRestriction", "WhiteList", _mySettings.Value.WhiteList, "appsettings.json");


                // refresh _mySettings.Value.IPArray
                if (_mySettings.Value.WhiteList != null) _mySettings.Value.IPArray = _mySettings.Value.WhiteList.Split(';');
                else _mySettings.Value.IPArray = Array.Empty<string>();

                // Convert WhiteList IPs to Byte Array; an emptied list leaves loopback alone.
                if (_mySettings.Value.WhiteList != null)
                {

                        string tempWhiteList = _mySettings.Value.WhiteList + "127.0.0.1;::1";

                        string[] ips = tempWhiteList.Split(";");
                        // Sized to the number of split pieces, empty ones included.
                        _mySettings.Value.SafeList = new byte[ips.Length][];
                        for (int i = 0; i < ips.Length; i++)
                        {
                            // Empty pieces are skipped and leave their slot null; a piece that
                            // fails to parse throws, and the method returns null from the catch.
                            if (ips[i] != "")
                                _mySettings.Value.SafeList[i] = IPAddress.Parse(ips[i]).GetAddressBytes();
                        }


                }

                // Index into IPArray that advances as each grid row is projected.
                int c = 0;

                if (_mySettings.Value.IPArray != null)
                {
                    // Drops the empty pieces that trailing semicolons leave behind, so rows match
                    // real entries.
                    _mySettings.Value.IPArray = _mySettings.Value.IPArray.Where(w => w != "").ToArray();
                    return Enumerable.Range(1, _mySettings.Value.IPArray.Length).Select(index => new RestrictIP
                    {
                        Id = index,
                        IPAddress = _mySettings.Value.IPArray[c++].Replace("::ffff:", "")


                    }).ToArray();
                }
                else
                    return null;


            }

            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                // Callers receive null and the grid gets no rows.
                return null;
            }


        }




        /// <summary>
        ///  This will be called by the DataGrid when it needs new data to 
        ///  display.
        /// </summary>
        /// <param name="token">Cancellation Token</param>
        /// <returns>Returns a task that populates the DataGrid</returns>
        ///  
        // Good doc about data grid https://docs.devexpress.com/Blazor/CustomDocument118108
        private async Task<IEnumerable<RestrictIP>> LoadDataAsync(CancellationToken token)
        {
            // A null, empty or whitespace-only whitelist yields no rows and skips the file write.
            if (!String.IsNullOrWhiteSpace(_mySettings.Value.WhiteList))
            {
                // The empty arguments fail to parse and match no branch, so this call only
                // re-saves the current list, rebuilds IPArray and SafeList, and returns rows for
                // it.
                return await UpdateRestrictIP("", "");
            }
            else
            {
                // Empty sequence rather than null, so the grid shows no rows.
                return Enumerable.Empty<RestrictIP>();
            }
        }

        /// <summary>
        /// Handler for the confirmation popup's Yes button; it toggles IP restriction, saves it and
        /// restarts the relay.
        /// </summary>
        private async void RestrictByIpCheckedChanged()
        {
            try
            {

                // Only enabling is guarded; disabling goes through even with an empty list.
                if (!RestrictByIp)
                {
                    if (String.IsNullOrWhiteSpace(_mySettings.Value.WhiteList))
                    {
                        // Reveals the red warning label inside the still-open popup and leaves the
                        // setting unchanged.
                        visible = "visible";

                        // Goes through InvokeAsync so the redraw runs on the renderer's context.
                        await InvokeAsync(() => StateHasChanged());
                        return;
                    }

                }

                // Flips the saved flag rather than reading the switch, so each confirmed Yes
                // reverses the current state and both copies get the same value.
                RestrictByIp = _mySettings.Value.RestrictionEnable = !_mySettings.Value.RestrictionEnable;
                _helpers.UpdateAppSettings("IPRestriction", "RestrictionEnable", RestrictByIp.ToString(), "appsettings.json");
                // Closes the popup before the restart begins.
                PopupVisible = false;

                // Set UI status back to Restarting
                relayStatusBgColor = "bgColorGold";
                // Same "Restarting" display as the relay form submit.
                relayStatus = "Restarting";



                // Redraws before the delay so the gold pill is visible.
                await InvokeAsync(() => StateHasChanged());


                // One-second pause so the render can reach the browser before Restart runs.
                await Task.Delay(1000);
                Restart();

            }
            catch (Exception ex)
            {
                // Save or restart failures are logged only; RestrictByIp may already be flipped at
                // that point.
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the watcher switches, nothing is started or stopped here; only the saved flag and
        /// the in-memory copies change.
        /// </summary>
        private void EventsCheckedChanged(bool value)
        {
            // Ignores events that do not change the current value.
            if (TcxEventsEnable == value) return; // No change

            // Persisted under AppSettings, unlike the watcher flags, which have their own
            // sections.
            _helpers.UpdateAppSettings("AppSettings", "TcxEventsEnable", value.ToString(), "appsettings.json");
            TcxEventsEnable = value;
            _mySettings.Value.TcxEventsEnable = value;
            StateHasChanged();

        }

        /// <summary>
        /// Same start-then-save pattern as the voicemail watcher, for the recording watcher.
        /// </summary>
        private void RecordingWatcherCheckedChanged(bool value)
        {
            try
            {
                // No-op when the switch already matches the flag.
                if (RecordingWatcherEnable == value) return; // No change

                if (value)
                {
                    // Changed from 'false' to 'true'
                    _recordingWatcher.StartWatcher();
                    // Saved only after StartWatcher returned without throwing.
                    _helpers.UpdateAppSettings("RecordingWatcher", "RecordingWatcherEnable", value.ToString(), "appsettings.json");
                    RecordingWatcherEnable = value;
                    _log.LogInformation("Started Recording watcher");
                }
                else
                {
                    // Changed from 'true' to 'false'
                    _recordingWatcher.watcher.Dispose();
                    _helpers.UpdateAppSettings("RecordingWatcher", "RecordingWatcherEnable", value.ToString(), "appsettings.json");
                    RecordingWatcherEnable = value;
                    _log.LogInformation("Disposed Recording watcher");
                }

                // Shared settings updated after either branch.
                _mySettings.Value.RecordingWatcherEnable = value;
                StateHasChanged();

            }
            catch (Exception e)
            {
                _log.LogError("Service Page Recording watcher" + e);
            }
        }

        /// <summary>
        /// Same start-then-save pattern, for the CDR file watcher.
        /// </summary>
        private void CDRWatcherCheckedChanged(bool value)
        {
            try
            {
                // No-op when the switch already matches the flag.
                if (CdrWatcherEnable == value) return; // No change

                if (value)
                {
                    // Changed from 'false' to 'true'
                    _cdrWatcher.StartWatcher();
                    // Saved only after StartWatcher returned without throwing.
                    _helpers.UpdateAppSettings("CdrWatcher", "CdrWatcherEnable", value.ToString(), "appsettings.json");
                    CdrWatcherEnable = value;
                    _log.LogInformation("Started CDR watcher");
                }
                else
                {
                    // Changed from 'true' to 'false'
                    _cdrWatcher.watcher.Dispose();
                    _helpers.UpdateAppSettings("CdrWatcher", "CdrWatcherEnable", value.ToString(), "appsettings.json");
                    CdrWatcherEnable = value;
                    _log.LogInformation("Disposed CDR watcher");
                }

                // Shared settings updated after either branch.
                _mySettings.Value.CdrWatcherEnable = value;
                StateHasChanged();

            }
            catch (Exception e)
            {
                _log.LogError("Service Page CDR watcher" + e);
            }
        }

        /// <summary>
        /// Opens the relay help popup; each help handler also sets the header colour inserted into
        /// the page style.
        /// </summary>
        private void ShowRelayHelp()
        {
            popupColor = "dodgerblue";
            RelayPopupVisible = true;
        }

        private void ShowAutoUpdateHelp()
        {
            AutoUpdatePopupVisible = true;
            popupColor = "dodgerblue";
        }

        private void ShowIPRestrictionHelp()
        {
            IPRestrictionPopupVisible = true;
            popupColor = "dodgerblue";
        }

        private void ShowEventsStatusHelp()
        {
            EventsStatusPopupVisible = true;
            popupColor = "dodgerblue";
        }

        /// <summary>
        /// Called by the restriction switch's onclick; hides any warning left from an earlier
        /// attempt and opens the confirmation popup. Nothing is awaited, so it completes at once.
        /// </summary>
        private async Task ShowPopup() { visible = "hidden"; PopupVisible = true; }

        /// <summary>
        /// The relay button reads "Restart" in both states; only the status text and pill colour
        /// differ.
        /// </summary>
        private void SetRelayServiceControlsState(bool running)
        {

            if (running)
            {
                relayButtonText = "Restart";
                relayStatus = "Running";
                relayStatusBgColor = "bgColorGreen";
            }
            else
            {
                relayButtonText = "Restart";
                relayStatus = "Stopped";
                relayStatusBgColor = "bgColorRed";
            }
        }

        /// <summary>
        /// Sets the button to the opposite action of the current state; HandleAutoUpdateValidSubmit
        /// reads that label back to decide what to do.
        /// </summary>
        private void SetAutoUpdateServiceControlsState(bool running)
        {

            if (running)
            {
                autoUpdateButtonText = "Stop";
                autoUpdateStatus = "Running";
                autoUpdateStatusBgColor = "bgColorGreen";
            }
            else
            {
                autoUpdateButtonText = "Start";
                autoUpdateStatus = "Stopped";
                autoUpdateStatusBgColor = "bgColorRed";
            }
        }

        /// <summary>
        /// Builds the page in order: header, relay card, auto-update card, their popups, IP
        /// restriction card and popups, events card, then the style block. Sequence numbers are
        /// fixed per call site so the diff can match frames between renders; helpers open a region
        /// so their inner numbers can start again at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"content-header\">\r\n    <h3>Services</h3>\r\n</div>\r\n\r\n");
            builder.AddMarkupContent(1, SpacerDiv);

            // Relay service card
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header card help");
            builder.AddContent(6, relayServiceName);
            builder.AddContent(7, "\u00A0\u00A0");
            // Status pill next to the service name.
            RenderPill(builder, 8, relayStatusBgColor, relayStatus);
            RenderHelpLink(builder, 9, ShowRelayHelp);
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "card-body");
            // Wraps the relay fields in an EditForm whose valid submit runs
            // HandleRelayValidSubmit.
            RenderEditForm(builder, 12, relayServiceModel, HandleRelayValidSubmit, RenderRelayForm);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(13, SpacerDiv);

            // Auto update card
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "card");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "card-header card help");
            builder.AddMarkupContent(18, "Auto Update Service&nbsp;&nbsp;");
            RenderPill(builder, 19, autoUpdateStatusBgColor, autoUpdateStatus);
            RenderHelpLink(builder, 20, ShowAutoUpdateHelp);
            builder.CloseElement();
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "card-body");
            RenderEditForm(builder, 23, autoUpdateServiceModel, HandleAutoUpdateValidSubmit, RenderAutoUpdateForm);
            builder.CloseElement();
            builder.CloseElement();

            // Popups are always part of the tree; their Visible parameter decides whether they
            // show.
            RenderPopup(builder, 24, RelayPopupVisible, value => RelayPopupVisible = value,
                PopupHeader("<span><img src=\"/css/lifebuoyWhite.svg\" class=\"lifebuoy\"></span>\r\nHelp\r\n", () => RelayPopupVisible = false),
                body => body.AddMarkupContent(0, RelayHelpText));

            RenderPopup(builder, 25, AutoUpdatePopupVisible, value => AutoUpdatePopupVisible = value,
                PopupHeader(HelpHeaderTitle, () => AutoUpdatePopupVisible = false),
                body => body.AddMarkupContent(0, AutoUpdateHelpText));

            RenderPopup(builder, 26, NotImplementedPopupVisible, value => NotImplementedPopupVisible = value,
                PopupHeader("<span class=\"oi oi-info circle\" style=\"color:red\"></span>\r\nNot Implemented\r\n", () => NotImplementedPopupVisible = false),
                body => body.AddMarkupContent(0, "<p>\r\nThis feature is not yet implemented for Windows.  Coming soon!\r\n</p>\r\n"));

            builder.AddMarkupContent(27, SpacerDiv);

            // IP restriction card
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "card");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "card-header card help");
            builder.AddMarkupContent(32, "IP Restriction &nbsp;&nbsp;(<strong>Please add at least one IP address then Enable the IP Restriction</strong>)*<label class=\"pill\"></label>\r\n");
            RenderHelpLink(builder, 33, ShowIPRestrictionHelp);
            builder.CloseElement();
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "card-body");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "content-main");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "style", "float:left; width:170px;");
            // The switch is wired to onclick instead of CheckedChanged, so a click only opens the
            // confirmation popup and the setting changes after Yes.
            RenderSwitch(builder, 40, RestrictByIp, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPopup), "Enable IP Restriction");
            builder.CloseElement();
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "style", "float:right; width:300px;");
            // Grid of allowed addresses, loaded and edited through the handlers above.
            RenderRestrictIPGrid(builder, 43);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Confirmation popup: warning text, Yes and No buttons, and the hidden empty-list
            // warning.
            RenderPopup(builder, 44, PopupVisible, value => PopupVisible = value,
                PopupHeader("<img src=\"/css/lifebuoyWhite.svg\" class=\"lifebuoy\">\r\nEnable IP Restriction\r\n", () => PopupVisible = false),
                body =>
                {
                    body.AddMarkupContent(0, RestrictionConfirmText);
                    body.OpenElement(1, "button");
                    body.AddAttribute(2, "class", "btn btn-primary");
                    body.AddAttribute(3, "type", "button");
                    // Yes runs the toggle, which may instead reveal the warning when the list is
                    // empty.
                    body.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RestrictByIpCheckedChanged));
                    body.AddContent(5, "Yes");
                    body.CloseElement();
                    body.AddMarkupContent(6, "&nbsp;&nbsp;\r\n");
                    body.OpenElement(7, "button");
                    body.AddAttribute(8, "class", "btn btn-primary");
                    body.AddAttribute(9, "type", "button");
                    // No only closes the popup; the setting is untouched.
                    body.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopupVisible = false));
                    body.AddContent(11, "No");
                    body.CloseElement();
                    body.OpenElement(12, "label");
                    // visibility:hidden keeps the label's space in the layout, so showing it does
                    // not shift the buttons.
                    body.AddAttribute(13, "style", "visibility:" + visible + ";color:red;margin-bottom: 0px;margin-top: 6px;");
                    body.AddContent(14, "Please add at least one IP address then Enable the IPRestriction ");
                    body.CloseElement();
                },
                footer =>
                {
                    // The footer content is rendered only while the popup is open; it shows the
                    // relay name and current status pill.
                    if (PopupVisible)
                    {
                        footer.AddContent(0, relayServiceName);
                        footer.AddMarkupContent(1, " <span>&nbsp;&nbsp;</span>");
                        RenderPill(footer, 2, relayStatusBgColor, relayStatus);
                    }
                });

            RenderPopup(builder, 45, IPRestrictionPopupVisible, value => IPRestrictionPopupVisible = value,
                PopupHeader(HelpHeaderTitle, () => IPRestrictionPopupVisible = false),
                body => body.AddMarkupContent(0, IPRestrictionHelpText));

            builder.AddMarkupContent(46, SpacerDiv);

            // Events card
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "card");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "card-header card help");
            builder.AddMarkupContent(51, "Update Events Status &nbsp;&nbsp;<label class=\"pill\"></label>\r\n");
            RenderHelpLink(builder, 52, ShowEventsStatusHelp);
            builder.CloseElement();
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "card-body");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "style", "float:left;");
            // Each event switch passes an Action<bool> to CheckedChanged; the handlers ignore
            // values equal to their current flag.
            RenderSwitch(builder, 57, TcxEventsEnable, "CheckedChanged", new Action<bool>(EventsCheckedChanged), "Enable 3CX Events");
            RenderSwitch(builder, 58, RecordingWatcherEnable, "CheckedChanged", new Action<bool>(RecordingWatcherCheckedChanged), "Enable Recording Watcher");
            RenderSwitch(builder, 59, VoicemailWatcherEnable, "CheckedChanged", new Action<bool>(VoiceMailWatcherCheckedChanged), "Enable VoiceMail Watcher");
            RenderSwitch(builder, 60, CdrWatcherEnable, "CheckedChanged", new Action<bool>(CDRWatcherCheckedChanged), "Enable CDR Watcher");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            RenderPopup(builder, 61, EventsStatusPopupVisible, value => EventsStatusPopupVisible = value,
                PopupHeader(HelpHeaderTitle, () => EventsStatusPopupVisible = false),
                body => body.AddMarkupContent(0, EventsHelpText));

            // Emitted last so these overrides follow the page content; popupColor is the only
            // dynamic part.
            builder.OpenElement(62, "style");
            builder.AddMarkupContent(63, PageStyleStart);
            // Added as text between the two raw style fragments.
            builder.AddContent(64, popupColor);
            builder.AddMarkupContent(65, PageStyleEnd);
            builder.CloseElement();
        }

        /// <summary>
        /// Relay form body: validator, bindings text box, submit button, error label and validation
        /// summary. Only the bindings field is editable; RelayPort keeps the value copied at
        /// initialization.
        /// </summary>
        private void RenderRelayForm(RenderTreeBuilder builder)
        {
            // Makes the EditForm check the model's data annotations before OnValidSubmit fires.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "content-main");
            builder.AddMarkupContent(3, "<label for=\"tbWebServerBindings\">Server Bindings:</label>&nbsp;&nbsp;\r\n");
            builder.OpenComponent<DxTextBox>(4);
            builder.AddAttribute(5, "id", "tbWebServerBindings");
            builder.AddAttribute(6, "style", "width:85%;");
            builder.AddAttribute(7, "Text", relayServiceModel.WebServerBindings);
            // Writes each edit straight into the model so the submit handler sees it.
            builder.AddAttribute(8, "TextChanged", new Action<string>(value => relayServiceModel.WebServerBindings = value));
            // Tells validation which model property this box edits, so messages attach to
            // WebServerBindings.
            builder.AddAttribute(9, "TextExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => relayServiceModel.WebServerBindings));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "&nbsp;&nbsp;&nbsp;&nbsp;\r\n");
            // Submit button whose label comes from SetRelayServiceControlsState.
            RenderSubmitButton(builder, 11, relayButtonText);
            builder.AddMarkupContent(12, "&nbsp;&nbsp;\r\n");
            RenderErrorLabel(builder, 13, relayError);
            builder.CloseElement();
            builder.OpenComponent<ValidationSummary>(14);
            builder.AddAttribute(15, "Model", relayServiceModel);
            builder.CloseComponent();
        }

        /// <summary>
        /// Auto-update form body: a left table with hour and minute spin editors, the submit button
        /// and an error label, and a right table with the installed and available versions.
        /// </summary>
        private void RenderAutoUpdateForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "float:left;");
            builder.OpenElement(3, "table");
            builder.OpenElement(4, "tr");
            builder.AddMarkupContent(5, "<td>Update time:</td>\r\n<td>&nbsp;</td>\r\n");
            builder.OpenElement(6, "td");
            // Hour editor bounded from 0 to 24; each change writes into the model.
            RenderSpinEdit(builder, 7, "seHour", 24, autoUpdateServiceModel.AutoUpdateHour,
                value => autoUpdateServiceModel.AutoUpdateHour = value, () => autoUpdateServiceModel.AutoUpdateHour);
            builder.CloseElement();
            builder.AddMarkupContent(8, "<td>:</td>\r\n");
            builder.OpenElement(9, "td");
            // Minute editor bounded from 0 to 59.
            RenderSpinEdit(builder, 10, "seMinute", 59, autoUpdateServiceModel.AutoUpdateMinute,
                value => autoUpdateServiceModel.AutoUpdateMinute = value, () => autoUpdateServiceModel.AutoUpdateMinute);
            builder.CloseElement();
            builder.AddMarkupContent(11, "<td>&nbsp;&nbsp;&nbsp;</td>\r\n");
            builder.OpenElement(12, "td");
            // Label is "Start" or "Stop", which also decides the submit's effect.
            RenderSubmitButton(builder, 13, autoUpdateButtonText);
            builder.CloseElement();
            builder.AddMarkupContent(14, "<td>&nbsp;&nbsp;&nbsp;</td>\r\n");
            builder.OpenElement(15, "td");
            RenderErrorLabel(builder, 16, autoUpdateError);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<ValidationSummary>(17);
            builder.AddAttribute(18, "Model", autoUpdateServiceModel);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "style", "float:right;");
            builder.OpenElement(21, "table");
            // Installed version pill coloured by the up-to-date check made at initialization.
            RenderVersionRow(builder, 22, "Installed Relay:", installedPillColor, AutoUpdate.InstalledRelayVersion);
            // Available version pill is always green.
            RenderVersionRow(builder, 23, "Availalbe Relay:", "bgColorGreen", AutoUpdate.AvailableRelayVersion);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// DevExpress grid of allowed addresses, with filter row and pager hidden and up to 50 rows
        /// per page.
        /// </summary>
        private void RenderRestrictIPGrid(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DxDataGrid<RestrictIP>>(0);
            // The grid requests rows through LoadDataAsync.
            builder.AddAttribute(1, "DataAsync", new Func<CancellationToken, Task<IEnumerable<RestrictIP>>>(LoadDataAsync));
            builder.AddAttribute(2, "ShowFilterRow", false);
            builder.AddAttribute(3, "AllowSort", "false");
            builder.AddAttribute(4, "id", "IPgrid");
            builder.AddAttribute(5, "PageSize", 50);
            builder.AddAttribute(6, "ShowPager", false);
            // The handlers return Task<RestrictIP[]> but are passed as Func returning Task, so the
            // grid only awaits them; the rows they return are not read through this delegate.
            builder.AddAttribute(7, "RowRemovingAsync", new Func<RestrictIP, Task>(OnRowRemoving));
            builder.AddAttribute(8, "RowUpdatingAsync", new Func<RestrictIP, IDictionary<string, object>, Task>(OnRowUpdating));
            builder.AddAttribute(9, "RowInsertingAsync", new Func<IDictionary<string, object>, Task>(OnRowInserting));
            builder.AddAttribute(10, "CssClass", "mw-1100");
            builder.AddAttribute(11, "Width", "30% !important");
            // A command column for the new, edit and delete buttons, and one bound column for
            // IPAddress.
            builder.AddAttribute(12, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<DxDataGridCommandColumn>(0);
                columns.AddAttribute(1, "Width", "5%");
                columns.AddAttribute(2, "Visible", true);
                columns.AddAttribute(3, "ClearFilterButtonVisible", false);
                columns.CloseComponent();
                columns.OpenComponent<DxDataGridColumn>(4);
                columns.AddAttribute(5, "Field", "IPAddress");
                columns.AddAttribute(6, "Caption", "IP Address");
                columns.AddAttribute(7, "Width", "5%");
                columns.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps a fragment in an EditForm bound to the given model; OnValidSubmit fires only when
        /// validation passes.
        /// </summary>
        private void RenderEditForm(RenderTreeBuilder builder, int sequence, object model, Func<Task> onValidSubmit, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", model);
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, onValidSubmit));
            // The EditContext argument is ignored; the same fragment is rendered every time.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => content));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shared DxPopup builder; the footer template is attached only when supplied, and only the
        /// confirmation popup supplies one.
        /// </summary>
        private void RenderPopup(RenderTreeBuilder builder, int sequence, bool isVisible, Action<bool> setVisible, RenderFragment header, RenderFragment body, RenderFragment footer = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DxPopup>(0);
            builder.AddAttribute(1, "Visible", isVisible);
            builder.AddAttribute(2, "VisibleChanged", setVisible);
            builder.AddAttribute(3, "HeaderTemplate", header);
            builder.AddAttribute(4, "ChildContent", body);
            // Attached conditionally, so the sequence number 5 appears only for the confirmation
            // popup.
            if (footer != null) builder.AddAttribute(5, "FooterTemplate", footer);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a header fragment with the title markup and a close link that runs the given
        /// action.
        /// </summary>
        private RenderFragment PopupHeader(string titleMarkup, Action close) => header =>
        {
            header.OpenElement(0, "div");
            header.AddAttribute(1, "class", "custom-header modal-header");
            header.AddMarkupContent(2, titleMarkup);
            header.OpenElement(3, "a");
            header.AddAttribute(4, "class", "close-button oi oi-x text-white");
            // "javascript:;" keeps the link from navigating when clicked.
            header.AddAttribute(5, "href", "javascript:;");
            header.AddAttribute(6, "aria-hidden", "true");
            header.AddAttribute(7, "role", "button");
            header.AddAttribute(8, "aria-label", "Close popup");
            // Created against this component, so the page redraws after the close action clears
            // its flag.
            header.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
            header.CloseElement();
            header.CloseElement();
        };

        /// <summary>
        /// Right-aligned help link that runs the given show action, which sets a popup flag.
        /// </summary>
        private void RenderHelpLink(RenderTreeBuilder builder, int sequence, Action showHelp)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "style", "float:right; cursor: pointer");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showHelp));
            builder.AddMarkupContent(3, "<img src=\"/css/lifebuoy.svg\" style=\"height: 18px\">&nbsp;Help");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Status pill whose class is "pill" plus the colour, e.g. "pill bgColorGreen".
        /// </summary>
        private void RenderPill(RenderTreeBuilder builder, int sequence, string bgColor, object text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "pill " + bgColor);
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// type="submit" makes a click submit the surrounding EditForm, which then validates.
        /// </summary>
        private void RenderSubmitButton(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-primary");
            builder.AddAttribute(2, "type", "submit");
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Red error label; both forms render it with the same id "relayError".
        /// </summary>
        private void RenderErrorLabel(RenderTreeBuilder builder, int sequence, string error)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "id", "relayError");
            builder.AddAttribute(2, "style", "color:red");
            builder.AddContent(3, error);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// One table row: caption, a spacer cell, and the version in a coloured pill.
        /// </summary>
        private void RenderVersionRow(RenderTreeBuilder builder, int sequence, string caption, string pillColor, object version)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "tr");
            builder.OpenElement(1, "td");
            builder.AddContent(2, caption);
            builder.CloseElement();
            builder.AddMarkupContent(3, "<td>&nbsp;</td>\r\n");
            builder.OpenElement(4, "td");
            RenderPill(builder, 5, pillColor, version);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Integer spin editor bounded from 0 to maxValue, with two-way binding through Value,
        /// ValueChanged and ValueExpression.
        /// </summary>
        private void RenderSpinEdit(RenderTreeBuilder builder, int sequence, string id, int maxValue, int value, Action<int> valueChanged, System.Linq.Expressions.Expression<Func<int>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DxSpinEdit<int>>(0);
            builder.AddAttribute(1, "id", id);
            builder.AddAttribute(2, "MinValue", 0);
            builder.AddAttribute(3, "MaxValue", maxValue);
            builder.AddAttribute(4, "style", "width:60px");
            builder.AddAttribute(5, "Value", value);
            builder.AddAttribute(6, "ValueChanged", valueChanged);
            builder.AddAttribute(7, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a DxCheckBox as a switch; handlerName picks which parameter gets the handler,
        /// "onclick" for the restriction switch and "CheckedChanged" for the event switches.
        /// </summary>
        private void RenderSwitch(RenderTreeBuilder builder, int sequence, bool isChecked, string handlerName, object handler, string caption)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DxCheckBox<bool>>(0);
            builder.AddAttribute(1, "CheckType", CheckType.Switch);
            builder.AddAttribute(2, "Checked", isChecked);
            // The attribute name is passed in, so the same helper can attach a click handler or a
            // checked-changed handler.
            builder.AddAttribute(3, handlerName, handler);
            // The caption is rendered as the switch's child content.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, caption)));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
