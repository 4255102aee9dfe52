using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.ServiceBus;

using RelayServices.Data;
using RelayServices.Data.Models;
using RelayServices.Data.DTO;
using TCX.Configuration;

using System.Security.Cryptography;
using TCX;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using RelayServices.Utilities;

namespace RelayServicesHost
{
    /// <summary>
    /// Optional-parameter defaults are bound at the call site from the static type. Calls made
    /// through this interface therefore get currentMaxId 0 and limitGet 500 whatever defaults an
    /// implementation declares. Every table read takes that pair except Get_eventmessage, which
    /// takes no paging arguments. GetGroupMembersExtension has a one-argument overload and another
    /// whose cloneDepth defaults to 1. A call with only a group name binds to the one-argument
    /// form, because C# prefers the candidate that needs no defaults filled in.
    /// GetActiveConnectionsByRingGroup is overloaded the same way, and its two forms differ in
    /// return type: a non-generic IList, or a list of cloned ActiveConnection.
    /// </summary>
    public interface IApiMethods
    {

        // **** Get data from the Relay MySQL Database *****

        // Api IsSysAdmin
        // <returns> IsSysAdmin string||string </returns>
        bool IsSysAdmin(string ext);

        // Api IsQueueManager
        // <returns> bool IsQueueManager </returns>
        bool IsQueueManager(string ext);

        // Api GetServerTimeZoneInfo
        /// <returns> ServerTimeZoneInfo string</returns>
        TimeZoneInfo GetServerTimeZoneInfo();

        // Api GetTenantProperties
        /// <returns> ApiGetTenantProperties: list TenantProperties</returns>
        List<TCX.Configuration.TenantProperty> GetTenantProperties();

        // Api Get_announcement 500
        /// <returns> TCX.Configuration.announcement class </returns>
        Task<List<announcement>> Get_announcement(int currentMaxId = 0, int limitGet = 500);

        // Api Get_audiofeed 500
        /// <returns> Get_audiofeed: list audiofeed</returns>
        Task<List<audiofeed>> Get_audiofeed(int currentMaxId = 0, int limitGet = 500);

        // Api Get_audiofeedcontent 500
        /// <returns> Get_audiofeedcontent: list audiofeedcontent</returns>
        Task<List<audiofeedcontent>> Get_audiofeedcontent(int currentMaxId = 0, int limitGet = 500);

        // Api Get_blacklist 500
        /// <returns> Get_blacklist: list blacklist</returns>
        Task<List<blacklist>> Get_blacklist(int currentMaxId = 0, int limitGet = 500);

        // Api Get_calendar 500
        /// <returns> Get_calendar: list calendar</returns>
        Task<List<calendar>> Get_calendar(int currentMaxId = 0, int limitGet = 500);
        // Api Get_calendarhours 500
        /// <returns> Get_calendarhours: list calendarhours</returns>
        Task<List<calendarhours>> Get_calendarhours(int currentMaxId = 0, int limitGet = 500);

        // Api Get_callcent_ag_dropped_calls 500
        /// <returns> Get_callcent_ag_dropped_calls: list callcent_ag_dropped_calls</returns>
        Task<List<callcent_ag_dropped_calls>> Get_callcent_ag_dropped_calls(int currentMaxId = 0, int limitGet = 500);

        // Api Get_callcent_ag_queuestatus 500
        /// <returns> Get_callcent_ag_queuestatus: list callcentAgQueuestatus</returns>
        Task<List<callcent_ag_queuestatus>> Get_callcent_ag_queuestatus(int currentMaxId = 0, int limitGet = 500);

        // Api Get_callcent_queuecalls 500
        /// <returns> Get_callcent_queuecalls: list callcentQueuecalls</returns>
        Task<List<callcent_queuecalls>> Get_callcent_queuecalls(int currentMaxId = 0, int limitGet = 500);

        // Api Get_calldetails 500
        /// <returns> Get_calldetails: list calldetails</returns>
        Task<List<calldetails>> Get_calldetails(int currentMaxId = 0, int limitGet = 500);

        // Api Get_callhistory3 500
        /// <returns> Get_callhistory3: list callhistory3</returns>
        Task<List<callhistory3>> Get_callhistory3(int currentMaxId = 0, int limitGet = 500);

        // Api Get_chat_conversation
        /// <returns> Get_chat_conversation: list chatConversation</returns>
        Task<List<chat_conversation>> Get_chat_conversation(int currentMaxId = 0, int limitGet = 500);

        // Api Get_chat_conversation_member
        /// <returns> Get_chat_conversation_member: list chatConversationMember</returns>
        Task<List<chat_conversation_member>> Get_chat_conversation_member(int currentMaxId = 0, int limitGet = 500);

        // Api Get_chat_dest2chat_mess
        /// <returns> Get_chat_dest2chat_mess: list chatDest2chatMess</returns>
        Task<List<chat_dest2chat_mess>> Get_chat_dest2chat_mess(int currentMaxId = 0, int limitGet = 500);

        // Api Get_chat_history_mess
        /// <returns> Get_chat_history_mess: list chatHistoryMess</returns>
        Task<List<chat_history_mess>> Get_chat_history_mess(int currentMaxId = 0, int limitGet = 500);


        // Api Get_chat_message
        /// <returns> Get_chat_message: list chatMessage</returns>
        Task<List<chat_message>> Get_chat_message(int currentMaxId = 0, int limitGet = 500);

        // Api Get_chat_participant
        /// <returns> Get_chat_participant: list chatParticipant</returns>
        Task<List<chat_participant>> Get_chat_participant(int currentMaxId = 0, int limitGet = 500);

        // Api Get_chat_results
        /// <returns> Get_chat_results: list chatResults</returns>
        Task<List<chat_results>> Get_chat_results(int currentMaxId = 0, int limitGet = 500);

        // Api Get_cl_calls
        /// <returns> Get_cl_calls: list clCalls</returns>
        Task<List<cl_calls>> Get_cl_calls(int currentMaxId = 0, int limitGet = 500);

        // Api Get_cl_participants
        /// <returns> Get_cl_participants: list clParticipants</returns>
        Task<List<cl_participants>> Get_cl_participants(int currentMaxId = 0, int limitGet = 500);

        // Api Get_cl_party_info
        /// <returns>  Get_cl_party_info: list clPartyInfo </returns>
        Task<List<cl_party_info>> Get_cl_party_info(int currentMaxId = 0, int limitGet = 500);

        // Api Get_cl_segments
        /// <returns> Get_cl_segments: list clSegments</returns>
        Task<List<cl_segments>> Get_cl_segments(int currentMaxId = 0, int limitGet = 500);

        // Api Get_codec
        /// <returns> Get_codec: list codec</returns>
        Task<List<codec>> Get_codec(int currentMaxId = 0, int limitGet = 500);

        // Api Get_codec2gateway
        /// <returns> Get_codec2gateway: list codec2gateway</returns>
        Task<List<codec2gateway>> Get_codec2gateway(int currentMaxId = 0, int limitGet = 500);

        // Api Get_conferenceplaceextension
        /// <returns> Get_conferenceplaceextension: list confPlaceExtension</returns>
        Task<List<conferenceplaceextension>> Get_conferenceplaceextension(int currentMaxId = 0, int limitGet = 500);

        // Api Get_conferenceplaceproperties
        /// <returns> Get_conferenceplaceproperties: list confPlaceProperties</returns>
        Task<List<conferenceplaceproperties>> Get_conferenceplaceproperties(int currentMaxId = 0, int limitGet = 500);

        // Api Get_devinfo
        /// <returns> Get_devinfo: list devInfo</returns>
        Task<List<devinfo>> Get_devinfo(int currentMaxId = 0, int limitGet = 500);

        // Api Get_dn
        /// <returns> Get_dn: list dn</returns>
        Task<List<dn>> Get_dn(int currentMaxId = 0, int limitGet = 500);

        // Api Get_dngrp
        /// <returns> Get_dngrp: list dngrp</returns>
        Task<List<dngrp>> Get_dngrp(int currentMaxId = 0, int limitGet = 500);

        // Api Get_dnprop
        /// <returns> Get_dnprop: list dnprop</returns>
        Task<List<dnprop>> Get_dnprop(int currentMaxId = 0, int limitGet = 500);

        // Api Get_dnrange2rule
        /// <returns> Get_dnrange2rule: list dnrange2rule</returns>
        Task<List<dnrange2rule>> Get_dnrange2rule(int currentMaxId = 0, int limitGet = 500);

        // Api Get_eventlog
        /// <returns> Get_eventlog: list eventlog</returns>
        Task<List<eventlog>> Get_eventlog(int currentMaxId = 0, int limitGet = 500);

        // Api Get_eventmessage
        /// <returns> Get_eventmessage: list eventmessage</returns>
        Task<List<eventmessage>> Get_eventmessage();

        // Api Get_extblf
        /// <returns> Get_extblf: list extblf</returns>
        Task<List<extblf>> Get_extblf(int currentMaxId = 0, int limitGet = 500);

        // Api Get_extdevice
        /// <returns> Get_extdevice: list extdevice</returns>
        Task<List<extdevice>> Get_extdevice(int currentMaxId = 0, int limitGet = 500);

        // Api Get_extension
        /// <returns> Get_extension: list extension</returns>
        Task<List<extension>> Get_extension(int currentMaxId = 0, int limitGet = 500);

        // Api Get_extensionforward
        /// <returns> Get_extensionforward: list extensionforward</returns>
        Task<List<extensionforward>> Get_extensionforward(int currentMaxId = 0, int limitGet = 500);


        // Api Get_extensionrule2profile
        /// <returns> Get_extensionrule2profile: list extensionrule2profile</returns>
        Task<List<extensionrule2profile>> Get_extensionrule2profile(int currentMaxId = 0, int limitGet = 500);

        // Api Get_externalline
        /// <returns> Get_externalline: list externalline</returns>
        Task<List<externalline>> Get_externalline(int currentMaxId = 0, int limitGet = 500);

        // Api Get_faxextension
        /// <returns> Get_faxextension: list faxextension</returns>
        Task<List<faxextension>> Get_faxextension(int currentMaxId = 0, int limitGet = 500);

        // Api Get_fwdprofile
        /// <returns> Get_fwdprofile: list fwdprofile</returns>
        Task<List<fwdprofile>> Get_fwdprofile(int currentMaxId = 0, int limitGet = 500);

        // Api Get_gateway
        /// <returns> Get_gateway: list gateway</returns>
        Task<List<gateway>> Get_gateway(int currentMaxId = 0, int limitGet = 500);

        // Api Get_gatewaytplvalue
        /// <returns> Get_gatewaytplvalue: list gatewaytplvalue</returns>
        Task<List<gatewaytplvalue>> Get_gatewaytplvalue(int currentMaxId = 0, int limitGet = 500);

        // Api Get_grp
        /// <returns> Get_grp: list grp</returns>
        Task<List<grp>> Get_grp(int currentMaxId = 0, int limitGet = 500);

        // Api Get_grpprop
        /// <returns> Get_grpprop: list grpprop</returns>
        Task<List<grpprop>> Get_grpprop(int currentMaxId = 0, int limitGet = 500);

        // Api Get_gwpar
        /// <returns> Get_gwpar: list gwpar</returns>
        Task<List<gwpar>> Get_gwpar(int currentMaxId = 0, int limitGet = 500);

        // Api Get_gwpar2gateway
        /// <returns> Get_gwpar2gateway: list gwpar2gateway</returns>
        Task<List<gwpar2gateway>> Get_gwpar2gateway(int currentMaxId = 0, int limitGet = 500);

        // Api Get_gwpar2parvalue
        /// <returns> Get_gwpar2parvalue: list gwpar2parvalue</returns>
        Task<List<gwpar2parvalue>> Get_gwpar2parvalue(int currentMaxId = 0, int limitGet = 500);

        // Api Get_gwparvalue
        /// <returns> Get_gwparvalue: list gwparvalue</returns>
        Task<List<gwparvalue>> Get_gwparvalue(int currentMaxId = 0, int limitGet = 500);

        // Api Get_holiday
        /// <returns> Get_holiday: list holiday</returns>
        Task<List<holiday>> Get_holiday(int currentMaxId = 0, int limitGet = 500);

        // Api Get_inboundrule
        /// <returns> Get_inboundrule: list inboundrule</returns>
        Task<List<inboundrule>> Get_inboundrule(int currentMaxId = 0, int limitGet = 500);

        // Api Get_ivr
        /// <returns> Get_ivr: list ivr</returns>
        Task<List<ivr>> Get_ivr(int currentMaxId = 0, int limitGet = 500);

        // Api Get_ivrmenuitem
        /// <returns> Get_ivrmenuitem: list ivrmenuitem</returns>
        Task<List<ivrmenuitem>> Get_ivrmenuitem(int currentMaxId = 0, int limitGet = 500);

        // Api Get_meetingsession
        /// <returns> Get_meetingsession: list meetingsession</returns>
        Task<List<meetingsession>> Get_meetingsession(int currentMaxId = 0, int limitGet = 500);

        // Api Get_myphone_callhistory_v14
        /// <returns> Get_myphone_callhistory_v14: list myphoneCallhistoryV14</returns>
        Task<List<myphone_callhistory_v14>> Get_myphone_callhistory_v14(int currentMaxId = 0, int limitGet = 500);

        // Api Get_outboundroute
        /// <returns> Get_outboundroute: list outboundroute</returns>
        Task<List<outboundroute>> Get_outboundroute(int currentMaxId = 0, int limitGet = 500);

        // Api Get_outboundrule
        /// <returns> Get_outboundrule: list outboundrule</returns>
        Task<List<outboundrule>> Get_outboundrule(int currentMaxId = 0, int limitGet = 500);

        // Api Get_parameter
        /// <returns> Get_parameter: list parameter</returns>
        Task<List<parameter>> Get_parameter(int currentMaxId = 0, int limitGet = 500);

        // Api Get_parkextension
        /// <returns> Get_parkextension: list parkextension</returns>
        Task<List<parkextension>> Get_parkextension(int currentMaxId = 0, int limitGet = 500);

        // Api Get_phonebook
        /// <returns> Get_phonebook: list phonebook</returns>
        Task<List<phonebook>> Get_phonebook(int currentMaxId = 0, int limitGet = 500);

        // Api Get_phonedevice
        /// <returns> Get_phonedevice: list phonedevice</returns>
        Task<List<phonedevice>> Get_phonedevice(int currentMaxId = 0, int limitGet = 500);

        // Api Get_prompt
        /// <returns> Get_prompt: list prompt</returns>
        Task<List<prompt>> Get_prompt(int currentMaxId = 0, int limitGet = 500);

        // Api Get_promptlang
        /// <returns> Get_promptlang: list promptlang</returns>
        Task<List<promptlang>> Get_promptlang(int currentMaxId = 0, int limitGet = 500);

        // Api Get_provider
        /// <returns> Get_provider: list provider</returns>
        Task<List<provider>> Get_provider(int currentMaxId = 0, int limitGet = 500);

        // Api Get_prstorage
        /// <returns> Get_prstorage: list prstorage</returns>
        Task<List<prstorage>> Get_prstorage(int currentMaxId = 0, int limitGet = 500);

        // Api Get_queue
        /// <returns> Get_queue: list queue</returns>
        Task<List<queue>> Get_queue(int currentMaxId = 0, int limitGet = 500);

        // Api Get_queue2dn
        /// <returns> Get_queue2dn: list queue2dn</returns>
        Task<List<queue2dn>> Get_queue2dn(int currentMaxId = 0, int limitGet = 500);

        // Api Get_queue2managerdn
        /// <returns> Get_queue2managerdn: list queue2managerdn</returns>
        Task<List<queue2managerdn>> Get_queue2managerdn(int currentMaxId = 0, int limitGet = 500);

        // Api Get_recording_participant
        /// <returns> Get_recording_participant: list recordingParticipant</returns>
        Task<List<recording_participant>> Get_recording_participant(int currentMaxId = 0, int limitGet = 500);

        // Api Get_recordings
        /// <returns> Get_recordings: list recordings</returns>
        Task<List<recordings>> Get_recordings(int currentMaxId = 0, int limitGet = 500);

        // Api Get_ringgroup
        /// <returns> Get_ringgroup: list ringgroup</returns>
        Task<List<ringgroup>> Get_ringgroup(int currentMaxId = 0, int limitGet = 500);

        // Api Get_ringgroup2dn
        /// <returns> Get_ringgroup2dn: list ringgroup2dn</returns>
        Task<List<ringgroup2dn>> Get_ringgroup2dn(int currentMaxId = 0, int limitGet = 500);

        // Api Get_routepoint
        /// <returns> Get_routepoint: list routepoint</returns>
        Task<List<routepoint>> Get_routepoint(int currentMaxId = 0, int limitGet = 500);

        // Api Get_rule2grp
        /// <returns> Get_rule2grp: list rule2grp</returns>
        Task<List<rule2grp>> Get_rule2grp(int currentMaxId = 0, int limitGet = 500);

        // Api Get_rule2line
        /// <returns> Get_rule2line: list rule2line</returns>
        Task<List<rule2line>> Get_rule2line(int currentMaxId = 0, int limitGet = 500);

        // Api Get_rulecalltype
        /// <returns> Get_rulecalltype: list rulecalltype</returns>
        Task<List<rulecalltype>> Get_rulecalltype(int currentMaxId = 0, int limitGet = 500);

        // Api Get_rulecondition
        /// <returns> Get_rulecondition: list rulecondition</returns>
        Task<List<rulecondition>> Get_rulecondition(int currentMaxId = 0, int limitGet = 500);

        // Api Get_rulehours
        /// <returns> Get_rulehours: list rulehours</returns>
        Task<List<rulehours>> Get_rulehours(int currentMaxId = 0, int limitGet = 500);

        // Api Get_s_push
        /// <returns> Get_s_push: list sPush</returns>
        Task<List<s_push>> Get_s_push(int currentMaxId = 0, int limitGet = 500);

        // Api Get_s_qcallback
        /// <returns> Get_s_qcallback: list sQcallback</returns>
        Task<List<s_qcallback>> Get_s_qcallback(int currentMaxId = 0, int limitGet = 500);

        // Api Get_s_reporterconfig
        /// <returns> Get_s_reporterconfig: list sReporterconfig</returns>
        Task<List<s_reporterconfig>> Get_s_reporterconfig(int currentMaxId = 0, int limitGet = 500);

        // Api Get_s_reportrequest
        /// <returns> Get_s_reportrequest: list sReportrequest</returns>
        Task<List<s_reportrequest>> Get_s_reportrequest(int currentMaxId = 0, int limitGet = 500);
        // Api Get_s_sbc
        /// <returns> Get_s_sbc: list sSbc</returns>
        Task<List<s_sbc>> Get_s_sbc(int currentMaxId = 0, int limitGet = 500);

        // Api Get_s_scheduledconf
        /// <returns> Get_s_scheduledconf: list sScheduledconf</returns>
        Task<List<s_scheduledconf>> Get_s_scheduledconf(int currentMaxId = 0, int limitGet = 500);

        // Api Get_s_wakeupcalls
        /// <returns> Get_s_wakeupcalls: list sWakeupcall</returns>
        Task<List<s_wakeupcalls>> Get_s_wakeupcalls(int currentMaxId = 0, int limitGet = 500);

        // Api Get_s_wmqueue
        /// <returns> Get_s_wmqueue: list sWmqueue</returns>
        Task<List<s_wmqueue>> Get_s_wmqueue(int currentMaxId = 0, int limitGet = 500);

        // Api Get_specialmenu
        /// <returns> Get_specialmenu: list specialmenu</returns>
        Task<List<specialmenu>> Get_specialmenu(int currentMaxId = 0, int limitGet = 500);

        // Api Get_tenant
        /// <returns> Get_tenant: list tenant</returns>
        Task<List<tenant>> Get_tenant(int currentMaxId = 0, int limitGet = 500);

        // Api Get_tenantprop
        /// <returns> Get_tenantprop: list tenantprop</returns>
        Task<List<tenantprop>> Get_tenantprop(int currentMaxId = 0, int limitGet = 500);

        // Api Get_users
        /// <returns> Get_users: list users</returns>
        Task<List<users>> Get_users(int currentMaxId = 0, int limitGet = 500);

        // Api Get_voicemail
        /// <returns> Get_voicemail: list (voicemessage) voicemail</returns>
        Task<List<voicemail>> Get_voicemail(int currentMaxId = 0, int limitGet = 500);

        // **** Set 3CX Object values *****

        // Api SetLinuxFolderPermissions
        /// <param>folderPath & permissions</param>
        /// <returns> SetLinuxFolderPermissions: bool </returns>
        bool SetLinuxFolderPermissions(string folderPath, string permissions);

        ///////////////////////////////////////////////////////////////////////////////////////
        //
        //  3cx Objects
        //
        ///////////////////////////////////////////////////////////////////////////////////////

        // Get Clone Parameter By Name
        /// <param>parameter name</param>
        /// <returns> Get Clone Parameter By Name: Cloned Parameter or null </returns>
        RelayServices.Data.TcxClones.Parameter GetCloneParameterByName(string parm);

        // Get Parameter By Name
        /// <param>parameter name</param>
        /// <returns> GetParameterByName: Api_Parameter or null </returns>
        TCX.Configuration.Parameter GetParameterByName(string name);

        // Api CreateVMPIN
        /// <param>integer to determine PIN length</param>
        /// <returns> CreateVMPIN string||string </returns>
        string CreateVMPIN(int length);

        // Clone ConferencePlaceExtension Array
        /// <param>cloneDepth of how many children to clone</param>
        /// <returns>Cloned ConferencePlaceExtension list or null</returns>
        List<RelayServices.Data.TcxClones.ConferencePlaceExtension> CloneConferencePlaceExtensionArray(IEnumerable<TCX.Configuration.ConferencePlaceExtension> originalObjectList, int cloneDepth);

        // Api UpdateExtOutboundCallerID
        /// <param>extension number, string newCallerId</param>
        /// <returns> bool </returns>
        bool UpdateExtOutboundCallerID(string extNumber, string newCallerId);

        // Api UpdateExtStringProperties
        /// <param>extension number, Dictionary propertiesToUpdate key value pairs</param>
        /// <returns> bool </returns>
        bool UpdateExtStringProperties(string extNumber, Dictionary<string, string> propertiesToUpdate);

        // Api CreateExtensionByTemplateExtension
        /// <param>extension number, string templateExtNumber, Dictionary propertiesToUpdate key value pairs</param>
        /// <returns> List_of_properties: new extension or null</returns>
        RelayServices.Data.TcxClones.Extension CreateExtensionByTemplateExtension(string extension, string templateExtNumber, Dictionary<string, string> propertiesToUpdate);

        // Get ParkExtensions
        List<RelayServices.Data.TcxClones.ParkExtension> GetParkExtensions(int cloneDepth);

        // Api GetDNByNumber
        /// <param>extension number</param>
        /// <param>cloneDepth level to clone</param>
        /// <returns> GetDNByNumber: Api_DN or null</returns>
        RelayServices.Data.TcxClones.DN GetDNByNumber(string number, int cloneDepth);

        // Api GetExtensionPropertyValue
        /// <param>extension number</param>
        /// <param>property</param>
        /// <returns> List_of_properties: string </returns>
        string GetExtensionPropertyValue(string extNumber, string prop);

        // Api GetExtensionPCPropertyValue
        /// <param name="dnNumber"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        RelayServices.Data.TcxClones.DNProperty GetDNProperty(string dnNumber, string prop);

        // Api GetExtensionGroups
        /// <param>group name</param>
        /// <returns> Api_Group or null</returns>
        RelayServices.Data.TcxClones.Group GetExtensionGroupByName(string groupName, int cloneDepth);


        // Api AddExtensionToGroup
        /// <param>extension to add</param>
        /// <param>group name</param>
        /// <param>role</param>
        /// <returns> Api_Group or null</returns>
        RelayServices.Data.TcxClones.Group AddExtensionToGroup(string extension, string groupName, string role);

        // Api GetDNByNumber
        /// <param>extension number</param>
        /// <returns> GetDNByNumber: Api_DN or null</returns>
        RelayServices.Data.TcxClones.Extension GetExtensionByNumber(string number, int cloneDepth = 1);

        // Api UpdateExtPresencestatus
        /// <param>extension number</param>
        /// <param>userstatus</param>
        /// <returns> bool </returns>
        bool UpdateExtPresencestatus(string extNumber, string userStatus);

        // Api GetExtensions
        /// <returns> Api_Extension list or null</returns>
        List<RelayServices.Data.TcxClones.Extension> GetExtensions(int cloneDepth);

        // GetIVRs
        List<RelayServices.Data.TcxClones.IVR> GetIVRs(int cloneDepth);

        // DeleteIVR
        void DeleteIVR(string ivrNumber);

        // Api GetActiveConnectionsByRingGroup
        /// <returns> IList Api_CallInfo_AsRingGroup or null</returns>
        System.Collections.IList GetActiveConnectionsByRingGroup();

        // Api adds another method to RingGroup
        List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByRingGroup(int cloneDepth);

        // Api GetActiveConnections
        /// <returns> Api_CallInfo</returns>
        List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnection(int cloneDepth = 1);

        // get connected call id
        int GetConnectedCallId(string ext, TCX.Configuration.ConnectionStatus filterByStatus, int cloneDepth);

        // Get agents active connections by caller id
        List<RelayServices.Data.TcxClones.ActiveConnection> GetAgentActiveConnection(int callerId, string agentExtension, TCX.Configuration.ConnectionStatus filterByStatus, int cloneDepth);


        // Api GetActiveConnectionsByNumber
        /// <param>extension number</param>
        /// <returns> IList Cloned Api_CallInfo or null</returns>
        List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByNumber(string dnNumber, TCX.Configuration.ConnectionStatus filterByStatus, int cloneDepth = 1);

        // Api GetActiveConnectionsByIVR
        /// <returns> IList Cloned Api_CallInfo or null</returns>
        List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByIVR(string ivrNumber, string externalParty);

        // Api GetActiveConnectionsByExternalNumber - don't filter by status
        /// <param>externalNumber number</param>
        /// <returns> IList Cloned Api_CallInfo or null</returns>
        List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByExternalNumber(string externalNumber, int cloneDepth);

        // Api GetAllActiveConnectionsEverywhere
        /// <returns> IList Cloned GetAllActiveConnectionsEverywhere data or null</returns>
        List<RelayServices.Data.TcxClones.ActiveConnection> GetAllActiveConnectionsEverywhere(TCX.Configuration.ConnectionStatus filterByStatus, int cloneDepth);

        // Api GetAllActiveConnections cut down on data query
        /// <returns> IList of active connections or null</returns>
        List<TCX.Configuration.ActiveConnection> GetAllActiveConnections(int filterByStatus);

        // Api GetActiveConnectionsByQueue
        /// <returns> Api_CallInfo_InQueue</returns>
        List<RelayServices.Data.TcxClones.ActiveConnection> GetActiveConnectionsByQueue();

        // Api GetMatchingCall
        /// <param>extension number</param>
        /// <param>external Number</param>
        /// <returns> IList Cloned Api_CallInfo or null</returns>
        RelayServices.Data.TcxClones.ActiveConnection GetMatchingCall(string internalExtension, string externalNumber);

        // Api GetConnectionAttachedData -> uses main call id
        /// <param>mainCallID</param>
        /// <returns> Cloned_party_info</returns>
        RelayServices.Data.DTO.ActiveConnectionMetadata GetConnectionAttachedDataByCallID(uint mainCallID);

        // Api GetConnectionAttachedData -> uses dnis & ani
        /// <param>ani</param>
        /// <param>dnis</param>
        /// <returns> IList Cloned_party_info</returns>
        RelayServices.Data.DTO.ActiveConnectionMetadata GetConnectionAttachedData(string ani, string dnis);

        // Api GetActiveFolderForVad
        /// <param>destPathRoot</param>
        /// <param>vadFolderPrefix</param>
        /// <returns> ActiveFolderForVad</returns>
        string GetActiveFolderForVad(string destPathRoot, string vadFolderPrefix);

        ///////////////////////////////////////////////////////////////////////////////////////
        //
        //	Callflow Builder
        //
        ///////////////////////////////////////////////////////////////////////////////////////

        // Get routepoint list from callflow reference
        /// <summary>
        /// Get specific Callflow
        /// </summary>
        /// <returns>   List of Radio Buttons, and Parameters from Node Object </returns>
        object GetRoutePoints(string callflowName);

        // Assign Extensions and Prompts to Callflow
        /// <summary>
        /// Callflow Deply Process
        /// </summary>
        /// <returns> bool </returns>
        bool CFDPublish(string callflowName);

        // AutoVoiceMailTransfer
        /// <param>extension number</param>
        /// <returns> AutoVoiceMailTransfer:  string </returns>
        /// <param>voicemail extension number optional</param>
        string AutoVoiceMailTransfer(string extension, string id, string voicemailExtension);

        // Api AddMemberToGroup
        /// <param>group name</param>
        /// <param>extension number</param>
        /// <returns> bool </returns>
        bool AddMemberToGroup(string groupName, string extension);

        // Api RemoveMemberFromGroup
        /// <param>group name</param>
        /// <param>extension number</param>
        /// <returns> bool </returns>
        bool RemoveMemberFromGroup(string groupName, string extension);

        // Api GetExtensionGroups
        /// <returns> Api_Group list or null</returns>
        List<RelayServices.Data.TcxClones.Group> GetExtensionGroups(int cloneDepth = 3);

        // Api GetGroupMembersExtension
        /// <param>group name</param>
        /// <returns> IList Cloned, only GroupMemberExtensions Extension or null</returns>
        List<RelayServices.Data.TcxClones.Extension> GetGroupMembersExtension(string groupName);

        //////////////////////////////////////////////////////////////
        //
        //  Ring Groups
        //
        ////////////////////////////////////////////////////////////////

        // get Ring Groups
        List<RelayServices.Data.TcxClones.RingGroup> GetRingGroups(int cloneDepth);

        // AddMemberToRingGroup
        bool AddMemberToRingGroup(string ringGroupNumber, string extension);

        // RemoveMemberFromRingGroup
        bool RemoveMemberFromRingGroup(string ringGroupNumber, string extension);

        // GetGroupMembersExtension IList only for the Group Member List for api/MyGroups with cloneDepth 1
        List<RelayServices.Data.TcxClones.Extension> GetGroupMembersExtension(string groupName, int cloneDepth = 1);

        // Api GroupGetGroupMembership
        /// <param>group name</param>
        /// <returns> IList for GroupMemberExtensions Extension or null</returns>
        List<string> GetGroupMembership(string groupName);

        // Api GetGroupMembers
        /// <param>group name</param>
        /// <returns> IList Cloned, Api_GroupMemberExtension or null</returns>
        List<RelayServices.Data.TcxClones.GroupMemberExtension> GetGroupMembers(string groupName, int cloneDepth);

        // Api GetMyGroups IList for the API/MyGroups with cloneDepth 1
        /// <param>extension number</param>
        /// <returns> IList Cloned, Api_Group or null</returns>
        List<RelayServices.Data.TcxClones.Group> GetMyGroups(string extNumber, bool managerOnly, int cloneDepth);

        //AnswerCall
        /// <returns> AnswerCall bool </returns>
        /// <param>extension number</param>
        bool AnswerCall(string agentExtension);

        // Is Extension Available
        /// <returns> AnswerCall bool </returns>
        /// <param>extension number</param>
        string GetCurrentUserStatus(string agentExtension);

        // MakeCall << not sure if this is tested,  leg A can't be parked, leg b can.  If you try to connect A and B,  
        // who ever parked the call (B) will pick up the land line (A) get back into the call.
        // 3Cx is ass about this.  Apparently you can use the dynmic conference extension *333* so this
        // call can ring any dynamic conferences in the callflow
        //
        // https://www.3cx.com/community/threads/is-there-a-way-to-directly-answer-a-parked-call.75921/#post-481829
        // "You can create a dynamic conference, with the same number as the park extension (e.g. 500). Then all calls
        // that are parked on that park extension are transferred into that conference first, and then you can dial
        // the starcode for accessing the conference. The caller will hear some beeps, and than go into the conference,
        // so the call is taken, and from the portal it will no longer be parked. (Tested this on version 15 just
        // today, and it works).

        bool MakeCall(string dn_from, string number_to);

        // MakeCall2 uses OriginateCall
        bool MakeCall2(string dn_from, string number_to);

        // Api MakeCallWithOutboundCallerID
        /// <param>extension number</param>
        /// <param>outboundCallerID</param>
        /// <param>transfernumber_to</param>
        /// <returns> bool </returns>
        bool MakeCallwithOutboundCallerID(string extNumber, string outboundCallerID, string transfernumber_to);

        // Api MakeCallPlayFile phone to wavFile
        /// <param>phoneNumber</param>
        /// <param>wavFile</param>
        /// <returns> bool or error string </returns>
        bool MakeCallPlayFile(string phoneNumber, string wavFile);

        // DropCall - better than dtmf tone ext '**'
        /// <param>integer callid you want to drop</param>
        /// /// <param>integer ext - extnumber with call</param>
        /// <returns>           
        // # 0    TerminateTrue( _default_ )    Destroy the call normally.    No
        // # 1    TerminateReferredByRemote    If termination cause was ReferTo in BLF call, SIP SERVER sends NOTIFY < call - info; Event = hangup >    Yes
        // # 2    TerminateCallInvoke    Caller has pushed DTMF < call - terminate >    No
        // # 3    TerminateTransfer    Used for Call Transfers through SIP REFER    No
        // # 4    TerminateCallCenter( default = False )    Call Center initiated termination    No
        // # 5    TerminateNoAltRoute(default = False)    No Alternative route    No
        // # 6    TerminateDNDEnabled    DND is enabled on the destination    No
        // # 7    TerminateCallForwardingReply    Sent back to SideA when Incoming call forwarding is used.Forwarding information is sent in the 302 reply header	No
        bool DropCall(int callid, string ext);

        // Api DropCall2 caps
        bool DropCall2(string ext, TCX.Configuration.ConnectionStatus filterByStatus);

        // DropCall3 -> for dropping ActiveConnection Filtered by State info
        bool DropCall3(TCX.Configuration.ActiveConnection ac);

        // Api DropCallWithExtension
        /// <param>extension</param>
        /// <returns> bool </returns>  
        bool DropCallWithExtension(string ext);

        // for a transfer the connection state will be established
        // Api TransferCall
        /// <param>ext</param>
        /// /// <param>toNumber</param>
        bool TransferCall(string ext, string toNumber, RelayServices.Data.TcxClones.ConnectionStatus filterStatus);

        // Api TransferCall2
        /// <param>ext</param>
        /// /// <param>toNumber</param>
        bool TransferCall2(string ext, string toNumber);

        // Api TransferCall3 uses MakeCall
        /// <param>ext</param>
        /// /// <param>toNumber</param>
        bool TransferCall3(string ext, string toNumber);

        // JoinCalls - > Transfer calls joining PartyOf - toReplace
        /// <param>dn to transfer call 'toReplace' to</param>
        /// /// <param>deviceContact - of party ('PartyOf') to transfer 'toReplace' call to</param>
        /// /// <param>partyOf connection</param>
        /// /// <param>toReplace connection</param>
        bool JoinCalls(string dn, string deviceContact, TCX.Configuration.ActiveConnection partyOf, TCX.Configuration.ActiveConnection toReplace);


        /*	API BargeInCall
         *	
         *  If you would like a barge-in to an extension that does not support this barge-in, press *32 for a legacy barge-in or eavesdropping. 
         *  You can dial *32 at any time use barge-in via the legacy options without the usual requirement of using *33 before. 
         *  *33 also has special options, and you will need thоse only if it’s the first time you are using the feature.
         *  
         *  https://www.3cx.com/blog/docs/starcodes-barge-in-eavesdrop-whisper-remote-management/
         *
         */
        bool BargeInCall(string bargeInWithExt, string activeCallExt);

        // Api WhisperTo
        /// <param>ext</param>
        /// /// <param>whisperTo</param>
        bool WhisperTo2(string ext, string whisperTo);

        // Api Listen2
        /// <param>callid</param>
        /// /// <param>ext</param>
        bool Listen2(int callid, string ext);

        ////////////////////////////////////////////////////////////
        //
        //	Queues
        //
        ////////////////////////////////////////////////////////////

        // Api GetQueues Clone needs 2 
        /// <returns> IList Cloned Api_Queues</returns>
        List<RelayServices.Data.TcxClones.Queue> GetQueues(int cloneDepth);

        // Api GetQueues - don't clone them all, just top level plus one
        /// <returns> IList Cloned Api_Queues</returns>
        List<RelayServices.Data.TcxClones.Queue> GetQueues2(int cloneDepth);

        // Api GetQueueExtension
        /// <returns> IList Cloned Api_Queues</returns>
        RelayServices.Data.TcxClones.Queue GetQueueExtension(string queueNumber, int cloneDepth);

        // Api GetAvailableAgentsByQueue
        /// <param>queueNumber</param>
        /// <returns> IList</returns>        
        List<RelayServices.Data.TcxClones.QueueAgent> GetAvailableAgentsByQueue(string queueNumber, int cloneDepth);

        // Api IsExtensionLoggedIntoQueue
        /// <param>extNumber</param>
        /// /// <param>queueNumber</param>
        bool IsExtensionLoggedIntoQueue(string extNumber, string queueNumber);

        // GetQueuesLoggedIntoQueue
        string GetQueuesLoggedInto(string extension);

        // Api IsAgentLoggedIntoQueues
        /// <param>ext</param>
        /// <returns> IList of queues</returns>
        List<queuedetails> GetQueuesByAgentDN(string extension);

        // IsAgentLoggedIntoQueuesString
        /// <param>ext</param>
        /// <returns> IList of queues</returns>
        string GetSkillGroupByQueueAgent(string queue, string extension);

        // Api LogIntoQueue - Old version <use LogIntoQueue2 unless using extentions.
        /// <param>ext</param>
        /// /// <param>queue</param>
        bool LogIntoQueue(string extension, string logIntoTheseQueues);

        /// <summary>
        /// Counterpart of LogIntoQueue, with the same parameter shape: an extension, then one
        /// string naming the queues.
        /// </summary>
        bool LogOutOfQueue(string extension, string logOutTheseQueues);

        // Api AddMemberToQueue
        /// <param>queueNumber</param>
        /// /// <param>ext</param>
        bool AddMemberToQueue(string queueNumber, string extension);

        // AddMemberToQueue2
        bool AddMemberToQueue2(string queueNumber, string agentDN, string skillGroup);

        // Api RemoveMemberFromQueue
        /// <param>queueNumber</param>
        /// /// <param>ext</param>
        bool RemoveMemberFromQueue(string queueNumber, string extension);

        // RemoveMemberFromQueue2 
        bool RemoveMemberFromQueue2(string queueNumber, string extension);

        // Api DeleteQueue
        /// <param>queueNumber</param>
        bool DeleteQueue(string queueNumber);

        // Api CreateOfficeHoliday
        /// <para>RelayServices.Data.Api_Holidays newHoliday</param>
        /// <returns> true</returns>
        bool CreateOfficeHoliday(RelayServices.Data.TcxClones.OfficeHoliday newHoliday);

        // Assign Extensions and Prompts to Callflow
        /// <summary>
        /// Callflow Deply Process
        /// </summary>
        /// <param>State Open||Close||blank</param>
        /// <returns> Working||OFF Hours||AfterHours  </returns>
        string OverrideOfficeState(string state = "");

        // Set Extension Record Calls On / Off
        // https://www.callvantage.co.uk/services/v15-callcenter-api-reference/put-extension-rec-calls.html
        // which is pretty close to correct -
        // must be updated to our Api format
        bool UpdateExtRecordCalls(string extNumber, bool state);

        /// <summary>
        /// State
        /// </summary>
        bool ChangeRecordingState(string extNumber, int recordingAction);

        /// <summary>
        /// Each path getter returns a plain string; the signature says nothing about trailing
        /// separators or whether the folder exists.
        /// </summary>
        string GetRecordingRootPath();
        string GetVoicemailRootPath();
        string GetCFDVoiceAppRootPath();
        string GetCFDAudioRootPath();
        string GetSelfIdRootPath();
        string GetPromptsPath();
        string GetCdrPath();
        bool SetCdrSettings();

        // get original ani dnis by call id
        string GetOriginalDestination(string ani, string dnis);

        // get MainCallId from CallInfo or CallLegs pointing to MainCallId
        string GetOriginalDestinationByCallID(uint mainCallID);

        /// <summary>
        /// Queue-call variant of GetOriginalDestinationByCallID; both key on the unsigned main call
        /// id.
        /// </summary>
        string GetQueueCallOriginalDestinationByCallID(uint mainCallID);

        /// <summary>
        /// Meant to pair with EncodeBase64UTF8; keep the two on the same text encoding so a value
        /// survives a round trip.
        /// </summary>
        string DecodeBase64UTF8(string encodedString);

        //Arbitrary
        string BuildJsonParameterList(List<string> parameters);

        string CalcDuration(string filePath);

        string TestSqlConnection(string connstring);

        /// <summary>
        /// Pairs with Base64UrlDecode; a change to one side's alphabet or padding has to be made on
        /// the other too.
        /// </summary>
        string Base64UrlEncode(string originalString);

        string EncodeBase64UTF8(string unencodedString);

        string Base64UrlDecode(string originalString);

        string BuildClassHtmlTable(string fullyQualifiedClassName);

        string FormatJsonForHtmlDisplay(string json);

        bool ExtensionDeleteAllVoicemails(string extNumber, bool delGreeting);

        bool MoveAllPhoneDevices(string fromExtension, string toExtension, bool autoProv, bool reboot, string firstName, string lastName);

        bool SendSipNotifyForExtensionAllPhones(string extension, bool reboot);

        // added for api updateForwardRuleToExternalNumber
        bool UpdateExternalLineForwardRule(string extNumber, string did, string forwardToNumber, RelayServices.Data.TcxClones.DestinationType forwardType);
    }

}
