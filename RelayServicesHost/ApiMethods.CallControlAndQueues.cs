/*
 * Exposes call control and queue operations of the phone system through the partial ApiMethods
 * class. Each public method wraps its work in a try/catch that logs the exception and returns a
 * default value (false, an empty string, an empty list or null) instead of throwing. The call
 * methods find an active connection by matching an extension against the connection's DN, its
 * external party or its internal party, and then answer, drop, transfer, barge in on, whisper to
 * or listen to that call. The queue methods read queues, clone them through _tcxObjectCloner into
 * RelayServices data types, and decide login state from three things: the extension's own queue
 * status, its current profile name and its status in each queue membership. LogIntoQueue and
 * LogOutOfQueue both start from GetQueuesLoggedInto, which calls IsExtensionLoggedIntoQueue once
 * per queue, and then write the LOGGED_IN_QUEUES property and membership statuses before saving
 * the extension.
 */
using System;
using System.Net.Http.Headers;
using System.Linq;
using TCX.PBXAPI;
using System.Collections.Generic;
using TCX.Configuration;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using RelayServices.Data.Models;
using RelayServices.Clone;

namespace RelayServicesHost
{
    public partial class ApiMethods : IApiMethods
    {
        #region Call Operations
        /// <summary>
        /// Answers one ringing call for the agent. It returns true only when a matching ringing
        /// connection was found and Answer did not throw. If nothing is ringing it returns false
        /// and logs nothing.
        /// </summary>
        public bool AnswerCall(string agentExtension)
        {
            var callAnswered = false;
            try
            {
                // The match accepts the agent on any of three sides, so a ringing call where the
                // agent is the external or internal party also qualifies. If several calls ring at
                // once, FirstOrDefault takes whichever the phone system lists first.
                var activeCallExt = _tcxUtilities.ps.GetActiveConnections().Where(c => (c.DN.Number == agentExtension || c.ExternalParty == agentExtension || c.InternalParty.Number == agentExtension) && c.Status == ConnectionStatus.Ringing).FirstOrDefault();
                if (activeCallExt != null)
                {
                    activeCallExt.Answer();
                    callAnswered = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("AnswerCall agentExtension={dn_from} Error: {message}", agentExtension, ex.Message);
            }
            return callAnswered;
        }

        /// <summary>
        /// Builds text such as "User Status: Available and IsInCall: True" from the current profile
        /// name and whether the extension has any active connection. Any exception is logged and an
        /// empty string is returned.
        /// </summary>
        public string GetCurrentUserStatus(string agentExtension)
        {
            string userStatus = string.Empty;
            try
            {
                var ext = _tcxUtilities.ps.GetDNByNumber(agentExtension) as Extension;
                var activeCall = ext.GetActiveConnections();
                if (ext != null)
                {
                    // bool.TrueString and bool.FalseString produce "True" and "False", so the
                    // in-call flag is any connection at all, whatever its status.
                    if (activeCall.Count() != 0)
                        userStatus = "User Status: " + ext.CurrentProfile.Name + " and IsInCall: " + bool.TrueString;
                    else
                        userStatus = "User Status: " + ext.CurrentProfile.Name + " and IsInCall: " + bool.FalseString;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("GetCurrentUserStatus agentExtension={dn_from} Error: {message}", agentExtension, ex.Message);
            }
            return userStatus;
        }

        /// <summary>
        /// True means the phone system accepted the call request without throwing. It does not mean
        /// the call was connected or answered.
        /// </summary>
        public bool MakeCall(string dn_from, string number_to)
        {
            var responseVal = false;
            try
            {
                _tcxUtilities.ps.MakeCall(dn_from, number_to);
                responseVal = true;
            }
            catch (Exception ex)
            {
                _log.LogError("MakeCall dn_from={dn_from},number_to={number_to} Error: {message}", dn_from, number_to, ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// Places the call from the extension's first registered device and then waits for the
        /// phone system to report an ActiveConnection on that device. The result is true only when
        /// that notification arrives before the 5000 timeout runs out.
        /// </summary>
        public bool MakeCall2(string dn_from, string number_to)
        {
            var responseVal = false;
            try
            {
                var ext = _tcxUtilities.ps.GetDNByNumber(dn_from) as Extension;

                if (ext != null)
                {
                    // The AutoResetEvent links the listener's handler to its wait: the handler
                    // sets the event and the wait delegate blocks on it with the timeout it is
                    // given.
                    using (var autoReset = new AutoResetEvent(false))
                    {
                        using (var subs = new PsTypeEventListener<ActiveConnection>())
                        {
                            // Only the first registrar contact is used. With no registered device,
                            // registrarRecord is null, no call is placed and the method returns false.
                            using (var registrarRecord = ext.GetRegistrarContactsEx().FirstOrDefault())
                            {
                                if (registrarRecord != null)
                                {
                                    // Notifications are filtered on the "devcontact" value, so
                                    // only a connection on this exact registrar contact releases
                                    // the wait. The handler is set up before MakeCall so that an
                                    // event raised right after dialing is not missed.
                                    subs.SetTypeHandler(null, v => autoReset.Set(), null, x => x["devcontact"].Equals(registrarRecord.Contact), x => autoReset.WaitOne(x));
                                    // This overload dials from the registrar contact object rather
                                    // than the extension number, which ties the call to that one
                                    // device.
                                    _tcxUtilities.ps.MakeCall(registrarRecord, number_to);
                                    try
                                    {
                                        // False here means no matching connection event came in
                                        // time. The call request has already been sent, so a call
                                        // may still exist even though false is returned.
                                        if (subs.Wait(5000))
                                        {
                                            responseVal = true;
                                        }
                                        else
                                        {
                                            responseVal = false;
                                        }
                                    }
                                    finally
                                    {
                                        // Resets the console colours whether the wait succeeded or
                                        // timed out.
                                        Console.ResetColor();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("MakeCall dn_from={dn_from},number_to={number_to} Error: {message}", dn_from, number_to, ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// Swaps in a temporary outbound caller ID for one call. The steps are: save the old value,
        /// set and save the new one, wait 2 s, dial, wait 15 s, then restore and save again. The
        /// calling thread is blocked for about 17 seconds each time.
        /// </summary>
        public bool MakeCallwithOutboundCallerID(string dn_from, string outboundCallerID, string number_to)
        {
            var responseVal = false;
            var saveOutboundCallerID = "";
            try
            {
                var ext = _tcxUtilities.ps.GetDNByNumber(dn_from) as Extension;
                if (ext != null)
                {
                    saveOutboundCallerID = ext.OutboundCallerID;
                    ext.OutboundCallerID = outboundCallerID;
                }
                ext.Save();
                // Gives the saved caller ID time to take effect in the phone system before the
                // call is placed.
                Thread.Sleep(2000);
                
                _tcxUtilities.ps.MakeCall(dn_from, number_to);
                // Keeps the temporary caller ID in place while the call is set up. Restoring it
                // too early could let the call go out with the old ID.
                Thread.Sleep(15000);

                ext.OutboundCallerID = saveOutboundCallerID;
                ext.Save();
                

                responseVal = true;
            }
            catch (Exception ex)
            {
                // This log call passes the whole exception rather than only its message, so the
                // stack trace is kept.
                _log.LogError(ex, $"MakeCallwithOutboundCallerID dn_from={dn_from},outboundCallerID={outboundCallerID},number_to={number_to}");
                // A failed call or save still puts the saved caller ID back.
                if (_tcxUtilities.ps.GetDNByNumber(dn_from) is Extension ext && ext.OutboundCallerID == outboundCallerID)
                {
                    ext.OutboundCallerID = saveOutboundCallerID;
                    ext.Save();
                }
            }
            return responseVal;
        }

        /// <summary>
        /// Starts a call through the MakeCall overload that takes a name, "PlayFile", and a
        /// key/value dictionary. The "extension" key holds the number to call and "filename" holds
        /// the wav file. True only means no exception was thrown.
        /// </summary>
        public bool MakeCallPlayFile(string phoneNumber, string wavFile)
        {
            var responseVal = false;
            try
            {
                var kvp = new Dictionary<string, string>();
                kvp.Add("extension", phoneNumber);
                kvp.Add("filename", wavFile);
                _tcxUtilities.ps.MakeCall("PlayFile", kvp);
                responseVal = true;
            }
            catch (Exception ex)
            {
                _log.LogError("MakeCallPlayFile PhoneNumber={phoneNumber},wavFile={wavFile} Error: {message}", phoneNumber, wavFile, ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// Drops the call with the given call id on the given extension. Any error from the phone
        /// system is logged and gives false.
        /// </summary>
        public bool DropCall(int callid, string ext)
        {
            var responseVal = false;
            try
            {
                _tcxUtilities.ps.DropCall(callid, ext);
                responseVal = true;
            }
            catch (Exception ex)
            {
                _log.LogError("DropCall callid={callid},ext={ext} Error: {message}", callid, ext, ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// Looks up a call id for the extension and drops that call. A call id of 0 means no call
        /// was found; nothing is dropped but true is still returned. True therefore means no
        /// exception, not that a call ended.
        /// </summary>
        public bool DropCall2(string ext, ConnectionStatus filterByStatus)
        {
            var responseVal = false;
            try
            {
                var callid = GetConnectedCallId(ext, filterByStatus, (int)ConnectionStatus.Connected);
                if (callid != 0)
                    _tcxUtilities.ps.DropCall(callid, ext);   
                
                responseVal = true;
            }
            catch (Exception ex)
            {
                _log.LogError("DropCall2 ext={ext} Error: {message}", ext, ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// Drops the given connection object directly, without any lookup.
        /// </summary>
        public bool DropCall3(ActiveConnection ac)
        {
            var responseVal = false;
            try
            {  
                _tcxUtilities.ps.DropCall(ac); 
                responseVal = true;
            }
            catch (Exception ex)
            {
                _log.LogError("DropCall ac={ac} Error: {message}", ac, ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// Same flow as DropCall2, but the status filter and the connection status are both fixed
        /// to Connected. When no connected call is found it still returns true.
        /// </summary>
        public bool DropCallWithExtension(string ext)
        {
            var responseVal = false;
            try
            {
                var filterByStatus = ConnectionStatus.Connected;
                var connectionStatus = (int)ConnectionStatus.Connected;
                var callid = GetConnectedCallId(ext, filterByStatus, connectionStatus);
                if (callid != 0)
                    _tcxUtilities.ps.DropCall(callid, ext);
                responseVal = true;
            }
            catch (Exception ex)
            {
                _log.LogError("DropCallWithExtension ext={ext} Error: {message}", ext, ex.Message);
            }
            return responseVal;
        }      
        #endregion

        #region Queue Operations

        /// <summary>
        /// Finds the first connection in the given status that involves ext on any side and
        /// transfers its call from ext to toNumber. When no connection has that status, it logs at
        /// critical level and returns false.
        /// </summary>
        public bool TransferCall(string ext, string toNumber, RelayServices.Data.TcxClones.ConnectionStatus filterByStatus)
        {
            var responseVal = false;
            int callid = 0;
            try
            {
                // The RelayServices clone enum is cast to int, so its numbers must line up with
                // the statuses GetAllActiveConnections filters on.
                var connections = GetAllActiveConnections((int)filterByStatus);
                if (connections.Count != 0)
                {
                    var connection = connections.Where(c => c.DN.Number == ext || c.ExternalParty == ext || c.InternalParty.Number == ext).FirstOrDefault();
                    // callid stores the connection's ID, not its CallID, and is only used in the
                    // log messages. The transfer itself uses connection.CallID.
                    callid = connection.ID;
                    _tcxUtilities.ps.TransferCall(connection.CallID, ext, toNumber);
                    responseVal = true;
                }
                else
                {
                    _log.LogCritical("TransferCall failed callid={callid}, from={to}, to={to}, filterByStatus: {filterByStatus}", callid, ext, toNumber, filterByStatus);
                }
            }
            catch (Exception ex)
            {
                _log.LogError("TransferCall callid={callid}, from={to}, to={to}, filterByStatus: {filterByStatus}, Error: {message}", callid, ext, toNumber, filterByStatus, ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// Same search as TransferCall, fixed to Connected connections, but the connection object
        /// itself is passed to the TransferCall overload instead of a call id and extension.
        /// </summary>
        public bool TransferCall2(string ext, string toNumber)
        {
            var responseVal = false;
            try
            {
                var connections = GetAllActiveConnections((int)ConnectionStatus.Connected);
                if (connections.Count != 0)
                {
                    var cf = connections.Where(c => c.DN.Number == ext || c.ExternalParty == ext || c.InternalParty.Number == ext).FirstOrDefault();
                    _tcxUtilities.ps.TransferCall(cf, toNumber);
                    responseVal = true;
                }
                else
                {
                    _log.LogCritical("TransferCall2 failed  from={ext}, to={toNumber}", ext, toNumber);
                }
            }
            catch (Exception ex)
            {
                _log.LogError("TransferCall2 ext={ext}, toNumber={toNumber}, Error: {message}", ext, toNumber, ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// Resolves the DN through PhoneSystem.Root rather than _tcxUtilities.ps and applies no
        /// status filter. The first active connection on that DN is transferred, whatever its
        /// state.
        /// </summary>
        public bool TransferCall3(string ext, string toNumber)
        {
            var responseVal = false;
            try
            {
                var activeCall = PhoneSystem.Root.GetDNByNumber(ext).GetActiveConnections();
                if (activeCall.Count() != 0)
                {
                    // Index 0 is the first connection the DN reports. The same connection supplies
                    // both the CallID and the party being transferred.
                    _tcxUtilities.ps.TransferCall(activeCall[0].CallID, activeCall[0], toNumber);
                    responseVal = true;
                }
                else
                {
                    _log.LogCritical("TransferCall3 failed  from={ext}, to={toNumber}", ext, toNumber);
                }
            }
            catch (Exception ex)
            {
                _log.LogError("TransferCall3 from={ext}, to={toNumber}, Error: {ex.Message}", ext, toNumber, ex.Message.ToString());
            }
            return responseVal;
        }

        /// <summary>
        /// Passes the arguments straight to the phone system's JoinCalls. Only the exception
        /// message is logged, with none of the arguments.
        /// </summary>
        public bool JoinCalls(string dn, string deviceContact, ActiveConnection partyOf, ActiveConnection toReplace)
        {
            var responseVal = false;
            try
            {
                _tcxUtilities.ps.JoinCalls(dn, deviceContact, partyOf, toReplace);
                responseVal = true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// BargeIn  
        /// </summary>
        /// <param name="bargeInWithExt">supervisor</param>
        /// <param name="activeCallExt">agent</param>
        /// <returns></returns>
        public bool BargeInCall(string bargeInWithExt, string activeCallExt)
        {
            // Barges the supervisor into the agent's first active connection. If the agent has no
            // active connection, indexing [0] throws, the error is logged and false is returned.
            var responseVal = false;
            try
            {
                var toDN = _tcxUtilities.ps.GetDNByNumber(activeCallExt);
                if (toDN != null)
                {
                    var connections = toDN.GetActiveConnections();
                    ActiveConnection ac = connections[0];
                    // This call goes through PhoneSystem.Root while the DN lookup uses
                    // _tcxUtilities.ps. Both must refer to the same phone system for the
                    // connection to be valid.
                    PhoneSystem.Root.BargeinCall(bargeInWithExt, ac, PBXConnection.BargeInMode.BargeIn);
                    responseVal = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("ext1={bargeInWithExt}, ext2={activeCallExt}, BargeInMode.BargeIn, Error: {message}", bargeInWithExt, activeCallExt, ex.Message);
            }
            return responseVal;
        }

        /// <summary>
        /// Whisper two using BargeIn
        /// </summary>
        /// <param name="ext">supervisor</param>
        /// <param name="whisperTo">agent</param>
        /// <returns></returns>
        public bool WhisperTo2(string ext, string whisperTo)
        {
            // Same flow as BargeInCall but in Whisper mode. An unknown agent number or an agent
            // with no active connection ends in the catch block and returns false.
            var responseVal = false;
            try
            {
                var toDN = _tcxUtilities.ps.GetDNByNumber(whisperTo);
                var connections = toDN.GetActiveConnections();
                ActiveConnection ac = connections[0];
                PhoneSystem.Root.BargeinCall(ext, ac, PBXConnection.BargeInMode.Whisper);
                responseVal = true;
            }
            catch (Exception ex)
            {
                _log.LogError("ext={ext}, whisperTo={whisperTo}, BargeInMode.Whisper, Error: {message}", ext, whisperTo, ex.Message);
            }
            return responseVal;
        }       

        /// <summary>
        /// Finds the connected call with the given CallID among all connections and lets ext listen
        /// to it. When no connected connection has that CallID, an error is logged and false is
        /// returned without throwing.
        /// </summary>
        public bool Listen2(int callid, string ext)
        {
            var responseVal = false;
            try
            {
                // The RelayServices Connected value is cast to int, so only connections in that
                // status are searched.
                var filterByStatus = (int)RelayServices.Data.TcxClones.ConnectionStatus.Connected;
                List<ActiveConnection> connections = GetAllActiveConnections(filterByStatus);
                // The lambda parameter reuses the name ac. This compiles because the local ac is
                // not declared until the result is assigned.
                ActiveConnection ac = connections.FirstOrDefault(ac => ac.CallID == callid);
                if (ac != null)
                {
                    _tcxUtilities.ps.BargeinCall(ext, ac, PBXConnection.BargeInMode.Listen);
                    responseVal = true;
                }
                else
                {
                    _log.LogError("Cannot listen to call id {callid}.  Unable to find active connection.", callid);
                }

            }
            catch (Exception ex)
            {
                _log.LogError("callid={callid}, ext={ext} Error: {message}", callid, ext, ex.Message);
            }

            return responseVal;
        }

        /// <summary>
        /// Clones every queue to cloneDepth. If reading or cloning throws, the empty list created
        /// here is returned.
        /// </summary>
        public List<RelayServices.Data.TcxClones.Queue> GetQueues(int cloneDepth)
        {
            List<RelayServices.Data.TcxClones.Queue> queues = new List<RelayServices.Data.TcxClones.Queue>();
            try
            {
                var tcxQueues = _tcxUtilities.ps.GetQueues();
                queues = _tcxObjectCloner.CloneQueueArray(tcxQueues, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError("GetQueues cloneDepth={cloneDepth} Error: {message}", cloneDepth, ex.Message);
            }
            return queues;
        }

        /// <summary>
        /// Same as GetQueues but clones through CloneQueueArray2, and on failure it logs under the
        /// GetQueues name.
        /// </summary>
        public List<RelayServices.Data.TcxClones.Queue> GetQueues2(int cloneDepth)
        {
            List<RelayServices.Data.TcxClones.Queue> queues = new List<RelayServices.Data.TcxClones.Queue>();
            try
            {
                var tcxQueues = _tcxUtilities.ps.GetQueues();
                queues = _tcxObjectCloner.CloneQueueArray2(tcxQueues, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError("GetQueues cloneDepth={cloneDepth} Error: {message}", cloneDepth, ex.Message);
            }
            return queues;
        }

        /// <summary>
        /// Clones the first queue whose number equals queueNumber. Null is returned only if an
        /// exception is thrown, and the exception message is passed to the log without a
        /// placeholder for it.
        /// </summary>
        public RelayServices.Data.TcxClones.Queue GetQueueExtension(string queueNumber, int cloneDepth)
        {
            RelayServices.Data.TcxClones.Queue queueExtension = null;
            try
            {
                var qs = _tcxUtilities.ps.GetQueues();
                var q = qs.Where(q => q.Number == queueNumber).FirstOrDefault();
                queueExtension = _tcxObjectCloner.CloneQueue(q, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError("GetQueueExtension qNumber={queueNumber}, cloneDepth={cloneDepth}", queueNumber, cloneDepth, ex.Message);
            }
            return queueExtension;
        }

        /// <summary>
        /// Returns clones of the agents whose status in the queue is logged in. The cloneDepth
        /// argument appears only in the log; cloning always uses depth 3. An unknown queue number
        /// leaves qs null, and the call returns null after logging.
        /// </summary>
        public List<RelayServices.Data.TcxClones.QueueAgent> GetAvailableAgentsByQueue(string queueNumber, int cloneDepth)
        {
            List<RelayServices.Data.TcxClones.QueueAgent> queueAgents = null;
            try
            {
                var qs = _tcxUtilities.ps.GetQueues().Where(e => e.Number == queueNumber).FirstOrDefault();
                var loggedInAgents = qs.QueueAgents.Where(e => e.QueueStatus == QueueStatusType.QALoggedInQueue).ToList();
                queueAgents = _tcxObjectCloner.CloneQueueAgentArray(loggedInAgents, 3);
            }
            catch (Exception ex)
            {
                _log.LogError("GetAvailableAgentsByQueue qNumber={queueNumber}, cloneDepth={cloneDepth}", queueNumber, cloneDepth, ex.Message);
            }
            return queueAgents;
        }

        /// <summary>
        /// Lists every queue the extension belongs to with number, name, skill group and status. An
        /// unknown extension ends in the catch block with an empty list. An exception partway
        /// through returns the entries already added.
        /// </summary>
        public List<queuedetails> GetQueuesByAgentDN(string extension)
        {

            List<queuedetails> queuedetailsList = new List<queuedetails>();
            try
            {
                var ext = PhoneSystem.Root.GetExtensions().Where(e => e.Number == extension).FirstOrDefault();
                foreach (var qMember in ext.QueueMembership)
                {
                    queuedetails qdetails = new queuedetails();
                    qdetails.queuestatus = "LoggedOut";
                    // "LoggedIn" needs all three conditions: the extension is logged into queues,
                    // its profile is named exactly "Available", and this membership is logged in.
                    // For example, a logged-in extension on a profile named "Away" shows
                    // "LoggedOut" for every queue.
                    if (ext.QueueStatus == QueueStatusType.QALoggedInQueue && ext.CurrentProfile.Name == "Available")
                    {
                        if (qMember.QueueStatus == QueueStatusType.QALoggedInQueue)
                        {
                            qdetails.queuestatus = "LoggedIn";
                        }
                    }
                    qdetails.queuenumber = qMember.Queue.Number;
                    qdetails.queuename = qMember.Queue.Name;
                    qdetails.skillgroup = qMember.SkillGroup;
                    queuedetailsList.Add(qdetails);
                }

            }
            catch (Exception ex)
            {
                _log.LogError("GetQueuesByAgentDN extension={extension} Error: {message}", extension, ex.Message);
            }
            return queuedetailsList;
        }

        /// <summary>
        /// Returns the agent's skill group in the queue. An empty string is returned when the
        /// extension or the queue is not found or the extension is not an agent of that queue.
        /// </summary>
        public string GetSkillGroupByQueueAgent(string queueNumber, string extNumber)
        {
            string skillGroup = string.Empty;
            try
            {
                var dn = _tcxUtilities.ps.GetDNByNumber(extNumber) as Extension;
                var qs = _tcxUtilities.ps.GetQueues().Where(e => e.Number == queueNumber).FirstOrDefault();
                var isAgentOfQueue = false;
                if (dn != null && qs != null)
                    isAgentOfQueue = qs.QueueAgents.Where(m => m.DN.Number == extNumber).Count() > 0;
                if (isAgentOfQueue)
                {
                    // Single throws if the extension is listed more than once among the queue's
                    // agents. That exception is caught and the empty string is returned.
                    skillGroup = qs.QueueAgents.Where(qdetails => qdetails.DN.Number == extNumber).Select(qdetails => qdetails.SkillGroup).Single();
                }
            }
            catch (Exception ex)
            {
                this._log.LogError("GetSkillGroupByQueueAgent: {0}", ex.Message);
            }

            return skillGroup;
        }

        /// <summary>
        /// Returns true only when the extension is an agent of the queue and passes the same
        /// three-part test as GetQueuesByAgentDN for that queue's membership. An unknown extension
        /// or queue gives false.
        /// </summary>
        public bool IsExtensionLoggedIntoQueue(string extNumber, string queueNumber)
        {
            var isAgentLoggedIn = false;
            try
            {
                var ext = _tcxUtilities.ps.GetDNByNumber(extNumber) as Extension;
                var qs = _tcxUtilities.ps.GetQueues().Where(e => e.Number == queueNumber).FirstOrDefault();

                var isAgentOfQueue = false;
                if (ext != null && qs != null)
                    isAgentOfQueue = qs.QueueAgents.Where(m => m.DN.Number == extNumber).Count() > 0;

                if (isAgentOfQueue)
                {
                    QueueStatusType qstatus = ext.QueueStatus;
                   
                    try
                    {
                        int forceQueueStatus = (ext.IsOverrideActiveNow ? ext.CurrentProfileOverride.ForceQueueStatus : ext.CurrentProfile.ForceQueueStatus);
                        if (forceQueueStatus != -1)
                            qstatus = (QueueStatusType)forceQueueStatus;
                    }
                    catch { }

                    // The profile name is compared case-sensitively with "Available", so any other
                    // profile makes every queue report false, even for memberships marked logged
                    // in.
                    if (ext.QueueStatus == QueueStatusType.QALoggedInQueue && ext.CurrentProfile.Name == "Available")
                    {
                        foreach (var qMember in ext.QueueMembership)
                        {
                            if (qMember.Queue.Number == queueNumber)
                            {
                                if (qMember.QueueStatus == QueueStatusType.QALoggedInQueue)
                                {
                                    isAgentLoggedIn = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._log.LogError("IsExtensionLoggedIntoQueue: {0}", ex.Message);
            }

            return isAgentLoggedIn;
        }

        /// <summary>
        /// Joins the numbers of the queues the extension is logged into with commas, in the order
        /// ext.GetQueues returns them; for example "3200,3201". Each queue checked triggers a fresh
        /// DN and queue lookup inside IsExtensionLoggedIntoQueue. None logged in, or an error,
        /// gives an empty string.
        /// </summary>
        public string GetQueuesLoggedInto(string extension)
        {
            var qsLoggedInto = string.Empty;
            var qsLoggedIntoList = new List<string>();
            try
            {
                var ext = PhoneSystem.Root.GetExtensions().Where(e => e.Number == extension).FirstOrDefault();
                var qs = ext.GetQueues().ToList<Queue>();
                foreach (var q in qs)
                {
                    if (IsExtensionLoggedIntoQueue(extension, q.Number))
                        qsLoggedIntoList.Add(q.Number);   
                }
                qsLoggedInto = string.Join(",", qsLoggedIntoList);
            }
            catch (Exception ex)
            {
                _log.LogError("GetQueuesLoggedInto extension={extension} Error: {message}", extension, ex.Message);
            }
            return qsLoggedInto;
        }

        public bool LogIntoQueue(string extension, string logIntoTheseQueues)
        {
            var isLoggedIn = false;
            try
            {
                // For example, if "3200" comes back and logIntoTheseQueues is "3201", the list
                // becomes 3200, 3201 and is stored as "3200,3201". Contains matches whole entries
                // exactly, so asking for 3200 twice does not duplicate it.
                var loggedIntoQs = GetQueuesLoggedInto(extension).Split(",".ToCharArray()).ToList(); // 3200,3201;
                if (!loggedIntoQs.Contains(logIntoTheseQueues))
                    loggedIntoQs.Add(logIntoTheseQueues);

                var ext = (_tcxUtilities.ps.GetDNByNumber(extension) as Extension);
                if (ext != null)
                {
                    //Log into queues starts
                    ext.SetProperty("LOGGED_IN_QUEUES", string.Join(",", loggedIntoQs), PropertyType.Text, "");
                    // The extension-level status must be logged in, because every login check in
                    // this class requires it along with the membership status.
                    ext.QueueStatus = QueueStatusType.QALoggedInQueue;
                    // Only a membership whose queue number equals the argument is switched to
                    // logged in. If the extension is not a member of that queue, the property and
                    // extension status are still saved but false is returned.
                    foreach (var qMember in ext.QueueMembership)
                    {
                        if (qMember.Queue.Number == logIntoTheseQueues)
                        {
                            qMember.QueueStatus = QueueStatusType.QALoggedInQueue;
                            isLoggedIn = true;
                        }
                    }
                    //Log into queues ends
                    ext.Save();
                }
            }
            catch (Exception ex)
            {
                _log.LogError("LogIntoQueue extension={extension},logIntoTheseQueues={logIntoTheseQueues} Error: {message}", extension, logIntoTheseQueues, ex.Message);
            }
            return isLoggedIn;
        }

        /// <summary>
        /// Marks the given queue membership as logged off and removes the queue from the
        /// LOGGED_IN_QUEUES property. The extension-level queue status is left unchanged, so its
        /// other queues stay logged in. It returns true both when something was logged out and when
        /// the queue was not logged in at all.
        /// </summary>
        public bool LogOutOfQueue(string extension, string logOutTheseQueues)
        {
            var isLoggedOut = false;
            try
            {
                var loggedIntoQs = GetQueuesLoggedInto(extension).Split(",".ToCharArray()).ToList(); // 3200,3201;
                // The logged-in list is empty while the current profile is not Available, so the
                // queue membership itself is asked too.
                bool containsQueue = loggedIntoQs.Contains(logOutTheseQueues) || ((_tcxUtilities.ps.GetDNByNumber(extension) as Extension)?.QueueMembership.Any(m => m.Queue.Number == logOutTheseQueues && m.QueueStatus == QueueStatusType.QALoggedInQueue) ?? false);
                if (containsQueue)
                {
                    var ext = _tcxUtilities.ps.GetDNByNumber(extension) as Extension;

                    // Remove deletes only the first exact match. For example, "3200,3201" with
                    // 3200 removed is stored as "3201".
                    loggedIntoQs.Remove(logOutTheseQueues);
                    //Log out of queues starts
                    ext.SetProperty("LOGGED_IN_QUEUES", string.Join(",", loggedIntoQs), PropertyType.Text, "");
                    foreach (var qMember in ext.QueueMembership)
                    {
                        if (qMember.Queue.Number == logOutTheseQueues)
                        {
                            qMember.QueueStatus = QueueStatusType.QALoggedOffQueue;
                        }
                    }
                    ext.Save();
                    //Log out of queues ends
                    isLoggedOut = true;
                }
                else
                {
                    // An extension that was not logged into this queue is already in the wanted
                    // state, so this still counts as success.
                    isLoggedOut = true;
                }

            }
            catch (Exception ex)
            {
                _log.LogError("LogOutOfQueue extension={extension},queue={logOutTheseQueues} Error: {message}", extension, logOutTheseQueues, ex.Message);
            }
            return isLoggedOut;
        }

        #endregion

    }
}
