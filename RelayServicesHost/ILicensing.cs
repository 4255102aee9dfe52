/*
 * Contract for reading version and simultaneous-call figures, validating the license key and
 * flagging a bad one, reporting license errors and registering asynchronously.
 */
using System.Threading.Tasks;


namespace RelayServicesHost
{
    public interface ILicensing
	{
		bool BadLicenseKey { get; set; }
		string Get3cxVersion();
        string Get3cxFullVersion();
        int Get3cxSimultaneousCalls();

		object GetLicenseObject();

		void ValidateLicenseKey();

		void LicenseError(string error);

		Task<bool> RegisterAsync();
	}
}
