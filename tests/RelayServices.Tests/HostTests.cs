/*
 * Drives the started host from the shared fixture over HTTP: the licence gate on the API, paged
 * table reads, JWT issuance and checking, the IP restriction and the API docs. Every test shares
 * one host, so a test that changes the licence flag or a setting puts it back before it ends,
 * through PassLicenceCheck's disposal or a finally block. The 401 sweep finds its routes in the
 * host's endpoint data source, so every V1 or Tables action not in its unguarded list is probed.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using RelayServicesHost;
using System.Threading.Tasks;
using Xunit;

namespace RelayServices.Tests
{
    [Collection("host")]
    public class HostTests
    {
        /// <summary>
        /// The exact body, JSON string quotes included, that a refused API call returns; the first
        /// test compares it verbatim.
        /// </summary>
        const string BADKEYERROR = "\"The Relay is either not registered or the license key did not pass verification\"";
        readonly HostFixture host;

        public HostTests(HostFixture host) => this.host = host;

        [Fact]
        public async Task StartedHostRefusesTheApiWhileTheRelayIsNotRegistered()
        {
            // Precondition: the shared host starts with the licence check failing, and
            // PassLicenceCheck clears the flag only inside its using block.
            Assert.True(host.Licensing.BadLicenseKey);

            var response = await host.Client.GetAsync("/api/Extensions/100");

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal(BADKEYERROR, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TableIsReadPageByPageFromThePhoneSystemDatabase()
        {
            // Outside PassLicenceCheck the table route is refused like the rest of the API.
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.GetAsync("/api/tables/dn/0/3")).StatusCode);
            using (host.PassLicenceCheck())
            {
                // The route reads as table, offset, count: offset 0 with count 3 gives rows 1 to
                // 3, offset 3 gives the two left, 4 and 5, and offset 5 lies past all five rows,
                // so the host answers 404 there rather than an empty array.
                var first = await host.Client.GetStringAsync("/api/tables/dn/0/3");
                var second = await host.Client.GetStringAsync("/api/tables/dn/3/3");
                var end = await host.Client.GetAsync("/api/tables/dn/5/3");

                Assert.Equal("[{\"iddn\":1},{\"iddn\":2},{\"iddn\":3}]", first);
                Assert.Equal("[{\"iddn\":4},{\"iddn\":5}]", second);
                Assert.Equal(HttpStatusCode.NotFound, end.StatusCode);
            }
        }

        [Fact]
        public async Task EveryGuardedActionAnswers401WhileTheLicenceCheckFails()
        {
            // V1 actions that answer without the licence check; each name must match a V1 action,
            // which the count below enforces.
            var unguarded = new[] { "GetExtensionsOptions", "GetBillingCode", "GetVoicemailWatcher", "EnableVoicemailWatcher", "GetRecordingWatcher",
                "EnableRecordingWatcher", "GetCdrWatcher", "EnableCdrWatcher", "DeleteMyHolidays", "CreateOfficeHoliday", "GetActiveConnectionsByIVR",
                "MakeCall", "MakeCall2", "FileCopy", "GetAllRecordingsPathByExtension", "Get", "GetLatestToolVersionNumber", "GetVersion",
                "TestConnection", "Get3CXVersion", "Get3CXFullVersion", "GetRelayVersion", "GetServerUtcOffset", "GetServerDatePattern",
                "GetServerOperatingSystem" };
            // Pairs each routed endpoint with its controller action and keeps those of V1 and
            // Tables, so the sweep follows the routes the host maps.
            var actions = host.Get<EndpointDataSource>().Endpoints.OfType<RouteEndpoint>()
                .Select(e => (e, a: e.Metadata.GetMetadata<ControllerActionDescriptor>()))
                .Where(x => x.a != null && x.a.ControllerName is "V1" or "Tables")
                .ToList();
            // All 25 names must exist as V1 actions; a renamed or removed one lowers the count and
            // fails here.
            Assert.Equal(25, actions.Where(x => x.a.ControllerName == "V1").Select(x => x.a.ActionName).Distinct().Count(unguarded.Contains));

            // Every other V1 action and every Tables action is expected to answer 401.
            foreach (var (endpoint, action) in actions.Where(x => !(x.a.ControllerName == "V1" && unguarded.Contains(x.a.ActionName))))
            {
                // Fills each route parameter by the type of the action parameter with the same
                // name: bool gives true, string gives {} and anything else, a parameter with no
                // match included, gives 1; for example a pattern api/x/{id:int} with an int id
                // becomes /api/x/1.
                var url = "/" + Regex.Replace(endpoint.RoutePattern.RawText, @"\{(\w+)[^}]*\}", m =>
                    action.Parameters.FirstOrDefault(p => p.Name == m.Groups[1].Value)?.ParameterType switch
                    {
                        var t when t == typeof(bool) => "true",
                        var t when t == typeof(string) => "{}",
                        _ => "1"
                    });
                // Only the endpoint's first HTTP method is tried; an endpoint without method
                // metadata is called with GET.
                var method = endpoint.Metadata.GetMetadata<HttpMethodMetadata>()?.HttpMethods.First() ?? "GET";
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                // Non-GET calls carry an empty JSON object as their body.
                if (method != "GET") request.Content = new StringContent("{}", System.Text.Encoding.UTF8, "application/json");
                var response = await host.Client.SendAsync(request);
                // The message names method, URL, action and the status received, so a failure
                // points at the action that answered otherwise.
                Assert.True(response.StatusCode == HttpStatusCode.Unauthorized, $"{method} {url} ({action.ActionName}): {(int)response.StatusCode}");
            }
        }

        [Fact]
        public async Task TokenForTheLicenceKeyAndJwtSecretOpensTheAuthorizedActions()
        {
            // This is the host's own options instance, so changing Key here changes what the host
            // checks; the finally block puts the old key back.
            var settings = host.Get<IOptions<MySettings>>().Value;
            var key = settings.Key;
            settings.Key = "KEY-JWT-1";
            // Posts a key and a secret to the token endpoint; the key matches the one just set.
            Task<HttpResponseMessage> Authenticate(string secret) =>
                host.Client.PostAsync("/api/Authenticate", JsonContent.Create(new { LanvoLixKey = "KEY-JWT-1", SecretKey = secret }));
            Task<HttpResponseMessage> Post(string token)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "/api/Post");
                if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return host.Client.SendAsync(request);
            }
            try
            {
                // A wrong secret gets no token.
                Assert.Equal(HttpStatusCode.Unauthorized, (await Authenticate("wrong")).StatusCode);
                // The token comes back in the token property of the JSON body.
                var token = (string)JObject.Parse(await (await Authenticate(HostFixture.JwtSecret)).Content.ReadAsStringAsync())["token"];

                // With the token, /api/Post answers with the key the token was issued for.
                Assert.Equal("LanvoLix Key: KEY-JWT-1", await (await Post(token)).Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.Unauthorized, (await Post(null)).StatusCode);
                // A token from the same helper type, with the same key but signed with another
                // secret, is refused, so the host checks the signature and not only the claims.
                var otherSecret = new TokenHelpers(Options.Create(new MySettings { Secret = "another secret" }));
                Assert.Equal(HttpStatusCode.Unauthorized, (await Post(otherSecret.GenerateJsonWebToken(new AuthModel { LanvoLixKey = "KEY-JWT-1" }))).StatusCode);
            }
            finally
            {
                settings.Key = key;
            }
        }

        [Fact]
        public async Task RestrictionLetsOnlyTheWhiteListAndLoopbackThrough()
        {
            // Sends a request straight to the test server with a chosen client address, which the
            // fixture's loopback filter leaves as set, and returns the status code.
            async Task<int> From(string address) => (await host.Factory.Server.SendAsync(context =>
            {
                context.Request.Path = "/api/Authorization";
                context.Connection.RemoteIpAddress = IPAddress.Parse(address);
            })).Response.StatusCode;

            // An address that shares its start with the listed one but is not on the list is
            // refused with 403.
            Assert.Equal(403, await From("192.0.2.11"));
            Assert.Equal(200, await From(HostFixture.ListedAddress));
            // The IPv4-mapped IPv6 form of the listed address passes too, and loopback passes
            // though it is not on the list.
            Assert.Equal(200, await From("::ffff:" + HostFixture.ListedAddress));
            Assert.Equal(200, await From("127.0.0.1"));
        }

        [Fact]
        public async Task ApiDocsServeTheSwaggerUiAndListTheV1Routes()
        {
            // The Swagger UI is served at /docs, and the generated v1 document lists the
            // parameterised extension route.
            Assert.Contains("swagger-ui", await host.Client.GetStringAsync("/docs"));
            var paths = (JObject)JObject.Parse(await host.Client.GetStringAsync("/swagger/v1/swagger.json"))["paths"];
            Assert.Contains("/api/Extensions/{extNumber}", paths.Properties().Select(p => p.Name));
        }
    }
}
