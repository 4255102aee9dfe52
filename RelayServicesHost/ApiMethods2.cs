/*
 * Exposes call-control, queue-login and phone book operations over the TCX.Configuration
 * PhoneSystem API. Call methods pick a registered device of an extension by matching text in its
 * registrar user-agent string, then answer, join or place calls through it. Queue logins follow
 * two paths: QueueStatus2 goes through ApplyWorkingSet and UpdateWorkingSet, which keep the
 * agent's working set in the extension property LOGGED_IN_QUEUES and set the extension's overall
 * queue status, while SetQueueStatus goes through SetWorkingQueues, which sets the status on each
 * queue membership. When LOGGED_IN_QUEUES is absent, it is read as all of the agent's queues.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using RelayServices.Clone;
using RelayServices.Utilities;
using System;
using System.Collections.Generic;
using TCX.Configuration;
using Microsoft.Extensions.Options;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace RelayServicesHost
{
    /// <summary>
    /// Holds its dependencies in read-only fields set once by the constructor; the call and queue
    /// methods otherwise work through the static PhoneSystem.Root.
    /// </summary>
    public class ApiMethods2 : IApiMethods2
    {
        /// <summary>
        /// Receives the debug, warning and error messages written by the methods below, several of
        /// which report failure only through this log and a false or text result.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger _log;
        private readonly ITcxObjectCloner _tcxObjectCloner;
        private readonly ITcxUtilities _tcxUtilities;
        private readonly MySettings _mySettings;
        private readonly SharedUtilities _utils;

        /// <summary>
        /// The settings are unwrapped from IOptions once here, so later changes to the options are
        /// not seen by this instance.
        /// </summary>
        public ApiMethods2(Microsoft.Extensions.Logging.ILogger<ApiMethods2> logger, IOptions<MySettings> mySettings, ITcxObjectCloner tcxObjectCloner, ITcxUtilities tcxUtilities, SharedUtilities utils)
        {
            _log = logger;
            _tcxObjectCloner = tcxObjectCloner;
            _tcxUtilities = tcxUtilities;
            _mySettings = mySettings.Value;
            _utils = utils;
        }
        public string AnswerCall(string agentExtension)
        {
            string connectionIdText = "";
            string result = "";
            try
            {
                using (DN aDN = PhoneSystem.Root.GetDNByNumber(agentExtension))
                {
                    using (var connections = aDN.GetActiveConnections().GetDisposer())
                    {
                        Dictionary<ActiveConnection, ActiveConnection[]> otherPartiesByConnection = connections.ToDictionary(x => x, y => y.OtherCallParties);
                        foreach (KeyValuePair<ActiveConnection, ActiveConnection[]> kvp in otherPartiesByConnection)
                        {
                            ActiveConnection ac = kvp.Key;
                            string deviceContact = "";
                            // When several registrations carry the softphone user agent, the last
                            // one seen wins; with none, deviceContact stays empty.
                            var registrarRecords = ac.DN.GetRegistrarContactsEx();
                            foreach (RegistrarRecord record in registrarRecords)
                            {
                                // Get the softphone contact of the extension
                                if (record.UserAgent.Contains("3CXPhone for Windows"))
                                {
                                    deviceContact = record.Contact;
                                }
                            }

                            // The connection is turned into text so that its status and ID can be
                            // read back from it, in the form "ID=<id>:CCID=<ccid>:S=<status>:...".
                            string str = ApiMethods2.FormatConnection(ac);
                            // The devcontact value attached to the call is compared with the
                            // softphone contact, so the first branch only fires for a call ringing
                            // on that softphone.
                            string value = kvp.Key.AttachedData.GetValueOrDefault("devcontact");
                            //To Answer a call which has ringing from PBX
                            if (str.Contains("S=Ringing") && value == deviceContact)
                            {
                                // For example, "ID=42:CCID=7:S=Ringing:..." gives colonIndex 5, id
                                // "ID=42" and connectionIdText "42", because the first three
                                // characters are "ID=".
                                int colonIndex = str.IndexOf(":");
                                string id = str.Substring(0, colonIndex);
                                connectionIdText = id.Substring(3);
                                int activeConnectionId = 0;

                                try
                                {
                                    // A non-numeric ID or one outside the Int32 range is rethrown
                                    // and leaves the method.
                                    activeConnectionId = Convert.ToInt32(connectionIdText);
                                }
                                catch (FormatException e)
                                {
                                    throw;
                                }
                                catch (OverflowException e)
                                {
                                    throw;
                                }

                                // The parsed ID is the ID of the current connection ac, so this
                                // looks up that same connection again and answers it.
                                ActiveConnection otherParty = PhoneSystem.Root.GetByID<ActiveConnection>(activeConnectionId);
                                otherParty.Answer();
                                // A second answer is attempted on the first connection in the
                                // whole system whose status is Ringing and that passes a nested
                                // test of its DN number, external party and internal party number
                                // against agentExtension.
                                ActiveConnection ringingConnection = PhoneSystem.Root.GetActiveConnections().Where(c => ((c.DN.Number == null
                                                                                             ? c.DN.Number != null
                                                                : (c.DN.Number == agentExtension || c.ExternalParty == null) ? c.ExternalParty != null
                                        : (c.ExternalParty == agentExtension || c.InternalParty.Number == null) ? c.InternalParty.Number != null : c.InternalParty.Number == agentExtension) && c.Status == TCX.Configuration.ConnectionStatus.Ringing)).FirstOrDefault();
                                if (ringingConnection != null)
                                {
                                    ringingConnection.Answer();
                                }
                                result = "true";
                                return result;
                            }

                            else if (str.Contains("S=Ringing") && value?.Contains("127.0.0.1") == true)
                            {

                                // Uses the same system-wide Ringing search as the softphone
                                // branch; nothing is answered if none is found, but the mobile
                                // result is still returned.
                                ActiveConnection otherParty = PhoneSystem.Root.GetActiveConnections().Where(c => ((c.DN.Number == null
                                                                                             ? c.DN.Number != null
                                : (c.DN.Number == agentExtension || c.ExternalParty == null) ? c.ExternalParty != null
                        : (c.ExternalParty == agentExtension || c.InternalParty.Number == null) ? c.InternalParty.Number != null : c.InternalParty.Number == agentExtension) && c.Status == TCX.Configuration.ConnectionStatus.Ringing)).FirstOrDefault();
                                if (otherParty != null)
                                {
                                    otherParty.Answer();
                                }
                                result = "Active Connection Type is Mobilephone";
                                return result;
                            }
                            else if (str.Contains("S=Dialing"))
                            {
                                // A dialing connection is reported back without any call action.
                                result = "its a Dialing number";
                                return result;
                            }

                        }

                        // Reached when the extension has no active connections or none of them
                        // matched a branch.
                        result = "false";
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Joins the extension's two current calls into one; returns false unless there are exactly
        /// two active connections or if an exception occurs, and true otherwise, even when no
        /// softphone registration was found.
        /// </summary>
        public bool JoinCall(string extension)
        {

            try
            {

                DN dn = PhoneSystem.Root.GetDNByNumber(extension);
                string[] regContacts = dn.GetRegistrarContacts();
                ActiveConnection[] activeConnections = dn.GetActiveConnections();
                _log.LogDebug("JoinCall" + activeConnections.Length);

                // For example, one active call or three active calls give false without any
                // change.
                if (activeConnections.Length != 2)
                {
                    return false;
                }
                ActiveConnection C1 = activeConnections[0];
                ActiveConnection C2 = activeConnections[1];

                var registrarRecords = dn.GetRegistrarContactsEx();
                foreach (RegistrarRecord record in registrarRecords)
                {
                    // The text is "<ID>-<Contact>-<UserAgent>", so the match on the softphone name
                    // is checked across all three fields.
                    var item = string.Format("{0}-{1}-{2}", record.ID, record.Contact, record.UserAgent);

                    if (item.Contains("3CXPhone for Windows"))
                    {
                        // JoinCalls runs once for each matching registration, using that
                        // registration's contact.
                        PhoneSystem.Root.JoinCalls(extension, record.Contact, C1, C2);
                    }

                }

            }
            catch (Exception ex)
            {
                // The error is logged and reported as false to the caller.
                _log.LogError("JoinCall " + ex.Message.ToString());
                return false;
            }
            return true;

        }
        /// <summary>
        /// dn_from "all" makes the prefix empty so every DN is scanned; otherwise it is a prefix
        /// match, so "10" selects 100, 101 and 1050. phone picks the device class: "Soft",
        /// "Desktop" or "Mobile". The first registration that fits places the call and returns
        /// true; false means nothing matched.
        /// </summary>
        public bool MakeCall(string dn_from, string number_to, string phone)
        {
            string registrarRecordId;
            bool result;

            try
            {


                // GetDisposer filters the DNs by the predicate and the enumeration disposes them
                // when the loop ends.
                foreach (DN dn in PhoneSystem.Root.GetDN().GetDisposer(x => x.Number.StartsWith(dn_from == "all" ? "" : dn_from)))
                {
                    foreach (RegistrarRecord record in dn.GetRegistrarContactsEx())
                    {
                        // The text is "<ID>-<UserAgent>", and the ID is read back up to the first
                        // dash: "17-3CXPhone for Windows" gives dashIndex 2 and "17".
                        var item = string.Format("{0}-{1}", record.ID, record.UserAgent);


                        if (item.Contains("3CXPhone for Windows") && phone == "Soft")
                        {
                            int dashIndex = item.IndexOf("-");
                            registrarRecordId = item.Substring(0, dashIndex);
                            RegistrarRecord dnRegRecord = TCX.Configuration.PhoneSystem.Root.GetByID<TCX.Configuration.RegistrarRecord>(int.Parse(registrarRecordId));
                            TCX.Configuration.PhoneSystem.Root.MakeCall(dnRegRecord, number_to);
                            // Blocks the calling thread for 2.5 seconds after the call is issued,
                            // before true is returned.
                            System.Threading.Thread.Sleep(2500);
                            result = true;
                            return result;
                        }
                        else if (!item.Contains("3CX") && phone == "Desktop")
                        {
                            int dashIndex = item.IndexOf("-");
                            registrarRecordId = item.Substring(0, dashIndex);
                            RegistrarRecord dnRegRecord = TCX.Configuration.PhoneSystem.Root.GetByID<TCX.Configuration.RegistrarRecord>(int.Parse(registrarRecordId));
                            TCX.Configuration.PhoneSystem.Root.MakeCall(dnRegRecord, number_to);
                            System.Threading.Thread.Sleep(2500);
                            result = true;
                            return result;
                        }
                        else if (item.Contains("3CX Mobile Client") && phone == "Mobile")
                        {
                            int dashIndex = item.IndexOf("-");
                            registrarRecordId = item.Substring(0, dashIndex);
                            RegistrarRecord dnRegRecord = TCX.Configuration.PhoneSystem.Root.GetByID<TCX.Configuration.RegistrarRecord>(int.Parse(registrarRecordId));
                            TCX.Configuration.PhoneSystem.Root.MakeCall(dnRegRecord, number_to);
                            System.Threading.Thread.Sleep(2500);
                            result = true;
                            return result;
                        }


                    }

                }

                // No DN or registration matched the requested device class.
                result = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;

        }

        /// <summary>
        /// args1 is the action ("login_all" or "logout_all") and args2 the extension number; the
        /// result is "true", "false" or a text reason.
        /// </summary>
        public string QueueStatus2(string args1, string args2)
        {
            _log.LogDebug("Login at Station " + args2);
            string action = args1;
            string dn = args2;

            // A DN that is not an Extension becomes null through the cast and gives the "not a
            // valid extension" result.
            using (Extension agentdn = PhoneSystem.Root.GetDNByNumber(dn) as Extension)
            {
                if (agentdn == null)
                {
                    _log.LogDebug(dn + " is not a valid extension");
                    return "is not a valid extension";
                }
                if (!GetAgentQueues(agentdn).Any())
                {
                    _log.LogDebug("Extension " + agentdn.Number + " is not an agent of the queues");
                    return "is not an agent of the queues";
                }
                switch (action)
                {
                    case "login_all":
                        // Adding every queue makes the working set equal to the full set, so
                        // UpdateWorkingSet deletes LOGGED_IN_QUEUES, and the forced LOGGED_IN
                        // status is then saved.
                        ApplyWorkingSet(agentdn, GetAgentQueues(agentdn), new string[0], QueueStatusType.LOGGED_IN);
                        // Logs the status, the working set, the raw property (or None) and the
                        // queues outside the working set.
                        _log.LogDebug(string.Format("Agent {0} {1}:\nWorking set:{2}[forced set {3}]\nInactive Queues:{4}", dn, agentdn.QueueStatus, string.Join(",", GetLoggedInQueues(agentdn)), ("'" + (agentdn.GetPropertyValue("LOGGED_IN_QUEUES") ?? "None") + "'"), string.Join(",", GetAgentQueues(agentdn).Except(GetLoggedInQueues(agentdn)))));
                        return "true";
                    case "logout_all":
                        // Removing every queue leaves an empty set, so the property is deleted and
                        // the status becomes LOGGED_OUT, which the forced value then sets again
                        // before saving.
                        ApplyWorkingSet(agentdn, new string[0], GetAgentQueues(agentdn), QueueStatusType.LOGGED_OUT);
                        _log.LogDebug(string.Format("Agent {0} {1}:\nWorking set:{2}[forced set {3}]\nInactive Queues:{4}", dn, agentdn.QueueStatus, string.Join(",", GetLoggedInQueues(agentdn)), ("'" + (agentdn.GetPropertyValue("LOGGED_IN_QUEUES") ?? "None") + "'"), string.Join(",", GetAgentQueues(agentdn).Except(GetLoggedInQueues(agentdn)))));
                        return "true";
                    default:
                        _log.LogDebug("Unknown action '" + action + "'");
                        return "false";
                }
            }
        }




        /// <summary>
        /// Yields the numbers of the queues the agent belongs to, as GetAgentQueues does.
        /// </summary>
        public static IEnumerable<string> AllAgentQueues(Extension agentdn) => agentdn.GetQueues().Select(x => x.Number);
        /// <summary>
        /// Parses LOGGED_IN_QUEUES on commas and spaces, dropping empty pieces, so "800, 801" gives
        /// "800" and "801"; an absent property yields all of the agent's queues, and an exception
        /// is logged and yields null.
        /// </summary>
        public IEnumerable<string> GetWorkingSet(Extension agentdn)
        {
            try
            {
                return agentdn.GetPropertyValue("LOGGED_IN_QUEUES")?.Split(new char[2] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries) ?? AllAgentQueues(agentdn);
            }
            catch (Exception ex)
            {
                _log.LogError("GetWorkingSet " + ex.Message.ToString());
                return null;
            }

        }
        /// <summary>
        /// Uses the same set rules as UpdateWorkingSet but logs exceptions instead of throwing, and
        /// does not save the extension itself. Example: working set {800,801}, queues
        /// {800,801,802}, qremove {801}, qadd {802} gives {800,802}; 2 is not 3, so the property
        /// becomes "800,802".
        /// </summary>
        public void ChangeWorkingSet(Extension agentdn, IEnumerable<string> qadd, IEnumerable<string> qremove)
        {
            try
            {
                IEnumerable<string> source = GetWorkingSet(agentdn).Except(qremove).Union(qadd).Intersect(AllAgentQueues(agentdn));
                // Both an empty set and the full set delete the property, since an absent property
                // reads as all queues; the empty case is then marked only by the LOGGED_OUT status
                // set below.
                if (!source.Any(x => true) || source.Count() == agentdn.GetQueues().Length)
                    agentdn.DeleteProperty("LOGGED_IN_QUEUES");
                else
                    agentdn.SetProperty("LOGGED_IN_QUEUES", string.Join(",", source));
                if (source.Any(x => true))
                    return;
                agentdn.QueueStatus = QueueStatusType.LOGGED_OUT;
            }
            catch (Exception ex)
            {
                _log.LogError("ChangeWorkingSet " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Sets the status of each queue membership directly: queues in qadd get
        /// force_login_status, and queues in qremove that are not also in qadd get LOGGED_OUT.
        /// Queue numbers the agent is not a member of are skipped, and errors are only logged.
        /// </summary>
        public void SetWorkingQueues(Extension agentdn, IEnumerable<string> qadd, IEnumerable<string> qremove, QueueStatusType? force_login_status, string action = "")
        {
            try
            {
                // force_login_status.Value throws if it is null and a membership is found; that
                // exception is caught and logged below.
                foreach (string item in qadd)
                {
                    QueueAgent queueAgent = Array.Find(agentdn.QueueMembership, element => element.Queue.Number == item);
                    if (queueAgent != null)
                        queueAgent.QueueStatus = force_login_status.Value;
                }
                // The queues to remove are logged out, all but those that are also added.
                foreach (string item in qremove.Except(qadd))
                {
                    QueueAgent queueAgent = Array.Find(agentdn.QueueMembership, element => element.Queue.Number == item);
                    if (queueAgent != null)
                        queueAgent.QueueStatus = QueueStatusType.LOGGED_OUT;
                }
                // One save persists all the membership changes made in both loops.
                agentdn.Save();
            }
            catch (Exception ex)
            {
                _log.LogError("SetWorkingQueues " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// queue is a comma-separated list split on "," alone, so "800,801" gives "800" and "801",
        /// while spaces stay part of the numbers. Returns true after a known action is applied, and
        /// false for an unknown extension, an extension with no queues, an unknown action or an
        /// exception.
        /// </summary>
        public bool SetQueueStatus(string action, string agentDN, string queue)
        {
            try
            {
                string[] strArray = new string[3] { action, agentDN, queue };
                string[] values = queue.Split(",");
                using (Extension dn = PhoneSystem.Root.GetDNByNumber(agentDN) as Extension)
                {
                    if (dn == null)
                    {
                        _log.LogDebug(agentDN + " is not a valid extension");
                        return false;
                    }
                    if (!AllAgentQueues(dn).Any())
                    {
                        _log.LogDebug("Extension " + dn.Number + " is not an agent of the queues");
                        return false;
                    }
                    switch (action)
                    {
                        case "login_all":
                            SetWorkingQueues(dn, AllAgentQueues(dn), new string[0], QueueStatusType.LOGGED_IN, action);
                            break;
                        case "logout_all":
                            SetWorkingQueues(dn, new string[0], AllAgentQueues(dn), QueueStatusType.LOGGED_OUT, action);
                            break;
                        // All of the agent's queues are passed for removal, but SetWorkingQueues
                        // skips those also in qadd, so the listed queues end up logged in and
                        // every other queue logged out.
                        case "login_only_to":
                            SetWorkingQueues(dn, values, AllAgentQueues(dn), QueueStatusType.LOGGED_IN, action);
                            break;
                        case "logout_only_from":
                            SetWorkingQueues(dn, new string[0], values, QueueStatusType.LOGGED_OUT, action);
                            break;
                        case "login_current":
                            // Logs into the listed queues only and leaves the others as they are.
                            SetWorkingQueues(dn, values, new string[0], QueueStatusType.LOGGED_IN, action);
                            break;
                        case "logout_current":
                            SetWorkingQueues(dn, new string[0], values, QueueStatusType.LOGGED_OUT, action);
                            break;
                        default:
                            _log.LogDebug("Unknown action '" + action + "'");
                            return false;
                    }
                    // The working set shown here is read from LOGGED_IN_QUEUES, which this path
                    // does not change.
                    _log.LogDebug(string.Format("Agent {0} {1}:\nWorking set:{2}[forced set {3}]\nInactive Queues:{4}", agentDN, dn.QueueStatus, string.Join(",", this.GetWorkingSet(dn)), ("'" + (dn.GetPropertyValue("LOGGED_IN_QUEUES") ?? "None") + "'"), string.Join(",", AllAgentQueues(dn).Except(this.GetWorkingSet(dn)))));
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("SetWorkingQueues " + ex.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns true after the agent is added; false if it is already an agent of the queue or
        /// if any step throws, for instance when no queue has that number and queueObject is null.
        /// skillGroup "null" (the text) leaves the new membership's skill group unset.
        /// </summary>
        public bool AddAgentToQueue(string queueNumber, string agentDN, string skillGroup)
        {
            bool result = false;
            try
            {
                PhoneSystem root = PhoneSystem.Root;
                Queue queueObject = root.GetQueues().FirstOrDefault(q => q.Number == queueNumber);
                Extension extensionObject = root.GetDNByNumber(agentDN) as Extension;
                DN[] members = queueObject.Members;
                // Members and agents are captured before the queue changes, so the loop below
                // works on the earlier members and their earlier skill groups.
                QueueAgent[] queueAgents = queueObject.QueueAgents;

                // The agent is matched by DN number to keep it from being added twice.
                if (queueAgents.Where(x => x.DN.Number == agentDN).Count() == 0)
                {
                    DN[] newMembers = new DN[members.Length + 1];
                    members.CopyTo(newMembers, 0);
                    newMembers[members.Length] = extensionObject;
                    queueObject.Members = newMembers;
                    queueObject.Save();
                    // The extension is fetched again after the queue is saved so that its
                    // QueueMembership includes the new queue.
                    extensionObject = root.GetDNByNumber(agentDN) as Extension;
                    if (skillGroup != "null")
                        extensionObject.QueueMembership.Where(x => x.Queue.Number == queueObject.Number).First().SkillGroup = skillGroup;
                    extensionObject.Save();

                    // Each earlier member's membership in this queue gets back the skill group
                    // recorded in the snapshot taken before the save.
                    foreach (DN dn in members)
                    {
                        extensionObject = root.GetDNByNumber(dn.Number) as Extension;
                        extensionObject.QueueMembership.Where(x => x.Queue.Number == queueObject.Number).First().SkillGroup = queueAgents.Where(x => x.DN.Number == extensionObject.Number).First().SkillGroup;
                        extensionObject.Save();
                    }
                    result = true;
                }
                else
                {
                    _log.LogWarning("Agent already exists in queue");
                }

            }
            catch (Exception ex)
            {
                _log.LogError("SetWorkingQueues " + ex.Message.ToString());
                result = false;
            }
            return result;
        }


        /// <summary>
        /// create and update read all seven keys, so a missing key throws KeyNotFoundException;
        /// update and delete use the first entry with the given PhoneNumber and throw if there is
        /// none. Any exception, including the ArgumentException for an unknown action, yields
        /// "Error False"; lookup and show return "false" without doing anything.
        /// </summary>
        public string PhoneBookEntry(string action, Dictionary<string, string> propertiesToCreate)
        {
            PhoneSystem root = PhoneSystem.Root;
            PhoneBookEntry entry;
            string result = "false";
            try
            {

                switch (action)
                {
                    case "create":
                        using (entry = root.GetTenant().CreatePhoneBookEntry())
                        {
                            entry.CompanyName = propertiesToCreate["CompanyName"];
                            entry.FirstName = propertiesToCreate["FirstName"];
                            entry.LastName = propertiesToCreate["LastName"];
                            entry.PhoneNumber = propertiesToCreate["PhoneNumber"];
                            entry.Tag = propertiesToCreate["Tag"];
                            entry.CrmContactData = propertiesToCreate["CrmContactData"];
                            entry.ContactImage = (propertiesToCreate["ContactImage"]);
                            entry.Save();
                            result = "true";
                        }
                        break;
                    case "update":
                        // The entry is found by PhoneNumber, so this path writes back the same
                        // number and cannot change it.
                        using (entry = root.GetAll<TCX.Configuration.PhoneBookEntry>().First(e => e.PhoneNumber == propertiesToCreate["PhoneNumber"]))
                        {
                            entry.CompanyName = propertiesToCreate["CompanyName"];
                            entry.FirstName = propertiesToCreate["FirstName"];
                            entry.LastName = propertiesToCreate["LastName"];
                            entry.PhoneNumber = propertiesToCreate["PhoneNumber"];
                            entry.Tag = propertiesToCreate["Tag"];
                            entry.CrmContactData = propertiesToCreate["CrmContactData"];
                            entry.ContactImage = (propertiesToCreate["ContactImage"]);
                            entry.Save();
                            result = "true";
                        }
                        break;
                    case "delete":
                        // Only the PhoneNumber key is read for a delete.
                        using (entry = root.GetAll<TCX.Configuration.PhoneBookEntry>().First(e => e.PhoneNumber == propertiesToCreate["PhoneNumber"]))
                        {
                            entry.Delete();
                            result = "Contact Removed True";
                        }
                        break;
                    case "lookup":
                        break;
                    case "show":
                        break;
                    default:
                        throw new ArgumentException("Invalid action name");
                }
            }
            catch (Exception ex)
            {
                _log.LogError("PhoneBookEntry " + ex.Message.ToString());
                result = "Error False";
            }
            return result;
        }


        /// <summary>
        /// The ID and status sit in fixed positions at the start of the text, which AnswerCall
        /// depends on when it parses "ID=" and "S=".
        /// </summary>
        internal static string FormatConnection(ActiveConnection ac)
        {
            return string.Format("ID={0}:CCID={1}:S={2}:DN={3}:EP={4}", ac.ID, ac.CallConnectionID, ac.Status, ac.DN.Number, ac.DN.GetRegistrarContactsEx());
        }
        internal static IEnumerable<string> GetAgentQueues(Extension agentdn) => agentdn.GetQueues().Select(x => x.Number);
        /// <summary>
        /// Same parsing as GetWorkingSet, but exceptions are not caught here.
        /// </summary>
        internal static IEnumerable<string> GetLoggedInQueues(Extension agentdn)
        {
            return agentdn.GetPropertyValue("LOGGED_IN_QUEUES")?.Split(new char[2] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries) ?? ApiMethods2.GetAgentQueues(agentdn);
        }

        /// <summary>
        /// The new set is the logged-in queues minus qremove, plus qadd, kept only where the agent
        /// is still a member; an empty or full set deletes the property, and an empty one also sets
        /// LOGGED_OUT. The extension is not saved here.
        /// </summary>
        internal static void UpdateWorkingSet(Extension agentdn, IEnumerable<string> qadd, IEnumerable<string> qremove)
        {
            IEnumerable<string> source = ApiMethods2.GetLoggedInQueues(agentdn).Except(qremove).Union(qadd).Intersect(ApiMethods2.GetAgentQueues(agentdn));
            if (!source.Any(x => true) || source.Count() == agentdn.GetQueues().Length)
                agentdn.DeleteProperty("LOGGED_IN_QUEUES");
            else
                agentdn.SetProperty("LOGGED_IN_QUEUES", string.Join(",", source));
            if (source.Any(x => true))
                return;
            agentdn.QueueStatus = QueueStatusType.LOGGED_OUT;
        }

        /// <summary>
        /// force_login_status, when given, overrides any status that UpdateWorkingSet set; the
        /// final save persists both the property and the status.
        /// </summary>
        internal static void ApplyWorkingSet(
          Extension agentdn,
          IEnumerable<string> qadd,
          IEnumerable<string> qremove,
          QueueStatusType? force_login_status)
        {
            ApiMethods2.UpdateWorkingSet(agentdn, qadd, qremove);
            if (force_login_status.HasValue)
                agentdn.QueueStatus = force_login_status.Value;
            agentdn.Save();
        }
    }
}
