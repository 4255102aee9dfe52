// Stand-in for the 3CX phone system API: a plain in-memory phone system that needs no server.
// Its starting state comes from the JSON data file named by the environment variable
// TCX_PHONESYSTEM_DATA (default: phonesystem.json beside this assembly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TCX.PBXAPI;

namespace TCX.Configuration
{
    /// <summary>
    /// An in-memory phone system: Reset builds one, fills it from the JSON file named by
    /// TCX_PHONESYSTEM_DATA (or phonesystem.json in the base directory, which is skipped if absent)
    /// and makes it Root, which PsTypeEventListener and entities saved without a system then use.
    /// Entities live in one list in insertion order. Store gives a new entity the next shared ID if
    /// it has none and raises Inserted, a known entity raises Updated, and Remove raises Deleted
    /// only when the entity was present. Each call is the set of ActiveConnection legs that share a
    /// CallID. A number that is no DN gets only a Dialing caller leg with that number as external
    /// party. An internal callee gets a Ringing leg carrying its first registration's contact.
    /// Drop, transfer, barge-in and record throw ArgumentException when the DN, connection or
    /// extension is not found in the call; join does not. WaitForConnect always answers true and
    /// Disconnect does nothing.
    /// </summary>
    public interface IPhoneSystem { }

    public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);

    public class NotificationEventArgs : EventArgs
    {
        public string EntityName { get; set; }
        public object ConfObject { get; set; }
        public int RecID { get; set; }
    }

    /// <summary>Anything the phone system stores and finds by ID; saving and deleting raise its events.</summary>
    public abstract class Entity
    {
        internal PhoneSystem System;
        internal abstract string EntityName { get; }
        public int ID { get; set; }

        public virtual void Save() => (System ?? PhoneSystem.Root).Store(this);

        public virtual void Delete() => System?.Remove(this);
    }

    public class PhoneSystem : IPhoneSystem
    {
        public static PhoneSystem Root { get; private set; }
        public static string ApplicationName => AppDomain.CurrentDomain.FriendlyName;
        public static string CfgServerHost { get; set; }
        public static int CfgServerPort { get; set; }
        public static string CfgServerUser { get; set; }
        public static string CfgServerPassword { get; set; }

        public event NotificationEventHandler Inserted;
        public event NotificationEventHandler Updated;
        public event NotificationEventHandler Deleted;

        internal readonly List<Entity> objects = new List<Entity>();
        internal readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
        internal readonly Tenant tenant = new Tenant();
        internal int MaxSimCalls;
        private readonly List<DeviceInfo> detectedDevices = new List<DeviceInfo>();
        private int nextId;
        private int nextCallId;

        /// <summary>Makes a new phone system from the data file and makes it the root.</summary>
        public static PhoneSystem Reset(string applicationName, string host, int port, string user, string password, object a, object b, object c)
        {
            var ps = new PhoneSystem();
            ps.tenant.System = ps;
            var path = Environment.GetEnvironmentVariable("TCX_PHONESYSTEM_DATA");
            if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "phonesystem.json");
            if (File.Exists(path)) PhoneSystemData.Load(ps, File.ReadAllText(path));
            Root = ps;
            return ps;
        }

        public bool WaitForConnect(TimeSpan timeout) => true;

        public void Disconnect() { }

        internal int NextId() => ++nextId;

        internal void Store(Entity entity)
        {
            entity.System = this;
            bool inserted = !objects.Contains(entity);
            if (inserted)
            {
                if (entity.ID == 0) entity.ID = NextId();
                objects.Add(entity);
            }
            Notify(inserted ? Inserted : Updated, entity.EntityName, entity);
        }

        internal void Remove(Entity entity)
        {
            if (objects.Remove(entity)) Notify(Deleted, entity.EntityName, entity);
        }

        internal void Notify(NotificationEventHandler handler, string entityName, object obj)
        {
            handler?.Invoke(this, new NotificationEventArgs { EntityName = entityName, ConfObject = obj, RecID = (obj as Entity)?.ID ?? 0 });
        }

        internal void NotifyUpdated(string entityName, object obj) => Notify(Updated, entityName, obj);

        #region Configuration
        public string GetParameterValue(string name) => parameters.TryGetValue(name, out var value) ? value : null;

        public Parameter GetParameterByName(string name) => parameters.TryGetValue(name, out var value) ? new Parameter { Name = name, Value = value } : null;

        public void SetParameter(string name, string value)
        {
            bool inserted = !parameters.ContainsKey(name);
            parameters[name] = value;
            Notify(inserted ? Inserted : Updated, "PARAMETER", new Parameter { Name = name, Value = value });
        }

        public Tenant GetTenant() => tenant;

        public T GetByID<T>(int id) where T : Entity => objects.OfType<T>().FirstOrDefault(o => o.ID == id);

        public T[] GetAll<T>() where T : Entity => objects.OfType<T>().ToArray();

        public DN GetDNByNumber(string number) => objects.OfType<DN>().FirstOrDefault(d => d.Number == number);

        public DN[] GetDN() => GetAll<DN>();
        public Extension[] GetExtensions() => GetAll<Extension>();
        public Queue[] GetQueues() => GetAll<Queue>();
        public RingGroup[] GetRingGroups() => GetAll<RingGroup>();
        public IVR[] GetIVRs() => GetAll<IVR>();
        public RoutePoint[] GetRoutePoints() => GetAll<RoutePoint>();
        public ParkExtension[] GetParkExtensions() => GetAll<ParkExtension>();
        public Group[] GetExtensionGroups() => GetAll<Group>();
        public OutboundRule[] GetOutboundRules() => GetAll<OutboundRule>();
        public Group GetGroupByName(string name) => objects.OfType<Group>().FirstOrDefault(g => g.Name == name);
        public IEnumerable<DeviceInfo> GetDetectedDevices() => detectedDevices.ToArray();
        internal void AddDetectedDevice(DeviceInfo device) => detectedDevices.Add(device);

        /// <summary>Commands go to phones and other outside parts; the stand-in keeps the last one of each name.</summary>
        public void InvokeCommand(string command, Dictionary<string, string> body)
        {
            InvokedCommands[command] = new Dictionary<string, string>(body);
        }

        public Dictionary<string, Dictionary<string, string>> InvokedCommands { get; } = new Dictionary<string, Dictionary<string, string>>();
        #endregion

        #region Calls
        public ActiveConnection[] GetActiveConnections() => GetAll<ActiveConnection>();

        public Dictionary<uint, List<ActiveConnection>> GetActiveConnectionsByCallID() =>
            GetActiveConnections().GroupBy(c => (uint)c.CallID).ToDictionary(g => g.Key, g => g.ToList());

        private ActiveConnection[] CallParties(int callId) => GetActiveConnections().Where(c => c.CallID == callId).ToArray();

        private ActiveConnection Connect(int callId, DN dn, string externalParty, DN internalParty, ConnectionStatus status, Dictionary<string, string> attachedData = null)
        {
            var connection = new ActiveConnection
            {
                CallID = callId,
                HistoryIDOfTheCall = callId.ToString("D8"),
                DN = dn,
                ExternalParty = externalParty ?? "",
                InternalParty = internalParty,
                Status = status,
                AttachedData = attachedData ?? new Dictionary<string, string>()
            };
            connection.CallConnectionID = NextId();
            Store(connection);
            return connection;
        }

        /// <summary>Starts a call: the caller dials, and an internal callee rings; the caller's connection is then updated.</summary>
        private void StartCall(DN from, string to, Dictionary<string, string> attachedData)
        {
            int callId = ++nextCallId;
            var callee = GetDNByNumber(to);
            if (callee == null) (attachedData ??= new Dictionary<string, string>())["external_number"] = to;
            var caller = Connect(callId, from, callee == null ? to : "", callee, ConnectionStatus.Dialing, attachedData);
            // The callee's first registered device rings.
            var device = callee?.registrations.FirstOrDefault();
            if (callee != null) Connect(callId, callee, "", from, ConnectionStatus.Ringing, device == null ? null : new Dictionary<string, string> { ["devcontact"] = device.Contact });
            caller.Save();
        }

        private DN RequireDN(string number) => GetDNByNumber(number) ?? throw new ArgumentException("Unknown DN " + number);

        public void MakeCall(string from, string to) => StartCall(RequireDN(from), to, null);

        public void MakeCall(RegistrarRecord device, string to) =>
            StartCall(device.Owner, to, new Dictionary<string, string> { ["devcontact"] = device.Contact });

        /// <summary>A call from a system target (such as "PlayFile") to the "extension" in the request.</summary>
        public void MakeCall(string target, Dictionary<string, string> request)
        {
            var dn = RequireDN(request["extension"]);
            Connect(++nextCallId, dn, target, null, ConnectionStatus.Ringing, new Dictionary<string, string>(request));
        }

        public void DropCall(int callId, string ext)
        {
            var parties = CallParties(callId);
            if (!parties.Any(c => c.DN?.Number == ext)) throw new ArgumentException($"{ext} is not in call {callId}");
            foreach (var party in parties) Remove(party);
        }

        public void DropCall(ActiveConnection connection)
        {
            var live = GetByID<ActiveConnection>(connection.ID) ?? throw new ArgumentException("No such connection");
            DropCall(live.CallID, live.DN.Number);
        }

        /// <summary>The extension leaves the call and the destination takes its place, ringing.</summary>
        public void TransferCall(int callId, string ext, string to)
        {
            var leaving = CallParties(callId).FirstOrDefault(c => c.DN?.Number == ext) ?? throw new ArgumentException($"{ext} is not in call {callId}");
            var destination = RequireDN(to);
            Remove(leaving);
            var others = CallParties(callId);
            Connect(callId, destination, "", others.FirstOrDefault()?.DN, ConnectionStatus.Ringing);
            foreach (var other in others)
            {
                other.InternalParty = destination;
                other.Save();
            }
        }

        public void TransferCall(ActiveConnection connection, string to) => TransferCall(connection.CallID, connection.DN.Number, to);

        public void TransferCall(int callId, ActiveConnection connection, string to) => TransferCall(callId, connection.DN.Number, to);

        /// <summary>The extension leaves both calls and their other parties are joined in the first call.</summary>
        public void JoinCalls(string ext, string contact, ActiveConnection first, ActiveConnection second)
        {
            foreach (var party in CallParties(first.CallID).Concat(CallParties(second.CallID)).Where(c => c.DN?.Number == ext).ToArray())
                Remove(party);
            foreach (var party in CallParties(second.CallID))
            {
                party.CallID = first.CallID;
                party.Status = ConnectionStatus.Connected;
                party.Save();
            }
        }

        /// <summary>The extension joins the connection's call, connected, in the given mode.</summary>
        public void BargeinCall(string ext, ActiveConnection connection, PBXConnection.BargeInMode mode)
        {
            var live = GetByID<ActiveConnection>(connection.ID) ?? throw new ArgumentException("No such connection");
            Connect(live.CallID, RequireDN(ext), "", live.DN, ConnectionStatus.Connected, new Dictionary<string, string> { ["bargein"] = mode.ToString() });
        }

        public void RecordCall(int callId, string ext, bool record)
        {
            var party = CallParties(callId).FirstOrDefault(c => c.DN?.Number == ext) ?? throw new ArgumentException($"{ext} is not in call {callId}");
            party.ChangeRecordingState(record ? RecordingAction.Start : RecordingAction.Stop, null);
        }

        internal ActiveConnection[] OtherParties(ActiveConnection connection) =>
            CallParties(connection.CallID).Where(c => c != connection).ToArray();
        #endregion
    }

    /// <summary>Extension methods of the phone system API.</summary>
    public static class PhoneSystemExtensions
    {
        public static DisposableList<T> GetDisposer<T>(this IEnumerable<T> items, Func<T, bool> filter = null) =>
            new DisposableList<T>(filter == null ? items : items.Where(filter));
    }

    public class DisposableList<T> : List<T>, IDisposable
    {
        public DisposableList(IEnumerable<T> items) : base(items) { }
        public void Dispose() { }
    }
}
