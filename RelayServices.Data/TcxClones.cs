/*
 * Models the phone system's numbers, groups, forwarding rules, calls, holidays and record files as
 * classes with public get/set properties and no behaviour. DN is the base of every numbered type,
 * so a DN-typed reference, such as a queue member, forward target or connection party, may point
 * at any derived object. Lists and nested objects are plain references that stay null until a
 * caller fills them. Status and destination kinds are int-backed enums with their numbers written
 * out.
 */
using System;
using System.Collections.Generic;

// Detached snapshots of phone system objects: plain values that callers can keep and send.
namespace RelayServices.Data.TcxClones
{
    /// <summary>
    /// The numbers are fixed explicitly. A property that is never set reads Undefined, because that
    /// value is 0.
    /// </summary>
    public enum ConnectionStatus { Undefined = 0, Dialing = 1, Ringing = 2, Connected = 3, Hold = 4, Held = 5 }

    /// <summary>
    /// None is 0, so a Destination whose To was never set reads None.
    /// </summary>
    public enum DestinationType { None = 0, Extension = 1, Queue = 2, RingGroup = 3, IVR = 4, External = 5, Internal = 6 }

    public enum QueueStatusType
    {
        QALoggedOffQueue = 0,
        QALoggedInQueue = 1,
        /// <summary>
        /// These aliases share values with the two names above, so ToString of 0 or 1 may give
        /// either name. Compare the values, not the names.
        /// </summary>
        LOGGED_OUT = QALoggedOffQueue,
        LOGGED_IN = QALoggedInQueue
    }

    /// <summary>
    /// ID and Number are all a plain DN carries. Code that holds a derived object as DN reaches the
    /// rest of its data only by a cast.
    /// </summary>
    public class DN
    {
        public int ID { get; set; }
        public string Number { get; set; }
    }

    public class Extension : DN
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string AuthID { get; set; }
        public string AuthPassword { get; set; }
        public string VMPIN { get; set; }
        public string OutboundCallerID { get; set; }
        public string SIPID { get; set; }
        public bool Enabled { get; set; }
        public bool VMEnabled { get; set; }
        public bool RecordCalls { get; set; }
        /// <summary>
        /// This is a single value per extension; QueueAgent holds a status for each queue
        /// separately.
        /// </summary>
        public QueueStatusType QueueStatus { get; set; }
        public FwdProfile CurrentProfile { get; set; }
        public List<PhoneDevice> PhoneDevices { get; set; }
        /// <summary>
        /// These lists are null until filled, because nothing here creates them.
        /// </summary>
        public List<ExtensionRule> ForwardingRules { get; set; }
    }

    public class Queue : DN
    {
        public string Name { get; set; }
        public string PollingStrategy { get; set; }
        public List<DN> Members { get; set; }
        /// <summary>
        /// Members lists bare DNs, while each QueueAgent adds that agent's queue number, status and
        /// skill group.
        /// </summary>
        public List<QueueAgent> QueueAgents { get; set; }
    }

    public class QueueAgent
    {
        public DN DN { get; set; }
        public string QueueNumber { get; set; }
        public QueueStatusType QueueStatus { get; set; }
        public string SkillGroup { get; set; }
    }

    public class RingGroup : DN
    {
        public string Name { get; set; }
        public List<DN> Members { get; set; }
    }

    public class IVR : DN
    {
        public string Name { get; set; }
        public string PromptFilename { get; set; }
        public int Timeout { get; set; }
        /// <summary>
        /// The forward kind is a string here rather than a DestinationType.
        /// </summary>
        public string TimeoutForwardType { get; set; }
        public DN TimeoutForwardDN { get; set; }
    }

    /// <summary>
    /// These subclasses add nothing to DN, so only the runtime type tells a park, conference, fax
    /// or special-menu number apart from a plain DN.
    /// </summary>
    public class ParkExtension : DN { }

    public class ConferencePlaceExtension : DN { }

    public class FaxExtension : DN { }

    public class SpecialMenu : DN { }

    public class DNProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Group
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public List<GroupMember> GroupMembers { get; set; }
    }

    public class GroupMember
    {
        public DN DN { get; set; }
        public string RoleTag { get; set; }
    }

    /// <summary>
    /// Puts the member extension's name and email on the membership itself, so a reader needs no
    /// Extension lookup. DN still refers to the member.
    /// </summary>
    public class GroupMemberExtension : GroupMember
    {
        public string ExtensionFirstName { get; set; }
        public string ExtensionLastName { get; set; }
        public string ExtensionEmailAddress { get; set; }
        public string RoleName { get; set; }
    }

    public class FwdProfile
    {
        public string Name { get; set; }
        public int ForceQueueStatus { get; set; }
    }

    public class ExtensionRule
    {
        public string Data { get; set; }
        public Destination Forward { get; set; }
    }

    public class Destination
    {
        public DestinationType To { get; set; }
        public string External { get; set; }
        /// <summary>
        /// External holds a number as text and Internal holds a DN. Nothing here ties To to which
        /// of the two is filled.
        /// </summary>
        public DN Internal { get; set; }
    }

    /// <summary>
    /// This class and the three below have no properties, so an instance carries nothing beyond its
    /// type.
    /// </summary>
    public class RuleCondition { }

    public class RuleCallType { }

    public class RuleConditionGroup { }

    public class RuleHours { }

    public class ActiveConnection
    {
        public int ID { get; set; }
        public int CallID { get; set; }
        /// <summary>
        /// This ID prefixes the keys in AttachedData, as "&lt;CallConnectionID&gt;_&lt;key&gt;".
        /// ActiveConnectionMetadata matches those keys by suffix.
        /// </summary>
        public int CallConnectionID { get; set; }
        public ConnectionStatus Status { get; set; }
        public DN DN { get; set; }
        public DN InternalParty { get; set; }
        public string ExternalParty { get; set; }
        /// <summary>The call's history ID, as the call records and recordings name it.</summary>
        public string HistoryIDOfTheCall { get; set; }
        /// <summary>
        /// Passing this to ActiveConnectionMetadata keeps the same dictionary instance and reads
        /// inbound_did and external_number from it.
        /// </summary>
        public Dictionary<string, string> AttachedData { get; set; }
    }

    public class RegistrarRecord
    {
        public int ID { get; set; }
        public string Contact { get; set; }
        public string UserAgent { get; set; }
    }

    public class PhoneDevice
    {
        public string Interface { get; set; }
        public string MAC { get; set; }
        public string ProvisioningFilename { get; set; }
        public string ProvisioningFilename2 { get; set; }
        public string Settings { get; set; }
        public string TemplateFilename { get; set; }
    }

    public class DeviceInfo
    {
        public string MAC { get; set; }
        public string NetworkAddress { get; set; }
        public string UserAgent { get; set; }
    }

    public class Parameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class OutboundRule
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Prefix { get; set; }
        public int Priority { get; set; }
    }

    public class OfficeHoliday
    {
        public string Name { get; set; }
        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public int DayEnd { get; set; }
        public int MonthEnd { get; set; }
        public int YearEnd { get; set; }
        public string HolidayPrompt { get; set; }
        public bool IsRecurrent { get; set; }
        public DateTime TimeOfStartDate { get; set; }
        /// <summary>
        /// Start and end are held twice, as Day/Month/Year numbers and as DateTime values. Nothing
        /// here keeps the two in step.
        /// </summary>
        public DateTime TimeOfEndDate { get; set; }
    }

    public class NotificationEventArgs
    {
        public string EntityName { get; set; }
        public int RecID { get; set; }
        /// <summary>
        /// Typed object, so a receiver must check the runtime type. EntityName and RecID identify
        /// the changed record.
        /// </summary>
        public object ConfObject { get; set; }
    }

    /// <summary>One call record line as the phone system writes it with the relay's CDR template.</summary>
    public class Cdr
    {
        /// <summary>
        /// Every field is a string as read from the line, including times, duration and costs.
        /// Parse them before any arithmetic.
        /// </summary>
        public string HistoryId { get; set; }
        public string CallId { get; set; }
        public string Duration { get; set; }
        public string TimeStart { get; set; }
        public string TimeAnswered { get; set; }
        public string TimeEnd { get; set; }
        public string ReasonTerminated { get; set; }
        public string FromNo { get; set; }
        public string ToNo { get; set; }
        public string FromDn { get; set; }
        public string ToDn { get; set; }
        public string DialNo { get; set; }
        public string ReasonChanged { get; set; }
        public string FinalNumber { get; set; }
        public string FinalDn { get; set; }
        public string BillCode { get; set; }
        public string BillRate { get; set; }
        public string BillCost { get; set; }
        public string BillName { get; set; }
        public string Chain { get; set; }
        public string FromType { get; set; }
        public string ToType { get; set; }
        public string FinalType { get; set; }
        public string FromDispname { get; set; }
        public string ToDispname { get; set; }
        public string FinalDispname { get; set; }
        public string MissedQueueCalls { get; set; }
    }

    /// <summary>A voicemail message's description file.</summary>
    public class VoicemailXml
    {
        /// <summary>
        /// These names match the voicemail fields of VoicemailEventArgs, so values can be moved
        /// across one to one.
        /// </summary>
        public string Caller_Name { get; set; }
        public string Caller { get; set; }
        public string Duration { get; set; }
        public string FileName { get; set; }
        public string Flags { get; set; }
        public string Created { get; set; }
        public string Notifier { get; set; }
        public string Heard { get; set; }
    }
}
