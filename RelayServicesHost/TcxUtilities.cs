/*
 * Connects the process to the local 3CX phone system and fills the settings object with the paths
 * and credentials other parts read. Connect runs four steps in a fixed order. It reads
 * 3CXPhoneSystem.ini for the application path and configuration-service credentials, then copies
 * the 3CX wrapper and native files into the working directory. It then opens the PhoneSystem
 * connection and reads the recording, voicemail, CDR and IVR paths from system parameters. Each
 * step depends on values the previous one wrote into _mySettings, and the assembly-resolve hook
 * registered first loads unresolved assemblies from the same bin folder. Settings and copy
 * failures are only logged, while connection and parameter failures are rethrown from Connect.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using RelayServices.Clone;

namespace RelayServicesHost
{
    public class TcxUtilities : ITcxUtilities
    {
        private readonly ILogger _log;
        private readonly MySettings _mySettings;
        private readonly ITcxObjectCloner _tcxObjectCloner;
        #region Properties
        /// <summary>
        /// Set by Bootstrap and null until Connect reaches that step; Get3cxParameters reads every
        /// path through it.
        /// </summary>
        public TCX.Configuration.PhoneSystem ps { get; set; }
        #endregion
        #region Constructor
        public TcxUtilities(ILogger<TcxUtilities> Logger,
                               IOptions<MySettings> mySettings,
                               ITcxObjectCloner tcxObjectCloner)
        {
            _mySettings = mySettings.Value;
            _log = Logger;
            _tcxObjectCloner = tcxObjectCloner;
        }
        #endregion
        #region Public Methods
        public void Connect()
        {
            try
            {
                //=> Resolve 3CXPS dlls for autonomous application 
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                // Must run first, because it sets InstanceBinPath, used by the copy step and the
                // resolve handler, and the configuration-service values Bootstrap connects with.
                Get3cxSettings();
                Copy3cxFileDependencies();
                Bootstrap(); // Initialize PS communication
                Get3cxParameters();
            }
            catch (Exception ex)
            {
                _log.LogError("Error: {error}", ex.Message);
                // The caller must not go on with a phone system that is not set up.
                throw;
            }
        }
        private void Get3cxSettings()
        {
            var pathIsValid = true;
            try
            {
                _log.LogDebug("Platform: {platform}", _mySettings.Platform);
                // Drops the first character of the product version and parses the rest as a
                // decimal; Copy3cxFileDependencies compares the result against 16.
                _mySettings.PbxVersionNumber = Convert.ToDecimal(ProjectConstants.ProductVersion.Substring(1));

                // The working directory becomes the copy target for every required 3CX file.
                _mySettings.ContentRootPath = Environment.CurrentDirectory;
                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    _mySettings.IniFilePath = ProjectConstants.IniFilePathWin;
                    _mySettings.IniFilePath2 = ProjectConstants.IniFilePathWin2;
                    _mySettings.IniFilePath3 = ProjectConstants.IniFilePathWin3;
                }
                else
                {
                    _mySettings.IniFilePath = ProjectConstants.IniFilePathLnx;
                    _mySettings.IniFilePath2 = ProjectConstants.IniFilePathLnx2;
                    _mySettings.IniFilePath3 = ProjectConstants.IniFilePathLnx3;
                }

                _log.LogDebug(_mySettings.IniFilePath);
                // Tries the three platform paths in order and keeps the first that exists as
                // IniFilePath; for example, if only the second exists, IniFilePath becomes
                // IniFilePath2. If none exists, pathIsValid stays false and none of the values
                // below are set.
                if (!File.Exists(_mySettings.IniFilePath))
                {
                    pathIsValid = false;
                    _log.LogError("Cannot find 3CXPhoneSystem.ini in this path {0}", _mySettings.IniFilePath);
                    if (!File.Exists(_mySettings.IniFilePath2))
                    {
                        _log.LogError("Cannot find 3CXPhoneSystem.ini in this path {0}", _mySettings.IniFilePath2);
                        if (!File.Exists(_mySettings.IniFilePath3))
                        {
                            _log.LogError("Cannot find 3CXPhoneSystem.ini in this path {0}", _mySettings.IniFilePath3);
                        }
                        else
                        {
                            pathIsValid = true;
                            _mySettings.IniFilePath = _mySettings.IniFilePath3;
                        }
                    }
                    else
                    {
                        pathIsValid = true;
                        _mySettings.IniFilePath = _mySettings.IniFilePath2;
                    }
                }

                if (pathIsValid)
                {
                    _log.LogDebug("Config Found");
                    // SetBasePath only matters for a relative IniFilePath; optional:false makes a
                    // file that vanished since the check throw rather than yield empty settings.
                    var config = new ConfigurationBuilder()
                    .SetBasePath(Directory.GetCurrentDirectory())
                    .AddIniFile(_mySettings.IniFilePath, optional:false)
                    .Build();

                    _mySettings.AppPath = config.GetSection("General:AppPath").Value;
                    _mySettings.InstanceBinPath = Path.Combine(_mySettings.AppPath, "bin");
                    // The configuration service and the database are both addressed on the
                    // loopback host; only their ports come from the ini file.
                    _mySettings.CfgServerHost = "127.0.0.1";
                    // int.Parse throws on a missing or non-numeric value; the catch logs it, and
                    // settings assigned before that point keep their values.
                    _mySettings.CfgServerPort = int.Parse(config.GetSection("ConfService:ConfPort").Value);
                    _mySettings.CfgServerUser = config.GetSection("ConfService:confUser").Value;
                    _mySettings.CfgServerPassword = config.GetSection("ConfService:confPass").Value;
                    _mySettings.DBHost = "127.0.0.1";
                    _mySettings.DBPort = int.Parse(config.GetSection("CfgServerProfile:DBPort").Value);
                    _mySettings.DBName = config.GetSection("QMDatabase:DBName").Value;
                    _mySettings.MasterDBUser = config.GetSection("CfgServerProfile:MasterDBUser").Value;
                    _mySettings.MasterDBPassword = config.GetSection("CfgServerProfile:MasterDBPassword").Value;
                    _log.LogDebug("Instance bin path: {instanceBinPath}", _mySettings.InstanceBinPath);
                }
            }
            catch (Exception ex)
            {
                // Logged, not thrown, so Connect goes on to copy and connect with whatever was
                // set.
                _log.LogError("Get3cxSettings: {error}", ex.Message);
            }
        }
        private void Copy3cxFileDependencies()
        {
            const string licWrapperDllFileName = "3CXLicenseWrapper";
            string tcxPsCDllSFileName = "3cxpscomcpp2";

            CopyRequired3cxFile(licWrapperDllFileName + ".dll");
            
            // The three native files are skipped only on Linux at version 16 or later. Windows, or
            // Linux below 16, gets all six files, and Linux 16 or later gets three.
            if (!(_mySettings.Platform == OSPlatform.Linux && _mySettings.PbxVersionNumber >= 16))
            {
                CopyRequired3cxFile("TcxLicenseNative.dll");
                CopyRequired3cxFile("tcxpscom_native.dll");
                CopyRequired3cxFile("sl.dll");
            }
            CopyRequired3cxFile("3CXPhoneSystem.ini");
            CopyRequired3cxFile(tcxPsCDllSFileName + ".dll");
        }
        #endregion
        #region Private Methods
        private void CopyRequired3cxFile(string fileName)
        {
            try
            {
                string copyFromPath1 = string.Empty,
                        copyFromPath2 = string.Empty;

                // full path to where the required PS DLLis located
                string copyFromPath = Path.Combine(_mySettings.InstanceBinPath, fileName);
                // On Linux, two fixed 3CX folders are searched after the instance bin folder, in
                // that order, and the first existing source wins.
                if (_mySettings.Platform == OSPlatform.Linux)
                {
                    copyFromPath1 = Path.Combine("/usr/lib/3cxpbx/", fileName);
                    copyFromPath2 = Path.Combine("/var/lib/3cxpbx/Bin/", fileName);
                }
                // full path to where the required PS DLL is to be copied
                string copyToPath = Path.Combine(_mySettings.ContentRootPath, fileName);

                // The copy overwrites an existing target, so each Connect refreshes the copies.
                if (File.Exists(copyFromPath))
                    File.Copy(copyFromPath, copyToPath, true);
                else if (File.Exists(copyFromPath1))
                    File.Copy(copyFromPath1, copyToPath, true);
                else if (File.Exists(copyFromPath2))
                    File.Copy(copyFromPath2, copyToPath, true);
                else
                    _log.LogWarning("Could not find required file: {copyFromPath}", copyFromPath);
            }
            catch (Exception ex)
            {
                // A failed copy only warns, so Connect still continues to Bootstrap.
                _log.LogWarning("CopyRequired3cxFile: {error}", ex.Message);
            }
        }
        private void Bootstrap()
        {
            // First lets connect to the 3CX Phone System's Configuration Service
            _log.LogInformation("Connecting to 3CX");
            // The static connection fields are set before Reset, and the same values are also
            // passed to it directly.
            TCX.Configuration.PhoneSystem.CfgServerHost = _mySettings.CfgServerHost;
            TCX.Configuration.PhoneSystem.CfgServerPort = _mySettings.CfgServerPort;
            TCX.Configuration.PhoneSystem.CfgServerUser = _mySettings.CfgServerUser;
            TCX.Configuration.PhoneSystem.CfgServerPassword = _mySettings.CfgServerPassword;
            // The application name gets a random non-negative suffix seeded from the tick count,
            // so it usually differs between runs.
            ps = TCX.Configuration.PhoneSystem.Reset(TCX.Configuration.PhoneSystem.ApplicationName + new Random(Environment.TickCount).Next(), _mySettings.CfgServerHost, _mySettings.CfgServerPort, _mySettings.CfgServerUser, _mySettings.CfgServerPassword, null, null, null);
            // Bootstrap has no catch, so anything Reset or WaitForConnect throws reaches Connect,
            // which rethrows it.
            ps.WaitForConnect(TimeSpan.FromSeconds(30));
        }
        private void Get3cxParameters()
        {
            // Get System Parameters
            _mySettings.RecordingRootPath = ps.GetParameterValue("CALLRECORDSROOT");
            if (_mySettings.Platform == OSPlatform.Windows)
            {
                // The Extensions subfolder is appended with the platform's separator; for example,
                // a VOICEMAILBOX_PATH of D:\vm becomes D:\vm\Extensions on Windows.
                _mySettings.VoicemailRootPath = ps.GetParameterValue("VOICEMAILBOX_PATH") + @"\Extensions";
            }
            else
            {
                _mySettings.VoicemailRootPath = ps.GetParameterValue("VOICEMAILBOX_PATH") + "/Extensions";
            }
            // CdrPath and RecordingRootPath are the MySettings members the watchers use as their
            // watch folders.
            _mySettings.CdrPath = ps.GetParameterValue("CDR_LOGGING_PATH");
            _mySettings.IvrPromptPath = ps.GetParameterValue("IVRPROMPTPATH");
        }
        #endregion
        #region Handle resolving 3CXPS dlls for autonomous application
        /// <summary>
        /// Runs when the runtime cannot find an assembly. The simple name is taken from the full
        /// display name and loaded from InstanceBinPath, so "TCX.Configuration, Version=...,
        /// Culture=neutral" loads TCX.Configuration.dll and version and culture are ignored.
        /// </summary>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName name = new AssemblyName(args.Name);
            string rootname = name.Name;
            try
            {
                return Assembly.LoadFrom(Path.Combine(_mySettings.InstanceBinPath, rootname + ".dll"));
            }
            catch
            {
                // Returning null lets the runtime report the original load failure.
                return null; // assembly, not found
            }
        }
        #endregion
    }
}
