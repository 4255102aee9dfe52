/*
 * Declares a contract for turning objects from the TCX.Configuration library into the same-named
 * types under RelayServices.Data.TcxClones. Each member takes one source object, a sequence or
 * array of them, or in two cases strings, and returns a nullable result, so callers must handle
 * null. Most members also take an integer depth, and several default it to 1. Many types have both
 * a single-object member and a list member, and list members return List<T> whatever the input
 * shape.
 */
using System.Collections.Generic;
using RelayServices.Data.TcxClones;
using Tcx = TCX.Configuration;

namespace RelayServices.Clone
{
	public interface ITcxObjectCloner
	{
		Extension? CloneExtension(Tcx.Extension originalObject, int cloneDepth = 1);

		/// <summary>
		/// Unlike most members, builds its result from a root path and a file name, both of which
		/// may be null, rather than from a Tcx object.
		/// </summary>
		Cdr? CloneCdr(string? cdrRootPath, string? fileName);

		DN? CloneDN(Tcx.DN originalObject, int cloneDepth = 1);

		List<GroupMember>? CloneGroupMemberArray(IEnumerable<Tcx.GroupMember> originalObjectList, int cloneDepth);

		GroupMember? CloneGroupMember(Tcx.GroupMember originalObject, int cloneDepth);

		Group? CloneGroup(Tcx.Group originalObject, int cloneDepth = 1);

		List<Group>? CloneGroupArray(IEnumerable<Tcx.Group> originalObjectList, int cloneDepth);

		ExtensionRule? CloneExtensionRule(Tcx.ExtensionRule originalObject, int cloneDepth);

		Destination? CloneDestination(Tcx.Destination originalObject, int cloneDepth);

		/// <summary>
		/// This member and the rule call type, condition group, hours, device info, parameter, DN
		/// property and queue status members take no depth argument.
		/// </summary>
		RuleCondition? CloneRuleCondition(Tcx.RuleCondition originalObject);

		RuleCallType? CloneRuleCallType(Tcx.RuleCallType originalObject);

		RuleConditionGroup? CloneRuleConditionGroup(Tcx.RuleConditionGroup originalObject);

		RuleHours? CloneRuleHours(Tcx.RuleHours originalObject);

		/// <summary>
		/// The input sequence is declared nullable here, as for both queue list members and the
		/// registrar and outbound rule arrays; the other list members declare non-null input.
		/// </summary>
		List<ExtensionRule>? CloneExtensionRuleArray(IEnumerable<Tcx.ExtensionRule>? originalObjectList, int cloneDepth);

		DeviceInfo? CloneDeviceInfo(Tcx.DeviceInfo originalObject);

		PhoneDevice? ClonePhoneDevice(Tcx.PhoneDevice originalObject, int cloneDepth);

		List<PhoneDevice>? ClonePhoneDeviceArray(IEnumerable<Tcx.PhoneDevice> originalObjectList, int cloneDepth);

		Parameter? CloneParameter(Tcx.Parameter originalObject);

		ParkExtension? CloneParkExtension(Tcx.ParkExtension originalObject, int cloneDepth);

		List<ParkExtension>? CloneParkExtensionArray(IEnumerable<Tcx.ParkExtension> originalObjectList, int cloneDepth);

		SpecialMenu? CloneSpecialMenu(Tcx.SpecialMenu originalObject, int cloneDepth);

		FaxExtension? CloneFaxExtension(Tcx.FaxExtension originalObject, int cloneDepth);

		List<DN>? CloneDNArray(IEnumerable<Tcx.DN> originalObjectList, int cloneDepth);

		Queue? CloneQueue(Tcx.Queue originalObject, int cloneDepth);

		List<QueueAgent>? CloneQueueAgentArray(IEnumerable<Tcx.QueueAgent> originalObject, int cloneDepth);

		ConferencePlaceExtension? CloneConferencePlaceExtension(Tcx.ConferencePlaceExtension originalObject, int cloneDepth);

		DNProperty? CloneDNProperty(Tcx.DNProperty originalObject);

		List<Extension>? CloneExtensionArray(IEnumerable<Tcx.Extension> originalObjectList, int cloneDepth);

		IVR? CloneIVR(Tcx.IVR originalObject, int cloneDepth);

		List<IVR>? CloneIVRArray(IEnumerable<Tcx.IVR> originalObjectList, int cloneDepth);

		ActiveConnection? CloneActiveConnection(Tcx.ActiveConnection originalObject, int cloneDepth = 1);

		List<ActiveConnection>? CloneActiveConnectionArray(IEnumerable<Tcx.ActiveConnection> originalObjectList, int cloneDepth);

		RingGroup? CloneRingGroup(Tcx.RingGroup originalObject, int cloneDepth);

		List<RingGroup>? CloneRingGroupArray(IEnumerable<Tcx.RingGroup> originalObjectList, int cloneDepth);

		List<Queue>? CloneQueueArray(IEnumerable<Tcx.Queue>? originalObjectList, int cloneDepth);

		/// <summary>
		/// Takes a path string instead of a Tcx object, and unlike CloneCdr the path is not
		/// declared nullable.
		/// </summary>
		VoicemailXml? CloneVoicemailXml(string path);

		NotificationEventArgs? CloneNotificationEventArgs(Tcx.NotificationEventArgs originalObject, int cloneDepth = 1);

		FwdProfile? CloneFwdProfile(Tcx.FwdProfile originalObject, int cloneDepth = 1);

		QueueStatusType? CloneQueueStatusType(Tcx.QueueStatusType originalObject);

		/// <summary>
		/// Takes a nullable array rather than an IEnumerable, as does CloneOutboundRuleArray.
		/// </summary>
		List<RegistrarRecord>? CloneRegistrarRecordArray(Tcx.RegistrarRecord[]? originalObject, int cloneDepth = 1);

		RegistrarRecord? CloneRegistrarRecord(Tcx.RegistrarRecord originalObject, int cloneDepth);

		List<OutboundRule>? CloneOutboundRuleArray(Tcx.OutboundRule[]? originalObject, int cloneDepth);

		OutboundRule? CloneOutboundRule(Tcx.OutboundRule originalObject, int cloneDepth = 1);

		/// <summary>
		/// Has the same signature as CloneQueueArray, so a caller can choose between the two only
		/// by name.
		/// </summary>
		List<Queue>? CloneQueueArray2(IEnumerable<Tcx.Queue>? originalObjectList, int cloneDepth);
	}
}
