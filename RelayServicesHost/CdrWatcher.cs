/*
 * Watches the configured CDR folder and its subfolders for newly created .log files and pushes
 * each one to every connected SignalR client of CdrHub. StartWatcher builds a FileSystemWatcher
 * and hooks OnCreated. Each create event that passes the license check waits briefly, turns the
 * file into a CDR object through the cloner and broadcasts it as the CdrFileCreatedEvent client
 * method. StopWatcher unhooks and disposes the watcher, while IsWatching and GetWatcherSettings
 * report its state; the start, stop, query and event methods log their errors instead of throwing.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Security.Permissions;
using System.Threading;
using RelayServices.Clone;

namespace RelayServicesHost
{
    public class CdrWatcher : ICdrWatcher
    {
        #region Properties
        public FileSystemWatcher watcher { get; set; }
        private readonly ILogger _log;
        /// <summary>
        /// Static, so each constructed watcher replaces the settings that every instance reads;
        /// StartWatcher and OnCreated read CdrPath from whichever instance wrote last.
        /// </summary>
        private static MySettings _mySettings;
        private IHubContext<CdrHub> _hub;
        private readonly ILicensing _licensing;
        private readonly ITcxObjectCloner _tcxObjectCloner;
        #endregion
        #region Constructor
        public CdrWatcher(ILogger<CdrWatcher> logger,
            IOptions<MySettings> mySettings,
            IHubContext<CdrHub> hub,
            ILicensing licensing,
            ITcxObjectCloner tcxObjectCloner)
        {
            _log = logger;
            _mySettings = mySettings.Value;
            _hub = hub;
            _licensing = licensing;
            _tcxObjectCloner = tcxObjectCloner;
        }
        #endregion
        #region Public Methods
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void StartWatcher()
        {
            _log.LogInformation("Startng CDR file watcher");
            try
            {
                _log.LogDebug("Watcher folder: {rootPath}", _mySettings.CdrPath);
                watcher = new FileSystemWatcher();
                watcher.Path = _mySettings.CdrPath;
                watcher.Filter = "*.log";
                watcher.IncludeSubdirectories = true;
                // Only Created is hooked, so a file renamed to .log or rewritten in place raises
                // nothing here.
                watcher.Created += new FileSystemEventHandler(OnCreated);
                watcher.EnableRaisingEvents = true;
                _log.LogDebug("Watching for CDR files...");
            }
            catch (Exception ex)
            {
                _log.LogError("Error: {error}", ex.Message);
            }
        }
        public void StopWatcher()
        {
            try
            {
                // unhook event handler and dispose of Filewatcher object
                watcher.EnableRaisingEvents = false;
                // A new delegate over the same method and instance compares equal to the one added
                // in StartWatcher, so this removal takes effect.
                watcher.Created -= new FileSystemEventHandler(OnCreated);
                watcher.Dispose();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }
        public bool IsWatching()
        {
            bool ret = false;
            try
            {
                // Before StartWatcher has run, the watcher is null and this reports false rather
                // than throwing.
                if (watcher != null)
                    ret = watcher.EnableRaisingEvents;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            return ret;
        }
        public WatcherSettings GetWatcherSettings()
        {
            var cdrWatcherSettings = new WatcherSettings();
            // Enabled starts false, so if the watcher is still null and the property reads below
            // throw, the caller still gets a settings object that reports not enabled.
            cdrWatcherSettings.Enabled = false;
            try
            {
                cdrWatcherSettings.Path = watcher.Path;
                cdrWatcherSettings.Filter = watcher.Filter;
                cdrWatcherSettings.Enabled = watcher.EnableRaisingEvents;
                cdrWatcherSettings.IncludeSubdirectories = watcher.IncludeSubdirectories;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            return cdrWatcherSettings;
        }
        #endregion
        #region Event handlers
        private async void OnCreated(object source, FileSystemEventArgs e)
        {
            try
            {
                // With a bad license key the event is dropped silently: nothing is cloned, sent or
                // logged.
                if (!_licensing.BadLicenseKey)
                {
                    WatcherFileInfo file = WatcherHelpers.ParseFileSystemEventArgs(e);

                    // Blocks this handler's thread for 500 ms before the new file is read.
                    Thread.Sleep(500);

                    // The cloner receives the watched root and the parsed file name, not
                    // e.FullPath; a failure to clone or send lands in the catch below, and that
                    // file is skipped.
                    var cdr = _tcxObjectCloner.CloneCdr(_mySettings.CdrPath, file.FileName);
                    await _hub.Clients.All.SendAsync(RelayServices.Data.HubClientMethodName.CdrFileCreatedEvent.ToString(), cdr);
                }
            }
            catch (Exception ex)
            {
                _log.LogError("Error: {error}", ex.Message);
            }
        }
        #endregion
    }
}
