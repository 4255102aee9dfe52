using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AngleSharp.Dom;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using RelayServicesHost;
using Xunit;

namespace RelayServices.Tests
{
    /// <summary>Auto-update and the Services page.</summary>
    [Collection("host")]
    public class ServicesTests
    {
        readonly HostFixture host;

        public ServicesTests(HostFixture host) => this.host = host;

        [Theory]
        [InlineData("1.0.2", "1.0.1", true)]
        [InlineData("1.0.0", "1.0.1", false)]
        [InlineData("1.1.0", "1.0.5", false)]
        [InlineData("1.0", "", false)]
        public void RelayIsUpToDateOnlyWithTheSameMajorAndMinorAndNoOlderPatch(string installed, string available, bool upToDate)
        {
            Assert.Equal(upToDate, host.Get<AutoUpdate>().IsRelayUpToDate(installed, available));
        }

        [Fact]
        public async Task AvailableVersionComesFromTheUpdateServersVersionsFile()
        {
            var settings = host.Get<IOptions<MySettings>>().Value;
            var url = settings.AutoUpdateUrl;
            settings.AutoUpdateUrl = Path.Combine(Repo.Root, "stubs", "update");
            try
            {
                await host.Get<AutoUpdate>().GetRelayVersions();
            }
            finally
            {
                settings.AutoUpdateUrl = url;
            }
            Assert.Equal("1.0.1", AutoUpdate.AvailableRelayVersion);
            Assert.Equal("1.0.0", AutoUpdate.InstalledRelayVersion);
        }

        [Fact]
        public void ServicesPageSwitchKeepsItsSetting()
        {
            var file = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "appsettings.json");
            using var context = host.NewPageContext();
            var page = context.Render<RelayServicesHost.Pages.Services>();
            IElement Switch() => page.FindAll("label").Single(l => l.TextContent.Contains("Enable CDR Watcher")).QuerySelector("input");

            page.WaitForAssertion(() => Assert.True(Switch().HasAttribute("checked")), System.TimeSpan.FromSeconds(10));

            void Saved(string value) => page.WaitForAssertion(() => Assert.Equal(value, (string)JObject.Parse(File.ReadAllText(file))["CdrWatcher"]["CdrWatcherEnable"]));

            Switch().Change(false);
            Saved("False");
            Assert.False(host.Get<ICdrWatcher>().IsWatching());

            Switch().Change(true);
            Saved("True");
            Assert.True(host.Get<ICdrWatcher>().IsWatching());
        }
    }
}
