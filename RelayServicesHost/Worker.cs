/*
 * Runs the relay's startup sequence once as a hosted background service and tears it down on stop.
 * ExecuteAsync fills runtime paths and the platform into the settings, connects _tcxUtilities,
 * validates the licence, starts _tcxListener and each watcher enabled in settings, then sets up
 * auto update. The watchers keep handling file events after it returns. StopAsync and Dispose both
 * dispose the watchers, disconnect, and dispose the listener; any exception ends the current
 * sequence and is only logged.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RelayServices.Data;
using RelayServices.Utilities;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace RelayServicesHost
{
    public class Worker : BackgroundService
    {
        private readonly ILogger _log;
        private readonly IConfiguration _configuration;
        private readonly MySettings _mySettings;
        private readonly IHelpers _helpers;

        private ITcxUtilities _tcxUtilities;
        private IVoicemailWatcher _voicemailWatcher;
        private IRecordingWatcher _recordingWatcher;
        private ICdrWatcher _cdrWatcher;
        private ITcxListener _tcxListener;
        
        private readonly ILicensing _licensing;
        private SharedUtilities _utils;
        private AutoUpdate _autoUpdate;
        private readonly IApiMethods _apiMethods;
        
        // Flag to indicate if Voicemail watcher has started
        public static bool VoicemailWatcherStarted { get; set; }

        public Worker(IConfiguration configuration
            , IOptions<MySettings> MySettings
            , ITcxUtilities tcxUtilities
            , IVoicemailWatcher voicemailWatcher
            , IRecordingWatcher recordingWatcher
            , ICdrWatcher cdrWatcher
            , ITcxListener tcxListener
            , ILogger<Worker> logger
            , IHelpers helpers
            , ILicensing licensing
            , SharedUtilities sharedUtilities
            , AutoUpdate autoUpdate
            , IApiMethods apiMethods
        )
        {
            _configuration = configuration;
            _mySettings = MySettings.Value;
            _tcxUtilities = tcxUtilities;
            _voicemailWatcher = voicemailWatcher;
            _recordingWatcher = recordingWatcher;
            _cdrWatcher = cdrWatcher;
            _tcxListener = tcxListener;
            _log = logger;
            _helpers = helpers;
            _licensing = licensing;
            _utils = sharedUtilities;
            _autoUpdate = autoUpdate;
            _apiMethods = apiMethods;
        }

        
        /// <summary>
        /// base.StartAsync is what invokes ExecuteAsync.
        /// </summary>
        public override Task StartAsync(CancellationToken cancellationToken)
        {
            _log.LogInformation("Worker started at: {Now}", DateTimeOffset.Now);
            return base.StartAsync(cancellationToken);
        }
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                _log.LogInformation("Worker running at: {time}", DateTimeOffset.Now);

                // The root is the entry assembly's folder, not the working directory, which is
                // logged separately at the end.
                _mySettings.RelayRootPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

                // Backslashes are replaced so the stored path uses forward slashes on every
                // platform.
                _mySettings.AppSettingsPath = System.IO.Path.Combine(_mySettings.RelayRootPath, "appsettings.json").Replace(@"\", "/");

                _mySettings.Platform = _helpers.GetPlatform();

                // Any platform other than Windows gets the second path; neither is read from
                // configuration.
                if (_mySettings.Platform == OSPlatform.Windows)
                    _mySettings.UploadPath = "C:/Program Files/LanvoLix/3CX LanvoLix Relay/Upload/";
                else
                    _mySettings.UploadPath = "/opt/lanvolix/relay/Upload/";

                // Connect and licence validation run before the listener and watchers start. The
                // voicemail watcher skips events while its licensing reports a bad key.
                _tcxUtilities.Connect();

                _licensing.ValidateLicenseKey();

                // Start runs on a thread-pool thread and is awaited, so the watchers start only
                // after it returns.
                await Task.Run(() => _tcxListener.Start());

                if (_mySettings.VoicemailWatcherEnable)
                    _voicemailWatcher.StartWatcher();

                if (_mySettings.RecordingWatcherEnable)
                    _recordingWatcher.StartWatcher();

                if (_mySettings.CdrWatcherEnable)
                    _cdrWatcher.StartWatcher();

                await _autoUpdate.GetRelayVersions();

                // With auto update enabled at exactly hour 13, minute 49, all three settings are
                // rewritten, in appsettings.json and in memory, to disabled at 23:59. That makes
                // the enabled check below false.
                if(_mySettings.AutoUpdateEnabled && _mySettings.AutoUpdateHour == 13 && _mySettings.AutoUpdateMinute == 49)
                {
                    // overwrite settings on debug
                    _helpers.UpdateAppSettings("AppSettings", "AutoUpdateEnabled", "false", "appsettings.json");
                    _mySettings.AutoUpdateEnabled = false;

                    _helpers.UpdateAppSettings("AppSettings", "AutoUpdateHour", "23", "appsettings.json");
                    _mySettings.AutoUpdateHour = 23;

                    _helpers.UpdateAppSettings("AppSettings", "AutoUpdateMinute", "59", "appsettings.json");
                    _mySettings.AutoUpdateMinute = 59;
                }
               
                // start auto update
                _autoUpdate.AutoUpdate_Init();

                // AutoUpdate_Init runs regardless; the schedule starts only while enabled, using
                // the configured hour and minute.
                if (_mySettings.AutoUpdateEnabled)
                {
                    int hours = _mySettings.AutoUpdateHour;
                    int minutes = _mySettings.AutoUpdateMinute;

                    _autoUpdate.AutoUpdate_Start(hours, minutes);
                }

                
                _log.LogDebug("Current Directory: {dir}", System.IO.Directory.GetCurrentDirectory());
            }
            catch (Exception ex)
            {
                // A failure at any step skips the later ones, and ExecuteAsync then completes
                // normally without stopping the host.
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Null checks cover only the watchers. A throw from an earlier disposal, ps.Disconnect or
        /// the listener's Dispose skips the remaining teardown but is logged, and base.StopAsync
        /// still runs.
        /// </summary>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            try
            {
                if(_voicemailWatcher.watcher != null)
                {
                    _voicemailWatcher.watcher.Dispose();
                    _log.LogInformation("Disposed Voicemail watcher");
                }

                if (_recordingWatcher.watcher != null)
                {
                    _recordingWatcher.watcher.Dispose();
                    _log.LogInformation("Disposed Recording watcher");
                }
                if (_cdrWatcher.watcher != null)
                {
                    _cdrWatcher.watcher.Dispose();
                    _log.LogInformation("Disposed CDR watcher");
                }

                _tcxUtilities.ps.Disconnect();

                _tcxListener.Dispose();
                _log.LogInformation("Disposed of 3CX listener");
                
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            _log.LogInformation("Worker stopped at: {Now}", DateTimeOffset.Now);
            return base.StopAsync(cancellationToken);
        }

        /// <summary>
        /// Repeats the teardown of StopAsync with the same null checks and catch, then disposes the
        /// base service.
        /// </summary>
        public override void Dispose()
        {

            try
            {
                if (_voicemailWatcher.watcher != null)
                {
                    _voicemailWatcher.watcher.Dispose();
                    _log.LogInformation("Disposed Voicemail watcher");
                }

                if (_recordingWatcher.watcher != null)
                {
                    _recordingWatcher.watcher.Dispose();
                    _log.LogInformation("Disposed Recording watcher");
                }
                if (_cdrWatcher.watcher != null)
                {
                    _cdrWatcher.watcher.Dispose();
                    _log.LogInformation("Disposed CDR watcher");
                }

                _tcxUtilities.ps.Disconnect();

                _tcxListener.Dispose();
                _log.LogInformation("Disposed 3CX listener");

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            _log.LogInformation("Worker disposed at: {Now}", DateTimeOffset.Now);

            base.Dispose();
        }

    }
}
