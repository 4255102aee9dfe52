/*
 * Pairs each kind of phone system change with a payload class. Configuration objects travel
 * wrapped with a TcxEventAction that says whether they were inserted, updated or deleted.
 * Voicemail and recording events instead carry a WatcherEventType and strings that describe the
 * file. Presence and queue-login events carry plain values for each extension, and queue logins
 * are batched into a list.
 */
using System.Collections.Generic;
using RelayServices.Data.TcxClones;

// What the relay sends to its SignalR clients: the method names and the payload types.
namespace RelayServices.Data
{
    /// <summary>The names are the SignalR client method names.</summary>
    public enum HubClientMethodName
    {
        NotificationEventArgsInserted, NotificationEventArgsUpdated, NotificationEventArgsDeleted,
        ConnectionEventArgsInserted, ConnectionEventArgsUpdated, ConnectionEventArgsDeleted,
        DnEventArgsInserted, DnEventArgsUpdated, DnEventArgsDeleted,
        FwdProfileEventArgsInserted, FwdProfileEventArgsUpdated, FwdProfileEventArgsDeleted,
        GroupEventArgsInserted, GroupEventArgsUpdated, GroupEventArgsDeleted,
        OutboundRuleEventArgsInserted, OutboundRuleEventArgsUpdated, OutboundRuleEventArgsDeleted,
        RegistrationEventArgsInserted, RegistrationEventArgsUpdated, RegistrationEventArgsDeleted,
        /// <summary>
        /// These three keep the HubClientMethodName_ prefix inside the member name. Under the
        /// naming rule above, a client has to listen for that full string.
        /// </summary>
        HubClientMethodName_ParameterInsertedAll, HubClientMethodName_ParameterUpdatedAll, HubClientMethodName_ParameterDeletedAll,
        TransactionEventArgInserted, TransactionEventArgsUpdated, TransactionEventArgsDeleted,
        /// <summary>
        /// Unlike the triplets above, each of these names a single kind of event with no Inserted,
        /// Updated or Deleted variants.
        /// </summary>
        PresenceUpdateEvent, QueueLoginStatusUpdateEvent, CreateVoicemailEvent, RecordingFileEvent, CdrFileCreatedEvent
    }

    /// <summary>
    /// Shared by every wrapper below that carries a phone system object. It tells the receiver what
    /// happened to the object in the payload.
    /// </summary>
    public enum TcxEventAction { Inserted, Updated, Deleted }

    /// <summary>
    /// The kind of file change reported by VoicemailEventArgs and RecordingEventArgs.
    /// </summary>
    public enum WatcherEventType { Created, Changed, Unlocked }

    /// <summary>
    /// Extension and EventType place the event, and CreationTime times it. The remaining properties
    /// have the same names as VoicemailXml's fields and are all strings.
    /// </summary>
    public class VoicemailEventArgs
    {
        public string Extension { get; set; }
        public WatcherEventType EventType { get; set; }
        public string CreationTime { get; set; }
        public string Caller_Name { get; set; }
        public string Caller { get; set; }
        public string Duration { get; set; }
        public string FileName { get; set; }
        public string Flags { get; set; }
        public string Created { get; set; }
        public string Notifier { get; set; }
        public string Heard { get; set; }
    }

    /// <summary>
    /// Has the same locating fields as VoicemailEventArgs but no message details.
    /// </summary>
    public class RecordingEventArgs
    {
        public string Extension { get; set; }
        public string FileName { get; set; }
        public WatcherEventType EventType { get; set; }
        public string CreationTime { get; set; }
    }

    public class DnEventArgs
    {
        public TcxEventAction Action { get; set; }
        public DN DN { get; set; }
    }

    public class RegistrationEventArgs
    {
        public TcxEventAction Action { get; set; }
        /// <summary>
        /// The registration travels as an Extension snapshot, not as a RegistrarRecord.
        /// </summary>
        public Extension Registration { get; set; }
    }

    public class ConnectionEventArgs
    {
        public TcxEventAction Action { get; set; }
        public ActiveConnection ActiveConnection { get; set; }
    }

    public class FwdProfileEventArgs
    {
        public TcxEventAction Action { get; set; }
        public FwdProfile FwdProfile { get; set; }
    }

    public class GroupEventArgs
    {
        public TcxEventAction Action { get; set; }
        public Group Group { get; set; }
    }

    public class ParameterEventArgs
    {
        public TcxEventAction Action { get; set; }
        public Parameter Parameter { get; set; }
    }

    public class OutboundRuleEventArgs
    {
        public TcxEventAction Action { get; set; }
        public OutboundRule OutboundRule { get; set; }
    }

    public class PresenceEventArgs
    {
        public string Extension { get; set; }
        /// <summary>
        /// Presence is free text; no enum restricts the value.
        /// </summary>
        public string CurrentPresence { get; set; }
    }

    public class QueueLoginStatus
    {
        public string ExtensionNumber { get; set; }
        public string QueueNumber { get; set; }
        /// <summary>
        /// This is a bool here, while TcxClones models the same state with QueueStatusType.
        /// </summary>
        public bool IsLoggedIn { get; set; }
    }

    public class QueueLoginStatusUpdateEventArgs
    {
        /// <summary>
        /// One event can report several extension and queue login changes at once.
        /// </summary>
        public List<QueueLoginStatus> QueueLoginStatusUpdateList { get; set; }
    }
}
