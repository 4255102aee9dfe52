/*
 * Runs end-to-end tests against the shared host fixture. In each test a SignalR client connects to
 * one hub, the test makes a change, and then it waits a bounded time for the matching hub message.
 * The change is a file written under the PBX folder, an extension save, or a recorded call that is
 * then dropped. Messages are expected only inside a PassLicenceCheck scope. The extension test
 * also shows that a save outside that scope sends nothing. Payloads arrive as JsonElement with
 * camel-cased property names.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using RelayServices.Data;
using RelayServicesHost;
using Xunit;

namespace RelayServices.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection share one HostFixture and do not run in parallel, so hub
    /// messages from one test cannot reach another.
    /// </summary>
    [Collection("host")]
    public class EventsTests
    {
        readonly HostFixture host;

        public EventsTests(HostFixture host) => this.host = host;

        /// <summary>Connects to one of the host's hubs and hands on the payloads of one client method.</summary>
        async Task<HubConnection> Listen(string hub, string method, TaskCompletionSource<JsonElement> received)
        {
            var connection = new HubConnectionBuilder()
                .WithUrl(new Uri(host.Client.BaseAddress, hub), options =>
                {
                    // Long polling travels only over plain HTTP requests, so the in-memory test
                    // server's handler can carry every request.
                    options.HttpMessageHandlerFactory = _ => host.Factory.Server.CreateHandler();
                    options.Transports = HttpTransportType.LongPolling;
                })
                .Build();
            // TrySetResult keeps only the first payload; later messages are ignored instead of
            // throwing.
            connection.On<JsonElement>(method, payload => received.TrySetResult(payload));
            // The handler is registered before the connection starts, so no message that arrives
            // after start is missed.
            await connection.StartAsync();
            return connection;
        }

        /// <summary>
        /// Gives back the payload if it arrives within the time limit, otherwise null. For example,
        /// with 1500 ms and no message, the delay task finishes first and the result is null.
        /// </summary>
        static async Task<JsonElement?> Within(TaskCompletionSource<JsonElement> received, int milliseconds)
        {
            var done = await Task.WhenAny(received.Task, Task.Delay(milliseconds));
            // The task has already completed when Result is read, so the read does not block.
            return done == received.Task ? received.Task.Result : null;
        }

        [Fact]
        public async Task NewCdrFileReachesTheCdrHub()
        {
            var received = new TaskCompletionSource<JsonElement>();
            await using var connection = await Listen("/cdrHub", "CdrFileCreatedEvent", received);
            var fields = Enumerable.Range(1, 27).Select(i => "v" + i).ToArray();
            // As in the cloner test, the eighth field becomes fromNo.
            fields[7] = "101";

            using (host.PassLicenceCheck())
            {
                File.WriteAllText(Path.Combine(host.PbxFolder, "CDRLogs", "cdr-test.log"), "Call " + string.Join(",", fields) + "\n");
                var cdr = await Within(received, 10000);
                // If the wait timed out, Value throws, and that fails the test.
                Assert.Equal("101", cdr.Value.GetProperty("fromNo").GetString());
            }
        }

        [Fact]
        public async Task SavedExtensionReachesTheDnUpdateHubOnlyWhileTheLicenceCheckPasses()
        {
            var ps = host.Get<ITcxUtilities>().ps;
            var extension = (TCX.Configuration.Extension)ps.GetDNByNumber("102");

            var refused = new TaskCompletionSource<JsonElement>();
            // This first connection is disposed before the second one opens. A save outside the
            // licence scope must produce no message within 1.5 s.
            await using (await Listen("/DnUpdateHub", "DnEventArgsUpdated", refused))
            {
                extension.Save();
                Assert.Null(await Within(refused, 1500));
            }

            // A fresh completion source and a fresh connection make sure only a message from the
            // licensed save can satisfy this wait.
            var received = new TaskCompletionSource<JsonElement>();
            await using var connection = await Listen("/DnUpdateHub", "DnEventArgsUpdated", received);
            using (host.PassLicenceCheck())
            {
                extension.Save();
                var update = await Within(received, 10000);
                Assert.Equal("102", update.Value.GetProperty("dn").GetProperty("number").GetString());
            }
        }

        [Fact]
        public async Task NewVoicemailReachesTheVoicemailHub()
        {
            var received = new TaskCompletionSource<JsonElement>();
            await using var connection = await Listen("/voicemailHub", "CreateVoicemailEvent", received);

            using (host.PassLicenceCheck())
            {
                File.WriteAllText(Path.Combine(host.PbxFolder, "Voicemail", "Extensions", "101", "vm9.xml"),
                    "<VOICEMSG><FILE CALLER_NAME=\"Ada\" CALLER=\"100\" DURATION=\"3\">vm9.wav</FILE><FLAGS>0</FLAGS><CREATED>now</CREATED><NOTIFIED>0</NOTIFIED></VOICEMSG>");
                var voicemail = (await Within(received, 10000)).Value;
                Assert.Equal("101", voicemail.GetProperty("extension").GetString());
                Assert.Equal("Ada", voicemail.GetProperty("caller_Name").GetString());
            }
        }

        [Fact]
        public async Task RecordingOfACallReachesTheRecordingHubCreatedThenUnlockedWhenTheCallEnds()
        {
            // The watcher works again once switched off and on.
            Assert.Equal("false", await host.Client.GetStringAsync("/api/RecordingWatcher/false"));
            // Each request's response body is the state it asked for. From here on, the watcher is
            // on.
            Assert.Equal("true", await host.Client.GetStringAsync("/api/RecordingWatcher/true"));
            var ps = host.Get<ITcxUtilities>().ps;
            // Calling 102 from 101 and answering it leaves an active call, and its CallID goes
            // into the recording's file name.
            ps.MakeCall("102", "101");
            var call = ps.GetDNByNumber("101").GetActiveConnections()[0];
            call.Answer();
            var fileName = $"[Ben]_102-101_20261213101500({call.CallID}).wav";

            using (host.PassLicenceCheck())
            {
                var created = new TaskCompletionSource<JsonElement>();
                await using (await Listen("/recordingHub", "RecordingFileEvent", created))
                {
                    // The file goes under the Recordings/102 folder, and the event reports 102 as
                    // the extension.
                    File.WriteAllBytes(Path.Combine(host.PbxFolder, "Recordings", "102", fileName), new byte[] { 1 });
                    var recording = (await Within(created, 10000)).Value;
                    Assert.Equal((int)WatcherEventType.Created, recording.GetProperty("eventType").GetInt32());
                    Assert.Equal("102", recording.GetProperty("extension").GetString());
                }

                // The first completion source has already finished, so a new listener is needed to
                // wait for the second event.
                var unlocked = new TaskCompletionSource<JsonElement>();
                await using var connection = await Listen("/recordingHub", "RecordingFileEvent", unlocked);
                // Dropping the call produces the Unlocked event for the same file name that the
                // Created event reported.
                ps.DropCall(call);
                var finished = (await Within(unlocked, 10000)).Value;
                Assert.Equal((int)WatcherEventType.Unlocked, finished.GetProperty("eventType").GetInt32());
                Assert.Equal(fileName, finished.GetProperty("fileName").GetString());
            }
        }
    }
}
