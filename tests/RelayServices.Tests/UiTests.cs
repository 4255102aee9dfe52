/*
 * Renders the host's pages with bUnit over the shared host's services and drives them like a user:
 * the login page against PINs held by the phone system, the try-it pages for active connections
 * and dropping calls, and the logs page. Tests that place calls or change an extension undo that
 * so the shared phone system is left as found, and clicks that reach the API are wrapped in
 * PassLicenceCheck.
 */
using System;
using System.IO;
using System.Reflection;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RelayServicesHost;
using Xunit;

namespace RelayServices.Tests
{
    /// <summary>The host's pages, rendered with the started host's services.</summary>
    [Collection("host")]
    public class UiTests
    {
        readonly HostFixture host;

        public UiTests(HostFixture host) => this.host = host;

        /// <summary>
        /// Extension 100 with its stored PIN signs in and lands on /Index; a wrong PIN stays on /
        /// with the failure text.
        /// </summary>
        [Theory]
        [InlineData("135790", "/Index", "")]
        [InlineData("000000", "/", "Login Unsuccessful.")]
        public void SystemAdminSignsInWithThePinThePhoneSystemStores(string pin, string page, string message)
        {
            using var context = host.NewPageContext();
            var login = context.Render<RelayServicesHost.Pages.Login>();

            login.Find("input[placeholder=Extension]").Input("100");
            login.Find("input[placeholder=Password]").Input(pin);
            login.Find("form").Submit();

            // The navigation manager's URI shows where the page sent the user.
            login.WaitForAssertion(() => Assert.Equal(page, new Uri(context.Services.GetRequiredService<NavigationManager>().Uri).AbsolutePath));
            if (message != "") Assert.Contains(message, login.Markup);
        }

        [Fact]
        public void SystemAdminWithoutAPinIsNotSignedInWithoutAPassword()
        {
            var admin = (TCX.Configuration.Extension)host.Get<ITcxUtilities>().ps.GetDNByNumber("100");
            var pin = admin.VMPIN;
            // With the admin's PIN cleared, a login with no password must still fail; the finally
            // block restores the PIN.
            admin.VMPIN = null;
            try
            {
                using var context = host.NewPageContext();
                var login = context.Render<RelayServicesHost.Pages.Login>();
                login.Find("input[placeholder=Extension]").Input("100");
                login.Find("form").Submit();

                login.WaitForAssertion(() => Assert.Contains("Login Unsuccessful.", login.Markup));
                Assert.Equal("/", new Uri(context.Services.GetRequiredService<NavigationManager>().Uri).AbsolutePath);
            }
            finally
            {
                admin.VMPIN = pin;
            }
        }

        [Fact]
        public void TryItPageShowsTheActiveConnectionsOfANumber()
        {
            var ps = host.Get<ITcxUtilities>().ps;
            // A call from 102 to 101 gives 101 an active connection for the page to find; it is
            // dropped at the end.
            ps.MakeCall("102", "101");
            using var context = host.NewPageContext();
            var page = context.Render<RelayServicesHost.Pages.ActiveConnections.GetActiveConnectionsByNumber>();
            page.Find("#tbExt_num").Input("101");

            using (host.PassLicenceCheck())
            {
                // The status box starts empty: the page tells so and keeps working.
                page.Find("button.btn-primary").Click();
                page.Find("#tbFilter_num").Input("Ringing");
                page.Find("button.btn-primary").Click();
                // Filtered by Ringing, the page lists the call's history id.
                page.WaitForAssertion(() => Assert.Contains(ps.GetDNByNumber("101").GetActiveConnections()[0].HistoryIDOfTheCall, page.Markup));
            }
            ps.DropCall(ps.GetDNByNumber("101").GetActiveConnections()[0]);
        }

        [Fact]
        public void TryItPageReportsACallIdTooLargeForACall()
        {
            using var context = host.NewPageContext();
            var page = context.Render<RelayServicesHost.Pages.ActiveConnections.GetAgentActiveConnection>();
            // 15550100100 exceeds Int32.MaxValue, 2147483647, so the page shows the conversion
            // error, which names Int32.
            page.Find("#tbCallId_num").Input("15550100100");
            page.Find("#tbAgentExtension_num").Input("101");
            page.Find("#tbFilter_num").Input("Ringing");

            using (host.PassLicenceCheck())
                page.Find("button.btn-primary").Click();

            Assert.Contains("Int32", page.Markup);
        }

        [Fact]
        public void DropCallPageIgnoresAnEmptyCallIdAndDropsTheCallItIsGiven()
        {
            var ps = host.Get<ITcxUtilities>().ps;
            ps.MakeCall("102", "101");
            using var context = host.NewPageContext();
            var page = context.Render<RelayServicesHost.Pages.Call_Control.DropCall>();
            page.Find("#tbExt").Input("102");

            using (host.PassLicenceCheck())
            {
                // With no call id the click leaves the call up.
                page.Find("button.btn-primary").Click();
                Assert.NotEmpty(ps.GetDNByNumber("102").GetActiveConnections());
                // The second click passes the real call id and drops the call, leaving 102 with no
                // connections.
                page.Find("#tbCallId").Input(ps.GetDNByNumber("102").GetActiveConnections()[0].CallID.ToString());
                page.Find("button.btn-primary").Click();
            }
            Assert.Empty(ps.GetDNByNumber("102").GetActiveConnections());
        }

        [Fact]
        public void LogsPageShowsTheChosenLogFile()
        {
            var logs = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "logs");
            Directory.CreateDirectory(logs);
            // The select is given the path with forward slashes.
            var file = Path.Combine(logs, "relay-ui-test.txt").Replace("\\", "/");
            // One line in the host's log format, carrying a level and a source.
            File.WriteAllText(file, "2026-12-13 10:15:00.123 +05:30 [WRN] (RelayServicesHost.Worker.ExecuteAsync) Relay not registered\n");
            using var context = host.NewPageContext();
            var page = context.Render<RelayServicesHost.Pages.Logs>();

            page.Find("select").Change(file);

            // The page shows the message, the level and the source of the chosen file's line.
            page.WaitForAssertion(() => Assert.Contains("Relay not registered", page.Markup));
            Assert.Contains("WRN", page.Markup);
            Assert.Contains("RelayServicesHost.Worker.ExecuteAsync", page.Markup);
        }
    }
}
