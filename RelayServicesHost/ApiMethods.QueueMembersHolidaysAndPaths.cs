/*
 * Exposes phone-system configuration work through the shared `_tcxUtilities.ps` handle. It covers
 * queue membership, queue deletion, office holidays, the office-time override, call recording, CDR
 * settings and phone device lists, and it also resolves storage folders and rewrites provisioning
 * files on disk. Each public method wraps its work in try/catch, logs failures through `_log` and
 * returns a flag or string instead of throwing. Configuration objects are fetched, changed in
 * memory and persisted only when `Save()` runs. File operations check caller-supplied names with
 * `IsInsideFolder` before touching disk, and platform-specific paths branch on
 * `_mySettings.Platform`.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RelayServices.Data;
using RelayServices.Data.DTO;
using RelayServices.Data.TcxClones;
using RelayServices.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using TCX.Configuration;
using File = System.IO.File;
using PhoneDevice = TCX.Configuration.PhoneDevice;
using ActiveConnection = TCX.Configuration.ActiveConnection;
using DN = TCX.Configuration.DN;
using Extension = TCX.Configuration.Extension;
using Queue = TCX.Configuration.Queue;

namespace RelayServicesHost
{
    public partial class ApiMethods : IApiMethods
    {
        /// <summary>
        /// Appends the extension to the queue's Members array and saves the queue. Returns true
        /// only when both the queue and the extension exist and the extension was not already a
        /// member; a duplicate request leaves the queue untouched and returns false.
        /// </summary>
        public bool AddMemberToQueue(string queueNumber, string extension)
        {
            bool returnValue = false;

            try
            {
                Queue queueObject = _tcxUtilities.ps.GetQueues().FirstOrDefault(q => q.Number == queueNumber);
                Extension extensionObject = _tcxUtilities.ps.GetDNByNumber(extension) as Extension;

                if (queueObject != null && extensionObject != null )
                {
                    // Members is copied into a list so an entry can be added; the queue sees the
                    // change only after the array is reassigned and saved.
                    var members = queueObject.Members.ToList<DN>();

                    if (!members.Any(dn => dn.Number == extension))
                    {
                        members.Add(extensionObject);
                        queueObject.Members = members.ToArray();
                        queueObject.Save();

                        returnValue = true;
                    }
                }

            }
            catch (Exception ex)
            {
                _log.LogError("AddMemberToQueue : queueNumber={queueNumber},extension={extension} Error: {message}", queueNumber, extension, ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Adds an agent to a queue with a skill group, switching the queue to per-agent-skills
        /// polling first. The polling change is persisted by the same Save that stores the new
        /// member. Membership is tested against QueueAgents rather than Members.
        /// </summary>
        public bool AddMemberToQueue2(string queueNumber, string agentDN, string skillGroup)
        {
            bool returnValue = false;

            try
            {
                Queue queueObject = _tcxUtilities.ps.GetQueues().FirstOrDefault(q => q.Number == queueNumber);
                Extension extensionObject = _tcxUtilities.ps.GetDNByNumber(agentDN) as Extension;
                if (queueObject.PollingStrategy != PollingStrategyType.PerAgentSkills)
                    queueObject.PollingStrategy = PollingStrategyType.PerAgentSkills;
                
                    var members = queueObject.Members;
                // This snapshot is taken before the save, so it still holds every existing agent's
                // skill group; the loop below copies those values back after the membership list
                // changes.
                var queueAgents = queueObject.QueueAgents;

                if (queueAgents.Where(x => x.DN.Number == agentDN).Count() == 0)
                {
                    // Builds a new array one slot longer, copies the old members and puts the
                    // agent last; for example, 3 members become 4 with the new agent at index 3.
                    DN[] newMembers = new DN[members.Length + 1];
                    members.CopyTo(newMembers, 0);
                    newMembers[members.Length] = extensionObject;
                    queueObject.Members = newMembers;
                    queueObject.Save();
                    // The extension is fetched again after the queue save so its QueueMembership
                    // includes an entry for this queue; First() throws if that entry is missing.
                    extensionObject = _tcxUtilities.ps.GetDNByNumber(agentDN) as Extension;
                    // The literal text "null" is the caller's way of asking for no skill group;
                    // any other value is written to this queue's membership record.
                    if (skillGroup != "null")
                        extensionObject.QueueMembership.Where(x => x.Queue.Number == queueObject.Number).First().SkillGroup = skillGroup;
                     extensionObject.Save();
                    // `members` is the array from before the addition, so only pre-existing agents
                    // are revisited. Each one gets its earlier skill group restored from the
                    // queueAgents snapshot and is saved individually.
                    foreach (DN dn in members)
                    {

                        extensionObject = _tcxUtilities.ps.GetDNByNumber(dn.Number) as Extension;
                        extensionObject.QueueMembership.Where(x => x.Queue.Number == queueObject.Number).First().SkillGroup = queueAgents.Where(x => x.DN.Number == extensionObject.Number).First().SkillGroup;
                        extensionObject.Save();
                    }
                    returnValue = true;
                }
                else
                {
                    _log.LogWarning("Agent already exists in queue");
                }
             }
            catch (Exception ex)
            {
                _log.LogError("SetWorkingQueues " + ex.Message.ToString());
                returnValue = false;
            }

            return returnValue;
        }


        /// <summary>
        /// Removes every Members entry whose number matches the extension and saves the queue.
        /// Returns true only when both objects exist and at least one entry was removed.
        /// </summary>
        public bool RemoveMemberFromQueue(string queueNumber, string extension)
        {
            bool returnValue = false;

            try
            {
                Queue queueObject = _tcxUtilities.ps.GetQueues().FirstOrDefault(q => q.Number == queueNumber);
                Extension extensionObject = _tcxUtilities.ps.GetDNByNumber(extension) as Extension;

                if (queueObject != null && extensionObject != null)
                {
                    var members = queueObject.Members.ToList<DN>();

                    if (members.Any(dn => dn.Number == extension))
                    {
                        members.RemoveAll(dn => dn.Number == extension);
                        queueObject.Members = members.ToArray();
                        queueObject.Save();

                        returnValue = true;
                    }
                }

            }
            catch (Exception ex)
            {
                _log.LogError("RemoveMemberFromQueue : queueNumber={queueNumber},extension={extension} Error: {message}", queueNumber, extension, ex.Message);
            }

            return returnValue;
        }


        /// <summary>
        /// Removes the extension from the queue's Members and then re-applies each remaining
        /// member's skill group. The skill groups come from the QueueAgents snapshot taken before
        /// the save.
        /// </summary>
        public bool RemoveMemberFromQueue2(string queueNumber, string extension)
        {
            bool returnValue = false;

            try
            {
                Queue queueObject = _tcxUtilities.ps.GetQueues().FirstOrDefault(q => q.Number == queueNumber);
                Extension extensionObject = _tcxUtilities.ps.GetDNByNumber(extension) as Extension;

                if (queueObject != null && extensionObject != null)
                {

                    var members = queueObject.Members.ToList<DN>();
                    // Captured before the removal and save, so the skill groups read in the loop
                    // reflect the queue as it was.
                    var queueAgent = queueObject.QueueAgents;
                    if (members.Any(dn => dn.Number == extension))
                    {
                        members.RemoveAll(dn => dn.Number == extension);
                        queueObject.Members = members.ToArray();
                        queueObject.Save();

                        returnValue = true;
                    }
                    // Runs whether or not a member was removed. Each remaining member is
                    // re-fetched, given the skill group recorded for it in the snapshot, and
                    // saved.
                    foreach (DN dn in members)
                    {
                        extensionObject = _tcxUtilities.ps.GetDNByNumber(dn.Number) as Extension;
                        extensionObject.QueueMembership.Where(x => x.Queue.Number == queueObject.Number).First().SkillGroup = queueAgent.Where(x => x.DN.Number == extensionObject.Number).First().SkillGroup;
                        extensionObject.Save();
                    }
                    // Once both the queue and the extension are found and the loop completes, the
                    // result is true even if the extension was not a member.
                    returnValue = true;
                }

            }
            catch (Exception ex)
            {
                _log.LogError("RemoveMemberFromQueue2 : queueNumber={queueNumber},extension={extension} Error: {message}", queueNumber, extension, ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Looks up the queue by number and deletes it. An unknown number leaves queueObject null,
        /// so the Delete call ends in the catch and the method returns false.
        /// </summary>
        public bool DeleteQueue(string queueNumber)
        {
            bool returnValue = false;

            try
            {
                Queue queueObject = _tcxUtilities.ps.GetQueues().FirstOrDefault(q => q.Number == queueNumber);
                queueObject.Delete();

                returnValue = true;
            }
            catch (Exception ex)
            {
                _log.LogError("DeleteQueue : queueNumber={queueNumber} Error: {message}", queueNumber, ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Creates a tenant-level holiday object and copies the start and end day, month, year and
        /// time, the prompt and the recurrence flag from the DTO before saving it once.
        /// </summary>
        public bool CreateOfficeHoliday(RelayServices.Data.TcxClones.OfficeHoliday newHoliday)
        {
            bool returnValue = false;

            try
            {
                TCX.Configuration.OfficeHoliday tcxHoliday = _tcxUtilities.ps.GetTenant().CreateOfficeHoliday();
                // The name is rewritten only when it is null, empty or whitespace, which gives a
                // value of the form " (year)".
                if (string.IsNullOrWhiteSpace(newHoliday.Name))
                    newHoliday.Name = $"{newHoliday.Name} ({newHoliday.Year})";
                    
                tcxHoliday.Name = newHoliday.Name;
                tcxHoliday.Day = newHoliday.Day;
                tcxHoliday.Month = newHoliday.Month;
                tcxHoliday.Year = newHoliday.Year;
                tcxHoliday.HolidayPrompt = newHoliday.HolidayPrompt;
                tcxHoliday.IsRecurrent = newHoliday.IsRecurrent;
                tcxHoliday.DayEnd = newHoliday.DayEnd;
                tcxHoliday.MonthEnd = newHoliday.MonthEnd;
                tcxHoliday.YearEnd = newHoliday.YearEnd;
                tcxHoliday.TimeOfStartDate = newHoliday.TimeOfStartDate;
                tcxHoliday.TimeOfEndDate = newHoliday.TimeOfEndDate;
                tcxHoliday.Save();
                
                returnValue = true;
            }
            catch (Exception ex)
            {

                _log.LogError("CreateOfficeHoliday newHoliday={newHoliday}", newHoliday, ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Updates or reports the 'OVERRIDEOFFICETIME' parameter.
        /// </summary>
        /// <param name="state"></param>
        /// <returns>Returns the current status of the office hours status</returns>
        public string OverrideOfficeState(string state = "")
        {
            try
            {
                // An empty or null state means read-only: nothing is written and the stored value
                // is simply read back.
                if (!string.IsNullOrEmpty(state))
                {
                    var tenant = _tcxUtilities.ps.GetTenant();
                    tenant.SetProperty("OVERRIDEOFFICETIME", state);
                    tenant.Save();
                }

                // The value is read back after any write, so the caller sees what the tenant now
                // holds. If anything throws, the caller's input, or "" for a plain query, is
                // returned instead.
                state = _tcxUtilities.ps.GetTenant().GetPropertyByName("OVERRIDEOFFICETIME").Value;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return state;
        }

        /// <summary>
        /// Updates the record calls column of the extension
        /// </summary>
        /// <param name="extNumber"></param>
        /// <param name="state"></param>
        /// <returns>Returns true if the extension was updated</returns>
        public bool UpdateExtRecordCalls(string extNumber, bool state)
        {
            bool returnValue = false;

            try
            {
                // SingleOrDefault throws when two extensions share the number; that ends in the
                // catch with false, like a missing extension.
                Extension extObject = _tcxUtilities.ps.GetExtensions().SingleOrDefault(en => en.Number == extNumber);
                if (extObject != null)
                {
                    extObject.RecordCalls = state;
                    extObject.Save();
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("extNumber={extNumber},state={state} Error: {message}", extNumber, state, ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Finds the first active connection involving the extension and asks the phone system to
        /// change its recording state. `recordingAction` is cast directly to RecordingAction, so
        /// the caller must pass a value of that enum.
        /// </summary>
        public bool ChangeRecordingState(string extNumber, int recordingAction)
        {
            bool returnValue = false;
            List<ActiveConnection> activeConnections = null; 
            RecordingAction recActionState = (RecordingAction)recordingAction;

            try
            {
                activeConnections = GetAllActiveConnections(3);
                // With no active connections there is nothing to change and the method returns
                // false.
                if (activeConnections.Count != 0)
                {
                    // Matches a connection in any of three ways. The extension can be the
                    // connection's DN while an external party is present. It can be the external
                    // party while an internal party number exists. Or it can be the internal
                    // party's number while an external party is present. Only the first match is
                    // used.
                    ActiveConnection connectionInfo = activeConnections.Where(c => c.DN.Number != null && ((c.DN.Number == extNumber && c.ExternalParty != null) || (c.ExternalParty != null && ((c.ExternalParty == extNumber && c.InternalParty.Number != null) || (c.InternalParty.Number != null && c.InternalParty.Number == extNumber))))).FirstOrDefault();

                    if (connectionInfo != null)
                    {
                        // The connection is re-fetched by ID from the phone system before the
                        // change, rather than acting on the object from the list; the second
                        // argument is passed empty.
                        _tcxUtilities.ps.GetByID<ActiveConnection>(connectionInfo.ID).ChangeRecordingState(recActionState, "");
                        returnValue = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("ChangeRecordingState: extNumber={extNumber},state={state} Error: {message}", extNumber, recActionState, ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the system's call-recording root parameter, or an empty string if the lookup
        /// fails.
        /// </summary>
        public string GetRecordingRootPath()
        {
            string recordingPath = string.Empty;
            try
            {
                recordingPath = GetParameterByName("CALLRECORDSROOT").Value;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return recordingPath;
        }

        /// <summary>
        /// Builds the folder that holds per-extension voicemail by appending "Extensions" to the
        /// system's voicemail root.
        /// </summary>
        public string GetVoicemailRootPath()
        {
            string voicemailPath = string.Empty;
            try
            {
                voicemailPath = GetParameterByName("VOICEMAILBOX_PATH").Value;
                voicemailPath = Path.Combine(voicemailPath, "Extensions");

                // On Linux any backslashes in the stored root or in the combined result are
                // converted to forward slashes, so the path is usable there.
                if (_mySettings.Platform == OSPlatform.Linux)
                    voicemailPath = voicemailPath.Replace("\\", "/");

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return voicemailPath;
        }
        
        /// <summary>
        /// Returns a fixed per-platform folder rather than reading a parameter. On Windows it sits
        /// under the common application data folder and ends with a separator, so callers can
        /// append a file name directly.
        /// </summary>
        public string GetCFDVoiceAppRootPath()
        {
            string voicemailPath = string.Empty;
            try
            {
                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    string commonFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    voicemailPath = commonFolderPath + @"\3CX\Instance1\Data\Voiceapps\";
                }
                else
                    voicemailPath = @"/var/lib/3cxpbx/Instance1/Data/Voiceapps/";


            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return voicemailPath;
        }

        /// <summary>
        /// Same approach as the voice app path, pointing at the call-flow prompts folder; both
        /// variants end with a separator.
        /// </summary>
        public string GetCFDAudioRootPath()
        {
            string voicemailPath = string.Empty;
            try
            {
                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    string commonFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    voicemailPath = commonFolderPath + @"\3CX\Instance1\Data\Ivr\Prompts\Callflows\";
                }
                else
                    voicemailPath = @"/var/lib/3cxpbx/Instance1/Data/Ivr/Prompts/Callflows/";


            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return voicemailPath;
        }

        /// <summary>
        /// Unlike the sibling path getters, both variants of this folder are returned without a
        /// trailing separator.
        /// </summary>
        public string GetSelfIdRootPath()
        {
            string voicemailPath = string.Empty;
            try
            {

                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    string commonFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    voicemailPath = commonFolderPath + @"\3CX\Instance1\Data\Ivr\Voicemail\Data";
                }
                else
                    voicemailPath = @"/var/lib/3cxpbx/Instance1/Data/Ivr/Voicemail/Data";


            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return voicemailPath;
        }

        /// <summary>
        /// Fixed per-platform prompts folder, ending in a separator on both platforms.
        /// </summary>
        public string GetPromptsPath()
        {
            string voicemailPath = string.Empty;
            try
            {

                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    string commonFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    voicemailPath = commonFolderPath + @"\3CX\Instance1\Data\Ivr\Prompts\";
                }
                else
                    voicemailPath = @"/var/lib/3cxpbx/Instance1/Data/Ivr/Prompts/";


            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return voicemailPath;
        }
        /// <summary>
        /// Returns the system's CDR logging path parameter, or an empty string when the lookup
        /// throws.
        /// </summary>
        public string GetCdrPath()
        {
            string cdrPath = string.Empty;
            try
            {
                cdrPath = GetParameterByName("CDR_LOGGING_PATH").Value;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return cdrPath;
        }

        /// <summary>
        /// Writes four system parameters in sequence: it enables CDR output, sets the logging style
        /// and comma handling, and sets the record template. A failure part-way leaves the earlier
        /// parameters already written and returns false.
        /// </summary>
        public bool SetCdrSettings()
        {
            bool returnvalue = false;

            try
            {
                _tcxUtilities.ps.SetParameter("CDRENABLE", "1");
                _tcxUtilities.ps.SetParameter("CDR_LOGGING_STYLE", "2");
                _tcxUtilities.ps.SetParameter("REMOVE_COMMA_DELIMITERS_FROM_CDR_STRING", "0");
                // Each ^name^ token in the template is a field placeholder, and the commas between
                // tokens delimit the columns of each record.
                _tcxUtilities.ps.SetParameter("CDR_STRING", "Call ^historyid^,^callid^,^duration^,^time-start^,^time-answered^,^time-end^,^reason-terminated^,^from-no^,^to-no^,^from-dn^,^to-dn^,^dial-no^,^reason-changed^,^final-number^,^final-dn^,^bill-code^,^bill-rate^,^bill-cost^,^bill-name^,^chain^,^from-type^,^to-type^,^final-type^,^from-dispname^,^to-dispname^,^final-dispname^,^missed-queue-calls^");

                returnvalue = !returnvalue; // always true
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return returnvalue;
        }
        
        /// <summary>
        /// Looks up the metadata attached to the call identified by caller and dialled numbers and
        /// returns its inbound DID; the result is "" when there is no metadata or the lookup fails.
        /// </summary>
        public string GetOriginalDestination(string ani, string dnis)
        {
            string originalDestination = "";
            try
            {
                ActiveConnectionMetadata connectionMetadata = GetConnectionAttachedData(ani, dnis);
                if (connectionMetadata != null)
                {
                    originalDestination = connectionMetadata.Inbound_DID;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("ani={ani},dnis={dnis} Error: {message}", ani, dnis, ex.Message);
            }

            return originalDestination;
        }

        /// <summary>
        /// Returns the call's inbound DID, falling back to its external number when the DID is
        /// blank. Missing metadata yields the text "empty", while an exception leaves "", so the
        /// two cases stay distinguishable.
        /// </summary>
        public string GetOriginalDestinationByCallID(uint mainCallID)
        {
            string returnValue = "";

            try
            {
                ActiveConnectionMetadata connectionMetadata = GetConnectionAttachedDataByCallID(mainCallID);
                if (connectionMetadata != null)
                {
                    if (!string.IsNullOrWhiteSpace(connectionMetadata.Inbound_DID))
                        returnValue = connectionMetadata.Inbound_DID;
                    else 
                        returnValue = connectionMetadata.ExternalNumber;
                }
                else
                {
                    returnValue = "empty";
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"mainCallID={mainCallID}");
            }

            return returnValue;
        }
        
        /// <summary>
        /// Same lookup and fallback as GetOriginalDestinationByCallID; only the error log format
        /// differs.
        /// </summary>
        public string GetQueueCallOriginalDestinationByCallID(uint mainCallID)
        {
            string returnValue = "";

            try
            {
                ActiveConnectionMetadata connectionMetadata = GetConnectionAttachedDataByCallID(mainCallID);
                if (connectionMetadata != null)
                {
                    if (!string.IsNullOrWhiteSpace(connectionMetadata.Inbound_DID))
                        returnValue = connectionMetadata.Inbound_DID;
                    else 
                        returnValue = connectionMetadata.ExternalNumber;
                }
                else
                {
                    returnValue = "empty";
                }
            }
            catch (Exception ex)
            {
                _log.LogError("mainCallID={mainCallID} Error: {message}", mainCallID, ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Deletes the files directly inside the extension's voicemail folder and, when asked, its
        /// greeting folder. Subfolders and their contents are not touched, and a missing folder is
        /// simply skipped.
        /// </summary>
        public bool ExtensionDeleteAllVoicemails(string extNumber, bool delGreeting)
        {
            bool returnValue = false;

            try
            {
                _log.LogInformation($"extNumber={extNumber}, delGreeting={delGreeting}");
                if (string.IsNullOrWhiteSpace(extNumber)) throw new ArgumentException("The 'Extension Number' parameter cannot be empty");
                string vmPath = GetParameterByName("VOICEMAILBOX_PATH").Value;
                if (string.IsNullOrWhiteSpace(vmPath)) throw new Exception("Could not obtain voicemail root path");
                // Both folders sit under the voicemail root: messages under "Extensions" and
                // greetings under "Data", each named by the extension number.
                string vmFolder = Path.Combine(vmPath, "Extensions", extNumber);
                string greetingFolder = Path.Combine(vmPath, "Data", extNumber);
                // Rejects extension values that climb out of the expected folders; for example,
                // "..\\x" resolves outside "Extensions" and throws before anything is deleted.
                if (!IsInsideFolder(Path.Combine(vmPath, "Extensions"), vmFolder) || !IsInsideFolder(Path.Combine(vmPath, "Data"), greetingFolder))
                    throw new ArgumentException("The 'Extension Number' parameter is not a valid folder name");

                if (Directory.Exists(vmFolder))
                    Array.ForEach(Directory.GetFiles(vmFolder), File.Delete);
                
                if (delGreeting && Directory.Exists(greetingFolder))
                    Array.ForEach(Directory.GetFiles(greetingFolder), File.Delete);

                returnValue = true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"extNumber={extNumber}, delGreeting={delGreeting}");
            }

            return returnValue;
        }

        /// <summary>
        /// Rewrites selected settings in a phone's provisioning file, named "&lt;mac&gt;.cfg" and
        /// located under the root folder plus the provisioning folder. The whole file is read into
        /// memory, matching lines are replaced, and the result overwrites the file in one write.
        /// </summary>
        public bool UpdateExtensionInProvisioningFile(string manufacturer, string mac, Dictionary<string, string> propertyList)
        {
            bool returnValue = false;
            bool isMatched;
            string line, lineToWrite, fileName;
            StringBuilder sb = new StringBuilder();

            try
            {
                _log.LogInformation("manufacturer=" + manufacturer + ", mac=" + mac + ", propertyList=" + propertyList.ToString());

                isMatched = false;
                line = string.Empty;
                lineToWrite = string.Empty;
                fileName = string.Empty;

                // The stored root is normalised to the platform's separator before it is combined with the
                // folder and file name.
                string fileRootFolder = GetParameterByName("PROVISIONING_FOLDER_ROOT").Value.Replace('/', Path.DirectorySeparatorChar);
                if (fileRootFolder == null) throw new Exception("Could not obtain provisioning folder root path");

                string fileFolder = GetParameterByName("PROVISIONING_FOLDER").Value;
                if (fileFolder == null) throw new Exception("Could not obtain secret provisioning folder");

                // At least five properties are required; larger lists are accepted.
                if (propertyList.Count < 5) throw new Exception($"Property List contains '{propertyList.Count}' properties.  Should have 5 properties");
                if (string.IsNullOrWhiteSpace(mac)) throw new ArgumentException("The 'mac' parameter cannot be empty");

                fileName = Path.Combine(fileRootFolder, fileFolder, mac + ".cfg");
                // Keeps the mac value from resolving outside the provisioning folder, so a value
                // with path segments such as "../x" throws instead of writing elsewhere.
                if (!IsInsideFolder(Path.Combine(fileRootFolder, fileFolder), fileName))
                    throw new ArgumentException("The 'mac' parameter is not a valid file name");

                if (!File.Exists(fileName)) throw new Exception($"The provisioning file '{fileName}' was not found.");

                // A working copy is used so each property can be crossed off once it has been
                // applied.
                Dictionary<string, string> propsRemaining = new Dictionary<string, string>(propertyList);

                // Update in memory data structure
                using (StreamReader sr = new StreamReader(fileName))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        // The loop body ends with an unconditional break, so it runs at most once
                        // per line and acts as an "if any properties remain" test.
                        while (propsRemaining.Count > 0)
                        {
                            foreach (KeyValuePair<string, string> kvp in propsRemaining)
                            {
                                // Matching is a plain substring test, and each property replaces
                                // only the first line that contains its key. For example, key "a"
                                // with value "1" turns a first line "xa=5" into "a = 1", while
                                // later lines containing "a" are kept as they are.
                                if (line.Contains(kvp.Key))
                                {
                                    lineToWrite = kvp.Key + " = " + kvp.Value + Environment.NewLine;
                                    // The dictionary is changed while it is being enumerated, so
                                    // the break right after is required; continuing the foreach
                                    // would throw.
                                    propsRemaining.Remove(kvp.Key);
                                    isMatched = true;
                                    break;
                                }
                            }
                            break;
                        }
                        // Lines that matched no remaining key are copied through unchanged; every
                        // output line ends with the platform's newline.
                        if (!isMatched)
                            lineToWrite = line + Environment.NewLine;

                        sb.Append(lineToWrite);

                        isMatched = false;
                    }
                }


                var newLine = sb.ToString();
                File.WriteAllText(fileName, newLine);

                returnValue = true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "manufacturer=" + manufacturer + ", mac=" + mac + ", propertyList=" + string.Join(",", propertyList.Select(kvp => $"Key:{kvp.Key};Value:{kvp.Value}")));
            }

            return returnValue;
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks that the target starts with the base
        /// folder. A separator is appended to the base first, so "/a/b" does not accept
        /// "/a/bc/file". The comparison ignores case, and an empty base means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Clears an extension's phone devices by assigning an empty array and saving. An unknown
        /// extension throws inside the try, so the method logs the error and returns false.
        /// </summary>
        public bool RemoveAllPhoneDevices(string extension)
        {
            bool returnValue = false;
            Extension extObject;

            try
            {
                _log.LogInformation("extension=" + extension);

                extObject = _tcxUtilities.ps.GetExtensions().Where(d => d.Number == extension).FirstOrDefault();
                if (extObject == null)
                {
                    throw new ArgumentException("Extension " + extension + " does not exist in the phone system");
                }
                else
                {
                    extObject.PhoneDevices = new PhoneDevice[0];
                    extObject.Save();
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "extension=" + extension);
            }

            return returnValue;
        }

        /// <summary>
        /// Replaces all of an extension's devices with new ones built from the DTO list. The
        /// existing devices are cleared and saved first, and the new set is saved afterwards, so a
        /// failure between the two saves leaves the extension with no devices.
        /// </summary>
        public bool ReplaceAllPhoneDevices(string extension, List<RelayServices.Data.TcxClones.PhoneDevice> newDevices)
        {
            bool returnValue = false;
            Extension extObject;
            PhoneDevice[] pds;

            try
            {
                _log.LogInformation($"extension={extension},newDevices.Count={newDevices.Count},newDevices={ string.Join(Environment.NewLine, newDevices)}");

                extObject = _tcxUtilities.ps.GetExtensions().Where(d => d.Number == extension).FirstOrDefault();
                if (extObject == null)
                {
                    throw new ArgumentException("Extension " + extension + " does not exist in the phone system");
                }
                else
                {
                    extObject.PhoneDevices = new PhoneDevice[0];
                    extObject.Save();

                    pds = new PhoneDevice[newDevices.Count];
                    for (int i=0;i<newDevices.Count; i++)
                    {
                        // Each device is created through the extension, then given the interface,
                        // MAC, provisioning file names, settings and template from the matching
                        // DTO; an empty list results in an extension with no devices.
                        pds[i] = extObject.CreatePhoneDevice();
                        pds[i].Interface = newDevices[i].Interface;
                        pds[i].MAC = newDevices[i].MAC;
                        pds[i].ProvisioningFilename = newDevices[i].ProvisioningFilename;
                        pds[i].ProvisioningFilename2 = newDevices[i].ProvisioningFilename2;
                        pds[i].Settings = newDevices[i].Settings;
                        pds[i].TemplateFilename = newDevices[i].TemplateFilename;
                    }

                    extObject.PhoneDevices = pds;
                    extObject.Save();
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"extension={extension},newDevices.Count={ newDevices.Count},newDevices={ string.Join(Environment.NewLine, newDevices)}");
            }

            return returnValue;
        }
    }
}
