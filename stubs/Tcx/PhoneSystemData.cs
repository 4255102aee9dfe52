// Stand-in for the 3CX phone system API: loads the in-memory phone system's starting state.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TCX.Configuration
{
    /// <summary>
    /// Fills a new phone system from JSON: top-level MaxSimCalls, Parameters and TenantProperties,
    /// then lists of extensions (with properties and registrations owned by them), queues, ring
    /// groups, groups, IVRs, route points, park extensions, holidays, outbound rules and detected
    /// devices, in that order so member numbers resolve to extensions already loaded; names match
    /// case-insensitively and enums as strings.
    /// </summary>
    static class PhoneSystemData
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private static IEnumerable<JsonElement> Items(JsonElement root, string name) =>
            root.TryGetProperty(name, out var list) ? list.EnumerateArray() : Enumerable.Empty<JsonElement>();

        private static IEnumerable<KeyValuePair<string, string>> Pairs(JsonElement root, string name) =>
            root.TryGetProperty(name, out var map) ? map.EnumerateObject().Select(p => new KeyValuePair<string, string>(p.Name, p.Value.GetString())) : Enumerable.Empty<KeyValuePair<string, string>>();

        private static IEnumerable<string> Strings(JsonElement item, string name) =>
            Items(item, name).Select(e => e.GetString());

        private static T Add<T>(PhoneSystem ps, JsonElement item) where T : Entity
        {
            var entity = item.Deserialize<T>(options);
            entity.System = ps;
            entity.ID = ps.NextId();
            ps.objects.Add(entity);
            return entity;
        }

        public static void Load(PhoneSystem ps, string json)
        {
            var root = JsonDocument.Parse(json).RootElement;
            if (root.TryGetProperty("MaxSimCalls", out var maxSimCalls)) ps.MaxSimCalls = maxSimCalls.GetInt32();
            foreach (var pair in Pairs(root, "Parameters")) ps.parameters[pair.Key] = pair.Value;
            foreach (var pair in Pairs(root, "TenantProperties")) ps.tenant.SetProperty(pair.Key, pair.Value);

            foreach (var item in Items(root, "Extensions"))
            {
                var extension = Add<Extension>(ps, item);
                extension.devicesChanged = false;
                foreach (var pair in Pairs(item, "Properties")) extension.SetProperty(pair.Key, pair.Value);
                foreach (var registration in Items(item, "Registrations"))
                {
                    var record = Add<RegistrarRecord>(ps, registration);
                    record.Owner = extension;
                    extension.registrations.Add(record);
                }
            }
            foreach (var item in Items(root, "Queues"))
            {
                var queue = Add<Queue>(ps, item);
                queue.Members = Strings(item, "Agents").Select(ps.GetDNByNumber).ToArray();
                queue.Save();
            }
            foreach (var item in Items(root, "RingGroups"))
                Add<RingGroup>(ps, item).Members = Strings(item, "MemberNumbers").Select(ps.GetDNByNumber).ToArray();
            foreach (var item in Items(root, "Groups"))
            {
                var group = Add<Group>(ps, item);
                group.Members = Strings(item, "MemberNumbers").Select(ps.GetDNByNumber).ToArray();
                group.Save();
            }
            foreach (var item in Items(root, "IVRs")) Add<IVR>(ps, item);
            foreach (var item in Items(root, "RoutePoints")) Add<RoutePoint>(ps, item);
            foreach (var item in Items(root, "ParkExtensions")) Add<ParkExtension>(ps, item);
            foreach (var item in Items(root, "Holidays")) Add<OfficeHoliday>(ps, item);
            foreach (var item in Items(root, "OutboundRules")) Add<OutboundRule>(ps, item);
            foreach (var item in Items(root, "DetectedDevices")) ps.AddDetectedDevice(item.Deserialize<DeviceInfo>(options));
        }
    }
}
