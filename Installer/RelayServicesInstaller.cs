/*
 * Installs or upgrades a Windows service package while keeping settings from an earlier install.
 * The pre-install step reads the old appsettings.json, hosting.json and optional
 * IpRestrictions.json into the static settings holder and then stops any running service. The
 * post-install step writes those values into the new files and checks that a phone-system COM DLL
 * can be loaded. It then starts the service and adds a desktop shortcut and a control panel entry.
 * The static flag and configuration fields carry state from pre-install to post-install, so both
 * must run in that order in one process. Uninstall deletes two named files from the install
 * folder.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using FenriTia.Install;
using System.Reflection;

namespace Installer
{
    /// <summary>
    ///  This project defines the Installer for the 3CX VoIPTool Relay
    /// </summary>
    public class RelayServicesInstaller : FenriTiaInstaller
    {
        #region Header variables
        /// <summary>
        ///  The definition of the Appsettings.Json file in the installation root.
        /// </summary>
        private string Appsettings { get; set; }
        /// <summary>
        ///  Read/save the configuration settings from the appsettings.json
        /// </summary>
        public static Microsoft.Extensions.Configuration.IConfigurationRoot configuration;
        /// <summary>
        /// Stays false unless PreInstallMethod found an old appsettings.json, so a fresh install
        /// keeps the package's own values.
        /// </summary>
        public static bool FileExists;
        #endregion

        /// <summary>
        /// The same name is also used as the control panel entry's display name in
        /// PostInstallMethod.
        /// </summary>
        public override string ApplicationName => "3CX LanvoLix Relay";
        public override Type InstallerType => typeof(RelayServicesInstaller);

        #region Constructor
        /// <summary>
        ///  This constructor of the 3CX LanvoLix Relay
        /// </summary>
        /// <param name="args"></param>
        public RelayServicesInstaller(string[] args) : base(args)
        {
            // Both PreInstallMethod and PostInstallMethod take First() of this list, so it must
            // stay non-empty, and its first entry must be the relay service.
            WindowsServiceDefinitions = new List<WindowsServiceInstallDefinition>()
            {
                new WindowsServiceInstallDefinition(this)
                {
                    InstallWindowsService = true,
                    InstallPackageName = "3CXLanvoLixRelayFiles.zip",
                    WindowsServiceName = "3CX LanvoLix Relay Services",
                    WindowsServiceDescription = "3CX LanvoLix Relay Service passes instructions from one or more 3rd party apps to the 3CX API",
                    WindowsServiceExeFileName = "RelayServicesHost.exe",
                    WindowsServiceDestinationFolder= "ProgramFilesAppFolder",
                    UseDelayedStart = true,
                    UpdateAppConfigConnectionString = false,
                },
            };
            CreateEventSources = false;
            ShowRunAppOnComplete = true;
        }
        #endregion

        #region Install Methods

        /// <summary>
        ///  Restore Setting Value and start the service.
        /// </summary>
        /// <param name="args"></param>
        protected override void PostInstallMethod(Dictionary<string, string> args)
        {
            // Any exception in the steps below is only logged by the catch at the end. A missing
            // DLL or a missing TENANTNAME therefore skips the service start, shortcut and control
            // panel steps without the exception leaving this method.
            try
            {
                // The existence check uses the service's override destination folder.
                // RestoreSetting itself writes through UpdateAppSettings, which always uses its
                // own fixed folder.
                string appsettingPath = Path.Combine(WindowsServiceDefinitions.First().OverrideWindowsServiceDestinationFolderPath, "appsettings.json");
                if (File.Exists(appsettingPath))
                {
                    Log("RestoreSetting: Start");
                    // RestoreSetting runs only when the new file exists and the pre-install step
                    // read an old one.
                    if (FileExists)
                        RestoreSetting();
                    Log("RestoreSetting: End");
                }

                // The tenant number is only logged; nothing below uses it.
                int tenantNumber = 0;
                if (MyMultiTenantInstallHelper.LocalMachineIsMultiTenant)
                {
                    // Indexing with TENANTNAME throws KeyNotFoundException when the argument is
                    // absent, which lands in the outer catch.
                    tenantNumber = MyMultiTenantInstallHelper.GetTenantNumberByName(arguments["TENANTNAME"]);
                    Log("Multi tenant install. Tenant Number = " + tenantNumber);
                }
                else
                {
                    Log("Single tenant install. Tenant Number = 0");
                }

                string serviceName = WindowsServiceDefinitions.First().WindowsServiceName;
                // On a multi-tenant machine each tenant's service is named with the tenant suffix,
                // e.g. "3CX LanvoLix Relay Services T1", so the start call must use this name.
                if (MyMultiTenantInstallHelper.LocalMachineIsMultiTenant)
                    serviceName = serviceName + " " + arguments["TENANTNAME"];

                // This path is the phone system's installation root for the current tenant, or for
                // the single tenant; the DLL is looked up under its bin folder.
                string path3cx = "";

                if (MyMultiTenantInstallHelper.LocalMachineIsMultiTenant)
                    path3cx = MyMultiTenantInstallHelper.Get3cxAppPathForSpecificTenant(arguments["TENANTNAME"]);
                else
                    path3cx = MyMultiTenantInstallHelper.Get3cxAppPathForSingleTenant();

                Assembly asm = null;
                string tcxcomdllFileName = "3cxpscomcpp2.dll";
                string fileNameToCheckForVersion = Path.Combine(path3cx, "bin", tcxcomdllFileName);

                if (File.Exists(fileNameToCheckForVersion))
                {
                    // The loaded assembly is only tested for null below; a load failure throws and
                    // is handled by the outer catch.
                    asm = Assembly.LoadFile(fileNameToCheckForVersion);
                }
                else
                {
                    // Fallback: the DLL's folder in the 64-bit global assembly cache is searched
                    // recursively, including version subfolders.
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.NET\\assembly\\GAC_64\\3cxpscomcpp2");
                    if (Directory.Exists(path))
                    {
                        //It has specific directory. We should find out exactly file
                        string[] directoryEntries = Directory.GetFileSystemEntries(path, "*.dll", SearchOption.AllDirectories);
                        // The match is a substring test on the full path, so the first entry whose
                        // path contains the DLL name is taken.
                        if (directoryEntries.Any(f => f.Contains(tcxcomdllFileName)))
                        {
                            fileNameToCheckForVersion = directoryEntries.FirstOrDefault(f => f.Contains(tcxcomdllFileName));
                            // GetFileSystemEntries can also return directories that match the
                            // pattern, so File.Exists confirms this entry is a file before loading
                            // it.
                            if (File.Exists(fileNameToCheckForVersion))
                            {
                                asm = Assembly.LoadFile(fileNameToCheckForVersion);
                            }
                        }
                    }
                }
                // Throwing here means the service is not started when neither location holds the
                // DLL.
                if (asm == null)
                {
                    //last but not least, if asm still null, we are in trouble, we need it working in ALL versions. Probably never get this case. 
                    throw new Exception("Unable to find " + tcxcomdllFileName);
                }

                Log(String.Format("Starting windows service {0}...", serviceName));
                // start the windows service
                string svcStartupResult = InstallUtils.WindowsServiceAction(serviceName, InstallUtils.ServiceAction.Start, true);
                Log(svcStartupResult);

                // A timeout is recognised only by this substring, so any other message, including
                // other errors, is logged as started.
                if (svcStartupResult.Contains("Time out has expired"))
                    Log("Window service not started");
                else
                    Log("Window service started");

                // The shortcut points at the relay's local web port and uses an icon taken from
                // the installer's own folder; the returned text is logged.
                Log(InstallUtils.CreateDesktopInternetShortcut("http://localhost:8800", "LanvoLixRelayService", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Relay.ico"), true));
                // The entry is registered under a fixed id and a fixed install folder, together
                // with the tenant name given on the command line.
                InstallUtils.AddControlPanelProgram("5bf1fc48-06fa-4752-9b2d-9de3c1801307", @"C:\Program Files\LanvoLix\3CX LanvoLix Relay", ApplicationName, CommandLineTenantNameToInstall);
            }
            catch (Exception ex)
            {
                // The whole exception, including its stack trace, goes to the log.
                Log("CRITICAL ERROR: " + ex);
            }
        }
        #endregion

        #region UnInstall Methods
        /// <summary>
        /// Only the service executable and one DLL are deleted, and only from the fixed install
        /// folder; any other files are left for other cleanup.
        /// </summary>
        protected override void PostUninstallMethod(Dictionary<string, string> args)
        {
            List<string> filesToRemove = new List<string>();
            //here remove this files
            filesToRemove.Add("RelayServicesHost.exe");
            filesToRemove.Add("ATT_MSSDK.dll");
            
            filesToRemove.ForEach(f => {
                // The fixed folder is used here, not the service definition's override destination
                // path.
                string filePath = Path.Combine(@"C:\Program Files\LanvoLix\3CX LanvoLix Relay", f);
                if (File.Exists(filePath))
                {
                    RemoveFile(filePath);
                }

            });
        }
        #endregion

        #region Pre Install and Pre Uninstall
        protected override void PreInstallMethod(Dictionary<string, string> args)
        {
            // Forward slashes are accepted by the Windows file APIs, so this is the same fixed
            // folder that the other methods use.
            string appsettingPath = "C:/Program Files/LanvoLix/3CX LanvoLix Relay/appsettings.json";
            if (File.Exists(appsettingPath))
            {
                Log("ReadSetting: Start");
                // The return value is ignored, so FileExists is set even when the read failed
                // part-way. In that case the values read before the failure are still restored.
                ReadSetting();
                Log("ReadSetting: End");
                // FileExists is set only after the old settings have been read, so
                // PostInstallMethod writes them back only when an earlier install left an
                // appsettings.json. Being static, the flag carries from the pre-install step to
                // the post-install step within the same process.
                FileExists = true;
            }

            // The service is stopped before its files are replaced, and any error here is
            // swallowed so the install continues. That includes a missing TENANTNAME or a failed
            // stop.
            try
            {
                // On a multi-tenant machine the tenant's service carries the tenant suffix, as in
                // the post-install start.
                string serviceName = WindowsServiceDefinitions.First().WindowsServiceName;
                if (MyMultiTenantInstallHelper.LocalMachineIsMultiTenant)
                    serviceName = serviceName + " " + args["TENANTNAME"];
                // On a fresh install the service does not exist yet, so no stop is tried.
                if (InstallUtils.WindowsServiceExists(serviceName))
                {
                    Log("Stopping windows service...\r\n");
                    InstallUtils.WindowsServiceAction(serviceName, InstallUtils.ServiceAction.Stop,
                       true);
                    Log("Windows service stopped\r\n");
                }
            }
            catch { }
        }
        protected override void PreUninstallMethod(Dictionary<string, string> args) { }
        #endregion



        #region Program Methods
        /// <summary>
        /// Read the current setting value
        /// </summary>
        /// <returns></returns>
        public static bool ReadSetting()
        {
            // The result is true only when every read below completes. Any exception gives false,
            // and the MySettings values assigned before it are kept.
            bool flag = false;
            try
            {
                string rootPath = "C:/Program Files/LanvoLix";
                // The folder is fixed rather than taken from the service definition.
                string appPath = Path.GetFullPath("C:/Program Files/LanvoLix/3CX LanvoLix Relay");
                // Backslashes from Path.Combine are turned into forward slashes; the configuration
                // file provider accepts either.
                string appsettingPath = Path.Combine(appPath, "appsettings.json").Replace("\\", "/");
                string hostingPath = Path.Combine(appPath, "hosting.json").Replace("\\", "/");
                string ipRestrictionsPath = Path.Combine(appPath, "IpRestrictions.json").Replace("\\", "/");

                try
                {
                    // This copy has its own try so that a failure here never stops the settings
                    // read that follows.
                    File.Copy(appPath, rootPath + @"\appsettings.json", true);
                }
                catch (Exception) { }

                // IpRestrictions.json is added only when present. Because later JSON sources
                // override earlier ones for the same key, its IPRestriction values win over those
                // in appsettings.json.
                if (File.Exists(ipRestrictionsPath))
                {
                    // With optional set to false, Build throws when appsettings.json or
                    // hosting.json is missing, which makes the method return false.
                    configuration = new ConfigurationBuilder()
                    .SetBasePath(appPath)
                    .AddJsonFile(appsettingPath, optional: false, reloadOnChange: true)
                    .AddJsonFile(hostingPath, optional: false, reloadOnChange: true)
                    .AddJsonFile(ipRestrictionsPath, optional: false, reloadOnChange: true)
                    .Build();
                }
                else
                {
                    configuration = new ConfigurationBuilder()
                    .SetBasePath(appPath)
                    .AddJsonFile(appsettingPath, optional: false, reloadOnChange: true)
                    .AddJsonFile(hostingPath, optional: false, reloadOnChange: true)
                    .Build();
                }

                //Voice base vew Buffer Item value. And Frequency Time
                MySettings.VoicemailBuffer = configuration.GetValue<string>("VoicemailWatcher:VoicemailBufferSize");
                // GetValue<string> returns null for a missing key. RestoreSetting relies on that
                // null to leave the new package's value in place.
                MySettings.VoicemailFrequencySeconds = configuration.GetValue<string>("VoicemailWatcher:VoicemailFrequencySeconds");
                MySettings.VoicemailWatcherEnable = configuration.GetValue<string>("VoicemailWatcher:VoicemailWatcherEnable");

                // Recording buffer value
                MySettings.RecordingBuffer = configuration.GetValue<string>("RecordingWatcher:RecordingBufferSize");
                MySettings.RecordingWatcherEnable = configuration.GetValue<string>("RecordingWatcher:RecordingWatcherEnable");

                //CDR table buffer value
                MySettings.CdrBuffer = configuration.GetValue<string>("CdrWatcher:CdrBufferSize");
                MySettings.CdrWatcherEnable = configuration.GetValue<string>("CdrWatcher:CdrWatcherEnable");

                //Relay Service Port.
                MySettings.RelayServicesPort = configuration.GetValue<string>("AppSettings:RelayServicesPort");
                MySettings.RelayServicesDnsName = configuration.GetValue<string>("AppSettings:RelayServicesDnsName");
                MySettings.ApplicationName = configuration.GetValue<string>("AppSettings:ApplicationName");
                MySettings.WebServerBindings = configuration.GetValue<string>("AppSettings:WebServerBindings");
                // Only this exact two-URL binding string is changed, into a single binding on all
                // addresses at port 8800; any other value is kept as it is.
                if (MySettings.WebServerBindings == "http://0.0.0.0 http://localhost")
                    MySettings.WebServerBindings = "http://0.0.0.0:8800";
                MySettings.AutoUpdateHour = configuration.GetValue<string>("AppSettings:AutoUpdateHour");
                MySettings.AutoUpdateMinute = configuration.GetValue<string>("AppSettings:AutoUpdateMinute");
                MySettings.AutoUpdateEnabled = configuration.GetValue<string>("AppSettings:AutoUpdateEnabled");
                MySettings.ConnectToPostgreSQL = configuration.GetValue<string>("AppSettings:ConnectToPostgreSQL");
                MySettings.TcxEventsEnable = configuration.GetValue<string>("AppSettings:TcxEventsEnable");
                // Licensing keys are read even when absent and become null; RestoreSetting writes
                // them back without a null check.
                MySettings.Key = configuration.GetValue<string>("Licensing:Key");
                MySettings.AuthKey = configuration.GetValue<string>("Licensing:AuthKey");
                MySettings.CustomerName = configuration.GetValue<string>("Licensing:CustomerName");
                MySettings.ContactName = configuration.GetValue<string>("Licensing:ContactName");
                MySettings.Address1 = configuration.GetValue<string>("Licensing:Address1");
                MySettings.Address2 = configuration.GetValue<string>("Licensing:Address2");
                MySettings.Address3 = configuration.GetValue<string>("Licensing:Address3");
                MySettings.City = configuration.GetValue<string>("Licensing:City");
                MySettings.State = configuration.GetValue<string>("Licensing:State");
                MySettings.ZipCode = configuration.GetValue<string>("Licensing:ZipCode");
                MySettings.Country = configuration.GetValue<string>("Licensing:Country");
                MySettings.Phone = configuration.GetValue<string>("Licensing:Phone");
                MySettings.Email = configuration.GetValue<string>("Licensing:Email");
                MySettings.Reseller = configuration.GetValue<string>("Licensing:Reseller");

                //IP restriction and hosting url
                MySettings.WhiteList = configuration.GetValue<string>("IPRestriction:WhiteList");
                MySettings.RestrictionEnable = configuration.GetValue<string>("IPRestriction:RestrictionEnable");
                MySettings.AllowedHosts = configuration.GetValue<string>("IPRestriction:AllowedHosts");
                // The key path needs a nested urls object inside a urls object in hosting.json.
                // RestoreSetting writes it back to the same place in hosting.json.
                MySettings.HostingUrl = configuration.GetValue<string>("urls:urls");

                flag = true;
            }
            catch (Exception)
            {
            }
            return flag;
        }


        /// <summary>
        /// Restore the setting value, 
        /// </summary>
        /// <returns></returns>
        public static bool RestoreSetting()
        {
            // UpdateAppSettings catches its own exceptions, so the try here guards only the code
            // in this method. Each call below re-reads and rewrites the whole file for one key.
            bool flag = false;
            try
            {

                // Only an empty string is replaced; a null MinimumLevel stays null.
                if (MySettings.MinimumLevel == "")
                    MySettings.MinimumLevel = "Information";

                //Voice base vew Buffer Item value. And Frequency Time
                if (MySettings.VoicemailBuffer != null) UpdateAppSettings("VoicemailWatcher", "VoicemailBufferSize", MySettings.VoicemailBuffer, "appsettings.json");
                if (MySettings.VoicemailFrequencySeconds != null) UpdateAppSettings("VoicemailWatcher", "VoicemailFrequencySeconds", MySettings.VoicemailFrequencySeconds, "appsettings.json");
                if (MySettings.VoicemailWatcherEnable != null) UpdateAppSettings("VoicemailWatcher", "VoicemailWatcherEnable", MySettings.VoicemailWatcherEnable, "appsettings.json");

                //Recording buffer value
                if (MySettings.RecordingBuffer != null) UpdateAppSettings("RecordingWatcher", "RecordingBufferSize", MySettings.RecordingBuffer, "appsettings.json");
                if (MySettings.RecordingWatcherEnable != null) UpdateAppSettings("RecordingWatcher", "RecordingWatcherEnable", MySettings.RecordingWatcherEnable, "appsettings.json");

                //CDR table buffer value
                if (MySettings.CdrBuffer != null) UpdateAppSettings("CdrWatcher", "CdrBufferSize", MySettings.CdrBuffer, "appsettings.json");
                if (MySettings.CdrWatcherEnable != null) UpdateAppSettings("CdrWatcher", "CdrWatcherEnable", MySettings.CdrWatcherEnable, "appsettings.json");

                //Relay Service Port.
                if (MySettings.RelayServicesPort != null) UpdateAppSettings("AppSettings", "RelayServicesPort", MySettings.RelayServicesPort, "appsettings.json");
                if (MySettings.RelayServicesDnsName != null) UpdateAppSettings("AppSettings", "RelayServicesDnsName", MySettings.RelayServicesDnsName, "appsettings.json");
                if (MySettings.ApplicationName != null) UpdateAppSettings("AppSettings", "ApplicationName", MySettings.ApplicationName, "appsettings.json");
                // The value written here is the one that may have been rewritten by ReadSetting's
                // binding conversion.
                if (MySettings.WebServerBindings != null) UpdateAppSettings("AppSettings", "WebServerBindings", MySettings.WebServerBindings, "appsettings.json");
                if (MySettings.AutoUpdateHour != null) UpdateAppSettings("AppSettings", "AutoUpdateHour", MySettings.AutoUpdateHour, "appsettings.json");
                if (MySettings.AutoUpdateMinute != null) UpdateAppSettings("AppSettings", "AutoUpdateMinute", MySettings.AutoUpdateMinute, "appsettings.json");
                if (MySettings.AutoUpdateEnabled != null) UpdateAppSettings("AppSettings", "AutoUpdateEnabled", MySettings.AutoUpdateEnabled, "appsettings.json");
                if (MySettings.ConnectToPostgreSQL != null) UpdateAppSettings("AppSettings", "ConnectToPostgreSQL", MySettings.ConnectToPostgreSQL, "appsettings.json");
                if (MySettings.TcxEventsEnable != null) UpdateAppSettings("AppSettings", "TcxEventsEnable", MySettings.TcxEventsEnable, "appsettings.json");

                // Licensing values are passed as they are, so a null value is written as a JSON
                // null. The calls above skip a setting that the earlier install did not have, so
                // the package's value stays and the restore goes on to the settings below.
                UpdateAppSettings("Licensing", "Key", MySettings.Key, "appsettings.json");
                UpdateAppSettings("Licensing", "AuthKey", MySettings.AuthKey, "appsettings.json");
                UpdateAppSettings("Licensing", "CustomerName", MySettings.CustomerName, "appsettings.json");
                UpdateAppSettings("Licensing", "ContactName", MySettings.ContactName, "appsettings.json");
                UpdateAppSettings("Licensing", "Address1", MySettings.Address1, "appsettings.json");
                UpdateAppSettings("Licensing", "Address2", MySettings.Address2, "appsettings.json");
                UpdateAppSettings("Licensing", "Address3", MySettings.Address3, "appsettings.json");
                UpdateAppSettings("Licensing", "City", MySettings.City, "appsettings.json");
                UpdateAppSettings("Licensing", "State", MySettings.State, "appsettings.json");
                UpdateAppSettings("Licensing", "ZipCode", MySettings.ZipCode, "appsettings.json");
                UpdateAppSettings("Licensing", "Country", MySettings.Country, "appsettings.json");
                UpdateAppSettings("Licensing", "Phone", MySettings.Phone, "appsettings.json");
                UpdateAppSettings("Licensing", "Email", MySettings.Email, "appsettings.json");
                UpdateAppSettings("Licensing", "Reseller", MySettings.Reseller, "appsettings.json");
                
                //IP restriction and hosting url
                if(MySettings.WhiteList != null)
                {
                    // With an old whitelist present, the restriction flag and allowed hosts are
                    // copied as read, and a null one is written as a JSON null.
                    UpdateAppSettings("IPRestriction", "WhiteList", MySettings.WhiteList, "appsettings.json");
                    UpdateAppSettings("IPRestriction", "RestrictionEnable", MySettings.RestrictionEnable, "appsettings.json");
                    UpdateAppSettings("IPRestriction", "AllowedHosts", MySettings.AllowedHosts, "appsettings.json");
                }
                else
                {
                    // Without an old whitelist, the section is reset to an empty whitelist,
                    // restriction disabled, and all hosts allowed. It is written into
                    // appsettings.json even if the old values came from IpRestrictions.json.
                    UpdateAppSettings("IPRestriction", "WhiteList", "", "appsettings.json");
                    UpdateAppSettings("IPRestriction", "RestrictionEnable", "false", "appsettings.json");
                    UpdateAppSettings("IPRestriction", "AllowedHosts", "*", "appsettings.json");
                }
                // The hosting URL goes to hosting.json without a null check, so a missing old
                // value becomes a JSON null there.
                UpdateAppSettings("urls", "urls", MySettings.HostingUrl, "hosting.json");

                // Because every UpdateAppSettings failure is swallowed, true does not mean every
                // key was written.
                flag = true;
            }
            catch (Exception)
            {
            }
            return flag;
        }

        /// <summary>
        /// Check specific appsetting.json value. And update it.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        /// <param name="fileName"></param>
        public static void UpdateAppSettings(string section, string settingName, string settingValue, string fileName = "appsettings.json")
        {
            // Each call reads the whole file, changes one key and writes the whole file back. A
            // missing file is a no-op, and any parse, lookup or write error is swallowed.
            try
            {
                // All writes go to this fixed folder; fileName is combined with it as a relative
                // name.
                string path = @"C:\Program Files\LanvoLix\3CX LanvoLix Relay\";
                string filePath = Path.Combine(path, fileName);

                if (File.Exists(filePath))
                {
                    string json = File.ReadAllText(filePath);
                    // Parsing into a dynamic JSON object lets sections and keys be indexed by name
                    // at run time.
                    dynamic jsonObj = JsonConvert.DeserializeObject(json);
                    // If the section is missing from the new file, jsonObj[section] is null and
                    // indexing it throws. The empty catch below then leaves the file unchanged for
                    // that key, so values are restored only in sections the new package still has.
                    string oldValue = jsonObj[section][settingName];
                    // A key missing from an existing section is added. The value is always stored
                    // as a JSON string, so a port of 8800 from the old file is written back as
                    // "8800".
                    jsonObj[section][settingName] = settingValue;
                    // The whole object is written back with indentation, so the file's layout is
                    // replaced on every call.
                    string output = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
                    File.WriteAllText(filePath, output);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
