/*
 * Exposes TCX.Configuration phone-system operations for call lookup, call-flow publishing,
 * automatic voicemail transfer and extension and ring group membership. Most methods look objects
 * up through _tcxUtilities.ps or PhoneSystem.Root. They then either copy the needed fields into
 * RelayServices.Data DTOs, or change the configuration object and call Save. Errors are mostly
 * caught and logged through _log, and each method signals failure its own way: false, null, an
 * empty or partial list, or an error string. GetMyGroups builds on GetGroupMembership and
 * GetGroupMembers, so changing how those two return results changes it too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TCX.Configuration;
using System.Xml;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Logging;
using RelayServices.Clone;
using RelayServices.Data.DTO;
using RelayServices.Utilities;

namespace RelayServicesHost
{
    public partial class ApiMethods : IApiMethods
    {
        /// <summary>
        /// Scans the active connections on the DN for internalExtension and chooses one to clone at
        /// depth 3. An exact ExternalParty match wins and stops the scan. Otherwise each connection
        /// whose ExternalParty is the literal "MakeCall" replaces the previous candidate, so the
        /// last one is kept. Example: parties ["MakeCall", "555", "MakeCall"] give the second
        /// connection for externalNumber "555" and the third for "777". If nothing matches, null is
        /// passed to the cloner.
        /// </summary>
        public RelayServices.Data.TcxClones.ActiveConnection GetMatchingCall(string internalExtension, string externalNumber)
        {
            TCX.Configuration.ActiveConnection matchingActiveConnection = null;
            TCX.Configuration.DN dn = _tcxUtilities.ps.GetDNByNumber(internalExtension);
            TCX.Configuration.ActiveConnection[] acs = dn.GetActiveConnections();
            foreach (TCX.Configuration.ActiveConnection ac in acs)
            {
                if (ac.ExternalParty == externalNumber)
                {
                    matchingActiveConnection = ac;
                    break;
                }
                else if (ac.ExternalParty == "MakeCall")
                {
                    matchingActiveConnection = ac;
                }
            }
            RelayServices.Data.TcxClones.ActiveConnection clone = _tcxObjectCloner.CloneActiveConnection(matchingActiveConnection, 3);
            return clone;
        }
        /// <summary>
        /// Collects the attached data of every connection sharing mainCallID into one flat
        /// dictionary. Keys are prefixed with the connection's CallConnectionID so equal keys on
        /// different legs stay apart: key "queue" on connection 12 becomes "12_queue". Returns null
        /// when the call ID is not active, or when any step throws, including Dictionary.Add on a
        /// repeated prefixed key.
        /// </summary>
        public ActiveConnectionMetadata GetConnectionAttachedDataByCallID(uint mainCallID)
        {
            ActiveConnectionMetadata metadataForCall = null;
            try
            {
                if (TCX.Configuration.PhoneSystem.Root.GetActiveConnectionsByCallID().ContainsKey(mainCallID))
                {
                    List<TCX.Configuration.ActiveConnection> metadataConnections = TCX.Configuration.PhoneSystem.Root.GetActiveConnectionsByCallID()[mainCallID];
                    var attachedData = new Dictionary<string, string>();
                    foreach (var connection in metadataConnections)
                    {
                        foreach (KeyValuePair<string, string> item in connection.AttachedData)
                        {
                            attachedData.Add($"{connection.CallConnectionID}_{item.Key}", item.Value);
                        }
                    }
                    // An active call whose connections carry no attached data still yields a
                    // non-null metadata object, holding an empty dictionary.
                    metadataForCall = new ActiveConnectionMetadata(attachedData);
                }
            }
            catch (Exception ex)
            {
                _log.LogError("mainCallID={mainCallID} Error: {message}", mainCallID, ex.Message);
            }
            return metadataForCall;
        }
        /// <summary>
        /// Finds a call by caller (ani) and dialled number (dnis). The call ID comes from the last
        /// active connection on the dnis DN whose ExternalParty equals ani, and
        /// GetConnectionAttachedDataByCallID does the rest. Null comes back when the DN is missing
        /// (the thrown exception is logged), when no connection matches, or when the by-ID lookup
        /// returns null.
        /// </summary>
        public ActiveConnectionMetadata GetConnectionAttachedData(string ani, string dnis)
        {
            try
            {
                DN dn = TCX.Configuration.PhoneSystem.Root.GetDNByNumber(dnis);
                if (null == dn)
                    throw new Exception($"Cannot get DN for {dnis}");

                ActiveConnection[] connections = dn.GetActiveConnections();
                // LastOrDefault means that, with several connections from the same caller, the one
                // listed last supplies the call ID.
                TCX.Configuration.ActiveConnection matchingConnection = connections.LastOrDefault(ac => ac.ExternalParty == ani);
                if (null != matchingConnection)
                {
                    uint mainCallID = Convert.ToUInt32(matchingConnection.CallID);
                    return GetConnectionAttachedDataByCallID(mainCallID);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Returns the folder name, not the full path, of the subfolder of destPathRoot that starts
        /// with vadFolderPrefix and has the largest number after its last underscore. Example:
        /// "app_3" and "app_12" with prefix "app" give 12, so "app_12". The result stays empty on
        /// failure, and each failure is logged. No matching folders makes Max throw on an empty
        /// list. A name without an underscore makes Substring throw, and a non-numeric suffix makes
        /// int.Parse throw.
        /// </summary>
        public string GetActiveFolderForVad(String destPathRoot, String vadFolderPrefix)
        {
            string vadLocalPath = string.Empty;
            try
            {
                //Get the folders in the Checkin Root with the prefix defined for Virtual App Directories
                List<string> vadFolders = Directory.GetDirectories(destPathRoot).Select(dirName => {
                    DirectoryInfo dirInfo = new DirectoryInfo(dirName);
                    return dirInfo.Name;
                }).Where(dirName => dirName.StartsWith(vadFolderPrefix)).ToList();
                //Get the virtual folder with the highest version
                int highestVad = vadFolders.Max(vadPath => int.Parse(vadPath.Substring(vadPath.LastIndexOf('_'), vadPath.Length - vadPath.LastIndexOf('_')).TrimStart("_".ToCharArray())));
                // The winning folder is found again by its suffix text, so if two folders end with
                // the same suffix the first one listed is returned.
                vadLocalPath = vadFolders.FirstOrDefault(f => f.EndsWith("_" + highestVad.ToString()));
                if (string.IsNullOrWhiteSpace(vadLocalPath))
                    _log.LogError("Unable to get active folder for VAD. Are you uploading to the correct relay location?{0}destPathRoot={1},vadFolderPrefix={2}", Environment.NewLine, destPathRoot, vadFolderPrefix);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            return vadLocalPath;
        }
        /// <summary>
        /// Returns the first route point whose Number equals callflowName, typed as object; null if
        /// none exists or the lookup throws.
        /// </summary>
        public object GetRoutePoints(string callflowName)
        {
            object routePoints = null;
            try
            {
                routePoints = _tcxUtilities.ps.GetRoutePoints().FirstOrDefault(q => q.Number == callflowName);
            }
            catch (Exception ex)
            {
                _log.LogError("CFDPublish ={message}", ex.Message);
            }
            return routePoints;
        }
        /// <summary>
        /// Publishes a call flow from its source file, &lt;UploadPath&gt;&lt;callflowName&gt;.cs.
        /// Any route point numbered callflowName is replaced with a new one built from that source,
        /// which is then saved. Returns true on success, or false after logging any exception.
        /// </summary>
        public bool CFDPublish(string callflowName)
        {
            bool status = true;
            string csPath = "";

            try
            {
                // The name is joined into a file path here and a folder path further down, so a
                // name with directory parts is refused before either is built.
                if (!IsPlainFileName(callflowName))
                    throw new ArgumentException($"Invalid callflow name {callflowName}", nameof(callflowName));

                var routePoint = _tcxUtilities.ps.GetRoutePoints().FirstOrDefault(q => q.Number == callflowName);

                StringBuilder sb = new StringBuilder();

                // UploadPath is joined by plain concatenation, so it must already end with a
                // directory separator: "/up/" and "Main" give "/up/Main.cs".
                csPath = _mySettings.UploadPath;

                // A missing or unreadable file throws from the StreamReader constructor or
                // ReadToEnd before any delete, so the existing route point stays and false is
                // returned.
                using (StreamReader sr = new StreamReader(csPath + callflowName + ".cs"))
                {
                    sb.Append(sr.ReadToEnd());

                    // The old route point goes only once the new source has been read.
                    if (routePoint != null)
                        routePoint.Delete();

                    _tcxUtilities.ps.GetTenant().CreateRoutePoint(callflowName, sb.ToString()).Save();
                }

                if (_mySettings.Platform == OSPlatform.Linux)
                {
                    // On Linux both the Callflows prompts folder and the per-flow subfolder get
                    // mode 777 through SetLinuxFolderPermissions. The subfolder is named by the
                    // lowercased call-flow name, so "Main" maps to .../Callflows/main.
                    SetLinuxFolderPermissions("/var/lib/3cxpbx/Instance1/Data/Ivr/Prompts/Callflows/", "777");
                    SetLinuxFolderPermissions("/var/lib/3cxpbx/Instance1/Data/Ivr/Prompts/Callflows/" + callflowName.ToLower(), "777");
                }
            }
            catch (Exception ex)
            {
                _log.LogError("CFDPublish ={message}", ex.Message);
                status = false;
            }
            return status;
        }
        /// <summary>
        /// True only when name has no directory component and is not "." or "..". Path.GetFileName
        /// keeps only the part after the last separator, so "a/b" gives "b", which differs from the
        /// input and fails.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return name == Path.GetFileName(name) && name != "." && name != "..";
        }
        /// <summary>
        /// Moves the connected call on extension to the "autovoicemail" target after writing a text
        /// file named after a chosen caller number. The file holds
        /// "&lt;voicemailExtension&gt;_&lt;id&gt;.wav" on one line and "PlayAudio" on the next. A
        /// status string is returned instead of an exception: a success or failure text after the
        /// transfer, a no-calls text, or "Error Failed" when any step throws.
        /// </summary>
        public string AutoVoiceMailTransfer(string extension, string id, string voicemailExtension)
        {
            string returnMessage;

            try
            {
                //Get active Connections for an extension
                var dn = _tcxUtilities.ps.GetDNByNumber(extension);
                // Only connections in the Connected state count, and with several the first one
                // enumerated is used below.
                var connections = dn.GetActiveConnections().Where(c => c.Status == ConnectionStatus.Connected);

                //Get working directory for External party call
                string workingPath = _tcxUtilities.ps.GetParameterByName("IVRPROMPTPATH").Value;
                string cCode = _tcxUtilities.ps.GetParameterByName("COUNTRYCODE").Value;
                //Check if connection > 0
                if (connections.Count() != 0)
                {
                    var aconn = connections.FirstOrDefault();
                    // xCallerId starts as the connection's own DN number and is then chosen by
                    // length. Over six characters, it becomes the first other party's number with
                    // COUNTRYCODE in front. Five or fewer tries ExternalParty, then DN.Number,
                    // then InternalParty.Number, taking the first that is not extension, 10000 or
                    // 10001. Exactly six keeps the DN number. Example: DN "101", extension "101",
                    // ExternalParty "5551234" gives "5551234".
                    string xCallerId = aconn.DN.Number;
                    if (xCallerId.Length > 6)
                    {
                        //no transfer to another IP extension
                        if (aconn.OtherCallParties[0].ExternalParty.ToString() != extension && aconn.OtherCallParties[0].ExternalParty.ToString() != "10000" && aconn.OtherCallParties[0].ExternalParty.ToString() != "10001")
                        {
                            xCallerId = aconn.OtherCallParties[0].ExternalParty.ToString();
                            xCallerId = cCode + xCallerId;
                        }
                    }
                    else if (xCallerId.Length <= 5)
                    {
                        if (aconn.ExternalParty.ToString() != extension && aconn.ExternalParty.ToString() != "10000" && aconn.ExternalParty.ToString() != "10001")
                            xCallerId = aconn.ExternalParty.ToString();
                        else if (aconn.DN.Number != extension && aconn.DN.Number != "10000" && aconn.DN.Number != "10001")
                            xCallerId = aconn.DN.Number;
                        else if (aconn.InternalParty.Number.ToString() != extension && aconn.InternalParty.Number.ToString() != "10000" && aconn.InternalParty.Number.ToString() != "10001")
                            xCallerId = aconn.InternalParty.Number.ToString();
                    }
                    // Windows builds the path with Path.Combine, and other platforms concatenate
                    // with forward slashes. Either way it ends in
                    // Callflows/autovoicemail/<xCallerId>.txt under IVRPROMPTPATH.
                    if(_mySettings.Platform == OSPlatform.Windows)
                        workingPath = System.IO.Path.Combine(workingPath, "Callflows", "autovoicemail\\" + xCallerId + ".txt");
                    else
                    {
                        workingPath = workingPath + "/Callflows/autovoicemail/" + xCallerId + ".txt";
                        // The path is wrapped in single quotes for the shell, and each embedded '
                        // becomes '\'' (close quote, escaped quote, reopen) so the path stays one
                        // argument. This chmod runs before the file is deleted and recreated.
                        _utils.BashCmd("sudo chmod 777 '" + workingPath.Replace("'", "'\\''") + "'");
                    }
                    //Check if file exists
                    if (File.Exists(workingPath))
                        File.Delete(workingPath);
                    else
                        _log.LogWarning("This File is " + workingPath + " not existed");
                    //Create file and write extension id for disconnecting recording
                    using (StreamWriter recorderFile = System.IO.File.CreateText(workingPath))
                    {
                        // WriteLine adds a final newline after "PlayAudio", so the file ends in a
                        // line break; ".wav".Trim() leaves the literal as it is.
                        recorderFile.WriteLine(voicemailExtension + "_" + id.ToString() + ".wav".Trim() + Environment.NewLine + "PlayAudio");
                    };
                    // transfer to Call flow with caller id number for recording
                    bool statusTransfer = TransferCall3(extension, "autovoicemail");
                    if (statusTransfer)
                        returnMessage = "Call transferred to 3CX Auto Voicemail";
                    else
                        returnMessage = "Call transferred failed to 3CX Auto Voicemail";
                }
                else
                    returnMessage = "No active calls found for extension " + extension;
            }
            catch (Exception ex)
            {
                _log.LogError("AutoVoiceMailTransfer ={message}", ex.Message);
                returnMessage = "Error Failed";
            }
            return returnMessage;
        }
        /// <summary>
        /// Adds extension to the extension group with exactly this name. The DN must be an
        /// Extension; other DN types cast to null and nothing changes. Members is copied to a list,
        /// appended to, written back as a new array and saved. So true means a change was stored,
        /// and false covers an unknown group or extension, an existing member, or a logged
        /// exception.
        /// </summary>
        public bool AddMemberToGroup(string groupName, string extension)
        {
            var status = false;

            try
            {
                Group group = _tcxUtilities.ps.GetExtensionGroups().FirstOrDefault(q => q.Name == groupName);
                Extension ext = _tcxUtilities.ps.GetDNByNumber(extension) as Extension;

                if (group != null && ext != null)
                {
                    List<DN> dnList = group.Members.ToList<DN>();

                    if (!dnList.Any(dn => dn.Number == extension))
                    {
                        dnList.Add(ext);
                        group.Members = dnList.ToArray();
                        group.Save();
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("AddMemberToGroup : groupName={groupName},extension={extension} Error: {message}", groupName, extension, ex.Message);
            }
            return status;
        }
        /// <summary>
        /// Works like AddMemberToGroup in reverse: RemoveAll drops every member whose number equals
        /// extension. True comes back only when at least one was present and the group was saved.
        /// The number must still resolve to an Extension, even though removal itself matches by
        /// number.
        /// </summary>
        public bool RemoveMemberFromGroup(string groupName, string extension)
        {
            var status = false;

            try
            {
                Group group = _tcxUtilities.ps.GetExtensionGroups().FirstOrDefault(q => q.Name == groupName);
                Extension ext = _tcxUtilities.ps.GetDNByNumber(extension) as Extension;

                if (group != null && ext != null)
                {
                    List<DN> dnList = group.Members.ToList<DN>();

                    if (dnList.Any(dn => dn.Number == extension))
                    {
                        dnList.RemoveAll(dn => dn.Number == extension);
                        group.Members = dnList.ToArray();
                        group.Save();
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("RemoveMemberFromGroup : groupName={groupName},extension={extension} Error: {message}", groupName, extension, ex.Message);
            }
            return status;
        }
        /// <summary>
        /// Builds light copies of every extension group, holding only the name and each member's DN
        /// number; cloneDepth appears only in the error log. If an exception occurs partway through
        /// the loop, the groups copied so far are returned.
        /// </summary>
        public List<RelayServices.Data.TcxClones.Group> GetExtensionGroups(int cloneDepth = 3)
        {
            var returnObj = new List<RelayServices.Data.TcxClones.Group>();
            try
            {
                TCX.Configuration.Group[] extensionGroups = _tcxUtilities.ps.GetExtensionGroups();
                foreach (var g in extensionGroups)
                {
                    var newGroup = new RelayServices.Data.TcxClones.Group();
                    newGroup.GroupMembers = new List<RelayServices.Data.TcxClones.GroupMember>();
                    foreach (var gm in g.GroupMembers)
                    {
                        var newMember = new RelayServices.Data.TcxClones.GroupMember();
                        newMember.DN = new RelayServices.Data.TcxClones.DN();
                        newMember.DN.Number = gm.DN.Number;
                        newGroup.GroupMembers.Add(newMember);
                    }

                    newGroup.Name = g.Name;

                    returnObj.Add(newGroup);
                }
            }
            catch (Exception ex)
            {
                _log.LogError("cloneDepth={cloneDepth} Error: {message}", cloneDepth, ex.Message);
            }

            return returnObj;
        }
        /// <summary>
        /// Group names compare case-insensitively through ToUpper, and each member's DN is cast to
        /// Extension and expanded through GetExtensionByNumber at depth 1. With no try block,
        /// exceptions reach the caller. A one-argument call binds to this overload rather than the
        /// one with an optional cloneDepth, because this one needs no default values.
        /// </summary>
        public List<RelayServices.Data.TcxClones.Extension> GetGroupMembersExtension(string groupName)
        {
            List<RelayServices.Data.TcxClones.Extension> retMembers = new List<RelayServices.Data.TcxClones.Extension>();
            Group group = _tcxUtilities.ps.GetExtensionGroups().FirstOrDefault(g => g.Name.ToUpper() == groupName.ToUpper());
            if (group != null)
            {
                foreach (var dn in group.GroupMembers)
                {
                    TCX.Configuration.Extension extension = dn.DN as TCX.Configuration.Extension;
                    retMembers.Add(this.GetExtensionByNumber(extension.Number, 1));
                }
            }
            return retMembers;
        }
        /// <summary>
        /// Clones all ring groups to the given depth through _tcxObjectCloner; on failure it
        /// returns null, not an empty list.
        /// </summary>
        public List<RelayServices.Data.TcxClones.RingGroup> GetRingGroups(int cloneDepth)
        {
            try
            {
                _log.LogDebug("Method Name : GetRingGroups, cloneDepth={cloneDepth}", cloneDepth);
                return _tcxObjectCloner.CloneRingGroupArray(_tcxUtilities.ps.GetRingGroups(), cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError("cloneDepth={cloneDepth} Error: {message}", cloneDepth, ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Does the same lookup as the one-argument overload, but with a chosen clone depth and a
        /// catch: after a logged exception, the members gathered so far are returned. Only calls
        /// that pass cloneDepth explicitly reach this overload.
        /// </summary>
        public List<RelayServices.Data.TcxClones.Extension> GetGroupMembersExtension(string groupName, int cloneDepth = 1)
        {
            List<RelayServices.Data.TcxClones.Extension> retMembers = new List<RelayServices.Data.TcxClones.Extension>();

            try
            {
                Group[] groups = _tcxUtilities.ps.GetExtensionGroups();

                Group group = groups.Where(g => g.Name.ToUpper() == groupName.ToUpper()).FirstOrDefault();

                if (group != null)
                {
                    foreach (var dn in group.GroupMembers)
                    {
                        TCX.Configuration.Extension extension = dn.DN as TCX.Configuration.Extension;
                        retMembers.Add(this.GetExtensionByNumber(extension.Number, cloneDepth));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("groupName={groupName},cloneDepth={cloneDepth} Error: {message}", groupName, cloneDepth, ex.Message);
            }
            return retMembers;
        }
        /// <summary>
        /// Works like AddMemberToGroup, except that the ring group is matched by its Number rather
        /// than its name.
        /// </summary>
        public bool AddMemberToRingGroup(string ringGroupNumber, string extension)
        {
            var status = false;

            try
            {
                RingGroup ringGroup = _tcxUtilities.ps.GetRingGroups().FirstOrDefault(q => q.Number == ringGroupNumber);
                Extension ext = _tcxUtilities.ps.GetDNByNumber(extension) as Extension;

                if (ringGroup != null && ext != null)
                {
                    List<DN> dnList = ringGroup.Members.ToList<DN>();

                    if (!dnList.Any(dn => dn.Number == extension))
                    {
                        dnList.Add(ext);
                        ringGroup.Members = dnList.ToArray();
                        ringGroup.Save();
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("AddMemberToRingGroup : ringGroupNumber={ringGroupNumber},extension={extension} Error: {message}", ringGroupNumber, extension, ex.Message);
            }
            return status;
        }
        /// <summary>
        /// Removes every member numbered extension from the ring group numbered ringGroupNumber.
        /// True comes back only when something was removed and saved.
        /// </summary>
        public bool RemoveMemberFromRingGroup(string ringGroupNumber, string extension)
        {
            var status = false;

            try
            {
                RingGroup ringGroup = _tcxUtilities.ps.GetRingGroups().FirstOrDefault(q => q.Number == ringGroupNumber);
                Extension ext = _tcxUtilities.ps.GetDNByNumber(extension) as Extension;

                if (ringGroup != null && ext != null)
                {
                    List<DN> dnList = ringGroup.Members.ToList<DN>();

                    if (dnList.Any(dn => dn.Number == extension))
                    {
                        dnList.RemoveAll(dn => dn.Number == extension);
                        ringGroup.Members = dnList.ToArray();
                        ringGroup.Save();
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("RemoveMemberFromRingGroup : ringGroupNumber={ringGroupNumber},extension={extension} Error: {message}", ringGroupNumber, extension, ex.Message);
            }
            return status;
        }
        /// <summary>
        /// Returns the DN numbers of the group named groupName, matched case-insensitively. An
        /// unknown name gives an empty list, while an exception gives null, so callers can tell the
        /// two apart.
        /// </summary>
        public List<string> GetGroupMembership(string groupName)
        {
            List<string> groupMembership = new List<string>();

            try
            {
                _log.LogDebug("groupName={0}", groupName);
                Group group = _tcxUtilities.ps.GetExtensionGroups().Where(n => n.Name.ToUpper() == groupName.ToUpper()).FirstOrDefault();

                if (group != null)
                {
                    groupMembership = group.GroupMembers.Select(d => d.DN.Number).ToList<string>();
                }
                return groupMembership;
            }
            catch (Exception ex)
            {
                _log.LogError("GetGroupMembership Error groupName={groupName} Error: {message}", groupName, ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns member details for the group matched case-insensitively by name. For an unknown
        /// name, FirstOrDefault returns null and the GroupMembers access throws, so the logged
        /// exception leaves an empty list. Members whose DN is not an Extension are skipped.
        /// </summary>
        public List<RelayServices.Data.TcxClones.GroupMemberExtension> GetGroupMembers(string groupName, int cloneDepth)
        {
            List<RelayServices.Data.TcxClones.GroupMemberExtension> groupMembers = new List<RelayServices.Data.TcxClones.GroupMemberExtension>();

            try
            {
                Group[] _ExtensionGroups = _tcxUtilities.ps.GetExtensionGroups();
                List<GroupMember> members = _ExtensionGroups.Where(n => n.Name.ToUpper() == groupName.ToUpper()).FirstOrDefault().GroupMembers.Select(d => d).ToList();

                foreach (GroupMember groupMember in members)
                {
                    RelayServices.Data.TcxClones.GroupMemberExtension newMember = new RelayServices.Data.TcxClones.GroupMemberExtension();
                    Extension extension = groupMember.DN as Extension;

                    if (extension != null)
                    {
                        newMember.DN = new RelayServices.Data.TcxClones.DN();

                        newMember.ExtensionFirstName = extension.FirstName;
                        newMember.ExtensionLastName = extension.LastName;
                        newMember.ExtensionEmailAddress = extension.EmailAddress;
                        newMember.DN.Number = extension.Number;
                        newMember.RoleTag = groupMember.RoleTag;

                        // A non-empty RoleTag is parsed as XML, and the name attribute of its
                        // first role element becomes RoleName while RoleTag keeps the raw text.
                        // Example: <role name="managers"/> gives RoleName "managers". Malformed
                        // XML or a missing role element throws and ends the loop, keeping the
                        // members already added.
                        if (groupMember.RoleTag != "")
                        {
                            XmlDocument xmlDocumentIn = new XmlDocument();
                            xmlDocumentIn.LoadXml(groupMember.RoleTag);
                            newMember.RoleName = xmlDocumentIn.GetElementsByTagName("role").Item(0).Attributes.GetNamedItem("name").Value;
                        }

                        groupMembers.Add(newMember);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("groupName={groupName} Error: {message}", groupName, ex.Message);
            }

            return groupMembers;
        }
        /// <summary>
        /// True as soon as any queue returned by the extension's GetQueues lists extNumber among
        /// its QueueManagers. There is no catch here, and extNumber must name an existing extension
        /// because GetQueues is called on the lookup result directly.
        /// </summary>
        public bool IsQueueManager(string extNumber)
        {
            bool status = false;
            Extension ext = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(e => e.Number == extNumber).FirstOrDefault();
            List<Queue> queues = ext.GetQueues().ToList();
            foreach (Queue q in queues)
            {
                status = q.QueueManagers.Any(m => m.DN.Number == extNumber);
                if (status)
                    return status;
            }
            return status;
        }
        /// <summary>
        /// Returns light copies of the groups whose membership includes extNumber. The membership
        /// filter runs before the try, so errors in it reach the caller. With managerOnly, a group
        /// is dropped when the member's parsed role name, lowercased, is not "managers", and a null
        /// RoleName drops it too.
        /// </summary>
        public List<RelayServices.Data.TcxClones.Group> GetMyGroups(string extNumber, bool managerOnly, int cloneDepth)
        {
            List<TCX.Configuration.Group> groups = _tcxUtilities.ps.GetExtensionGroups().Where(g => GetGroupMembership(g.Name).Contains(extNumber)).ToList();
            List<RelayServices.Data.TcxClones.Group> returnObj = new List<RelayServices.Data.TcxClones.Group>();

            try
            {

                if (managerOnly)
                {
                    // The loop walks a copy, so groups.Remove inside it does not disturb the
                    // enumeration. When GetGroupMembers has no entry for extNumber, groupMember is
                    // null; the empty catch swallows the resulting NullReferenceException and the
                    // group is kept.
                    foreach (var g in groups.ToList<TCX.Configuration.Group>())
                    {
                        var groupMember = this.GetGroupMembers(g.Name, 3).FirstOrDefault(e => e.DN.Number == extNumber);
                        try
                        {
                            if (groupMember.RoleName?.ToLower() != "managers")
                                groups.Remove(g);
                        }
                        catch
                        {

                        }
                    }
                }

                foreach (var g in groups)
                {
                    var newGroup = new RelayServices.Data.TcxClones.Group();
                    newGroup.GroupMembers = new List<RelayServices.Data.TcxClones.GroupMember>();
                    foreach (var gm in g.GroupMembers)
                    {
                        var newMember = new RelayServices.Data.TcxClones.GroupMember();
                        newMember.DN = new RelayServices.Data.TcxClones.DN();
                        newMember.DN.Number = gm.DN.Number;
                        //Check for fav role if exists
                        if (gm.RoleTag != "")
                        {
                            XmlDocument xmlDocumentIn = new XmlDocument();
                            xmlDocumentIn.LoadXml(gm.RoleTag);
                            // Here RoleTag receives the parsed role name, unlike GetGroupMembers,
                            // which keeps the raw XML in RoleTag and puts the name in RoleName.
                            newMember.RoleTag = xmlDocumentIn.GetElementsByTagName("role").Item(0).Attributes.GetNamedItem("name").Value;
                        }
                        newGroup.GroupMembers.Add(newMember);
                    }
                    // to avoid _FAVORITES_ from the returnobj
                    if (g.Name != null)
                    {
                        // A group whose name contains _FAVORITES_ is still added to returnObj;
                        // only its Name is left unassigned.
                        if (!g.Name.Contains("_FAVORITES_"))
                        {
                            newGroup.Name = g.Name;
                        }
                    }
                    returnObj.Add(newGroup);
                }
            }
            catch (Exception ex)
            {
                _log.LogError("GetMyGroups extNumber={extNumber},managerOnly={managerOnly},cloneDepth={cloneDepth} Error: {message}", extNumber, managerOnly, cloneDepth, ex.Message);
            }
            return returnObj;
        }

    }
}
