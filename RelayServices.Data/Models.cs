/*
 * Declares one entity class per phone system table; most classes hold only their key column. A
 * mapper that reads DataAnnotations finds the key through [Key] wherever the column name is not
 * plain id. Most tables key on their own id-prefixed column. Several key on fkiddn or fkidgateway,
 * and several rely on a property named just id. Two classes, eventmessage and queuedetails, mark
 * no key at all. Class and property names must stay exactly as the tables and columns are spelled.
 */
using System.ComponentModel.DataAnnotations;

// Entities of the phone system's database: each class is a table and each property a column, by their exact names.
namespace RelayServices.Data.Models
{
    public class announcement
    {
        /// <summary>
        /// The id-first form is neither id nor the class name followed by id, so the attribute is
        /// what makes this column the key. Most classes below follow the same pattern.
        /// </summary>
        [Key] public int idannouncement { get; set; }
    }

    public class audiofeed
    {
        [Key] public int idaudiofeed { get; set; }
    }

    public class audiofeedcontent
    {
        [Key] public int idaudiofeedcontent { get; set; }
    }

    public class blacklist
    {
        [Key] public int idblacklist { get; set; }
    }

    public class calendar
    {
        [Key] public int idcalendar { get; set; }
    }

    public class calendarhours
    {
        [Key] public int idcalendarhours { get; set; }
    }

    public class callcent_ag_dropped_calls
    {
        [Key] public int idcallcent_ag_dropped_calls { get; set; }
    }

    public class callcent_ag_queuestatus
    {
        [Key] public int idcallcent_ag_queuestatus { get; set; }
    }

    public class callcent_queuecalls
    {
        [Key] public int idcallcent_queuecalls { get; set; }
    }

    /// <summary>
    /// The key is idcalldetail, singular, while the class is calldetails. Both must stay as the
    /// column and table are named.
    /// </summary>
    public class calldetails
    {
        [Key] public int idcalldetail { get; set; }
    }

    public class callhistory3
    {
        [Key] public int idcallhistory3 { get; set; }
    }

    /// <summary>
    /// There is no [Key] here. The key must come from the mapper's naming convention or its setup,
    /// and the same applies to every class below that has only an id property.
    /// </summary>
    public class chat_conversation
    {
        public int id { get; set; }
    }

    public class chat_conversation_member
    {
        public int id { get; set; }
    }

    public class chat_dest2chat_mess
    {
        [Key] public int id_chat_dest2chat_mess { get; set; }
    }

    public class chat_history_mess
    {
        /// <summary>
        /// The key column is id_chat_history and does not repeat the class name.
        /// </summary>
        [Key] public int id_chat_history { get; set; }
    }

    public class chat_message
    {
        [Key] public int id_message { get; set; }
    }

    public class chat_participant
    {
        /// <summary>
        /// This key name is also used by recording_participant. The two are separate tables and
        /// each class maps only its own.
        /// </summary>
        [Key] public int id_participant { get; set; }
    }

    public class chat_results
    {
        public int id { get; set; }
    }

    public class cl_calls
    {
        public int id { get; set; }
    }

    public class cl_participants
    {
        public int id { get; set; }
    }

    public class cl_party_info
    {
        public int id { get; set; }
    }

    public class cl_segments
    {
        public int id { get; set; }
    }

    public class codec
    {
        [Key] public int idcodec { get; set; }
    }

    public class codec2gateway
    {
        [Key] public int idcodec2gateway { get; set; }
    }

    /// <summary>
    /// Keyed by fkiddn instead of an own id, so this table can hold at most one row per fkiddn
    /// value. The extension, externalline, faxextension, ivr, parkextension, queue, ringgroup,
    /// routepoint and specialmenu classes follow the same pattern.
    /// </summary>
    public class conferenceplaceextension
    {
        [Key] public int fkiddn { get; set; }
    }

    public class conferenceplaceproperties
    {
        [Key] public int idconferenceplaceproperties { get; set; }
    }

    public class devinfo
    {
        [Key] public int iddevinfo { get; set; }
    }

    public class dn
    {
        [Key] public int iddn { get; set; }
    }

    public class dngrp
    {
        [Key] public int iddngrp { get; set; }
    }

    public class dnprop
    {
        [Key] public int iddnprop { get; set; }
    }

    public class dnrange2rule
    {
        [Key] public int iddnrange2rule { get; set; }
    }

    public class eventlog
    {
        [Key] public int ideventlog { get; set; }
    }

    public class eventmessage
    {
        /// <summary>
        /// Neither column is marked [Key] or named id, so this class declares no key by itself.
        /// </summary>
        public int eventid { get; set; }
        /// <summary>
        /// The language column sits beside eventid; these are the only two columns mapped for the
        /// table.
        /// </summary>
        public string language { get; set; }
    }

    public class extblf
    {
        [Key] public int idextblf { get; set; }
    }

    public class extdevice
    {
        [Key] public int idextdevice { get; set; }
    }

    /// <summary>
    /// The @ keeps the name usable as an identifier whatever the language treats as a keyword. The
    /// class is still named extension, matching the table.
    /// </summary>
    public class @extension
    {
        [Key] public int fkiddn { get; set; }
    }

    public class extensionforward
    {
        [Key] public int idextensionforward { get; set; }
    }

    public class extensionrule2profile
    {
        [Key] public int idextensionrule2profile { get; set; }
    }

    public class externalline
    {
        [Key] public int fkiddn { get; set; }
    }

    public class faxextension
    {
        [Key] public int fkiddn { get; set; }
    }

    public class fwdprofile
    {
        [Key] public int idfwdprofile { get; set; }
    }

    public class gateway
    {
        [Key] public int idgateway { get; set; }
    }

    public class gatewaytplvalue
    {
        [Key] public int idgatewaytplvalue { get; set; }
    }

    public class grp
    {
        [Key] public int idgrp { get; set; }
    }

    public class grpprop
    {
        [Key] public int idgrpprop { get; set; }
    }

    public class gwpar
    {
        [Key] public int idgwpar { get; set; }
    }

    public class gwpar2gateway
    {
        [Key] public int idgwpar2gateway { get; set; }
    }

    public class gwpar2parvalue
    {
        [Key] public int idgwpar2parvalue { get; set; }
    }

    public class gwparvalue
    {
        [Key] public int idgwparvalue { get; set; }
    }

    public class holiday
    {
        [Key] public int idholiday { get; set; }
    }

    public class inboundrule
    {
        [Key] public int idinboundrule { get; set; }
    }

    public class ivr
    {
        [Key] public int fkiddn { get; set; }
    }

    public class ivrmenuitem
    {
        [Key] public int idivrmenuitem { get; set; }
    }

    public class meetingsession
    {
        public int id { get; set; }
    }

    public class myphone_callhistory_v14
    {
        /// <summary>
        /// idmpch14 is the column's name as it stands, and the mapping depends on that exact
        /// spelling.
        /// </summary>
        [Key] public int idmpch14 { get; set; }
    }

    public class outboundroute
    {
        [Key] public int idoutboundroute { get; set; }
    }

    public class outboundrule
    {
        [Key] public int idoutboundrule { get; set; }
    }

    public class parameter
    {
        [Key] public int idparameter { get; set; }
    }

    public class parkextension
    {
        [Key] public int fkiddn { get; set; }
    }

    public class phonebook
    {
        [Key] public int idphonebook { get; set; }
    }

    public class phonedevice
    {
        [Key] public int idphonedevice { get; set; }
    }

    public class prompt
    {
        [Key] public int idprompt { get; set; }
    }

    public class promptlang
    {
        [Key] public int idpromptlang { get; set; }
    }

    public class provider
    {
        /// <summary>
        /// Keyed by fkidgateway, so there is at most one provider row per fkidgateway value.
        /// </summary>
        [Key] public int fkidgateway { get; set; }
    }

    public class prstorage
    {
        [Key] public int idprstorage { get; set; }
    }

    public class queue
    {
        /// <summary>
        /// queue is keyed by fkiddn. The queue2dn and queue2managerdn classes below carry their own
        /// id keys instead.
        /// </summary>
        [Key] public int fkiddn { get; set; }
    }

    public class queue2dn
    {
        [Key] public int idqueue2dn { get; set; }
    }

    public class queue2managerdn
    {
        [Key] public int idqueue2managerdn { get; set; }
    }

    public class recording_participant
    {
        [Key] public int id_participant { get; set; }
    }

    public class recordings
    {
        [Key] public int id_recording { get; set; }
    }

    public class ringgroup
    {
        [Key] public int fkiddn { get; set; }
    }

    public class ringgroup2dn
    {
        [Key] public int idringgroup2dn { get; set; }
    }

    public class routepoint
    {
        [Key] public int fkiddn { get; set; }
    }

    public class rule2grp
    {
        [Key] public int idrule2grp { get; set; }
    }

    public class rule2line
    {
        [Key] public int idrule2line { get; set; }
    }

    public class rulecalltype
    {
        [Key] public int idrulecalltype { get; set; }
    }

    public class rulecondition
    {
        [Key] public int idrulecondition { get; set; }
    }

    public class rulehours
    {
        [Key] public int idrulehours { get; set; }
    }

    public class s_push
    {
        /// <summary>
        /// Like the other s_ tables, this one keeps a plain id column with no [Key].
        /// </summary>
        public int id { get; set; }
    }

    public class s_qcallback
    {
        public int id { get; set; }
    }

    public class s_reporterconfig
    {
        public int id { get; set; }
    }

    public class s_reportrequest
    {
        public int id { get; set; }
    }

    public class s_sbc
    {
        public int id { get; set; }
    }

    public class s_scheduledconf
    {
        public int id { get; set; }
    }

    public class s_wakeupcalls
    {
        public int id { get; set; }
    }

    public class s_wmqueue
    {
        public int id { get; set; }
    }

    public class specialmenu
    {
        [Key] public int fkiddn { get; set; }
    }

    public class tenant
    {
        [Key] public int idtenant { get; set; }
    }

    public class tenantprop
    {
        [Key] public int idtenantprop { get; set; }
    }

    public class users
    {
        /// <summary>
        /// The key is iduser, singular, while the class is users.
        /// </summary>
        [Key] public int iduser { get; set; }
    }

    public class voicemail
    {
        [Key] public int idvoicemail { get; set; }
    }

    /// <summary>A queue agent's status in one queue, as the queue readers report it.</summary>
    public class queuedetails
    {
        /// <summary>
        /// queuestatus is held as text here, unlike QueueStatusType in TcxClones. None of the four
        /// columns is marked or named as a key.
        /// </summary>
        public string queuestatus { get; set; }
        public string queuenumber { get; set; }
        public string queuename { get; set; }
        public string skillgroup { get; set; }
    }
}
