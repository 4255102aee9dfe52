/*
 * Schedules a daily check that compares this assembly's version with the latest version published
 * for the running licensing version. When the check finds the installed version out of date, it
 * downloads a setup program and starts it. AutoUpdate_Init must run before Start or Stop, because
 * both act on the static timer it creates. Start arms that timer for the next given clock time and
 * every 24 hours after. Each tick runs AutoUpdate_PerformUpdate, which refreshes the two static
 * version properties, picks a setup URL by platform and by the parts of the licensing version,
 * fetches the file and launches it with this process's id as its argument.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RelayServices.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using LanvoLix.Common.Utils;

namespace RelayServicesHost
{
    public class AutoUpdate
    {
        /// <summary>
        /// Static and shared by all instances; it supplies the platform, remote file contents and
        /// shell commands used below.
        /// </summary>
        private static SharedUtilities _utils = new SharedUtilities();
        private readonly ILogger _log;
        /// <summary>
        /// Static, so a later call to AutoUpdate_Init on any instance replaces the timer an earlier
        /// one armed.
        /// </summary>
        static private Timer autoUpdateTimer;
        static private HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Both properties are assigned in the constructor, which is how this class receives them
        /// here.
        /// </summary>
        [Inject] private ILicensing _licensing { get; set; }
        [Inject] private MySettings _settings { get; set; }

        /// <summary>
        /// Written by GetRelayVersions on each check and read right after by PerformUpdate; being
        /// static, every instance sees the last values.
        /// </summary>
        public static string InstalledRelayVersion { get; set; }
        public static string AvailableRelayVersion { get; set; }

        public AutoUpdate(ILogger<AutoUpdate> logger, ILicensing licensing, IOptions<MySettings> settings)
        {
            _log = logger;
            _licensing = licensing;
            _settings = settings.Value;
        }
        public void AutoUpdate_Init()
        {
            // The event is only passed as callback state; AutoUpdate_Handler does not use it.
            AutoResetEvent autoEvent = new AutoResetEvent(true);
            TimerCallback timerDelegate = new TimerCallback(AutoUpdate_Handler);
            // Created disarmed: Infinite due time and period mean no tick fires until
            // AutoUpdate_Start.
            autoUpdateTimer = new Timer(timerDelegate, autoEvent, Timeout.Infinite, Timeout.Infinite);
        }

        public void AutoUpdate_Start(int hours, int minutes)
        {
            TimeSpan msUntilRun = AutoUpdate_NextUpdate(hours, minutes);
            var ms24Hr = new TimeSpan(24, 0, 0);
            // The first tick comes at the next occurrence of the given time, and later ticks
            // follow every 24 hours of elapsed time rather than by the clock.
            autoUpdateTimer.Change(msUntilRun, ms24Hr);
        }

        public void AutoUpdate_Stop()
        {
            // The timer object is kept, so AutoUpdate_Start can arm it again.
            autoUpdateTimer.Change(-1, -1); // disable timers
        }
        private TimeSpan AutoUpdate_NextUpdate(int hours, int minutes)
        {
            // Zero-padding forms HH and mm text; hours 7 and minutes 5 become 07 and 05.
            string updateHours = hours.ToString().PadLeft(2, '0');
            string updateMinutes = minutes.ToString().PadLeft(2, '0');

            var currentTime = System.DateTime.Now;
            var updateTime = DateTime.Parse((DateTime.Today.ToString("yyyy-MM-dd")) + "T" + updateHours + ":" + updateMinutes + ":00");

            // A time already past today moves to tomorrow; at 14:00 with a 02:30 setting, the wait
            // is 12 hours 30 minutes.
            if (currentTime > updateTime)
                updateTime = updateTime.AddDays(1);

            _log.LogInformation("Next update check scheduled at: {scheduledDateTime}", updateTime);

            return updateTime - currentTime;
        }
        
        /// <summary>
        /// Declared async void to match the TimerCallback signature.
        /// </summary>
        public async void AutoUpdate_Handler(Object stateInfo)
        {
            // The timer has no caller to hand a failure to, so it ends here, logged.
            try
            {
                await AutoUpdate_PerformUpdate();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// forceUpgrade skips the version comparison. Only HttpRequestException is caught here, so
        /// other failures reach the caller, which for timer ticks is AutoUpdate_Handler.
        /// </summary>
        public async Task AutoUpdate_PerformUpdate(bool forceUpgrade = false)
        {
            try
            {
                string setupURL = string.Empty;
                // Windows download target; the other branch replaces it with its own path before
                // launch.
                string setupPath = $@"C:/Program Files/LanvoLix/setup.exe";

                await GetRelayVersions();

                // IsRelayUpToDate returns false whenever either string lacks three dot parts, so
                // such input also leads into the update branch.
                if (forceUpgrade || !IsRelayUpToDate(InstalledRelayVersion, AvailableRelayVersion))
                {
                    _log.LogInformation($"Started AutoUpdate process");
                    OSPlatform platform = _utils.GetPlatform();

                    // Passed to the setup program as its only argument.
                    var processId = Process.GetCurrentProcess().Id;
                    string version = _licensing.Get3cxFullVersion();
                    string[] versionArray = version.Split('.');
                    version = versionArray[0].Trim() + "." + versionArray[1].Trim();
                    int versionUpdate = Convert.ToInt32(versionArray[2].Trim());

                    if (platform == OSPlatform.Windows)
                    {
                        // Patches up to 5, 6 and 7 map to fixed URLs, patch 8 reads its URL from a
                        // JSON file, and any other patch leaves setupURL empty.
                        if (version == "16.0")
                        {
                            if (versionUpdate <= 5)
                                setupURL = $"http://updates.example/products/latestinstaller?pc=3CXRELAYSETUPwinV16";
                            else if (versionUpdate == 6)
                                setupURL = $"http://updates.example/products/latestinstaller?pc=3CXRELAYSETUPwinV16-6";
                            else if (versionUpdate == 7)
                                setupURL = $"http://updates.example/products/latestinstaller?pc=3CXRELAYSETUPwinV16-7";
                            else if (versionUpdate == 8)
                            {
                                string updaterFileName = "3CXRelayUpdater.json";
                                // The JSON file sits under the configured AutoUpdateUrl;
                                // backslashes that Path.Combine can insert on Windows become
                                // forward slashes so the path works as a URL.
                                string updaterPath = Path.Combine(_settings.AutoUpdateUrl, updaterFileName).Replace(@"\", "/");
                                string productJson = await _utils.GetContentForFile(updaterPath);

                                JObject product = JObject.Parse(productJson);

                                // Expects the JSON keyed by 16.8, then by platform name, then
                                // SETUPURL; a missing key yields null and the next lookup throws.
                                setupURL = product["16.8"][platform.ToString()]["SETUPURL"].ToString();
                            }
                        }
                        else if (version.Contains("18.0"))
                        {
                            // Contains is used rather than equality, so any major.minor text
                            // holding 18.0 takes this URL.
                            setupURL = $"http://updates.example/products/latestinstaller?pc=3CXRELAYSETUPwinV18";
                        }

                        using (WebClient webClient = new WebClient())
                        {
                            // Removes a leftover installer from an earlier run before downloading.
                            if (File.Exists(setupPath))
                                File.Delete(setupPath);

                            // Blocks until the file is written; a failed download raises
                            // WebException, which is not an HttpRequestException.
                            webClient.DownloadFile(setupURL, setupPath);
                        }
                    }
                    else
                    {
                        if (version == "16.0")
                        {
                            if (versionUpdate <= 5)
                                setupURL = $"http://updates.example/products/latestinstaller?pc=3CXRELAYSETUPV16";
                            else if (versionUpdate == 6)
                                setupURL = $"http://updates.example/products/latestinstaller?pc=3CXRELAYSETUPV16-6";
                            else if (versionUpdate == 7)
                                setupURL = $"http://updates.example/products/latestinstaller?pc=3CXRELAYSETUPV16-7";
                            else if (versionUpdate == 8)
                            {
                                string updaterFileName = "3CXRelayUpdater.json";
                                string updaterPath = Path.Combine(_settings.AutoUpdateUrl, updaterFileName).Replace(@"\", "/");
                                string productJson = await _utils.GetContentForFile(updaterPath);

                                JObject product = JObject.Parse(productJson);

                                setupURL = product["16.8"][platform.ToString()]["SETUPURL"].ToString();
                            }
                        }
                        else if (version.Contains("18.0"))
                        {
                            setupURL = $"http://updates.example/products/latestinstaller?pc=3CXRELAYSETUPV18";
                        }
                        // Clears any earlier download before wget writes a new one; each command
                        // runs through sudo.
                        _utils.BashCmd("sudo rm /opt/lanvolix/setup");                    
                        // Each single quote in the URL is closed, escaped and reopened, so the
                        // shell receives the whole URL as one quoted argument.
                        _utils.BashCmd("sudo wget -O /opt/lanvolix/setup '" + setupURL.Replace("'", "'\\''") + "'");
                        // Marks the download executable so that Process.Start can run it directly.
                        _utils.BashCmd("sudo chmod +x /opt/lanvolix/setup");

                        setupPath = $@"/opt/lanvolix/setup";

                    }


                    // Launches the setup program and returns without waiting for it to finish.
                    Process p = new Process();
                    p.StartInfo.FileName = setupPath;
                    p.StartInfo.Arguments = processId.ToString();
                    p.Start();
                    _log.LogInformation($"Started auto-update process");
                }

            }
            catch (HttpRequestException ex)
            {
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Copies setup.exe from the application folder up to its parent folder, overwriting any
        /// existing copy. Returns true only when the copy completed.
        /// </summary>
        public bool CopySetupToLanvoLixFolder()
        {
            bool success = false;
            try
            {
                string appPath = $@"C:/Program Files/LanvoLix/3CX LanvoLix Relay/setup.exe";
                string setupSourcePath = $@"C:/Program Files/LanvoLix/setup.exe";
                if (File.Exists(appPath))
                {
                    _log.LogInformation($"Copying setup.exe to LanvoLix folder");
                    File.Copy(appPath, setupSourcePath, overwrite: true);
                    success = true;
                }
                else
                {
                    _log.LogError("Could not copy {setupSourcePath} because the file does not exist");
                }
            }
            catch (Exception ex)
            {
                _log.LogError("Error copying setup.exe.  Error: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Must finish before IsRelayUpToDate is called with the two properties it fills.
        /// </summary>
        public async Task GetRelayVersions()
        {
            InstalledRelayVersion = GetRelay_InstalledVersion();
            AvailableRelayVersion = await GetRelay_LatestVersion();
            _log.LogInformation("InstalledRelayVersion: {0}, AvailableRelayVersion: {1}", InstalledRelayVersion, AvailableRelayVersion);
        }

        /// <summary>
        /// Gets the installed version number of THIS project.
        /// </summary>
        /// <returns></returns>
        public string GetRelay_InstalledVersion()
        {
            string fullVersion = string.Empty;

            try
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;

                fullVersion = version.ToString();
                var versionParts = fullVersion.Split(".");

                if (versionParts.Length >= 3)
                    fullVersion = versionParts[0] + "." + versionParts[1] + "." + versionParts[2];
            }
            catch (Exception)
            {
            }

            // Any exception leaves the result empty.
            return fullVersion;
        }

        /// <summary>
        /// Gets the latest available version number.
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetRelay_LatestVersion()
        {
            string latestVersion = string.Empty;
            string prodCode = string.Empty;
            try
            {
                string version = _licensing.Get3cxFullVersion();
                string[] versionArray = version.Split('.');
                version = versionArray[0].Trim() + "." + versionArray[1].Trim();
                int versionUpdate = Convert.ToInt32(versionArray[2].Trim());

                var platform = _utils.GetPlatform();

                // For 16.0, patches up to 7 choose a product code to query, while patch 8 reads
                // Version from the JSON file and leaves prodCode empty.
                if (version == "16.0")
                {
                    if (versionUpdate <= 5)
                        prodCode = _utils.GetPlatform() == OSPlatform.Windows ? "3CXRELAYWINV16" : "3CXRELAYLINUXV16";
                    else if (versionUpdate == 6)
                        prodCode = _utils.GetPlatform() == OSPlatform.Windows ? "3CXRELAYWINV16.6" : "3CXRELAYLINUXV16.6";
                    else if (versionUpdate == 7)
                        prodCode = _utils.GetPlatform() == OSPlatform.Windows ? "3CXRELAYWINV16.7" : "3CXRELAYLINUXV16.7";
                    else if (versionUpdate == 8)
                    {
                        string updaterFileName = "3CXRelayUpdater.json";
                        string updaterPath = Path.Combine(_settings.AutoUpdateUrl, updaterFileName).Replace(@"\", "/");
                        string productJson = await _utils.GetContentForFile(updaterPath);

                        JObject product = JObject.Parse(productJson);

                        latestVersion = product["16.8"][platform.ToString()]["Version"].ToString();
                    }

                }
                else if (version.Contains("18.0"))
                    prodCode = _utils.GetPlatform() == OSPlatform.Windows ? "3CXRELAYWINV18" : "3CXRELAYLINUXV18";

                // The product server answers the latest version of the product code.
                if (prodCode != string.Empty)
                    latestVersion = await _utils.GetContentForFile(_settings.ToolVersionUrl + prodCode);
            }
            catch (Exception)
            {
            }

            // Any failure, including a malformed licensing version or a missing JSON key, returns
            // an empty string rather than throwing.
            return latestVersion;
        }

        /// <summary>
        /// True only when the major and minor parts match as text and the installed third part is
        /// at least the available one. 2.1.5 against 2.1.4 counts as current, and 2.2.0 against
        /// 2.1.9 does not. Fourth parts are ignored.
        /// </summary>
        public bool IsRelayUpToDate(string installedRelayVersion, string availableRelayVersion)
        {
            bool isAlive = false;
            try
            {
                string[] installedRelayVersionArray = installedRelayVersion.Split('.');
                string[] timeSyncVersionArray = availableRelayVersion.Split('.');

                if (installedRelayVersionArray[0] == timeSyncVersionArray[0] &&
                installedRelayVersionArray[1] == timeSyncVersionArray[1] &&
                installedRelayVersionArray[2].ParseInt32() >= timeSyncVersionArray[2].ParseInt32())
                {
                    isAlive = true;
                }
            }
            catch (Exception ex)
            {
                // A null argument or fewer than three parts ends here, and the method returns
                // false.
                _log.LogError(ex.Message);
            }

            return isAlive;
        }
    }
}
