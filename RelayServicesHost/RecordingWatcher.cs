/*
 * Tracks .wav call recordings from creation until their call ends, and tells RecordingHub clients
 * about both moments. StartWatcher launches the FinishedRecordings polling loop and a
 * FileSystemWatcher on the recording root. OnCreated broadcasts a Created event for each new file
 * and, when it can match the file to a connected call, stores the file name with
 * "extension,historyId" in the static RecordingList. Every two seconds the loop checks the stored
 * history IDs against the connected calls; for each call that has gone, it removes the entry and
 * broadcasts an Unlocked event. StopWatcher disposes the watcher and clears the flag that ends the
 * loop, which then sets RecordingList to null.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using RelayServices.Data;
using LanvoLix.Common;
using RelayServices.Data.TcxClones;
using TCX.Configuration;
using ActiveConnection = RelayServices.Data.TcxClones.ActiveConnection;
using ConnectionStatus = TCX.Configuration.ConnectionStatus;

namespace RelayServicesHost
{
    public class RecordingWatcher : IRecordingWatcher
    {
        #region Properties
        public FileSystemWatcher watcher { get; set; }
        private readonly ILogger _log;
        /// <summary>
        /// Static and overwritten by each constructor; StartWatcher and OnCreated read
        /// RecordingRootPath and VoicemailFrequencySeconds from whichever instance wrote last.
        /// </summary>
        private static MySettings _mySettings;
        private IHubContext<RecordingHub> _hub;
        /// <summary>
        /// Read by the polling loop on each pass; StopWatcher clears it, and StartWatcher sets it
        /// again before launching a new loop.
        /// </summary>
        private bool processFinishedRecordings = true;
        private readonly IApiMethods _api;
        private readonly ILicensing _licensing;
        /// <summary>
        /// Shared by every instance, the event handler and the polling loop. Keys are recording
        /// file names and values are "extension,historyId"; FinishedRecordings splits on that
        /// comma, so the value must keep exactly this layout.
        /// </summary>
        public static ConcurrentDictionary<string, string> RecordingList;
        #endregion
        #region Constructor
        public RecordingWatcher(ILogger<RecordingWatcher> logger,
            IOptions<MySettings> mySettings,
            IHubContext<RecordingHub> hub,
            IApiMethods api,
            ILicensing licensing)
        {
            _log = logger;
            _mySettings = mySettings.Value;
            _hub = hub;
            _api = api;
            _licensing = licensing;
        }
        #endregion
        #region Public Methods

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void StartWatcher()
        {
            _log.LogInformation("StartWatcher: Startng Recording file watcher");
            try
            {
                // Runs the finished-recording loop in the background; it creates RecordingList, so
                // a file event arriving before that finds the list null. A stop cleared the flag
                // that keeps the loop going.
                processFinishedRecordings = true;
                Task.Run(() => FinishedRecordings());
                _log.LogDebug("StartWatcher: Recording Watcher folder {rootPath}", _mySettings.RecordingRootPath);
                watcher = new FileSystemWatcher();
                watcher.Path = _mySettings.RecordingRootPath;
                // Only .wav files raise events, including those in subfolders of the recording
                // root.
                watcher.Filter = "*.wav";
                watcher.IncludeSubdirectories = true;
                watcher.Created += new FileSystemEventHandler(OnCreated);
                watcher.EnableRaisingEvents = true;
                _log.LogDebug("StartWatcher: Watching for Recording files...");
            }
            catch (Exception ex)
            {
                _log.LogError("StartWatcher Error: {error}", ex.Message);
            }
        }
        public void StopWatcher()
        {
            try
            {
                // unhook event handler and dispose of Filewatcher object
                watcher.EnableRaisingEvents = false;
                watcher.Created -= new FileSystemEventHandler(OnCreated);
                watcher.Dispose();
                // Cleared only after the watcher is disposed, so if an earlier step throws (for
                // example with no watcher yet), the polling loop keeps running.
                processFinishedRecordings = false;
            }
            catch (Exception ex)
            {
                _log.LogError("StopWatcher Error: {error}", ex.Message);
            }
        }
        public bool IsWatching()
        {
            bool ret = false;
            try
            {
                if(watcher != null)
                    ret = watcher.EnableRaisingEvents;
            }
            catch (Exception ex)
            {
                _log.LogError("IsWatching Error: {error}", ex.Message);
            }
            return ret;
        }
        public WatcherSettings GetWatcherSettings()
        {
            var recordingWatcherSettings = new WatcherSettings();
            recordingWatcherSettings.Enabled = false;
            try
            {
                recordingWatcherSettings.Path = watcher.Path;
                recordingWatcherSettings.Filter = watcher.Filter;
                recordingWatcherSettings.IncludeSubdirectories = watcher.IncludeSubdirectories;
                recordingWatcherSettings.Enabled = watcher.EnableRaisingEvents;
            }
            catch (Exception ex)
            {
                _log.LogError("GetWatcherSettings Error: {error}", ex.Message);
            }
            return recordingWatcherSettings;
        }
        #endregion
        #region Event handlers
        private async void OnCreated(object source, FileSystemEventArgs e)
        {
            try
            {
                if (!_licensing.BadLicenseKey)
                {
                    string logValues = string.Empty;
                    WatcherFileInfo file = WatcherHelpers.ParseFileSystemEventArgs(e);

                    // nextRun only appears in the debug logs; nothing here is scheduled by it.
                    DateTimeOffset nextRun = DateTimeOffset.Now.AddSeconds(_mySettings.VoicemailFrequencySeconds);
                    _log.LogDebug("OnCreated start File: {FullPath}, Event: {ChangeType}, Next run: {nextRun}", e.FullPath, e.ChangeType, nextRun);

                    RecordingEventArgs args = new RecordingEventArgs();
                    args.Extension = file.Extension;
                    args.FileName = file.FileName; 
                    args.EventType = WatcherEventType.Created;
                    var fInfo = new FileInfo(e.FullPath);
                    // The creation time reaches clients as a string in the current culture's
                    // DateTime format.
                    args.CreationTime = fInfo.CreationTime.ToString();

                    // The caller extension and dialed number come from the file name; they are the
                    // two parties that a connected call must match below.
                    var recordingProperties = file.FileName.Parse3CXRecordingFilePropertiesFromFileNameString();
                    var firstParty = recordingProperties.CallerExt;
                    var secondParty = recordingProperties.DialedNumber;
                    var fileDateTime = file.FileName.Parse3CXCreationTimeFromFileNameString();

                    Thread.Sleep(1000); // give time for PS to update it's call collection with this call
                    // The ternary binds looser than ||, so a connection with no InternalParty
                    // always passes. Any other connection passes if its internal number, external
                    // party or DN number equals the file's extension. This list is only the
                    // candidate set for the party match below.
                    var callIdList = _api.GetAllActiveConnectionsEverywhere(ConnectionStatus.Connected, 3)
                        .Where(c => c.InternalParty == null ? c.InternalParty == null : c.InternalParty.Number == file.Extension || c.ExternalParty == file.Extension || c.DN.Number == file.Extension)
                    .ToList();
                    // Throws for a name without a well-formed trailing (...) group, which sends
                    // control to the catch, so the file is then neither tracked nor broadcast.
                    int callId = GetCallIdFromFileName(file.FileName);

                    logValues += "OnCreated(): FileName: " + args.FileName + ", CallID:" + callId + ", firstParty: " + firstParty + ", secondParty:" + secondParty + ", CreationTime: " + args.CreationTime + ", Extension: " + args.Extension + "\n";

                    foreach (ActiveConnection ac in callIdList)
                    {
                        logValues += "ac.ExternalParty: " + ac.ExternalParty + ", ac.DN.Number: " + ac.DN.Number + ",ac.CallID: " + ac.CallID + "\n";
                        if (ac.InternalParty != null)
                            logValues += ", ac.InternalParty.Number: " + ac.InternalParty.Number + "\n";

                        // A connection matches when each party equals its internal number (only
                        // when InternalParty is set), its external party or its DN number; a
                        // CallID equal to the one in the file name satisfies both sides by itself.
                        // Example: with firstParty 101 and secondParty 555, a call with
                        // InternalParty 101 and ExternalParty 555 matches.
                        if (((ac.InternalParty == null ? ac.InternalParty != null : ac.InternalParty.Number == firstParty) || firstParty == ac.ExternalParty || firstParty == ac.DN.Number || callId == ac.CallID)
                        && ((ac.InternalParty == null ? ac.InternalParty != null : ac.InternalParty.Number == secondParty) || secondParty == ac.ExternalParty || secondParty == ac.DN.Number || callId == ac.CallID))
                        {
                            // Only the first matching connection is stored, and TryAdd leaves an
                            // existing entry for the same file name untouched. An unmatched file
                            // is never tracked, so it never gets an Unlocked event.
                            RecordingList.TryAdd(file.FileName, file.Extension + "," + ac.HistoryIDOfTheCall);
                            logValues += ", ac.HistoryIDOfTheCall: " + ac.HistoryIDOfTheCall;
                            break;
                        }
                    }
                    // The Created event goes out whether or not a call matched.
                    await _hub.Clients.All.SendAsync(HubClientMethodName.RecordingFileEvent.ToString(), args);
                    _log.LogInformation(logValues);
                    _log.LogDebug("OnCreated Finished File: {FullPath}, Event: {ChangeType}, Next run: {nextRun}", e.FullPath, e.ChangeType, nextRun);
                }
            }
            catch (Exception ex)
            {
                _log.LogError("OnCreated Error: {error}", ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Because this is async void, nothing awaits the loop, and exceptions outside the inner
        /// try can only be logged here.
        /// </summary>
        private async void FinishedRecordings()
        {
            try
            {
                string rec = string.Empty;

                // initialize the recordinglist object
                InitRecordingList();

                _log.LogDebug("Started checking for and processing finished recordings: FinishedRecordings()");
                // Each pass sleeps two seconds first, so a finished call is noticed up to about
                // two seconds after it ends, plus the time the API call takes.
                while (processFinishedRecordings)
                {
                    Thread.Sleep(2000);
                    // A failed poll is logged and the next one tries again.
                    try
                    {
                        // The connection query runs only while at least one recording is tracked.
                        if (RecordingList.Count > 0)
                        {
                            var callIdList = _api.GetAllActiveConnectionsEverywhere(ConnectionStatus.Connected, 3)
                                .Select(c => c.HistoryIDOfTheCall);
                            // Enumerating a ConcurrentDictionary while entries are added or
                            // removed does not throw, so TryRemove inside this loop and adds from
                            // OnCreated are allowed mid-pass.
                            foreach (var recording in RecordingList)
                            {
                                var valueArray = recording.Value.Split(",");
                                // Index 1 is the history ID that OnCreated wrote; index 0, the
                                // extension, becomes the Unlocked event's extension.
                                var historyId = valueArray[1];
                                // An entry stays while its history ID is among the connected
                                // calls; for example, "101,h7" is kept until no connected call
                                // reports h7.
                                if (!callIdList.Contains(historyId))
                                {
                                    // A bad license key returns from the whole method, which ends
                                    // the loop and leaves RecordingList and its remaining entries
                                    // in place.
                                    if (_licensing.BadLicenseKey)
                                        return;

                                    _log.LogDebug("Sending Recording Event 'Unlocked' for extension {0} file {1}", recording.Value, recording.Key);
                                    _log.LogInformation("FinishedRecordings(): Sending Recording Event 'Unlocked' for extension {0}, file {1}", recording.Value, recording.Key);
                                    // Removed before sending, so a failed send is logged by the
                                    // inner catch and that Unlocked event is not retried.
                                    RecordingList.TryRemove(recording.Key, out rec);
                                    RecordingEventArgs args = new RecordingEventArgs();
                                    args.Extension = valueArray[0];
                                    args.FileName = recording.Key;
                                    args.EventType = WatcherEventType.Unlocked;
                                    await _hub.Clients.All.SendAsync(HubClientMethodName.RecordingFileEvent.ToString(), args);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.LogError("FinishedRecordings : {0}", ex);
                    }
                }
                // Reached only after StopWatcher clears the flag; the next StartWatcher loop
                // creates a fresh list.
                RecordingList = null;
            }
            catch (ThreadAbortException ex)
            {
                _log.LogError("FinishedRecordings ThreadAbortException : {0}", ex);
            }
            catch (Exception ex)
            {
                _log.LogError("FinishedRecordings : {0}", ex);
            }
        }
        private int GetCallIdFromFileName(string recordingFileName)
        {
            // Takes the text between the last '(' and the last ')'. For "rec(42).wav", start is 4
            // and end is 6, giving "42". A missing or earlier ')' gives a negative length that
            // throws, and non-numeric text also throws.
            int start = recordingFileName.LastIndexOf("(") + 1;
            int end = recordingFileName.LastIndexOf(")");
            return Convert.ToInt32(recordingFileName.Substring(start, end - start));
        }
        public void InitRecordingList()
        {
            try
            {
                _log.LogDebug("Initializing Recording list");
                int CONCURRENCY_LEVEL = 101;
                
                // make this just slightly higher than the number of cores we have.. probably overkill.
                int procCount = Environment.ProcessorCount;
                int CONCURRENT_USERS = procCount * 2; //2 X number of cores

                // The first constructor argument is the concurrency level, twice the processor
                // count (16 on 8 cores), and the second is the initial capacity, 101. This
                // replaces any existing list along with its entries.
                RecordingList = new ConcurrentDictionary<string, string>(CONCURRENT_USERS, CONCURRENCY_LEVEL);
            }
            catch (Exception ex)
            {
                _log.LogError("InitRecordingList : {ex}", ex);
            }
        }
        /// <summary>
        /// Reports whether the file can be opened for read and write with no sharing, which fails
        /// while any other handle is open. FileNotFoundException derives from IOException, so a
        /// missing file also reports false; other exception types propagate after the finally.
        /// </summary>
        private bool NotInUse(string filePath)
        {
            FileStream stream = null;
            try
            {
                _log.LogDebug("Check if file is in use:  {filePath}", filePath);
                stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                stream.Close();
                _log.LogDebug("File {filePath} is not in use", filePath);
                return true;
            }
            catch (IOException)
            {
                _log.LogDebug("File {filePath} is in use.", filePath);
                return false;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }
    }
}
