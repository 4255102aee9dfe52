/*
 * Exercises the relay host's V1 API over HTTP. Each request goes through host.Client inside a
 * PassLicenceCheck scope, and results are checked both in the reply and directly in the
 * PhoneSystem reached through Ps, which the tests also use to set up calls and profiles without
 * the API. Most routes take one path segment holding a URL-escaped JSON object, with free text
 * inside it Base64url-encoded. The tests rely on the phone system's starting data: extensions 100,
 * 101, 102 and 10000, queue 800, ring group 700, group DEFAULT and DN 600. They run one at a time
 * in the "host" collection and drop the calls they start, so that checks such as an empty
 * connection list hold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RelayServicesHost;
using TCX.Configuration;
using Xunit;

namespace RelayServices.Tests
{
    /// <summary>The V1 API's jobs, called over HTTP on the started host, with the licence check passed by the test.</summary>
    [Collection("host")]
    public class ApiTests
    {
        readonly HostFixture host;

        public ApiTests(HostFixture host) => this.host = host;

        /// <summary>
        /// Read anew on each use; it is the phone system that the assertions inspect and that the
        /// call tests drive directly.
        /// </summary>
        PhoneSystem Ps => host.Get<ITcxUtilities>().ps;

        /// <summary>
        /// Base64url without padding, so the text can sit inside a path segment or a JSON value;
        /// for example "100" gives "MTAw", the same text the EncodeBase64UTF8 test expects from the
        /// API.
        /// </summary>
        static string Encode(string text) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Serialized with Newtonsoft, then escaped whole with Uri.EscapeDataString so braces,
        /// quotes and colons survive as one route segment; for example new { extNumber = "160" }
        /// becomes %7B%22extNumber%22%3A%22160%22%7D.
        /// </summary>
        static string Json(object value) => Uri.EscapeDataString(JsonConvert.SerializeObject(value));

        /// <summary>
        /// Fails the test with the URL, status code and body on any non-success status. It returns
        /// null for an empty body and otherwise the parsed JSON, which may be a bare boolean,
        /// string or array as well as an object.
        /// </summary>
        async Task<JToken> Call(HttpMethod method, string url)
        {
            // The licence check is passed only while this request is sent and read, so the using
            // wraps both steps.
            using (host.PassLicenceCheck())
            {
                var response = await host.Client.SendAsync(new HttpRequestMessage(method, url));
                var body = await response.Content.ReadAsStringAsync();
                Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {body}");
                return body.Length == 0 ? null : JToken.Parse(body);
            }
        }

        Task<JToken> Get(string url) => Call(HttpMethod.Get, url);

        /// <summary>
        /// Unlike Call, it asserts nothing, so tests can expect error codes such as 404 or 500.
        /// </summary>
        async Task<HttpStatusCode> Status(string url)
        {
            using (host.PassLicenceCheck())
                return (await host.Client.GetAsync(url)).StatusCode;
        }

        [Fact]
        public async Task ExtensionIsCreatedFoundRenamedAndDeleted()
        {
            // Names go Base64url-encoded while the number is plain; the reply and the phone system
            // must both show extension 160.
            var created = await Call(HttpMethod.Post, "/api/Extensions/" + Json(new { encodedFirstName = Encode("Dora"), encodedLastName = Encode("New"), extNumber = "160" }));
            Assert.Equal("160", (string)created["number"]);
            var extension = Assert.IsType<Extension>(Ps.GetDNByNumber("160"));
            Assert.Equal("Dora", extension.FirstName);
            // Only the length of the generated AuthPassword is fixed, at 12 characters, not its
            // value.
            Assert.Equal(12, extension.AuthPassword.Length);

            var updates = new List<string>();
            // Each Updated notification is recorded as entity name plus DN number, so a saved
            // rename of 160 shows as "DN 160"; the handler is removed before asserting so later
            // events are not collected.
            NotificationEventHandler onUpdated = (s, e) => updates.Add(e.EntityName + " " + (e.ConfObject as DN)?.Number);
            Ps.Updated += onUpdated;
            // Unlike creation, the rename takes plain, not encoded, names.
            Assert.True((bool)await Get("/api/UpdateExtName/" + Json(new { extNumber = "160", newFirstName = "Dana", newLastName = "Renamed" })));
            Ps.Updated -= onUpdated;
            Assert.Contains("DN 160", updates);
            Assert.Equal("Dana", (string)(await Get("/api/Extensions/160"))["firstName"]);

            // A DELETE request on the same route removes the DN, after which GetDNByNumber gives
            // null.
            Assert.True((bool)await Call(HttpMethod.Delete, "/api/Extensions/160"));
            Assert.Null(Ps.GetDNByNumber("160"));
        }

        [Fact]
        public async Task ExtensionIsCreatedFromATemplateUnderTheNumberTheTenantAssigns()
        {
            var template = (Extension)Ps.GetDNByNumber("101");
            // The template carries a services password only while it is copied and loses it right
            // after, so extension 101 is left as the other tests expect.
            template.SetProperty("SERVICES_ACCESS_PASSWORD", "4242");
            // extNumber is empty, so the test learns the new extension's number only from the
            // reply's number field.
            var created = await Get("/api/CreateExtensionByTemplateExtension/" + Json(new { extNumber = "", templateExtNumber = "101", newFirstName = "Tess", newLastName = "Plate", outboundCallerID = "", mobileNumber = "5550150", emailAddress = "tess@example.com" }));
            template.DeleteProperty("SERVICES_ACCESS_PASSWORD");

            var number = (string)created["number"];
            var extension = (Extension)Ps.GetDNByNumber(number);
            Assert.Equal("Tess", extension.FirstName);
            // The copy takes over the template's membership of queue 800 and group DEFAULT; both
            // are removed again before the extension is deleted.
            Assert.Contains("800", extension.GetQueues().Select(q => q.Number));
            Assert.Contains(number, Ps.GetGroupByName("DEFAULT").Members.Select(m => m.Number));
            // The copied services password must not be the number followed by 00, for example
            // 10300 for an extension 103.
            Assert.NotEqual(number + "00", extension.GetPropertyValue("SERVICES_ACCESS_PASSWORD"));
            Assert.True((bool)await Get("/api/RemoveMemberFromQueue/" + Json(new { queueNumber = "800", extension = number })));
            Assert.True((bool)await Get("/api/RemoveMemberFromGroup/" + Json(new { groupName = "DEFAULT", extension = number })));
            Assert.True((bool)await Call(HttpMethod.Delete, "/api/Extensions/" + number));
        }

        [Fact]
        public async Task GroupMembershipIsChangedAndRead()
        {
            // No SUPPORT group exists yet, so adding a member answers false; the == false inside
            // Assert.True checks exactly that.
            Assert.True((bool)await Get("/api/AddMemberToGroup/" + Json(new { groupName = "SUPPORT", extension = "100" })) == false);
            // The group name is Base64url-encoded on creation but plain when members are added or
            // read.
            await Call(HttpMethod.Post, "/api/CreateGroup/" + Json(new { groupName = Encode("SUPPORT") }));
            Assert.True((bool)await Get("/api/AddMemberToGroup/" + Json(new { groupName = "SUPPORT", extension = "100" })));
            Assert.Equal(new[] { "100" }, Ps.GetGroupByName("SUPPORT").Members.Select(m => m.Number));

            var members = await Get("/api/GetGroupMembers/" + Json(new { groupName = "SUPPORT", cloneDepth = "3" }));
            // Each listed member carries its DN under dn, and 100 is the only member.
            Assert.Equal("100", (string)members.Single()["dn"]["number"]);
            // 100 holds no manager role in any group.
            Assert.Empty(await Get("/api/GetMyGroups/" + Json(new { extNumber = "100", managerOnly = "true", cloneDepth = "1" })));

            // The member is removed again; the SUPPORT group itself remains, empty.
            Assert.True((bool)await Get("/api/RemoveMemberFromGroup/" + Json(new { groupName = "SUPPORT", extension = "100" })));
            Assert.Empty(Ps.GetGroupByName("SUPPORT").Members);
        }

        [Fact]
        public async Task RingGroupMembershipIsChanged()
        {
            // Ring group 700 and extension 102 come from the starting data.
            Assert.True((bool)await Get("/api/AddMemberToRingGroup/" + Json(new { ringGroupNumber = "700", extension = "102" })));
            Assert.Contains("102", ((RingGroup)Ps.GetDNByNumber("700")).Members.Select(m => m.Number));
            // Single: ring group 700 is the only ring group in the list.
            var ringGroups = await Get("/api/GetRingGroups/2/");
            Assert.Contains("102", ringGroups.Single()["members"].Select(m => (string)m["number"]));

            Assert.True((bool)await Get("/api/RemoveMemberFromRingGroup/" + Json(new { ringGroupNumber = "700", extension = "102" })));
            Assert.DoesNotContain("102", ((RingGroup)Ps.GetDNByNumber("700")).Members.Select(m => m.Number));
        }

        [Fact]
        public async Task QueueAgentIsAddedLoggedInAndOutAndRemoved()
        {
            Assert.True((bool)await Get("/api/AddMemberToQueue/" + Json(new { queueNumber = "800", extension = "100" })));
            // Assert.Single means 100 belonged to no queue before this test.
            Assert.Equal("800", Assert.Single(((Extension)Ps.GetDNByNumber("100")).GetQueues()).Number);

            Assert.True((bool)await Get("/api/LogIntoQueue/" + Json(new { logIntoTheseQueue = "800", extension = "100" })));
            Assert.True((bool)await Get("/api/IsExtensionLoggedIntoQueue/" + Json(new { queueNumber = "800", extNumber = "100" })));
            // The logged-in queues come back as a plain string of numbers, here just "800".
            Assert.Equal("800", (string)await Get("/api/GetQueuesLoggedInto/100"));

            await Get("/api/LogOutOfQueue/" + Json(new { logOutTheseQueue = "800", extension = "100" }));
            Assert.False((bool)await Get("/api/IsExtensionLoggedIntoQueue/" + Json(new { queueNumber = "800", extNumber = "100" })));

            // Logged out while away, the agent stays out once available again.
            var agent = (Extension)Ps.GetDNByNumber("100");
            Assert.True((bool)await Get("/api/LogIntoQueue/" + Json(new { logIntoTheseQueue = "800", extension = "100" })));
            // The profile change is saved straight on the phone system, without the API; the Away
            // and Available profiles must exist on 100 in the starting data.
            agent.CurrentProfile = agent.FwdProfiles.Single(p => p.Name == "Away");
            agent.Save();
            // The logout happens while the agent is Away; switching back to Available afterwards
            // must not log the agent in again.
            Assert.True((bool)await Get("/api/LogOutOfQueue/" + Json(new { logOutTheseQueue = "800", extension = "100" })));
            agent.CurrentProfile = agent.FwdProfiles.Single(p => p.Name == "Available");
            agent.Save();
            Assert.False((bool)await Get("/api/IsExtensionLoggedIntoQueue/" + Json(new { queueNumber = "800", extNumber = "100" })));

            // Logging in only to one queue logs the agent out of the others.
            await Call(HttpMethod.Post, "/api/CreateQueue/" + Json(new { queueName = Encode("Night"), queueNumber = "802" }));
            // 100 now belongs to queues 800 and 802.
            Assert.True((bool)await Get("/api/AddMemberToQueue/" + Json(new { queueNumber = "802", extension = "100" })));
            Assert.True((bool)await Get("/api/SetQueueStatus/" + Json(new { action = "login_all", agent = "100", queueNumber = "800" })));
            // login_all on 800 first, then login_only_to on 802, so the second action has a
            // logged-in queue to change.
            Assert.True((bool)await Get("/api/SetQueueStatus/" + Json(new { action = "login_only_to", agent = "100", queueNumber = "802" })));
            // Statuses are read straight from the extension's memberships, keyed by queue number.
            var statuses = ((Extension)Ps.GetDNByNumber("100")).QueueMembership.ToDictionary(m => m.Queue.Number, m => m.QueueStatus);
            Assert.Equal(QueueStatusType.LOGGED_OUT, statuses["800"]);
            Assert.Equal(QueueStatusType.LOGGED_IN, statuses["802"]);
            // Queue 802 is deleted so that 800 is again 100's only queue.
            Assert.True((bool)await Get("/api/DeleteQueue/802"));

            Assert.True((bool)await Get("/api/RemoveMemberFromQueue/" + Json(new { queueNumber = "800", extension = "100" })));
            // 100 ends in no queue, as it started.
            Assert.Empty(((Extension)Ps.GetDNByNumber("100")).GetQueues());
        }

        [Fact]
        public async Task QueueIsCreatedListedAndDeleted()
        {
            await Call(HttpMethod.Post, "/api/CreateQueue/" + Json(new { queueName = Encode("Billing"), queueNumber = "801" }));
            Assert.Equal("Billing", ((Queue)Ps.GetDNByNumber("801")).Name);
            // The number 801 must appear in the queue list returned by the API.
            Assert.Contains("801", (await Get("/api/GetQueues/1")).Select(q => (string)q["number"]));

            Assert.True((bool)await Get("/api/DeleteQueue/801"));
            Assert.Null(Ps.GetDNByNumber("801"));
        }

        [Fact]
        public async Task IvrIsCreatedReadAndDeleted()
        {
            // The name is Base64url-encoded; timeout forwarding to extension 100 must set the
            // IVR's TimeoutForwardDN to that DN.
            await Call(HttpMethod.Post, "/api/IVR/" + Json(new { ivrName = Encode("Night"), ivrNumber = "601", ivrForwardType = "Extension", ivrTimeoutForwardDn = "100", ivrTimeout = "10" }));
            var ivr = (IVR)Ps.GetDNByNumber("601");
            Assert.Equal("Night", ivr.Name);
            Assert.Equal("100", ivr.TimeoutForwardDN.Number);
            Assert.Equal("Night", (string)(await Get("/api/IVR/601"))["name"]);

            Assert.True((bool)await Get("/api/DeleteIVR/601"));
            Assert.Null(Ps.GetDNByNumber("601"));
        }

        [Fact]
        public async Task OfficeHolidayIsCreatedAndCounts()
        {
            // The holiday's Name is Base64url-encoded inside the holiday JSON. That JSON goes as a
            // string in newHoliday, and the outer object is Base64url-encoded, not URL-escaped,
            // for the route.
            var holiday = JsonConvert.SerializeObject(new { Name = Encode("Founders day"), Day = 5, Month = 3, Year = 2027 });
            Assert.True((bool)await Call(HttpMethod.Post, "/api/CreateOfficeHoliday/" + Encode(JsonConvert.SerializeObject(new { newHoliday = holiday }))));
            Assert.Contains("Founders day", (await Get("/api/GetOfficeHolidays/")).Select(h => (string)h["name"]));

            // The date travels Base64url-encoded as yyyy-MM-dd. No end day is given, so only the
            // holiday's own day counts and the next day does not.
            Assert.True((bool)await Get("/api/IsHoliday/" + Encode("2027-03-05")));
            Assert.False((bool)await Get("/api/IsHoliday/" + Encode("2027-03-06")));
        }

        [Fact]
        public async Task CallIsMadeAnsweredTransferredAndDropped()
        {
            // 100 is internal, so the call gets a Dialing leg for 101 and a Ringing leg for 100
            // whose internal party is 101.
            Assert.True((bool)await Get("/api/MakeCall/" + Json(new { dn_from = "101", number_to = "100" })));
            var ringing = await Get("/api/GetActiveConnectionsByNumber/" + Json(new { extNumber = "100", filterByStatus = "Ringing", cloneDepth = "1" }));
            Assert.Equal("101", (string)ringing.Single()["internalParty"]["number"]);

            // The answer is compared as a string, not as a JSON boolean.
            Assert.Equal("true", (string)await Get("/api/AnswerCall/100"));
            // Single: the answered leg is 100's only connection.
            var call = Ps.GetDNByNumber("100").GetActiveConnections().Single();
            Assert.Equal(ConnectionStatus.Connected, call.Status);

            // Dropping by 101, the other party, ends the whole call and leaves no connection in
            // the phone system.
            Assert.True((bool)await Get("/api/DropCall/" + Json(new { callId = call.CallID, extNumber = "101" })));
            Assert.Empty(Ps.GetActiveConnections());

            // 102 has no registered device, so its ringing leg names none and is not answered.
            Ps.MakeCall("101", "102");
            // The reply is "false" as a string, and the ringing leg is then dropped directly
            // through its connection.
            Assert.Equal("false", (string)await Get("/api/AnswerCall/102"));
            Ps.DropCall(Ps.GetDNByNumber("102").GetActiveConnections()[0]);

            // Another connected call comes first in the list; the transfer must take the extension's own call.
            Ps.MakeCall("100", "600");
            // 600 must be a DN in the starting data: MakeCall links a callee only when it finds
            // one by number, and otherwise 600 would have no connection to read.
            var other = Ps.GetDNByNumber("600").GetActiveConnections()[0];
            other.Answer();
            Ps.MakeCall("101", "102");
            var transferred = Ps.GetDNByNumber("102").GetActiveConnections()[0];
            // Now 100, 600, 101 and 102 all hold connected legs, and the 100 to 600 call is listed
            // first.
            transferred.Answer();

            // The transfer must pick 102's own connected leg out of several connected calls.
            Assert.True((bool)await Get("/api/TransferCall/" + Json(new { ext = "102", toNumber = "100", filterStatus = "Connected" })));
            Assert.Empty(Ps.GetDNByNumber("102").GetActiveConnections());
            // 100 must now ring within the transferred call's ID, while 102 has left it.
            Assert.Contains(Ps.GetDNByNumber("100").GetActiveConnections(), c => c.CallID == transferred.CallID && c.Status == ConnectionStatus.Ringing);
            // Both calls are dropped so later tests start with no connections: the first through
            // its connection, the transferred one by call ID and 101, which is still in it.
            Ps.DropCall(other);
            Ps.DropCall(transferred.CallID, "101");
        }

        [Fact]
        public async Task SupervisorListensWhispersAndBargesIn()
        {
            // With no call yet on 101, whispering fails; playing a file to 999 fails too, since
            // 999 names no extension.
            Assert.False((bool)await Get("/api/WhisperTo2/" + Json(new { extNumber = "102", whisperTo = "101" })));
            Assert.False((bool)await Get("/api/MakeCallPlayFile/" + Json(new { phoneNumber = "999", wavFile = Encode("hello.wav") })));
            // An external number, so 101's leg is the only leg of the call until others join.
            Ps.MakeCall("101", "5550101");
            var call = Ps.GetDNByNumber("101").GetActiveConnections()[0];
            call.Answer();

            // Listen2, WhisperTo2 and BargeInCall each add a leg to the call, tagged with its mode
            // under bargein.
            Assert.True((bool)await Get("/api/Listen2/" + Json(new { callId = call.CallID, extNumber = "100" })));
            Assert.True((bool)await Get("/api/WhisperTo2/" + Json(new { extNumber = "102", whisperTo = "101" })));
            Assert.True((bool)await Get("/api/BargeInCall/" + Json(new { bargeInWithExt = "100", activeCallExt = "101" })));

            var modes = Ps.GetActiveConnections().Where(c => c.CallID == call.CallID && c.AttachedData.ContainsKey("bargein"))
                .Select(c => c.DN.Number + " " + c.AttachedData["bargein"]);
            // The order is checked too: the legs come in the order they were added.
            Assert.Equal(new[] { "100 Listen", "102 Whisper", "100 BargeIn" }, modes);
            // Dropping through one connection removes every leg of the call, the added ones
            // included.
            Ps.DropCall(call);
        }

        [Fact]
        public async Task ActiveConnectionsAreFoundByExternalNumberMatchAndCall()
        {
            Ps.MakeCall("101", "5550102");
            var call = Ps.GetDNByNumber("101").GetActiveConnections()[0];
            call.Answer();

            // The call is found by the dialed external number, and the leg returned is 101's.
            var byNumber = await Get("/api/GetActiveConnectionsByExternalNumber/" + Json(new { number = "5550102", cloneDepth = "1" }));
            Assert.Equal("101", (string)byNumber.Single()["dn"]["number"]);
            // The match by internal extension and external number must give the same call ID.
            var match = await Get("/api/GetMatchingCall/" + Json(new { internalExtension = "101", externalNumber = "5550102" }));
            Assert.Equal(call.CallID, (int)match["callID"]);
            // The original destination of an outgoing call is the external number dialed.
            Assert.Equal("5550102", (string)await Get($"/api/GetOriginalDestinationByCallID/{call.CallID}/"));
            var everywhere = await Get("/api/GetAllActiveConnectionsEverywhere/" + Json(new { filterByStatus = "Connected", cloneDepth = "1" }));
            Assert.Contains(everywhere, c => (int)c["callID"] == call.CallID);
            Ps.DropCall(call);

            // An unknown extension and an unknown status name both come back as HTTP 500 rather
            // than an empty result.
            Assert.Equal(HttpStatusCode.InternalServerError, await Status("/api/GetMatchingCall/" + Json(new { internalExtension = "999", externalNumber = "5550102" })));
            Assert.Equal(HttpStatusCode.InternalServerError, await Status("/api/GetConnectedCallId/" + Json(new { ext = "101", filterByStatus = "Nonsense", cloneDepth = "1" })));

            // The agent's own leg of an internal call, though the caller's leg comes first.
            Ps.MakeCall("101", "102");
            var answered = Ps.GetDNByNumber("102").GetActiveConnections()[0];
            answered.Answer();
            // callerId is given the call ID here; the reply must hold only 102's leg, although
            // 101's leg comes first.
            var agentLeg = await Get("/api/GetAgentActiveConnection/" + Json(new { callerId = answered.CallID, agentExtension = "102", filterByStatus = "Connected", cloneDepth = "1" }));
            Assert.Equal("102", (string)agentLeg.Single()["dn"]["number"]);
            Ps.DropCall(answered);
        }

        [Fact]
        public async Task ExtensionPropertiesAndDnsAreUpdatedAndRead()
        {
            Assert.True((bool)await Get("/api/UpdateExtOutboundCallerID/" + Json(new { extNumber = "102", newCallerId = "5550199" })));
            Assert.Equal("5550199", ((Extension)Ps.GetDNByNumber("102")).OutboundCallerID);
            // 102 is disabled and then enabled again so later tests find it enabled; only the
            // disabled state is asserted.
            await Get("/api/UpdateExtEnableOrDisable/" + Json(new { extNumber = "102", enable = "false" }));
            Assert.False(((Extension)Ps.GetDNByNumber("102")).Enabled);
            await Get("/api/UpdateExtEnableOrDisable/" + Json(new { extNumber = "102", enable = "true" }));

            // The property value and the admin answers for 100 and 101 come from the starting
            // data.
            Assert.Equal("1", (string)(await Get("/api/GetDNProperty/" + Json(new { dnNumber = "100", prop = "EXT_MC_ACCESS_SYSTEM" })))["value"]);
            Assert.True((bool)await Get("/api/IsSysAdmin/100"));
            Assert.False((bool)await Get("/api/IsSysAdmin/101"));
            Assert.Equal("800", (string)(await Get("/api/GetDNByNumber/" + Json(new { extNumber = "800", cloneDepth = "1" })))["number"]);
            // Assert.Equal checks order too, so the list must be exactly 100, 101, 102 and 10000,
            // with no extension left over by other tests.
            Assert.Equal(new[] { "100", "101", "102", "10000" }, (await Get("/api/GetExtensions/1")).Select(e => (string)e["number"]));
        }

        [Fact]
        public async Task PathsComeFromThePhoneSystemAndCdrSettingsAreSet()
        {
            // Each path is the host's PBX folder joined with a fixed subfolder using forward
            // slashes.
            Assert.Equal(host.PbxFolder + "/CDRLogs", (string)await Get("/api/GetCdrPath/"));
            Assert.Equal(host.PbxFolder + "/Recordings", (string)await Get("/api/GetRecordingRootPath/"));
            Assert.Equal(host.PbxFolder + "/Voicemail/Extensions", (string)await Get("/api/GetVoicemailRootPath/"));
            var paths = await Get("/api/GetpathsInfo/");
            Assert.Equal("LINUX", (string)paths["operatingSystem"]);
            Assert.Equal(host.PbxFolder + "/CDRLogs", (string)paths["cdrPath"]);

            // The CDR format and the enabled flag are checked as the phone system parameters
            // CDR_STRING and CDRENABLE.
            Assert.True((bool)await Get("/api/SetCdrSettings/"));
            Assert.StartsWith("Call ^historyid^,", Ps.GetParameterValue("CDR_STRING"));
            Assert.Equal("1", Ps.GetParameterValue("CDRENABLE"));
        }

        [Fact]
        public async Task UtilitiesEncodeAndTestSqlConnections()
        {
            // Base64 of the route text, returned as a JSON string.
            Assert.Equal("MTAw", (string)await Get("/api/EncodeBase64UTF8/100"));
            Assert.Equal("16.0.8.9", (string)await Get("/api/Get3CXFullVersion/"));
            // Port 1 on the local machine with a two-second timeout makes the connection fail
            // quickly; the reply is then a non-empty text other than "success".
            var failed = (string)await Get("/api/TestSqlConnection/" + Encode("Server=127.0.0.1,1;Database=none;User Id=sa;Password=wrong;Connect Timeout=2"));
            Assert.NotEqual("success", failed);
            Assert.NotEmpty(failed);
            // A malformed connection string also yields a message instead of an HTTP error.
            Assert.NotEmpty((string)await Get("/api/TestSqlConnection/" + Encode("not a connection string")));
        }

        [Fact]
        public async Task RecordingsAreDownloadedMovedAndDeleted()
        {
            // Recordings sit under the PBX folder's Recordings folder, in one subfolder per
            // extension.
            var recordings = Path.Combine(host.PbxFolder, "Recordings");
            Directory.CreateDirectory(Path.Combine(recordings, "100"));
            File.WriteAllBytes(Path.Combine(recordings, "100", "take1.wav"), new byte[] { 1, 2, 3 });

            // The raw bytes of the file come back unchanged.
            using (host.PassLicenceCheck())
                Assert.Equal(new byte[] { 1, 2, 3 }, await host.Client.GetByteArrayAsync("/api/GetRecording/" + Json(new { extNumber = "100", fileName = Encode("take1.wav") })));
            // A file that does not exist gives 404.
            Assert.Equal(HttpStatusCode.NotFound, await Status("/api/GetRecording/" + Json(new { extNumber = "100", fileName = Encode("take9.wav") })));
            // After the move the file sits in 101's folder under the same name.
            Assert.True((bool)await Get("/api/MoveAllRecordings/" + Json(new { sourceExt = "100", destExt = "101" })));
            Assert.True(File.Exists(Path.Combine(recordings, "101", "take1.wav")));
            Assert.True((bool)await Get("/api/DeleteRecordingFile/" + Json(new { extension = "101", recordingFileName = Encode("take1.wav") })));
            Assert.False(File.Exists(Path.Combine(recordings, "101", "take1.wav")));
            // An extension of ".." points outside the recordings folder; the delete must answer
            // false.
            Assert.False((bool)await Get("/api/DeleteRecordingFile/" + Json(new { extension = "..", recordingFileName = Encode("phonesystem.json") })));
        }

        [Fact]
        public async Task RecordingStateOfACallIsChanged()
        {
            Ps.MakeCall("102", "101");
            var call = Ps.GetDNByNumber("101").GetActiveConnections()[0];
            call.Answer();

            // Action "1" must switch recording to Start on a leg of 102's call.
            Assert.True((bool)await Get("/api/ChangeRecordingState/" + Json(new { extNumber = "102", recordingAction = "1" })));
            Assert.Contains(Ps.GetActiveConnections(), c => c.CallID == call.CallID && c.RecordingState == RecordingAction.Start);
            Ps.DropCall(call);
        }

        [Fact]
        public async Task VoicemailIsReadAndDeleted()
        {
            var folder = Path.Combine(host.PbxFolder, "Voicemail", "Extensions", "102");
            Directory.CreateDirectory(folder);
            // The voicemail's XML lies in the extension's folder, and the reply must expose its
            // CALLER attribute as caller.
            File.WriteAllText(Path.Combine(folder, "vm7.xml"), "<VOICEMSG><FILE CALLER_NAME=\"Ben\" CALLER=\"101\" DURATION=\"4\">vm7.wav</FILE><FLAGS>0</FLAGS><CREATED>now</CREATED><NOTIFIED>1</NOTIFIED></VOICEMSG>");

            var voicemail = await Get("/api/GetVoicemailXml/" + Json(new { extension = "102", voicemailFileName = Encode("vm7.xml") }));
            Assert.Equal("101", (string)voicemail["caller"]);
            // Deleting removes the XML file itself.
            Assert.True((bool)await Get("/api/DeleteVoiceMailFile/" + Json(new { extension = "102", voicemailFileName = Encode("vm7.xml") })));
            Assert.False(File.Exists(Path.Combine(folder, "vm7.xml")));
        }

        /// <summary>
        /// Posts a multipart form: the content as the file part, named by the destination's file
        /// name, plus fields that ask to create missing folders and to overwrite.
        /// </summary>
        async Task Upload(string destinationPath, string content)
        {
            using (host.PassLicenceCheck())
            {
                var form = new MultipartFormDataContent
                {
                    { new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "file", Path.GetFileName(destinationPath) },
                    { new StringContent(destinationPath), "destinationPath" },
                    { new StringContent("true"), "createPath" },
                    { new StringContent("true"), "overwriteFile" }
                };
                var response = await host.Client.PostAsync("/api/UploadFile", form);
                // Only the body is checked, and it must be JSON true; the status code is not
                // looked at.
                Assert.True((bool)JToken.Parse(await response.Content.ReadAsStringAsync()));
            }
        }

        [Fact]
        public async Task FilesAreUploadedCheckedMovedCopiedAndDownloaded()
        {
            // A fresh folder from Repo.NewTempDir; the prompts subfolder does not exist yet, so
            // the upload must create it.
            var folder = Path.Combine(Repo.NewTempDir(), "prompts");
            var file = Path.Combine(folder, "greeting.wav");
            await Upload(file, "RIFF");
            Assert.True((bool)await Get("/api/FileExists/" + Json(new { filePath = Encode(file) })));

            var moved = Path.Combine(folder, "welcome.wav");
            // Paths travel Base64url-encoded; after the move the old path is gone.
            Assert.True((bool)await Get("/api/FileMove/" + Json(new { oldFullPath = Encode(file), newFullPath = Encode(moved) })));
            Assert.False(File.Exists(file));

            var copy = Path.Combine(folder, "copies", "welcome.wav");
            // FileCopy takes two path segments instead of JSON: the source and a JSON array of
            // targets, each Base64url-encoded. The reply is compared raw, and the missing copies
            // folder must be created.
            Assert.Equal("true", await host.Client.GetStringAsync($"/api/FileCopy/{Encode(moved)}/{Encode(JsonConvert.SerializeObject(new[] { copy }))}"));
            Assert.Equal("RIFF", File.ReadAllText(copy));

            // The copy is downloaded as raw content, read here as text.
            using (host.PassLicenceCheck())
                Assert.Equal("RIFF", await host.Client.GetStringAsync("/api/FileDownload/" + Json(new { sourcePath = Encode(copy), contentType = Encode("audio/wav") })));
        }

        [Fact]
        public async Task UploadedCallFlowIsPublishedListedAndDeleted()
        {
            // The call-flow source is uploaded under the flow's name into the relay's upload
            // folder, the place CFDPublish reads from.
            await Upload("/opt/lanvolix/relay/Upload/RelayTestFlow.cs", "class RelayTestFlow { }");

            // Publishing must create a route point numbered by the flow's name whose Source is the
            // uploaded text.
            Assert.True((bool)await Get("/api/CFDPublish/RelayTestFlow"));
            Assert.Equal("class RelayTestFlow { }", Ps.GetRoutePoints().Single(r => r.Number == "RelayTestFlow").Source);
            Assert.Contains("RelayTestFlow", (await Get("/api/GetAllCFDs/")).Select(c => (string)c));

            // A publish whose source is gone keeps the published flow.
            File.Delete("/opt/lanvolix/relay/Upload/RelayTestFlow.cs");
            // The publish fails and answers false, but the route point from the first publish
            // stays.
            Assert.False((bool)await Get("/api/CFDPublish/RelayTestFlow"));
            Assert.Single(Ps.GetRoutePoints(), r => r.Number == "RelayTestFlow");

            Assert.True((bool)await Get("/api/DeleteCFD/RelayTestFlow"));
            // Empty: the starting data holds no route points, and the delete removes the only one.
            Assert.Empty(Ps.GetRoutePoints());
        }

        [Fact]
        public async Task TempAudioFileIsDeletedOnlyInItsCallFlowsFolder()
        {
            // The PBX prompts folder is written directly, with one file inside the flow's
            // Callflows folder and one outside it.
            const string prompts = "/var/lib/3cxpbx/Instance1/Data/Ivr/Prompts/";
            Directory.CreateDirectory(prompts + "Callflows/TempFlow");
            File.WriteAllText(prompts + "Callflows/TempFlow/take.wav", "RIFF");
            File.WriteAllText(prompts + "keep.wav", "RIFF");

            Assert.True((bool)await Get("/api/DeleteTempAudioFileInCFDFolder/" + Json(new { promptFileName = "take.wav", cfdFolderPrefix = "TempFlow" })));
            Assert.False(File.Exists(prompts + "Callflows/TempFlow/take.wav"));
            // A prefix of ".." would point at the prompts folder itself; the API must answer false
            // and leave keep.wav in place.
            Assert.False((bool)await Get("/api/DeleteTempAudioFileInCFDFolder/" + Json(new { promptFileName = "keep.wav", cfdFolderPrefix = ".." })));
            Assert.True(File.Exists(prompts + "keep.wav"));
        }

        [Fact]
        public async Task InstallerPackageOfACallFlowWithoutAudioIsPublished()
        {
            // The package is a zip holding GuiFlow.zip, which in turn holds Sources/GuiFlow.cs and
            // no audio.
            var flow = Repo.NewTempDir();
            Directory.CreateDirectory(Path.Combine(flow, "Sources"));
            File.WriteAllText(Path.Combine(flow, "Sources", "GuiFlow.cs"), "class GuiFlow { }");
            var package = Repo.NewTempDir();
            ZipFile.CreateFromDirectory(flow, Path.Combine(package, "GuiFlow.zip"));
            // The folder is created first because File.Delete throws when the folder is missing,
            // though not when only the file is.
            Directory.CreateDirectory("/opt/lanvolix/relay/Upload");
            // CreateFromDirectory throws if the target file already exists, so any package left at
            // that path is removed first.
            File.Delete("/opt/lanvolix/relay/Upload/GuiFlowPackage.zip");
            ZipFile.CreateFromDirectory(package, "/opt/lanvolix/relay/Upload/GuiFlowPackage.zip");

            Assert.True((bool)await Get("/api/GUIInstallerCFDPublish/GuiFlow"));
            Assert.Equal("class GuiFlow { }", Ps.GetRoutePoints().Single(r => r.Number == "GuiFlow").Source);
            Assert.True((bool)await Get("/api/DeleteCFD/GuiFlow"));
        }

        [Fact]
        public async Task PhoneBookEntryIsCreatedUpdatedAndDeletedByItsNumber()
        {
            // action picks create, update or delete; the other fields stay the same each time, so
            // the entry is found by its phone number 5550177.
            string Entry(string action, string firstName) => "/api/PhoneBooKEntry/" + Json(new { action, newFirstName = firstName, newLastName = "Book", PhoneNumber = "5550177", CompanyName = "Acme", Tag = "", CrmContactData = "crm", ContactImage = "" });
            Assert.Equal("true", (string)await Get(Entry("create", "Phil")));
            Assert.Equal("true", (string)await Get(Entry("update", "Phoebe")));
            Assert.Equal("Phoebe", Ps.GetAll<PhoneBookEntry>().Single(e => e.PhoneNumber == "5550177").FirstName);
            // Delete answers with a sentence as a string rather than a boolean.
            Assert.Equal("Contact Removed True", (string)await Get(Entry("delete", "Phoebe")));
            Assert.Empty(Ps.GetAll<PhoneBookEntry>());
        }

        [Fact]
        public async Task PhoneDevicesAreListedRebootedAndMoved()
        {
            // Single: 100 has one registration in the starting data, with this contact.
            Assert.Equal("sip:100@127.0.0.1:5062", (string)(await Get("/api/GetRegisteredDevices/100")).Single()["contact"]);

            Assert.True((bool)await Get("/api/RebootPhonesForExtensionSip/100"));
            // The reboot is seen through the last command of that name the phone system received;
            // the contact loses its sip: prefix and port.
            Assert.Equal("100@127.0.0.1", Ps.InvokedCommands["reboot-phone"]["contact"]);
            Assert.Equal("check-sync;reboot=True", Ps.InvokedCommands["reboot-phone"]["event-name"]);

            // The devices move to 102 and then back to 100, so 100 ends with its device as before;
            // the second move also passes names.
            Assert.True((bool)await Get("/api/MoveAllPhoneDevices/" + Json(new { fromExtension = "100", toExtension = "102", autoProv = false, reboot = false })));
            Assert.Empty(((Extension)Ps.GetDNByNumber("100")).PhoneDevices);
            Assert.Equal("000b82aabb01", ((Extension)Ps.GetDNByNumber("102")).PhoneDevices.Single().MAC);
            Assert.True((bool)await Get("/api/MoveAllPhoneDevices/" + Json(new { fromExtension = "102", toExtension = "100", autoProv = false, reboot = false, firstName = "Ada", lastName = "Admin" })));
        }

        [Fact]
        public async Task OutboundRulesAreReadAndALineForwardRuleIsChanged()
        {
            // Single: exactly one outbound rule exists, named Local.
            Assert.Equal("Local", (string)(await Get("/api/GetOutboundRules/")).Single()["name"]);

            Assert.True((bool)await Get("/api/UpdateExternalLineForwardRule/" + Json(new { extNumber = "10000", did = "5552000", forwardToNumber = "800", forwardType = "Queue" })));
            var rule = ((Extension)Ps.GetDNByNumber("10000")).ForwardingRules.Single(r => r.Data == "*2000");
            Assert.Equal(DestinationType.Queue, rule.Forward.To);
            Assert.Equal("800", rule.Forward.Internal.Number);
        }

        [Fact]
        public async Task CdrWatcherIsSwitchedAndTheSettingKept()
        {
            // The setting is read back from appsettings.json beside the entry assembly, to prove
            // it is written to disk.
            var settings = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "appsettings.json");
            try
            {
                // The switch answers with the new state, and the GET without a value reports that
                // state under enabled.
                Assert.False((bool)await Get("/api/CdrWatcher/false"));
                Assert.False((bool)(await Get("/api/CdrWatcher"))["enabled"]);
                Assert.Equal("False", (string)JObject.Parse(File.ReadAllText(settings))["CdrWatcher"]["CdrWatcherEnable"]);
            }
            finally
            {
                // The finally turns the watcher back on even when an assertion fails, so the host
                // and the file are left enabled.
                Assert.True((bool)await Get("/api/CdrWatcher/true"));
            }
            // After the switch back, the file must hold True again.
            Assert.Equal("True", (string)JObject.Parse(File.ReadAllText(settings))["CdrWatcher"]["CdrWatcherEnable"]);
        }

        [Fact]
        public async Task ToolVersionIsAskedFromTheProductServerTheSettingNamesAndAnUnknownProductFails()
        {
            // Repo.NewListener gives a local HTTP listener and its base address.
            using var server = Repo.NewListener(out var address);
            var answered = Task.Run(async () =>
            {
                // The task answers exactly two requests: product code 7 gets the body 2.5.7, and
                // any other code gets 404.
                for (int i = 0; i < 2; i++)
                {
                    var context = await server.GetContextAsync();
                    if (context.Request.QueryString["pc"] == "7") await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("2.5.7"));
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });

            var settings = host.Get<IOptions<MySettings>>().Value;
            var url = settings.ToolVersionUrl;
            // The settings object is changed in place, so the API asks the listener, with the
            // product code appended after pc=.
            settings.ToolVersionUrl = address + "Products/LatestVersion?pc=";
            try
            {
                // The version comes back as a JSON string, hence the quotes.
                Assert.Equal("\"2.5.7\"", await host.Client.GetStringAsync("/api/Tool/Version/7"));
                // The listener's 404 for product 8 comes back from the API as 500.
                Assert.Equal(HttpStatusCode.InternalServerError, (await host.Client.GetAsync("/api/Tool/Version/8")).StatusCode);
            }
            finally
            {
                // The original URL is restored even on failure, for the tests that follow.
                settings.ToolVersionUrl = url;
            }
            // Waits at most ten seconds until the listener has served both requests; WaitAsync
            // throws TimeoutException otherwise.
            await answered.WaitAsync(TimeSpan.FromSeconds(10));
        }
    }
}
