using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace RelayServices.Tests
{
    [Collection("host")]
    public class HostTests
    {
        const string BADKEYERROR = "\"The Relay is either not registered or the license key did not pass verification\"";
        readonly HostFixture host;

        public HostTests(HostFixture host) => this.host = host;

        [Fact]
        public async Task StartedHostRefusesTheApiWhileTheRelayIsNotRegistered()
        {
            Assert.True(host.Licensing.BadLicenseKey);

            var response = await host.Client.GetAsync("/api/Extensions/100");

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal(BADKEYERROR, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TableIsReadPageByPageFromThePhoneSystemDatabase()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.GetAsync("/api/tables/dn/0/3")).StatusCode);
            using (host.PassLicenceCheck())
            {
                var first = await host.Client.GetStringAsync("/api/tables/dn/0/3");
                var second = await host.Client.GetStringAsync("/api/tables/dn/3/3");
                var end = await host.Client.GetAsync("/api/tables/dn/5/3");

                Assert.Equal("[{\"iddn\":1},{\"iddn\":2},{\"iddn\":3}]", first);
                Assert.Equal("[{\"iddn\":4},{\"iddn\":5}]", second);
                Assert.Equal(HttpStatusCode.NotFound, end.StatusCode);
            }
        }
    }
}
