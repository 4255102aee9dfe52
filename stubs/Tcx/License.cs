// Stand-in for the 3CX licence wrapper: reads the licence that the in-memory phone system holds.
using TCX.Configuration;

namespace TCXLicenseWrapper
{
    public class License
    {
        private readonly IPhoneSystem phoneSystem;

        public License(IPhoneSystem phoneSystem) => this.phoneSystem = phoneSystem;

        public LicenseResponse Response { get; private set; }

        /// <summary>False when the phone system holds no licence.</summary>
        public bool LoadLicense()
        {
            if (!(phoneSystem is PhoneSystem ps) || ps.MaxSimCalls <= 0) return false;
            Response = new LicenseResponse { MaxSimCalls = ps.MaxSimCalls };
            return true;
        }
    }

    public class LicenseResponse
    {
        public int MaxSimCalls { get; set; }
    }
}
