/*
 * Covers the auto-update version rules and the Services and Index pages against the shared host.
 * Several tests change the host's settings object, the phone system's VERSION parameter,
 * environment variables or appsettings.json, and put them back in finally blocks, because every
 * test in the host collection sees the same instances. Version lookups land in static AutoUpdate
 * properties, so the assertions read them after the lookup returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components.Web;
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

        /// <summary>
        /// The cases trace the rule: 1.0.2 against 1.0.1 passes, an older patch fails, a different
        /// minor fails even when the installed one is newer, and an empty available version fails.
        /// </summary>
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
            // A local folder replaces the update server address, so GetRelayVersions reads its
            // versions from the repository's stubs.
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
            // Both versions are set by the same lookup.
            Assert.Equal("1.0.0", AutoUpdate.InstalledRelayVersion);
        }

        [Fact]
        public async Task AvailableVersionForPhoneSystemV18ComesFromTheProductServer()
        {
            var ps = host.Get<ITcxUtilities>().ps;
            var folder = Repo.NewTempDir();
            // For a version 18 phone system the available version is read from a file under
            // ToolVersionUrl rather than from AutoUpdateUrl.
            File.WriteAllText(Path.Combine(folder, "3CXRELAYLINUXV18"), "1.0.4");
            var settings = host.Get<IOptions<MySettings>>().Value;
            var url = settings.ToolVersionUrl;
            settings.ToolVersionUrl = folder + "/";
            ps.SetParameter("VERSION", "18.0.2.1");
            try
            {
                await host.Get<AutoUpdate>().GetRelayVersions();
            }
            finally
            {
                ps.SetParameter("VERSION", "16.0.8.9");
                settings.ToolVersionUrl = url;
            }
            Assert.Equal("1.0.4", AutoUpdate.AvailableRelayVersion);
        }

        [Fact]
        public void ServicesPageSwitchKeepsItsSetting()
        {
            var file = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "appsettings.json");
            using var context = host.NewPageContext();
            var page = context.Render<RelayServicesHost.Pages.Services>();
            // Looked up again on every call so each use sees the current render.
            IElement Switch() => page.FindAll("label").Single(l => l.TextContent.Contains("Enable CDR Watcher")).QuerySelector("input");

            // The switch starts checked, since the fixture waited until the CDR watcher ran.
            page.WaitForAssertion(() => Assert.True(Switch().HasAttribute("checked")), System.TimeSpan.FromSeconds(10));

            // Waits until appsettings.json holds the value, written as True or False.
            void Saved(string value) => page.WaitForAssertion(() => Assert.Equal(value, (string)JObject.Parse(File.ReadAllText(file))["CdrWatcher"]["CdrWatcherEnable"]));

            // Turning the switch off both saves the setting and stops the watcher; turning it on
            // again restores both, leaving the host as found.
            Switch().Change(false);
            Saved("False");
            Assert.False(host.Get<ICdrWatcher>().IsWatching());

            Switch().Change(true);
            Saved("True");
            Assert.True(host.Get<ICdrWatcher>().IsWatching());
        }

        [Fact]
        public async Task ServicesPageWhiteListEditsWholeAddresses()
        {
            var file = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "appsettings.json");
            var saved = File.ReadAllText(file);
            var settings = host.Get<IOptions<MySettings>>().Value;
            var listed = settings.WhiteList;
            using var context = host.NewPageContext();
            var page = context.Render<RelayServicesHost.Pages.Services>();
            try
            {
                // The new address is the start of the listed one.
                await page.InvokeAsync(() => page.Instance.OnRowInserting(new Dictionary<string, object> { ["IPAddress"] = "192.0.2.1" }));
                Assert.Equal(listed + "192.0.2.1;", settings.WhiteList);
                await page.InvokeAsync(() => page.Instance.OnRowRemoving(new RestrictIP { IPAddress = "192.0.2.1" }));
                Assert.Equal(listed, settings.WhiteList);
            }
            finally
            {
                // Both the settings object and the file are restored, since the page writes the
                // list to appsettings.json.
                settings.WhiteList = listed;
                File.WriteAllText(file, saved);
            }
        }

        [Fact]
        public async Task IndexPageUpdateButtonFetchesTheSetupFromTheUpdateServerAndStartsIt()
        {
            // A one-shot local server for the setup download: it answers the first request with
            // the stubs' setup file and then stops serving.
            using var server = Repo.NewListener(out var address);
            var served = Task.Run(async () =>
            {
                var context = await server.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(File.ReadAllBytes(Path.Combine(Repo.Root, "stubs", "update", "setup")));
                context.Response.Close();
            });
            var folder = Repo.NewTempDir();
            // The versions file offers version 1.0.1 with a setup URL on the local server.
            var versions = new JObject { ["16.8"] = new JObject { ["LINUX"] = new JObject { ["Version"] = "1.0.1", ["SETUPURL"] = address + "setup" } } };
            File.WriteAllText(Path.Combine(folder, "3CXRelayUpdater.json"), versions.ToString());
            var log = Path.Combine(folder, "update.log");
            // Created beforehand for the update to use.
            Directory.CreateDirectory("/opt/lanvolix");

            var settings = host.Get<IOptions<MySettings>>().Value;
            var url = settings.AutoUpdateUrl;
            var path = Environment.GetEnvironmentVariable("PATH");
            settings.AutoUpdateUrl = folder;
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Repo.Root, "stubs", "bin") + ":" + path);
            Environment.SetEnvironmentVariable("UPDATE_STUB_LOG", log);
            try
            {
                using var context = host.NewPageContext();
                var page = context.Render<RelayServicesHost.Pages.Index>();
                // The Index page offers the update in a popup whose primary button reads Yes.
                var yes = page.WaitForElement(".dx-popup button.btn-primary", TimeSpan.FromSeconds(10));
                Assert.Equal("Yes", yes.TextContent);
                await yes.ClickAsync(new MouseEventArgs());
                // The download must have been served within 10 seconds.
                await served.WaitAsync(TimeSpan.FromSeconds(10));

                // Polls up to 10 seconds for the log, then checks that the setup ran for this test
                // process's id.
                for (int i = 0; i < 100 && !File.Exists(log); i++) await Task.Delay(100);
                Assert.EndsWith($"setup ran for relay process {Environment.ProcessId}\n", File.ReadAllText(log));
            }
            finally
            {
                settings.AutoUpdateUrl = url;
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("UPDATE_STUB_LOG", null);
            }
        }
    }
}
