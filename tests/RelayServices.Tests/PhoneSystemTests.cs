using System;
using System.Collections.Generic;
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
                Environment.SetEnvironmentVariable("TCX_PHONESYSTEM_DATA", null);
            }
        }

        [Fact]
        public void SavedExtensionIsFoundByNumberAndRaisesDnEvents()
        {
            var ps = Reset();
            var events = new List<string>();
            ps.Inserted += (s, e) => events.Add("Inserted " + e.EntityName + " " + ((DN)e.ConfObject).Number);
            ps.Updated += (s, e) => events.Add("Updated " + e.EntityName + " " + ((DN)e.ConfObject).Number);

            var extension = ps.GetTenant().CreateExtension("150");
            Assert.Null(ps.GetDNByNumber("150"));
            extension.FirstName = "New";
            extension.Save();
            extension.LastName = "Name";
            extension.Save();

            Assert.Same(extension, ps.GetDNByNumber("150"));
            Assert.Equal(new[] { "Inserted DN 150", "Updated DN 150" }, events);
        }
    }
}
