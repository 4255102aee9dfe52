/*
 * Checks the phone system licence helper: with the default data it loads a licence with 8
 * simultaneous calls, and with data holding an empty JSON object it throws the helper's message.
 * The assembly attribute here turns off parallel runs for the whole test assembly, as these tests
 * change a process-wide environment variable and reset the shared phone system.
 */
using System;
using System.IO;
using TCX.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RelayServices.Tests
{
    public class PhoneSystemTests
    {
        static PhoneSystem Reset() => PhoneSystem.Reset("tests", null, 0, null, null, null, null, null);

        [Fact]
        public void LicenceHelperLoadsTheLicenceAndThrowsWithoutOne()
        {
            Reset();
            var licence = (TCXLicenseWrapper.License)LanvoLix.TcxLib.V16.TcxUtils.GetLicenseObject();
            Assert.Equal(8, licence.Response.MaxSimCalls);

            var data = Path.Combine(Repo.NewTempDir(), "unlicensed.json");
            File.WriteAllText(data, "{}");
            Environment.SetEnvironmentVariable("TCX_PHONESYSTEM_DATA", data);
            try
            {
                Reset();
                var ex = Assert.Throws<Exception>(() => LanvoLix.TcxLib.V16.TcxUtils.GetLicenseObject());
                Assert.Equal("Unable to read license data on pbx", ex.Message);
            }
            finally
            {
                // Cleared again so later resets use the default data.
                Environment.SetEnvironmentVariable("TCX_PHONESYSTEM_DATA", null);
            }
        }
    }
}
