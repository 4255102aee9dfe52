/*
 * Checks that licence validation keeps the API locked when the auth key is missing or invalid, and
 * that the licence page rejects an empty form, saves the entered registration to the host's
 * appsettings.json and shows the refusal. Both tests leave the shared host's licence flag set, as
 * the host tests expect.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using RelayServicesHost;
using Xunit;

namespace RelayServices.Tests
{
    [Collection("host")]
    public class LicensingTests
    {
        readonly HostFixture host;

        public LicensingTests(HostFixture host) => this.host = host;

        [Theory]
        [InlineData(null)]
        [InlineData("not-an-auth-key")]
        public void ValidationWithoutAValidAuthKeyKeepsTheApiLocked(string authKey)
        {
            var settings = new MySettings { AuthKey = authKey, Key = "KEY-1", Platform = OSPlatform.Linux };
            // A separate Licensing over its own settings, so the shared host's flag is untouched;
            // only the phone system utilities come from the host.
            var licensing = new Licensing(NullLogger<Licensing>.Instance, Options.Create(settings), host.Get<ITcxUtilities>());

            licensing.ValidateLicenseKey();

            Assert.True(licensing.BadLicenseKey);
        }

        [Fact]
        public void LicensePageSavesTheRegistrationAndShowsTheRefusal()
        {
            using var context = host.NewPageContext();
            var page = context.Render<RelayServicesHost.Pages.License>();

            // An empty submit marks the key field invalid and does not start registering.
            page.Find("form").Submit();
            page.WaitForAssertion(() => Assert.Contains("invalid", page.Find("#Key").ClassName));
            Assert.DoesNotContain("Registering", page.Markup);

            foreach (var (id, value) in new[] { ("Key", "KEY-TEST-1"), ("CustName", "Acme"), ("ContactName", "Ann"), ("Address1", "1 Road"),
                ("City", "Town"), ("State", "ST"), ("ZipCode", "12345"), ("Country", "US"), ("Phone", "555"), ("Email", "ann@acme.test"), ("Reseller", "None") })
                page.Find("#" + id).Change(value);
            page.Find("form").Submit();

            // Waits up to 20 seconds for the refusal; the details are found saved in the file even
            // though registration failed.
            page.WaitForAssertion(() => Assert.Contains("Registration Failed", page.Markup), System.TimeSpan.FromSeconds(20));
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "appsettings.json")));
            Assert.Equal("KEY-TEST-1", (string)saved["Licensing"]["Key"]);
            Assert.Equal("Acme", (string)saved["Licensing"]["CustomerName"]);
            // The shared host stays unregistered after the failed registration.
            Assert.True(host.Licensing.BadLicenseKey);
        }
    }
}
