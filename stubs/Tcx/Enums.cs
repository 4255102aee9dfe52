// Stand-in for the 3CX phone system API: the enums the relay uses.
namespace TCX.Configuration
{
    public enum ConnectionStatus { Undefined = 0, Dialing = 1, Ringing = 2, Connected = 3, Hold = 4, Held = 5 }

    public enum QueueStatusType
    {
        QALoggedOffQueue = 0,
        QALoggedInQueue = 1,
        LOGGED_OUT = QALoggedOffQueue,
        LOGGED_IN = QALoggedInQueue
    }

    public enum PropertyType { Text }

    public enum PollingStrategyType { RingAll, PerAgentSkills }

    public enum IVRForwardType { EndCall, Extension, RingGroup, Queue, IVR, VoiceMail, CallByName, RepeatPrompt, CustomInput }

    public enum DestinationType { None = 0, Extension = 1, Queue = 2, RingGroup = 3, IVR = 4, External = 5, Internal = 6 }

    public enum VMEmailOptionsType { None, Notification, Attachment, AttachmentAndDelete }

    public enum RecordingAction { Stop = 0, Start = 1 }
}

namespace TCX.Configuration.Exceptions
{
    public class ObjectAlreadyExistsException : System.Exception
    {
        public ObjectAlreadyExistsException(string message) : base(message) { }
    }
}

namespace TCX.PBXAPI
{
    public class PBXConnection
    {
        public enum BargeInMode { BargeIn, Listen, Whisper }
    }
}
