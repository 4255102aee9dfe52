/*
 * Exposes phone-system operations on extensions, other DNs, groups, IVRs and active calls. Each
 * public method reads or changes live objects through _tcxUtilities.ps. Where a method returns
 * data, it turns those objects into RelayServices.Data.TcxClones copies through _tcxObjectCloner,
 * down to the requested clone depth. Changes are made on the live object and persisted with Save.
 * Most methods catch and log exceptions and then return null, false, 0 or an empty list instead of
 * throwing. Template creation reuses AddMemberToQueue and AddExtensionToGroup, while
 * GetConnectedCallId and GetAllActiveConnectionsEverywhere build on GetAllActiveConnections, which
 * keeps one connection per call ID.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TCX.Configuration;

namespace RelayServicesHost
{
    public partial class ApiMethods : IApiMethods
    {
        /// <summary>
        /// Applies only the keys present in propertiesToUpdate to the extension with that number
        /// and saves once at the end. Key spellings differ in case and must match exactly as
        /// written here, e.g. "AuthID" but "enablevm", "emailopt" and "srvcAccessPwd". If the
        /// number is unknown or is not an extension, the cast gives null, so nothing is saved and
        /// the method returns false.
        /// </summary>
        public bool UpdateExtStringProperties(string extNumber, Dictionary<string, string> propertiesToUpdate)
        {
            var result = false;

            try
            {
                _log.LogInformation("UpdateExtStringProperties extNumber={extNumber},propertiesToUpdate={propertiesToUpdate.ToString()}", extNumber, propertiesToUpdate.ToString());
                var ext = _tcxUtilities.ps.GetDNByNumber(extNumber) as Extension;
                if (ext != null)
                {
                    if (propertiesToUpdate.ContainsKey("AuthID")) ext.AuthID = propertiesToUpdate["AuthID"];
                    if (propertiesToUpdate.ContainsKey("AuthPassword")) ext.AuthPassword = propertiesToUpdate["AuthPassword"];
                    if (propertiesToUpdate.ContainsKey("EmailAddress")) ext.EmailAddress = propertiesToUpdate["EmailAddress"];
                    if (propertiesToUpdate.ContainsKey("FirstName")) ext.FirstName = propertiesToUpdate["FirstName"];
                    if (propertiesToUpdate.ContainsKey("LastName")) ext.LastName = propertiesToUpdate["LastName"];
                    if (propertiesToUpdate.ContainsKey("OutboundCallerID")) ext.OutboundCallerID = propertiesToUpdate["OutboundCallerID"];
                    if (propertiesToUpdate.ContainsKey("SIPID")) ext.SIPID = propertiesToUpdate["SIPID"];
                    if (propertiesToUpdate.ContainsKey("VMPIN")) ext.VMPIN = propertiesToUpdate["VMPIN"];
                    // Convert.ToBoolean accepts "true" or "false" in any case. Any other text,
                    // such as "1", throws FormatException. The catch then logs it and returns
                    // false before Save runs, so none of this call's changes are persisted.
                    if (propertiesToUpdate.ContainsKey("Enabled")) ext.Enabled = Convert.ToBoolean(propertiesToUpdate["Enabled"]);
                    if (propertiesToUpdate.ContainsKey("enablevm")) ext.VMEnabled = Convert.ToBoolean(propertiesToUpdate["enablevm"]);
                    if (propertiesToUpdate.ContainsKey("emailopt"))
                    {
                        // Enum.Parse matches member names case-sensitively and also accepts a
                        // numeric string. An unknown name throws ArgumentException and ends the
                        // update unsaved, like a bad boolean.
                        var emailOption = (VMEmailOptionsType)Enum.Parse(typeof(VMEmailOptionsType), Convert.ToString(propertiesToUpdate["emailopt"]));
                        ext.VMEmailOptions = emailOption;
                    }

                    // SERVICES_ACCESS_PASSWORD is written only when the extension already has a
                    // property of that name. If the extension lacks it, a supplied srvcAccessPwd
                    // has no effect.
                    foreach (var prop in ext.GetProperties())
                    {
                        if (propertiesToUpdate.ContainsKey("srvcAccessPwd"))
                        {
                            if (prop.Name == "SERVICES_ACCESS_PASSWORD")
                                ext.SetProperty("SERVICES_ACCESS_PASSWORD", propertiesToUpdate["srvcAccessPwd"]);
                        }
                    }
                    // The single Save persists every assignment above together. Only after it
                    // succeeds does the method report true.
                    ext.Save();

                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Only the keys are logged, joined by commas, for example "FirstName,VMPIN", so
                // the values passed in do not reach the error log.
                _log.LogError(ex, $"UpdateExtStringProperties extNumber={extNumber},propertiesToUpdate={string.Join(",", propertiesToUpdate.Keys)}");
            }

            return result;
        }

        /// <summary>
        /// Creates an extension, optionally copying settings, properties, forwarding profile,
        /// queues and groups from a template extension. It returns a depth-3 clone of the result,
        /// or null on any failure.
        /// </summary>
        public RelayServices.Data.TcxClones.Extension CreateExtensionByTemplateExtension(string extension, string templateExtNumber, Dictionary<string, string> propertiesToCreate)
        {
            Extension ext = null;
            RelayServices.Data.TcxClones.Extension result = null;
            try
            {
                // A blank or whitespace number lets the tenant choose the next number; otherwise
                // the requested number is used.
                if (string.IsNullOrWhiteSpace(extension))
                    ext = _tcxUtilities.ps.GetTenant().CreateExtension();
                else
                    ext = _tcxUtilities.ps.GetTenant().CreateExtension(extension);

                // These five keys are required. A missing one throws KeyNotFoundException, which
                // the catch turns into a null result.
                ext.EmailAddress = propertiesToCreate["EmailAddress"];
                ext.FirstName = propertiesToCreate["FirstName"];
                ext.LastName = propertiesToCreate["LastName"];
                ext.OutboundCallerID = propertiesToCreate["OutboundCallerID"];
                ext.SetProperty("MOBILENUMBER", propertiesToCreate["MobileNumber"]);
                ext.EmailAddress = propertiesToCreate["EmailAddress"];


                if (!string.IsNullOrEmpty(templateExtNumber))
                {

                    // If templateExtNumber is not an extension, tcxobj is null and the next line
                    // throws. At that point nothing of this call has been saved yet.
                    var tcxobj = _tcxUtilities.ps.GetDNByNumber(templateExtNumber) as Extension;

                    ext.OverrideExpiresAt = tcxobj.OverrideExpiresAt;
                    ext.CurrentProfileOverride = tcxobj.CurrentProfileOverride;
                    ext.GroupMembers = tcxobj.GroupMembers;
                    ext.DeliverAudio = tcxobj.DeliverAudio;
                    ext.SupportReinvite = tcxobj.SupportReinvite;
                    ext.SupportReplaces = tcxobj.SupportReplaces;
                    ext.RecordCalls = tcxobj.RecordCalls;
                    ext.EnableSRTP = tcxobj.EnableSRTP;
                    // AuthID is a fresh 7-character token from GenerateToken rather than the
                    // template's, while AuthPassword is copied as is.
                    ext.AuthID = GenerateToken(7);
                    ext.AuthPassword = tcxobj.AuthPassword;
                    ext.Internal = tcxobj.Internal;

                    foreach (var prop in tcxobj.GetProperties())
                    {
                        // Every template property is copied except these five. MOBILENUMBER
                        // therefore keeps the value set from propertiesToCreate above.
                        if (prop.Name != "MOBILENUMBER" && prop.Name != "PROVFILE" && prop.Name != "QUICKMEETING_OPENLINK" && prop.Name != "QUICKMEETING_KEY" && prop.Name != "DESKPHONE_PASSWORD")
                        {
                            ext.SetProperty(prop.Name, prop.Value);
                        }
                        // Properties that must differ per extension get the new number with "00"
                        // appended. For example, extension 105 gets "10500". The services access
                        // password gets random digits instead.
                        if (prop.Name == "WM_FRIENDLYNAME") ext.SetProperty("WM_FRIENDLYNAME", ext.Number + "00");
                        if (prop.Name == "C2CID") ext.SetProperty("C2CID", ext.Number + "00");
                        if (prop.Name == "SERVICES_ACCESS_PASSWORD") ext.SetProperty("SERVICES_ACCESS_PASSWORD", CreateVMPIN(8));
                    }
                    // The first Save persists the copied settings and properties. The profile
                    // override and its expiry are then set again, and the current profile is taken
                    // from the new extension's own FwdProfiles after that save.
                    ext.Save();
                    ext.CurrentProfileOverride = tcxobj.CurrentProfileOverride;
                    ext.OverrideExpiresAt = tcxobj.OverrideExpiresAt;
                    // First picks the new extension's profile with the same name as the template's
                    // current profile. If none matches, it throws InvalidOperationException; the
                    // method then returns null even though the extension was already saved above.
                    var profile = ext.FwdProfiles.First(x => x.Name == (tcxobj.CurrentProfile.Name));
                    ext.CurrentProfile = profile;

                    ext.Save();
                    // Queue and group membership use the new extension's number, which the tenant
                    // assigned when none was requested. Each call does its own lookup and save.
                    foreach (var queue in tcxobj.GetQueues())
                    {
                        AddMemberToQueue(queue.Number, ext.Number);
                    }

                    var groupNames = new List<string>();
                    // Each template group is added through AddExtensionToGroup. That method merges
                    // the new group with memberships the extension already has, including those
                    // copied from the template earlier, and Distinct drops repeats.
                    foreach (var member in tcxobj.GroupMembers)
                    {
                        AddExtensionToGroup(ext.Number, member.Group.Name, "");
                    }

                }
                // The result is cloned from a fresh lookup by number, not from the local object.
                var extToClone = _tcxUtilities.ps.GetDNByNumber(ext.Number) as Extension;
                result = _tcxObjectCloner.CloneExtension(extToClone, 3);

            }
            catch (Exception ex)
            {
                _log.LogError("CreateExtensionByTemplateExtension: extension={extension},templateExtNumber={templateExtNumber} Error: {Message}", extension, templateExtNumber, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns null on failure, so a caller can tell an error apart from an empty park list.
        /// </summary>
        public List<RelayServices.Data.TcxClones.ParkExtension> GetParkExtensions(int cloneDepth)
        {
            try
            {
                var tcxO = _tcxUtilities.ps.GetParkExtensions();
                return _tcxObjectCloner.CloneParkExtensionArray(tcxO, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "GetParkExtensions");
                return null;
            }
        }

        /// <summary>
        /// Works for any DN type, since the looked-up object is passed to CloneDN without a cast.
        /// Returns null on failure.
        /// </summary>
        public RelayServices.Data.TcxClones.DN GetDNByNumber(string number, int cloneDepth)
        {
            try
            {
                _log.LogDebug("number={number},cloneDepth={cloneDepth}", number, cloneDepth);
                var dn = _tcxUtilities.ps.GetDNByNumber(number);

                return _tcxObjectCloner.CloneDN(dn, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "number={number}", number);
                return null;
            }
        }

        /// <summary>
        /// There are three outcomes: the property's value, an empty string when the extension has
        /// no such property, or null when the lookup fails. For example, a number that is not an
        /// extension gives a null cast and then a NullReferenceException, which is caught.
        /// </summary>
        public string GetExtensionPropertyValue(string extNumber, string prop)
        {
            try
            {
                var ext = _tcxUtilities.ps.GetDNByNumber(extNumber) as Extension;
                var property = ext.GetPropertyByName(prop);
                if (property != null) return property.Value;
                else
                    return string.Empty;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "GetExtensionPropertyValue extNumber={extNumber},prop={prop}", extNumber, prop);
                return null;
            }
        }

        public RelayServices.Data.TcxClones.DNProperty GetDNProperty(string dnNumber, string prop)
        {
            RelayServices.Data.TcxClones.DNProperty result = null;
            try
            {
                // Unlike GetExtensionPropertyValue, this accepts any DN type and returns the whole
                // property clone rather than just its value.
                var property = _tcxUtilities.ps.GetDNByNumber(dnNumber).GetPropertyByName(prop);
                result = _tcxObjectCloner.CloneDNProperty(property);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "GetDNProperty dnNumber={dnNumber},prop={prop}", dnNumber, prop);
            }

            return result;
        }

        public RelayServices.Data.TcxClones.Group GetExtensionGroupByName(string groupName, int cloneDepth)
        {
            var result = new RelayServices.Data.TcxClones.Group();
            try
            {
                var groups = _tcxUtilities.ps.GetExtensionGroups();
                // The name is compared case-insensitively through ToUpper, so "sales" finds
                // "Sales". If two groups differ only in case, SingleOrDefault throws and the
                // method returns null.
                var group = groups.SingleOrDefault(g => g.Name.ToUpper() == groupName.ToUpper());
                result = _tcxObjectCloner.CloneGroup(group, cloneDepth);
                return result;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $" GetExtensionGroupByName groupName={groupName}");
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the extension's whole group membership as its current group names plus
        /// groupName, saves it, and returns the named group re-read at depth 3. An unknown or
        /// non-extension number throws inside the try and yields null.
        /// </summary>
        public RelayServices.Data.TcxClones.Group AddExtensionToGroup(string extension, string groupName, string role)
        {
            var result = new RelayServices.Data.TcxClones.Group();
            try
            {
                var ext = _tcxUtilities.ps.GetDNByNumber(extension) as Extension;
                var groupNames = new List<string>();
                foreach (var member in ext.GroupMembers)
                {
                    groupNames.Add(member.Group.Name);
                }
                groupNames.Add(groupName);
                var ss = string.Join(",", groupNames.ToArray());
                // Duplicates are removed, so adding a group the extension already belongs to
                // changes nothing in the name list. For example, current "Sales" plus "Sales"
                // gives ["Sales", "Sales"], which becomes ["Sales"]. Every listed group gets a
                // newly created member object for the extension, and this array replaces the old
                // one.
                ext.GroupMembers = ss.Split(',').Union(new string[0]).Distinct().Select(x => _tcxUtilities.ps.GetGroupByName(x).CreateGroupMember(ext)).ToArray();
                ext.Save();
                result = GetExtensionGroupByName(groupName, 3);
                return result;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"AddExtensionToGroup groupName={groupName}");
                return null;
            }
        }

        /// <summary>
        /// The clone's ID is set from the live extension after cloning. A number that is not an
        /// extension returns null, as does any failure.
        /// </summary>
        public RelayServices.Data.TcxClones.Extension GetExtensionByNumber(string number, int cloneDepth = 3)
        {
            RelayServices.Data.TcxClones.Extension result = null;
            try
            {
                _log.LogDebug("number={number}, cloneDepth={cloneDepth}", number, cloneDepth);
                Extension ext = _tcxUtilities.ps.GetDNByNumber(number) as Extension;
                if (ext != null)
                {
                    result = _tcxObjectCloner.CloneExtension(ext, cloneDepth);
                    result.ID = ext.ID;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("GetExtensionByNumber number={number} Error{error}", number, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// status is the exact name of one of the extension's forwarding profiles, e.g. "Away"
        /// selects the profile named "Away". The extension is found by scanning all extensions. If
        /// no profile has that name, First throws and the method returns false without saving.
        /// </summary>
        public bool UpdateExtPresencestatus(string extNumber, string status)
        {
            var result = false;
            try
            {
                var ext = _tcxUtilities.ps.GetExtensions().SingleOrDefault(en => en.Number == extNumber);
                if (ext != null)
                {
                    var profile = ext.FwdProfiles.First(x => x.Name == status);
                    ext.CurrentProfile = profile;
                    ext.Save();
                    result = true;
                }

            }
            catch (Exception ex)
            {
                _log.LogError("extNumber={extNumber},state={state} Error: {message}", extNumber, status, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Clones every extension at the given depth and returns null on failure.
        /// </summary>
        public List<RelayServices.Data.TcxClones.Extension> GetExtensions(int cloneDepth)
        {
            try
            {
                _log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);
                return _tcxObjectCloner.CloneExtensionArray(_tcxUtilities.ps.GetExtensions(), cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError("cloneDepth={cloneDepth} Error: {message}", cloneDepth, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns every IVR cloned at the given depth, or null on failure.
        /// </summary>
        public List<RelayServices.Data.TcxClones.IVR> GetIVRs(int cloneDepth)
        {
            try
            {
                IVR[] tcxO = _tcxUtilities.ps.GetIVRs();
                return _tcxObjectCloner.CloneIVRArray(tcxO, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError("cloneDepth={cloneDepth} Error: {message}", cloneDepth, ex.Message);
                return null;
            }
        }

        public void DeleteIVR(string ivrNumber)
        {
            try
            {
                // For an unknown number, FirstOrDefault gives null and Delete throws. The error is
                // only logged, so the caller gets no sign the delete failed.
                var ivr = _tcxUtilities.ps.GetIVRs().FirstOrDefault(ivr => ivr.Number == ivrNumber);
                ivr.Delete();
            }
            catch (Exception ex)
            {
                _log.LogError("DeleteIVR: ivrNumber={ivrNumber} Error: {message}", ivrNumber, ex.Message);
            }

        }

        /// <summary>
        /// Concatenates the raw connections of every ring group without removing repeats. It has no
        /// catch, so exceptions reach the caller.
        /// </summary>
        public IList GetActiveConnectionsByRingGroup()
        {
            var list = new List<ActiveConnection>();
            foreach (var rg in _tcxUtilities.ps.GetRingGroups())
            {
                list.AddRange(rg.GetActiveConnections());
            }
            return list;
        }

        public List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByRingGroup(int cloneDepth)
        {
            var result = new List<RelayServices.Data.TcxClones.ActiveConnection>();
            try
            {
                // The cast succeeds because the overload above always builds a
                // List<ActiveConnection>.
                var tcxO = GetActiveConnectionsByRingGroup() as List<ActiveConnection>;
                result = _tcxObjectCloner.CloneActiveConnectionArray(tcxO, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError("GetActiveConnectionsByRingGroup cloneDepth={cloneDepth} Error: {message}", cloneDepth, ex.Message);
            }
            // Unlike most methods here, failure returns an empty list rather than null.
            return result;
        }

        /// <summary>
        /// Reads the phone system's own connection list directly, without deduplication by call ID,
        /// at a default depth of 1.
        /// </summary>
        public List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnection(int cloneDepth = 1)
        {
            try
            {
                _log.LogDebug("cloneDepth={0}", cloneDepth);
                ActiveConnection[] tcxO = _tcxUtilities.ps.GetActiveConnections();
                return _tcxObjectCloner.CloneActiveConnectionArray(tcxO, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError("GetActiveConnection Error cloneDepth={cloneDepth} Error: {Message}", cloneDepth, ex.Message);
                return null;
            }
        }

        public int GetConnectedCallId(string ext, ConnectionStatus filterByStatus, int cloneDepth)
        {
            var result = 0;
            try
            {

                // A status of 0 means no status filter in GetAllActiveConnections. Because that
                // method keeps one leg per call, ext is matched only against that leg's DN,
                // external party and internal party. The CallID of the first match is returned,
                // and 0 means none matched or an error occurred.
                var connections = GetAllActiveConnections((int)filterByStatus);
                var list = _tcxObjectCloner.CloneActiveConnectionArray(connections, cloneDepth);
                var rc = new RelayServices.Data.TcxClones.ActiveConnection();

                list = list.Where(c => c.DN.Number == ext || c.ExternalParty == ext || c.InternalParty.Number == ext).ToList();
                if (list.Count != 0)
                {
                    rc = list.FirstOrDefault();
                    if (rc.CallID != 0)
                    {
                        result = rc.CallID;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("GetConnectedCallId ext={ext} Error: {Message}", ext, ex.Message);
            }
            return result;
        }

        public List<RelayServices.Data.TcxClones.ActiveConnection> GetAgentActiveConnection(int callerId, string agentExtension, ConnectionStatus filterByStatus, int cloneDepth)
        {
            var result = new List<RelayServices.Data.TcxClones.ActiveConnection>();
            try
            {
                // The agent's own legs are read from its DN: the list of all connections keeps
                // one leg a call, which need not be the agent's.
                var connections = _tcxUtilities.ps.GetDNByNumber(agentExtension)?.GetActiveConnections().Where(c => filterByStatus == 0 || c.Status == filterByStatus) ?? Enumerable.Empty<ActiveConnection>();
                var list = _tcxObjectCloner.CloneActiveConnectionArray(connections, cloneDepth);
                // callerId is compared with each connection's CallID. For example, 42 with agent
                // "101" keeps only legs of call 42 on DN 101.
                list = list.Where(c => c.CallID == callerId && c.DN.Number == agentExtension).ToList();
                return list;
            }
            catch (Exception ex)
            {
                _log.LogError("GetAgentActiveConnection callerId={callerId}, callerId={agentExtension} Error: {message}", callerId, agentExtension, ex.Message);
                return null;
            }
        }

        public List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByNumber(string dnNumber, ConnectionStatus filterByStatus, int cloneDepth = 1)
        {
            var result = new List<RelayServices.Data.TcxClones.ActiveConnection>();
            try
            {
                var dn = _tcxUtilities.ps.GetDNByNumber(dnNumber);
                if (dn != null)
                {
                    // Here the status is compared exactly, with no value meaning "all". An unknown
                    // DN or no matching connection returns the empty list created above.
                    var acs = dn.GetActiveConnections().Where(c => c.Status == filterByStatus);
                    if (acs.Count() != 0) result = _tcxObjectCloner.CloneActiveConnectionArray(acs, cloneDepth);
                }
                return result;
            }
            catch (Exception ex)
            {
                _log.LogError("GetActiveConnectionsByNumber dnNumber={dnNumber}, cloneDepth={cloneDepth} Error: {message}", dnNumber, cloneDepth, ex.Message);
                return null;
            }
        }

        public List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByIVR(string ivrNumber, string externalParty)
        {
            var result = new List<RelayServices.Data.TcxClones.ActiveConnection>();
            try
            {
                // Clones every active connection of the DN numbered ivrNumber at a fixed depth of
                // 3. Failure returns the empty list created above.
                var connections = _tcxUtilities.ps.GetDNByNumber(ivrNumber).GetActiveConnections();
                result = _tcxObjectCloner.CloneActiveConnectionArray(connections, 3);
                return result;
            }
            catch (Exception ex)
            {
                _log.LogError("GetActiveConnectionsByIVR ivrNumber={ivrNumber} Error: {message}", ivrNumber, ex.Message);
            }
            return result;
        }

        public List<RelayServices.Data.TcxClones.ActiveConnection> GetAllActiveConnectionsEverywhere(ConnectionStatus filterByStatus, int cloneDepth)
        {
            try
            {
                // The enum is passed as its integer value, so ConnectionStatus 0 returns
                // connections of every status.
                var tcxO = GetAllActiveConnections((int)filterByStatus);
                return _tcxObjectCloner.CloneActiveConnectionArray(tcxO, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError("GetAllActiveConnectionsEverywhere cloneDepth={cloneDepth} Error: {message}", cloneDepth, ex.Message);
                return null;
            }
        }

        public List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByExternalNumber(string externalNumber, int cloneDepth)
        {
            List<RelayServices.Data.TcxClones.ActiveConnection> result = null;
            try
            {
                // Only connected calls are kept, then filtered by an exact ExternalParty match. If
                // the inner call returned null, Where throws and this method also returns null.
                result = GetAllActiveConnectionsEverywhere(ConnectionStatus.Connected, cloneDepth);
                result = result.Where(ac => ac.ExternalParty == externalNumber).ToList();
                return result;
            }
            catch (Exception ex)
            {
                _log.LogError("GetActiveConnectionsByExternalNumber cloneDepth={cloneDepth} Error: {message}", cloneDepth, ex.Message);
                return null;
            }
        }

        /* Optimized GetActiveConnectionsEverywhere*/
        public List<ActiveConnection> GetAllActiveConnections(int filterByStatus)
        {
            // Visits every DN and keeps the first connection seen for each CallID. For example,
            // call 42 with legs on DNs 101 and 200 appears once, as whichever leg was enumerated
            // first. A GetDN failure is outside the try and reaches the caller.
            var dns = _tcxUtilities.ps.GetDN();
            var dict = new Dictionary<int, ActiveConnection>();
            try
            {
                foreach (var dn in dns)
                {
                    foreach (var call in dn.GetActiveConnections())
                    {
                        // A filterByStatus of 0 skips the status check, so all statuses are kept.
                        if (filterByStatus != 0)
                        {
                            if ((int)call.Status != filterByStatus)
                                continue;
                        }
                        //Exclude duplicates
                        if (!dict.ContainsKey(call.CallID))
                        {
                            dict[call.CallID] = call;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the connections collected before the failure are
                // still returned.
                _log.LogError(ex.Message);
            }
            return dict.Values.ToList();
        }

        /// <summary>
        /// Concatenates the connections of every queue without removing repeats, clones them at a
        /// fixed depth of 3, and returns null on failure.
        /// </summary>
        public List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByQueue()
        {
            var result = new List<ActiveConnection>();
            try
            {
                foreach (var queue in _tcxUtilities.ps.GetQueues())
                {
                    result.AddRange(queue.GetActiveConnections());
                }
                return _tcxObjectCloner.CloneActiveConnectionArray(result, 3);
            }
            catch (Exception ex)
            {
                _log.LogError("GetActiveConnectionsByQueue Error: {message}", ex.Message);
                return null;
            }
        }


    }
}
