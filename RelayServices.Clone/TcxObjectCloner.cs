/*
 * Copies the phone system's live configuration objects into the service's own clone types. It also
 * reads call-record files and voicemail description files from disk into clones. Each
 * single-object method returns null for a null source and maps fields by hand. Nested objects go
 * through Nested or NestedList, which spend the cloneDepth budget, so the walk stops after a
 * bounded number of levels even where objects refer back to each other. List methods all go
 * through CloneList, which logs a failure and returns null for the whole list. CloneDN and
 * CloneConfObject choose the specific cloner from the object's runtime type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.Extensions.Logging;
using RelayServices.Data.TcxClones;
using Tcx = TCX.Configuration;

namespace RelayServices.Clone
{
	/// <summary>
	/// Copies the live object's values into its clone. A nested object is followed while
	/// cloneDepth is above 0 and cloned one level less deep; a nested list costs a level of its
	/// own, so it is filled from cloneDepth 2 on.
	/// </summary>
	public class TcxObjectCloner : ITcxObjectCloner
	{
		/// <summary>
		/// These are Cdr's properties sorted by metadata token, which follows their declaration
		/// order, so field i of a call-record line goes to the i-th property. Adding or reordering
		/// Cdr properties changes both this mapping and the field count a line must have.
		/// </summary>
		private static readonly PropertyInfo[] CdrFields = typeof(Cdr).GetProperties().OrderBy(p => p.MetadataToken).ToArray();
		private readonly ILogger _log;

		public TcxObjectCloner(ILogger<TcxObjectCloner> logger) => _log = logger;

		/// <summary>A null list gives an empty list; a failure is logged and gives null.</summary>
		private List<TClone>? CloneList<TOriginal, TClone>(IEnumerable<TOriginal>? originalObjectList, int cloneDepth, Func<TOriginal, int, TClone?> clone)
		{
			try
			{
				// The ! only silences the nullable warning, so a null source element or a null
				// clone becomes a null entry in the list. ToList runs the cloning inside the try,
				// so a failure in any element loses the whole list.
				return originalObjectList == null ? new List<TClone>() : originalObjectList.Select(o => clone(o, cloneDepth)!).ToList();
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Each nested object costs one level. For example, CloneExtension at depth 1 clones its
		/// CurrentProfile at depth 0, and at depth 0 nothing nested is followed.
		/// </summary>
		private static T? Nested<TOriginal, T>(TOriginal? original, int cloneDepth, Func<TOriginal, int, T?> clone) where TOriginal : class where T : class =>
			cloneDepth > 0 && original != null ? clone(original, cloneDepth - 1) : null;

		/// <summary>
		/// A list costs two levels, one for the list and one for its items. At depth 1 lists are
		/// null; at depth 2 their items are cloned at depth 0 with no further nesting.
		/// </summary>
		private static List<T>? NestedList<T>(int cloneDepth, Func<int, List<T>?> clone) =>
			cloneDepth > 1 ? clone(cloneDepth - 2) : null;

		/// <summary>
		/// Sets the ID and Number shared by every DN-derived clone and returns the same instance,
		/// so an object initializer can be wrapped in this call.
		/// </summary>
		private static T CopyDN<T>(Tcx.DN originalObject, T clone) where T : DN
		{
			clone.ID = originalObject.ID;
			clone.Number = originalObject.Number;
			return clone;
		}

		/// <summary>
		/// At the default depth 1 this yields the profile but null device and rule lists. Depth 2
		/// adds both lists, with items cloned at depth 0, so each rule's Forward is null.
		/// </summary>
		public Extension? CloneExtension(Tcx.Extension originalObject, int cloneDepth = 1) => originalObject == null ? null : CopyDN(originalObject, new Extension
		{
			FirstName = originalObject.FirstName,
			LastName = originalObject.LastName,
			EmailAddress = originalObject.EmailAddress,
			AuthID = originalObject.AuthID,
			AuthPassword = originalObject.AuthPassword,
			VMPIN = originalObject.VMPIN,
			OutboundCallerID = originalObject.OutboundCallerID,
			SIPID = originalObject.SIPID,
			Enabled = originalObject.Enabled,
			VMEnabled = originalObject.VMEnabled,
			RecordCalls = originalObject.RecordCalls,
			QueueStatus = (QueueStatusType)originalObject.QueueStatus,
			CurrentProfile = Nested(originalObject.CurrentProfile, cloneDepth, CloneFwdProfile),
			PhoneDevices = NestedList(cloneDepth, d => ClonePhoneDeviceArray(originalObject.PhoneDevices, d)),
			ForwardingRules = NestedList(cloneDepth, d => CloneExtensionRuleArray(originalObject.ForwardingRules, d))
		});

		public List<Extension>? CloneExtensionArray(IEnumerable<Tcx.Extension> originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneExtension);

		/// <summary>
		/// Arms are tried in order. A DN of any unlisted subtype, a park extension for example,
		/// becomes a plain DN with only ID and Number.
		/// </summary>
		public DN? CloneDN(Tcx.DN originalObject, int cloneDepth = 1) => originalObject switch
		{
			null => null,
			Tcx.Extension extension => CloneExtension(extension, cloneDepth),
			Tcx.Queue queue => CloneQueue(queue, cloneDepth),
			Tcx.RingGroup ringGroup => CloneRingGroup(ringGroup, cloneDepth),
			Tcx.IVR ivr => CloneIVR(ivr, cloneDepth),
			_ => CopyDN(originalObject, new DN())
		};

		public List<DN>? CloneDNArray(IEnumerable<Tcx.DN> originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneDN);

		/// <summary>
		/// The member's DN costs one level, so at depth 0 only RoleTag is copied.
		/// </summary>
		public GroupMember? CloneGroupMember(Tcx.GroupMember originalObject, int cloneDepth) => originalObject == null ? null : new GroupMember
		{
			DN = Nested(originalObject.DN, cloneDepth, CloneDN),
			RoleTag = originalObject.RoleTag
		};

		public List<GroupMember>? CloneGroupMemberArray(IEnumerable<Tcx.GroupMember> originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneGroupMember);

		/// <summary>
		/// At the default depth 1 GroupMembers is null. Depth 2 gives members whose DN is null, and
		/// depth 3 gives members with their DN cloned at depth 0.
		/// </summary>
		public Group? CloneGroup(Tcx.Group originalObject, int cloneDepth = 1) => originalObject == null ? null : new Group
		{
			ID = originalObject.ID,
			Name = originalObject.Name,
			GroupMembers = NestedList(cloneDepth, d => CloneGroupMemberArray(originalObject.GroupMembers, d))
		};

		public List<Group>? CloneGroupArray(IEnumerable<Tcx.Group> originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneGroup);

		public ExtensionRule? CloneExtensionRule(Tcx.ExtensionRule originalObject, int cloneDepth) => originalObject == null ? null : new ExtensionRule
		{
			Data = originalObject.Data,
			Forward = Nested(originalObject.Forward, cloneDepth, CloneDestination)
		};

		public List<ExtensionRule>? CloneExtensionRuleArray(IEnumerable<Tcx.ExtensionRule>? originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneExtensionRule);

		/// <summary>
		/// To is cast by numeric value, so the clone enum must keep the source's values; the same
		/// holds for every enum cast in this class.
		/// </summary>
		public Destination? CloneDestination(Tcx.Destination originalObject, int cloneDepth) => originalObject == null ? null : new Destination
		{
			To = (DestinationType)originalObject.To,
			External = originalObject.External,
			Internal = Nested(originalObject.Internal, cloneDepth, CloneDN)
		};

		/// <summary>
		/// Only presence is kept: a non-null source gives an empty clone with no fields copied,
		/// here and in the three rule cloners below.
		/// </summary>
		public RuleCondition? CloneRuleCondition(Tcx.RuleCondition originalObject) => originalObject == null ? null : new RuleCondition();

		public RuleCallType? CloneRuleCallType(Tcx.RuleCallType originalObject) => originalObject == null ? null : new RuleCallType();

		public RuleConditionGroup? CloneRuleConditionGroup(Tcx.RuleConditionGroup originalObject) => originalObject == null ? null : new RuleConditionGroup();

		public RuleHours? CloneRuleHours(Tcx.RuleHours originalObject) => originalObject == null ? null : new RuleHours();

		public DeviceInfo? CloneDeviceInfo(Tcx.DeviceInfo originalObject) => originalObject == null ? null : new DeviceInfo
		{
			MAC = originalObject.MAC,
			NetworkAddress = originalObject.NetworkAddress,
			UserAgent = originalObject.UserAgent
		};

		public PhoneDevice? ClonePhoneDevice(Tcx.PhoneDevice originalObject, int cloneDepth) => originalObject == null ? null : new PhoneDevice
		{
			Interface = originalObject.Interface,
			MAC = originalObject.MAC,
			ProvisioningFilename = originalObject.ProvisioningFilename,
			ProvisioningFilename2 = originalObject.ProvisioningFilename2,
			Settings = originalObject.Settings,
			TemplateFilename = originalObject.TemplateFilename
		};

		public List<PhoneDevice>? ClonePhoneDeviceArray(IEnumerable<Tcx.PhoneDevice> originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, ClonePhoneDevice);

		public Parameter? CloneParameter(Tcx.Parameter originalObject) => originalObject == null ? null : new Parameter
		{
			Name = originalObject.Name,
			Value = originalObject.Value
		};

		/// <summary>
		/// For park extensions and the fax, conference and special-menu cloners below, only ID and
		/// Number are copied.
		/// </summary>
		public ParkExtension? CloneParkExtension(Tcx.ParkExtension originalObject, int cloneDepth) =>
			originalObject == null ? null : CopyDN(originalObject, new ParkExtension());

		public List<ParkExtension>? CloneParkExtensionArray(IEnumerable<Tcx.ParkExtension> originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneParkExtension);

		public SpecialMenu? CloneSpecialMenu(Tcx.SpecialMenu originalObject, int cloneDepth) =>
			originalObject == null ? null : CopyDN(originalObject, new SpecialMenu());

		public FaxExtension? CloneFaxExtension(Tcx.FaxExtension originalObject, int cloneDepth) =>
			originalObject == null ? null : CopyDN(originalObject, new FaxExtension());

		public ConferencePlaceExtension? CloneConferencePlaceExtension(Tcx.ConferencePlaceExtension originalObject, int cloneDepth) =>
			originalObject == null ? null : CopyDN(originalObject, new ConferencePlaceExtension());

		/// <summary>
		/// Members and QueueAgents each cost two levels, so both are null at depth 1;
		/// PollingStrategy is stored as the enum's name.
		/// </summary>
		public Queue? CloneQueue(Tcx.Queue originalObject, int cloneDepth) => originalObject == null ? null : CopyDN(originalObject, new Queue
		{
			Name = originalObject.Name,
			PollingStrategy = originalObject.PollingStrategy.ToString(),
			Members = NestedList(cloneDepth, d => CloneDNArray(originalObject.Members, d)),
			QueueAgents = NestedList(cloneDepth, d => CloneQueueAgentArray(originalObject.QueueAgents, d))
		});

		public List<Queue>? CloneQueueArray(IEnumerable<Tcx.Queue>? originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneQueue);

		/// <summary>Like CloneQueueArray, but follows at most one level below each queue.</summary>
		public List<Queue>? CloneQueueArray2(IEnumerable<Tcx.Queue>? originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, Math.Min(cloneDepth, 1), CloneQueue);

		/// <summary>
		/// Only the queue's Number is copied, not a queue clone, so that step spends no depth;
		/// QueueNumber is null when the agent has no queue.
		/// </summary>
		private QueueAgent? CloneQueueAgent(Tcx.QueueAgent originalObject, int cloneDepth) => originalObject == null ? null : new QueueAgent
		{
			DN = Nested(originalObject.DN, cloneDepth, CloneDN),
			QueueNumber = originalObject.Queue?.Number,
			QueueStatus = (QueueStatusType)originalObject.QueueStatus,
			SkillGroup = originalObject.SkillGroup
		};

		public List<QueueAgent>? CloneQueueAgentArray(IEnumerable<Tcx.QueueAgent> originalObject, int cloneDepth) =>
			CloneList(originalObject, cloneDepth, CloneQueueAgent);

		public DNProperty? CloneDNProperty(Tcx.DNProperty originalObject) => originalObject == null ? null : new DNProperty
		{
			Name = originalObject.Name,
			Value = originalObject.Value
		};

		/// <summary>
		/// TimeoutForwardDN costs one level, and TimeoutForwardType is stored as the enum's name.
		/// </summary>
		public IVR? CloneIVR(Tcx.IVR originalObject, int cloneDepth) => originalObject == null ? null : CopyDN(originalObject, new IVR
		{
			Name = originalObject.Name,
			PromptFilename = originalObject.PromptFilename,
			Timeout = originalObject.Timeout,
			TimeoutForwardType = originalObject.TimeoutForwardType.ToString(),
			TimeoutForwardDN = Nested(originalObject.TimeoutForwardDN, cloneDepth, CloneDN)
		});

		public List<IVR>? CloneIVRArray(IEnumerable<Tcx.IVR> originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneIVR);

		/// <summary>
		/// AttachedData goes into a new dictionary, so later changes to the live connection's data
		/// do not reach the clone; a null AttachedData makes the constructor throw.
		/// </summary>
		public ActiveConnection? CloneActiveConnection(Tcx.ActiveConnection originalObject, int cloneDepth = 1) => originalObject == null ? null : new ActiveConnection
		{
			ID = originalObject.ID,
			CallID = originalObject.CallID,
			CallConnectionID = originalObject.CallConnectionID,
			Status = (ConnectionStatus)originalObject.Status,
			ExternalParty = originalObject.ExternalParty,
			HistoryIDOfTheCall = originalObject.HistoryIDOfTheCall,
			AttachedData = new Dictionary<string, string>(originalObject.AttachedData),
			DN = Nested(originalObject.DN, cloneDepth, CloneDN),
			InternalParty = Nested(originalObject.InternalParty, cloneDepth, CloneDN)
		};

		public List<ActiveConnection>? CloneActiveConnectionArray(IEnumerable<Tcx.ActiveConnection> originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneActiveConnection);

		public RingGroup? CloneRingGroup(Tcx.RingGroup originalObject, int cloneDepth) => originalObject == null ? null : CopyDN(originalObject, new RingGroup
		{
			Name = originalObject.Name,
			Members = NestedList(cloneDepth, d => CloneDNArray(originalObject.Members, d))
		});

		public List<RingGroup>? CloneRingGroupArray(IEnumerable<Tcx.RingGroup> originalObjectList, int cloneDepth) =>
			CloneList(originalObjectList, cloneDepth, CloneRingGroup);

		/// <summary>
		/// ConfObject spends one level the way Nested does, but the object's type is unknown here,
		/// so CloneConfObject picks the cloner; at depth 0 it is null.
		/// </summary>
		public NotificationEventArgs? CloneNotificationEventArgs(Tcx.NotificationEventArgs originalObject, int cloneDepth = 1) => originalObject == null ? null : new NotificationEventArgs
		{
			EntityName = originalObject.EntityName,
			RecID = originalObject.RecID,
			ConfObject = cloneDepth > 0 ? CloneConfObject(originalObject.ConfObject, cloneDepth - 1) : null
		};

		/// <summary>The snapshot of an event's object, or null for a kind that has no clone.</summary>
		private object? CloneConfObject(object confObject, int cloneDepth) => confObject switch
		{
			Tcx.DN dn => CloneDN(dn, cloneDepth),
			Tcx.ActiveConnection connection => CloneActiveConnection(connection, cloneDepth),
			Tcx.Group group => CloneGroup(group, cloneDepth),
			Tcx.FwdProfile profile => CloneFwdProfile(profile, cloneDepth),
			Tcx.OutboundRule rule => CloneOutboundRule(rule, cloneDepth),
			Tcx.Parameter parameter => CloneParameter(parameter),
			Tcx.RegistrarRecord record => CloneRegistrarRecord(record, cloneDepth),
			_ => null
		};

		public FwdProfile? CloneFwdProfile(Tcx.FwdProfile originalObject, int cloneDepth = 1) => originalObject == null ? null : new FwdProfile
		{
			Name = originalObject.Name,
			ForceQueueStatus = originalObject.ForceQueueStatus
		};

		/// <summary>
		/// This is a plain numeric cast, so the result is never null.
		/// </summary>
		public QueueStatusType? CloneQueueStatusType(Tcx.QueueStatusType originalObject) => (QueueStatusType)originalObject;

		/// <summary>
		/// The array converts to IEnumerable for CloneList, so a null array gives an empty list.
		/// </summary>
		public List<RegistrarRecord>? CloneRegistrarRecordArray(Tcx.RegistrarRecord[]? originalObject, int cloneDepth = 1) =>
			CloneList(originalObject, cloneDepth, CloneRegistrarRecord);

		public RegistrarRecord? CloneRegistrarRecord(Tcx.RegistrarRecord originalObject, int cloneDepth) => originalObject == null ? null : new RegistrarRecord
		{
			ID = originalObject.ID,
			Contact = originalObject.Contact,
			UserAgent = originalObject.UserAgent
		};

		public List<OutboundRule>? CloneOutboundRuleArray(Tcx.OutboundRule[]? originalObject, int cloneDepth) =>
			CloneList(originalObject, cloneDepth, CloneOutboundRule);

		public OutboundRule? CloneOutboundRule(Tcx.OutboundRule originalObject, int cloneDepth = 1) => originalObject == null ? null : new OutboundRule
		{
			ID = originalObject.ID,
			Name = originalObject.Name,
			Prefix = originalObject.Prefix,
			Priority = originalObject.Priority
		};

		/// <summary>
		/// Reads the call record line ("Call " and 27 comma-separated fields, as the relay's CDR
		/// template writes it) from the file; null when either argument is null or the file holds
		/// no such line.
		/// </summary>
		public Cdr? CloneCdr(string? cdrRootPath, string? fileName)
		{
			try
			{
				if (cdrRootPath == null || fileName == null) return null;
				// Only the first line starting with "Call " is read. ReadLines reads lazily, and
				// the file is closed once FirstOrDefault returns.
				var line = File.ReadLines(Path.Combine(cdrRootPath, fileName)).FirstOrDefault(l => l.StartsWith("Call "));
				// The split is on every comma, with no quoting, so a field that contains a comma
				// raises the count and the line is rejected below.
				var fields = line?.Substring("Call ".Length).Split(',');
				// The count must equal Cdr's property count exactly. For example, a line one field
				// short gives null rather than a partial record.
				if (fields == null || fields.Length != CdrFields.Length) return null;
				var cdr = new Cdr();
				// SetValue assigns raw strings, so a Cdr property that is not a writable string
				// throws, and the error is logged and gives null.
				for (int i = 0; i < fields.Length; i++) CdrFields[i].SetValue(cdr, fields[i]);
				return cdr;
			}
			catch (Exception ex)
			{
				// The exception's message is logged as a structured parameter next to the file
				// name.
				_log.LogError("CloneCdr {fileName}: {error}", fileName, ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Reads a voicemail description file (VOICEMSG with FILE, FLAGS, CREATED, NOTIFIED and an
		/// optional HEARD). A path given without its ".xml" is tried with it; a missing or
		/// unreadable file gives null.
		/// </summary>
		public VoicemailXml? CloneVoicemailXml(string path)
		{
			try
			{
				// A path that already ends in .xml and is missing becomes "….xml.xml", which also
				// misses and gives null.
				if (!File.Exists(path)) path += ".xml";
				if (!File.Exists(path)) return null;
				var document = new XmlDocument();
				document.Load(path);
				// The ! asserts a VOICEMSG root element; without one, the next line throws
				// NullReferenceException, which the catch below logs before returning null.
				var message = document["VOICEMSG"]!;
				// FILE is optional. Without it, the caller, caller name, duration and file name
				// are empty, while GetAttribute already gives empty text for a missing attribute.
				var file = message["FILE"];
				return new VoicemailXml
				{
					Caller_Name = file?.GetAttribute("CALLER_NAME") ?? string.Empty,
					Caller = file?.GetAttribute("CALLER") ?? string.Empty,
					Duration = file?.GetAttribute("DURATION") ?? string.Empty,
					FileName = file?.InnerText ?? string.Empty,
					Flags = message["FLAGS"]?.InnerText ?? string.Empty,
					Created = message["CREATED"]?.InnerText ?? string.Empty,
					Notifier = message["NOTIFIED"]?.InnerText ?? string.Empty,
					Heard = message["HEARD"]?.InnerText ?? string.Empty
				};
			}
			catch (Exception ex)
			{
				// The logged path includes any ".xml" added above.
				_log.LogError("CloneVoicemailXml {path}: {error}", path, ex.Message);
				return null;
			}
		}
	}

	/// <summary>Helpers for clone types; V1Controller imports it statically.</summary>
	public static class ClassCloner
	{
	}
}
