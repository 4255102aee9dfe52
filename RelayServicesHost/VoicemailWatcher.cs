/*
 * Watches the configured voicemail root folder and its subfolders for changes to XML files, reads
 * fields from each changed file and broadcasts them to every SignalR client of VoicemailHub.
 * StartWatcher creates the FileSystemWatcher and wires OnChanged to its Changed event.
 * StopWatcher, IsWatching and GetWatcherSettings read or tear down that same watcher, which is
 * public so the host can also dispose it. For each event, OnChanged checks the licence, skips
 * repeats using fileWriteTime, then calls GetXMLVals and sends the result. The methods catch and
 * log errors rather than throwing them.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RelayServices.Data;
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace RelayServicesHost
{
    public class VoicemailWatcher : IVoicemailWatcher
    {
        private readonly ILogger _log;
        /// <summary>
        /// Static, so every instance shares the settings last assigned by a constructor; they are
        /// read for the root path and on each event for the frequency seconds.
        /// </summary>
        private static MySettings _mySettings;
        /// <summary>
        /// Null until StartWatcher runs. IsWatching treats null as not watching, while StopWatcher
        /// and GetWatcherSettings hit an exception that they log.
        /// </summary>
        public FileSystemWatcher watcher { get; set; }
        /// <summary>
        /// Maps a changed file's full path to the string form of its last-write time. It is locked
        /// in OnChanged because the watcher raises events on thread-pool threads.
        /// </summary>
        private Hashtable fileWriteTime = new Hashtable();
        
        private IHubContext<VoicemailHub> _hub;
        private readonly ILicensing _licensing;

        public VoicemailWatcher(ILogger<VoicemailWatcher> logger
            , IOptions<MySettings> mySettings
            , IHubContext<VoicemailHub> hub
            , ILicensing licensing)
        {
            _log = logger;
            _mySettings = mySettings.Value;
            _hub = hub;
            _licensing = licensing;
        }

        [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        public void StartWatcher()
        {
            _log.LogInformation("Startng file watcher");
            try
            {
    
                _log.LogDebug("Watcher folder: {rootPath}", _mySettings.VoicemailRootPath);

                // The field is assigned before Path is set, so if the folder setting is rejected
                // the watcher exists but never raises events, and IsWatching reports false.
                watcher = new FileSystemWatcher();
                watcher.Path = _mySettings.VoicemailRootPath;
                watcher.Filter = "*.xml";
                watcher.IncludeSubdirectories = true;
                // Only Changed is subscribed, so a created or renamed file is handled only when a
                // Changed event follows for it.
                watcher.Changed += new FileSystemEventHandler(OnChanged);
                watcher.EnableRaisingEvents = true;

                _log.LogDebug("Watching for files...");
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
                watcher.EnableRaisingEvents = false;
                // A new delegate for the same instance method compares equal to the one added in
                // StartWatcher, so this removes the original handler.
                watcher.Changed -= new FileSystemEventHandler(OnChanged);
                watcher.Dispose();

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

        }

        /// <summary>
        /// An exception escaping an async void handler has no caller to catch it, so the whole body
        /// sits inside a try/catch.
        /// </summary>
        private async void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                // While BadLicenseKey is true, no file is read and nothing is sent.
                if (_licensing.BadLicenseKey)
                    return;

                WatcherFileInfo file = WatcherHelpers.ParseFileSystemEventArgs(e);

                // nextRun is used only in the debug log below and schedules nothing.
                DateTimeOffset nextRun = DateTimeOffset.Now.AddSeconds(_mySettings.VoicemailFrequencySeconds);

                _log.LogDebug("File: {FullPath}, Event: {ChangeType}, Next run: {nextRun}"
                    ,e.FullPath, e.ChangeType, nextRun);

                VoicemailEventArgs args = new VoicemailEventArgs();

                string path = e.FullPath.ToString();
                string currentLastWriteTime = File.GetLastWriteTime(e.FullPath).ToString();
                FileInfo fInfo = new FileInfo(e.FullPath);

                args.CreationTime = fInfo.CreationTime.ToString();

                // A path is handled again only when its last-write time string differs from the
                // one stored for it. Several Changed events for one save share a timestamp and
                // may arrive together: the first to store it under the lock is sent, the others
                // are skipped.
                bool isNewWrite;
                lock (fileWriteTime)
                {
                    isNewWrite = !fileWriteTime.ContainsKey(path) || fileWriteTime[path].ToString() != currentLastWriteTime;
                    if (isNewWrite) fileWriteTime[path] = currentLastWriteTime;
                }
                if (isNewWrite)
                {
                    args = GetXMLVals(file, e);

                    // send to SignalR
                    await _hub.Clients.All.SendAsync(HubClientMethodName.CreateVoicemailEvent.ToString(), args);
                }
                else
                {
                    _log.LogDebug("Info: file processed");
                }
                
            }
            catch (Exception ex)
            {
                _log.LogError("Error: {error}", ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when a watcher exists and is raising events.
        /// </summary>
        public bool IsWatching()
        {
            bool isWatching = false;

            try
            {
                if (watcher != null)
                {
                    isWatching = watcher.EnableRaisingEvents;
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return isWatching;
        }

        public WatcherSettings GetWatcherSettings()
        {
            var newWatcher = new WatcherSettings();

            // Preset to false so that when watcher is null, the logged exception still leaves a
            // result reporting off, with null Path and Filter.
            newWatcher.Enabled = false;

            try
            {
                newWatcher.Path = watcher.Path;
                newWatcher.Filter = watcher.Filter;
                newWatcher.IncludeSubdirectories = watcher.IncludeSubdirectories;
                newWatcher.Enabled = watcher.EnableRaisingEvents;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return newWatcher;
        }


        /// <summary>
        /// Reads the changed file and extracts the VOICEMSG fields, with up to five attempts. A
        /// failure to open or read the file, as when another process still holds it, sleeps 100 ms
        /// and uses an attempt; a parse failure uses one without sleeping. Example: the file is
        /// locked on the first two tries, so attemptsLeft goes 5, 4, 3, and the third try parses it
        /// and sets 0. After five failures, args keeps only what was set before.
        /// </summary>
        public VoicemailEventArgs GetXMLVals(WatcherFileInfo file, FileSystemEventArgs e)
        {

            VoicemailEventArgs args = new VoicemailEventArgs();
            try
            {
                int attemptsLeft = 5;
                while (attemptsLeft > 0)
                {
                    try
                    {
                        StreamReader xmlfile = new StreamReader(e.FullPath);
                        string input = xmlfile.ReadToEnd();
                        using (XmlReader fp = XmlReader.Create(new StringReader(input)))
                        {

                            try
                            {
                                XmlDocument xmlDocument = new XmlDocument();
                                xmlDocument.Load(fp);

                                // Extension is the folder segment that WatcherHelpers took from
                                // the event's relative name.
                                args.Extension = file.Extension;
                                args.EventType = WatcherEventType.Changed;
                                // Each field has its own try. A missing element or attribute
                                // throws on a null reference, which is caught, so that field
                                // becomes empty and the rest are still read.
                                try
                                {
                                    args.Caller_Name = xmlDocument["VOICEMSG"]["FILE"].Attributes["CALLER_NAME"].InnerText;
                                }
                                catch
                                {
                                    args.Caller_Name = string.Empty;
                                }
                                try
                                {
                                    args.Caller = xmlDocument["VOICEMSG"]["FILE"].Attributes["CALLER"].InnerText;
                                }
                                catch
                                {
                                    args.Caller = string.Empty;
                                }
                                try
                                {
                                    args.Duration = xmlDocument["VOICEMSG"]["FILE"].Attributes["DURATION"].InnerText;
                                }
                                catch
                                {
                                    args.Duration = string.Empty;
                                }
                                try
                                {
                                    args.FileName = xmlDocument["VOICEMSG"]["FILE"].InnerText;
                                }
                                catch
                                {
                                    args.FileName = string.Empty;
                                }
                                try
                                {
                                    args.Flags = xmlDocument["VOICEMSG"]["FLAGS"].InnerText;
                                }
                                catch
                                {
                                    args.Flags = string.Empty;
                                }
                                try
                                {
                                    args.Created = xmlDocument["VOICEMSG"]["CREATED"].InnerText;
                                }
                                catch
                                {
                                    args.Created = string.Empty;
                                }
                                try
                                {
                                    args.Notifier = xmlDocument["VOICEMSG"]["NOTIFIED"].InnerText;
                                }
                                catch
                                {
                                    args.Notifier = string.Empty;
                                }
                                try
                                {
                                    // This is a substring test on the root's inner XML, so any
                                    // occurrence of HEARD passes it. If the HEARD element itself
                                    // is absent, the lookup throws and the catch sets an empty
                                    // value.
                                    if (xmlDocument.DocumentElement.InnerXml.Contains("HEARD"))
                                        args.Heard = xmlDocument["VOICEMSG"]["HEARD"].InnerText;
                                    else
                                        args.Heard = string.Empty;
                                }
                                catch
                                {
                                    args.Heard = string.Empty;
                                }

                                // Zero ends the while loop after a successful parse.
                                attemptsLeft = 0;
                            }
                            catch (Exception ex)
                            {
                                // A parse failure still reaches the Close below, so the file is
                                // released before the next attempt.
                                attemptsLeft--;
                                _log.LogError(ex.Message);
                            }
                        }

                        xmlfile.Close();
                        xmlfile.Dispose();

                        _log.LogDebug($"GetXMLVals: File Processed Completed, attempt count: { attemptsLeft}");

                    }
                    catch (Exception ex)
                    {
                        System.Threading.Thread.Sleep(100);
                        attemptsLeft--;
                        // as long as there are still anticipated errors
                        _log.LogError($"GetXMLVals: attempt count: {attemptsLeft },{ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return args;
        }
    
    }
}
