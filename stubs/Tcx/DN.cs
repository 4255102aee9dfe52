// Stand-in for the 3CX phone system API: numbered objects (DNs) and their memberships.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace TCX.Configuration
{
    public class DN : Entity, IDisposable
    {
        internal override string EntityName => "DN";
        internal readonly Dictionary<string, DNProperty> properties = new Dictionary<string, DNProperty>();
        internal readonly List<RegistrarRecord> registrations = new List<RegistrarRecord>();

        public string Number { get; set; }

        public ActiveConnection[] GetActiveConnections() =>
            System == null ? new ActiveConnection[0] : System.GetActiveConnections().Where(c => c.DN == this).ToArray();

        public RegistrarRecord[] GetRegistrarContactsEx() => registrations.ToArray();

        public string[] GetRegistrarContacts() => registrations.Select(r => r.Contact).ToArray();

        public DNProperty GetPropertyByName(string name) => properties.TryGetValue(name, out var property) ? property : null;

        public IEnumerable<DNProperty> GetProperties() => properties.Values.ToArray();

        public string GetPropertyValue(string name) => GetPropertyByName(name)?.Value;

        public void SetProperty(string name, string value) => properties[name] = new DNProperty { Name = name, Value = value };

        public void SetProperty(string name, string value, PropertyType type, string description) =>
            properties[name] = new DNProperty { Name = name, Value = value, Type = type, Description = description };

        public void DeleteProperty(string name) => properties.Remove(name);

        public void Dispose() { }
    }

    public class DNProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public PropertyType Type { get; set; }
        public string Description { get; set; }
    }

    public class FwdProfile
    {
        public string Name { get; set; }
        /// <summary>-1 when the profile forces no queue status, else a QueueStatusType value.</summary>
        public int ForceQueueStatus { get; set; } = -1;
    }

    public class Extension : DN
    {
        private GroupMember[] newGroupMembers;
        private PhoneDevice[] phoneDevices = new PhoneDevice[0];
        internal bool devicesChanged;
        private FwdProfile savedProfile;

        public Extension()
        {
            FwdProfiles = new[] { "Available", "Away", "Out of office", "Custom 1", "Custom 2" }
                .Select(name => new FwdProfile { Name = name }).ToArray();
            CurrentProfile = savedProfile = FwdProfiles.First();
        }

        public string AuthID { get; set; }
        public string AuthPassword { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OutboundCallerID { get; set; }
        public string SIPID { get; set; }
        public string VMPIN { get; set; }
        public bool Enabled { get; set; } = true;
        public bool VMEnabled { get; set; }
        public VMEmailOptionsType VMEmailOptions { get; set; }
        public bool RecordCalls { get; set; }
        public bool DeliverAudio { get; set; }
        public bool SupportReinvite { get; set; }
        public bool SupportReplaces { get; set; }
        public bool EnableSRTP { get; set; }
        public bool Internal { get; set; }
        public DateTime OverrideExpiresAt { get; set; }
        public FwdProfile CurrentProfile { get; set; }
        public FwdProfile CurrentProfileOverride { get; set; }
        public bool IsOverrideActiveNow => CurrentProfileOverride != null && OverrideExpiresAt > DateTime.Now;
        public IEnumerable<FwdProfile> FwdProfiles { get; set; }
        public QueueStatusType QueueStatus { get; set; }
        public IEnumerable<ExtensionRule> ForwardingRules { get; set; } = new ExtensionRule[0];

        public PhoneDevice[] PhoneDevices
        {
            get => phoneDevices;
            set { phoneDevices = value ?? new PhoneDevice[0]; devicesChanged = true; }
        }

        public PhoneDevice CreatePhoneDevice() => new PhoneDevice();

        /// <summary>The extension's group memberships; a new set takes effect on Save.</summary>
        [IgnoreDataMember]
        public GroupMember[] GroupMembers
        {
            get => newGroupMembers ?? (System?.GetExtensionGroups() ?? new Group[0]).SelectMany(g => g.GroupMembers).Where(m => m.DN == this).ToArray();
            set => newGroupMembers = value;
        }

        [IgnoreDataMember]
        public QueueAgent[] QueueMembership =>
            (System?.GetQueues() ?? new Queue[0]).SelectMany(q => q.QueueAgents).Where(a => a.DN == this).ToArray();

        public Queue[] GetQueues() => QueueMembership.Select(a => a.Queue).ToArray();

        public override void Save()
        {
            base.Save();
            if (newGroupMembers != null)
            {
                foreach (var group in System.GetExtensionGroups())
                {
                    var wanted = newGroupMembers.Where(m => m.Group == group).ToList();
                    group.members.RemoveAll(m => m.DN == this && !wanted.Contains(m));
                    group.members.AddRange(wanted.Where(m => !group.members.Contains(m)));
                }
                newGroupMembers = null;
            }
            if (CurrentProfile != savedProfile)
            {
                savedProfile = CurrentProfile;
                System.NotifyUpdated("FWDPROFILE", CurrentProfile);
            }
            if (devicesChanged)
            {
                devicesChanged = false;
                System.NotifyUpdated("REGISTRATION", this);
            }
        }
    }

    public class Queue : DN
    {
        internal readonly List<QueueAgent> agents = new List<QueueAgent>();
        private DN[] newMembers;

        public string Name { get; set; }
        public PollingStrategyType PollingStrategy { get; set; }
        public Destination ForwardNoAnswer { get; set; } = new Destination();
        public string OnHoldFile { get; set; }
        public string IntroFile { get; set; }
        public bool EnableIntro { get; set; }
        public int RingTimeout { get; set; }
        public QueueAgent[] QueueManagers { get; set; } = new QueueAgent[0];

        /// <summary>The queue's agents; a new set takes effect on Save, and agents that stay keep their settings.</summary>
        public DN[] Members
        {
            get => newMembers ?? agents.Select(a => a.DN).ToArray();
            set => newMembers = value;
        }

        public QueueAgent[] QueueAgents => agents.ToArray();

        public override void Save()
        {
            if (newMembers != null)
            {
                agents.RemoveAll(a => !newMembers.Contains(a.DN));
                agents.AddRange(newMembers.Where(dn => !agents.Any(a => a.DN == dn))
                    .Select(dn => new QueueAgent { Queue = this, DN = dn, QueueStatus = QueueStatusType.QALoggedInQueue }));
                newMembers = null;
            }
            base.Save();
        }
    }

    public class QueueAgent
    {
        [IgnoreDataMember]
        public Queue Queue { get; set; }
        public DN DN { get; set; }
        public QueueStatusType QueueStatus { get; set; }
        public string SkillGroup { get; set; }
    }

    public class RingGroup : DN
    {
        public string Name { get; set; }
        public DN[] Members { get; set; } = new DN[0];
    }

    public class IVR : DN
    {
        public string Name { get; set; }
        public string PromptFilename { get; set; }
        public ushort Timeout { get; set; }
        public IVRForwardType TimeoutForwardType { get; set; }
        public DN TimeoutForwardDN { get; set; }
    }

    public class RoutePoint : DN
    {
        public string Name { get; set; }
        public string Source { get; set; }
    }

    public class ParkExtension : DN { }

    public class ConferencePlaceExtension : DN { }

    public class FaxExtension : DN { }

    public class SpecialMenu : DN { }

    public class Group : Entity
    {
        internal override string EntityName => "GRP";
        internal readonly List<GroupMember> members = new List<GroupMember>();
        private DN[] newMembers;

        public string Name { get; set; }

        /// <summary>The group's member DNs; a new set takes effect on Save.</summary>
        public DN[] Members
        {
            get => newMembers ?? members.Select(m => m.DN).ToArray();
            set => newMembers = value;
        }

        public IEnumerable<GroupMember> GroupMembers => members.ToArray();

        public GroupMember CreateGroupMember(DN dn) => new GroupMember { DN = dn, Group = this, RoleTag = "" };

        public override void Save()
        {
            if (newMembers != null)
            {
                members.RemoveAll(m => !newMembers.Contains(m.DN));
                members.AddRange(newMembers.Where(dn => !members.Any(m => m.DN == dn)).Select(CreateGroupMember));
                newMembers = null;
            }
            base.Save();
        }
    }

    public class GroupMember
    {
        public DN DN { get; set; }
        [IgnoreDataMember]
        public Group Group { get; set; }
        public string RoleTag { get; set; }
    }
}
