/*
 * Decides whether the relay's license is valid. It decrypts the configured auth key, sends an
 * encrypted registration request through RestClient, and checks the server's reply and each auth
 * key field against local values. The request is built from settings, PBX data and machine
 * identifiers. BadLicenseKey is the shared result: it starts true, LicenseError sets it true on
 * each failed check, and only a run of ValidateLicenseKey that passes every check sets it false.
 * The PBX version and simultaneous call count come from the injected utilities and the PBX license
 * object; read failures are logged and turned into empty or zero values.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Runtime.InteropServices;
using LanvoLix.Licensing;
using System.Net.Http;
using Newtonsoft.Json;
using LanvoLix.Common.Utils;
using System.Threading.Tasks;
using LanvoLix.TcxLib.V16;
using LanvoLix.Common.Extensions;
using Microsoft.IdentityModel.Tokens;

namespace RelayServicesHost
{
    public class Licensing : ILicensing
    {
        readonly ILogger _log;
        private readonly MySettings _mySettings;
        private readonly ITcxUtilities _tcxUtilities;

        public Licensing(ILogger<Licensing> logger, IOptions<MySettings> mySettings, ITcxUtilities tcxUtilities)
        {
            _log = logger;
            _mySettings = mySettings.Value;
            _tcxUtilities = tcxUtilities;
        }

        /// <summary>
        /// Defaults to true, so the license counts as bad until a validation run gets through every
        /// check.
        /// </summary>
        public bool BadLicenseKey { get; set; } = true;

        public string Get3cxVersion()
        {
            string pbxVersion = String.Empty;

            try
            {
                string pbxVer = _tcxUtilities.ps.GetParameterByName("VERSION").Value;
                string[] pbxVerPart = pbxVer.Split(".");
                pbxVersion = pbxVerPart[0].Trim() + "." + pbxVerPart[1].Trim();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return pbxVersion;
        }

        
        /// <summary>
        /// Returns the VERSION parameter unchanged, or an empty string if reading it throws.
        /// </summary>
        public string Get3cxFullVersion()
        {
            string fullVersion = String.Empty;


            try
            {
                fullVersion = _tcxUtilities.ps.GetParameterByName("VERSION").Value;


            }
            catch(Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return fullVersion;
        }

        /// <summary>
        /// Reads the maximum simultaneous calls from the loaded PBX license. Any failure, including
        /// a license that will not load, is logged and gives 0, which the Linux call-count check in
        /// ValidateLicenseKey treats as nothing to compare.
        /// </summary>
        public int Get3cxSimultaneousCalls()
        {

            int simCalls = 0;
            try { 
            TCXLicenseWrapper.License L = (TCXLicenseWrapper.License)GetLicenseObject();
            simCalls = L.Response.MaxSimCalls;        
            }
            catch(Exception ex)
            {
                _log.LogError(ex.Message); 
            }

            return simCalls;
        }

        /// <summary>
        /// Loads the license data before handing the object out and throws when loading fails, so
        /// callers get either a loaded license or an exception.
        /// </summary>
        public Object GetLicenseObject()
        {
            TCXLicenseWrapper.License license = (TCXLicenseWrapper.License)TcxUtils.GetLicenseObject();
          
            if (license.LoadLicense() == true)
                return license;
            else
                throw new Exception("Unable to read license data on pbx");
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, which goes through
        /// LicenseError. The order is: missing auth key, server error from registration, key,
        /// expiry, disable date, PBX product, PBX version, simultaneous calls on Linux, product,
        /// product version. The registration call comes before the local field checks, so a failed
        /// or rejecting server call fails validation even when the auth key itself would match.
        /// </summary>
        public void ValidateLicenseKey()
        {
            string errorMessage = string.Empty;

            try
            {
                _log.LogInformation("Validating License Key...");
                
                if(string.IsNullOrWhiteSpace(_mySettings.AuthKey))
                {
                    LicenseError("Relay not registered");
                    return;
                }

                _log.LogDebug("AuthKey found");

                // Decrypted before registration, so an auth key that cannot be decrypted throws
                // here and ends in the outer catch without contacting the server.
                var authKeyObject = ParseAuthKey(_mySettings.AuthKey);

                var licenseRequest = PrepareLicenseRegisterRequest();

                var encryptedLicenseRequest = LanvoLixLicenseManager.EncryptLicenseRequest (licenseRequest, "LICENSE_ENCRYPTION_KEY");

                // need encoding as the encrypted string also make use of "/" character which is not accepted by Azure portal
                string urlEncodedEncryptedLicenseRequest = Base64UrlEncoder.Encode(encryptedLicenseRequest);

                // Make license request

                RestClient.Init();

                // RegisterLicense runs on the thread pool and .Result blocks this synchronous
                // method until the reply string is available. That string is empty when the server
                // answers with a non-success status.
                var task = Task.Run(() => RestClient.RegisterLicense(urlEncodedEncryptedLicenseRequest));
                string encryptedLicenseResponse = task.Result;
                // A blank reply becomes "Empty license result" here, so a non-success HTTP status
                // also fails registration.
                errorMessage = ProcessAuthKey(encryptedLicenseResponse);

                // check for an error returned by server
                // note that it is NOT an authentication error
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    LicenseError($"Registration Failed: {errorMessage}");
                    return;
                }

                _log.LogDebug("AuthKey: {@authKeyObject}", authKeyObject);

                // Get TCX version                
                var pbxVersion = Get3cxVersion();
                if (string.IsNullOrWhiteSpace(pbxVersion))
                    pbxVersion = "V16";
                _log.LogDebug("3CX Version: {pbxVersion}", pbxVersion);

                // Get TCX sim calls
                var pbxSimCalls = Get3cxSimultaneousCalls();
                _log.LogDebug("3CX Simultaneous Calls: {pbxSimCalls}", pbxSimCalls);

                // Verify License key
                if (authKeyObject.Key.ToUpper() == _mySettings.Key.ToUpper())
                    _log.LogDebug("License key match: key in authKey={authKey}, key in appsettings={settingKey}", authKeyObject.Key.ToUpper(), _mySettings.Key.ToUpper());
                else
                {
                    // Both sides are upper-cased before comparing, so keys that differ only in
                    // letter case match. A null key on either side throws and ends in the outer
                    // catch.
                    LicenseError($"License key mismatch: key in authkey={authKeyObject.Key.ToUpper()}, key in appsettings={_mySettings.Key.ToUpper()}");
                    return;
                }

                // Verify License Expiry
                var expirationDate = authKeyObject.LicExp;
                // Expiry must be strictly later than local now; an expiry equal to now fails.
                if ( expirationDate > DateTime.Now)
                    _log.LogInformation("License expiration: {licExp}", expirationDate);
                else
                {
                    LicenseError($"License expired: {expirationDate}");
                    return;
                }

                // Verify License Disable Date
                var licenseDisableDate = authKeyObject.LicDis;
                // LicDis is nullable, and the lifted <= comparison is false for null, so an auth
                // key with no disable date passes this check. A date at or before now fails.
                if (licenseDisableDate <= DateTime.Now)
                {
                    LicenseError($"License disabled: {licenseDisableDate}");
                    return;
                }
                
                // Verify 3CX PBX Product Name
                if (authKeyObject.PbxProduct != ProductCode.ProductName )
                {
                    LicenseError($"PBX Product mismatch: authKey={authKeyObject.PbxProduct} Constant=16.0");
                    return;
                }
                
                // Verify TCX Version
                var pbxAuthKeyVersion = Convert.ToDouble(authKeyObject.PbxVersion.Substring(1));
                var pbxActualVersion = Convert.ToDouble(pbxVersion);
                _log.LogDebug("AuthKey PBX version: {authKeyPbxVersion}, Relay reported PBX version: {reportedPbxVersion}", pbxAuthKeyVersion, pbxActualVersion);
                if (pbxAuthKeyVersion == pbxActualVersion)
                    _log.LogDebug("3CX version match: authKey={authKeyPbxVersion} reported by relay={reportedPbxVersion}", pbxAuthKeyVersion, pbxActualVersion);
                else
                {
                    LicenseError($"3CX version mismatch: authKey={pbxAuthKeyVersion} reported by relay={pbxActualVersion}");
                    return;
                }


                // Verify Sim Calls
                if (_mySettings.Platform == OSPlatform.Linux)
                {
                    // Only a known count on both sides is compared. The check fails when the auth
                    // key allows fewer calls than the PBX reports: auth key 8 against PBX 16
                    // fails, while auth key 16 against PBX 8, or a 0 on either side, passes.
                    if(   (pbxSimCalls > 0)                 // fix for 3CX IP versions, where pbx doesn't report any sim calls      
                          && (authKeyObject.PbxSimCalls > 0)  // Unlimited calls on AK  
                          && (authKeyObject.PbxSimCalls < pbxSimCalls) 
                    ) 
                    {
                        LicenseError($"Simultaneous Call count mismatch: authKey={authKeyObject.PbxSimCalls} reported by relay {pbxSimCalls}");
                        return;
                    }
                    else
                    {
                        _log.LogDebug("Simultaneous Call count match: authKey={PbxSimCalls} reported by relay {pbxSimCalls}", authKeyObject.PbxSimCalls, pbxSimCalls);
                    }
                }

                // Verify VT Product
                if (authKeyObject.VtProduct == ProductCode.Product)
                    _log.LogDebug("LanvoLix Product match: authKey={VtProduct} constant={ProductCode}", authKeyObject.VtProduct, ProductCode.Product);
                else
                {
                    LicenseError($"LanvoLix Product mismatch: authKey={authKeyObject.VtProduct} constant={ProductCode.Product}");
                    return;
                }

                // Verify VT Version
                if (authKeyObject.VtVersion == ProductCode.ProductSelection)
                    _log.LogDebug("LanvoLix version match: authKey={vtVersion} constant={productVersion}", authKeyObject.VtVersion, ProductCode.ProductSelection);
                else
                {
                    LicenseError($"LanvoLix version mismatch: authKey={authKeyObject.VtVersion} constant={ProductCode.ProductSelection}");
                    return;
                }

                // Reached only after every check above has passed.
                BadLicenseKey = false;

                _log.LogInformation("License key passed validation: {BadLicenseKey}", !BadLicenseKey);

            }
            catch (Exception ex)
            {
                // Exceptions end validation here without calling LicenseError, so this path leaves
                // BadLicenseKey at whatever value it already had.
                _log.LogError("ValidateLicenseKey : {message}", ex.Message);
            }

        }


        /// <summary>
        /// Returns null for a null or blank string and otherwise parses with DateTime.Parse, which
        /// throws on text that is not a date.
        /// </summary>
        static DateTime? ResolveDateTime(string dateTime)
        {
            DateTime? result = null;

            if(!string.IsNullOrWhiteSpace(dateTime))
            {
                result = DateTime.Parse(dateTime);
            }

            return result;
        }

        /// <summary>
        /// Same null-for-blank rule as ResolveDateTime, but parsing goes through the
        /// culture-neutral string helper instead of DateTime.Parse.
        /// </summary>
        static DateTime? ResolveCultureNeutralDateTime(string dateTime)
        {
            DateTime? result = null;

            if(!string.IsNullOrWhiteSpace(dateTime))
            {
                result = DateTimeExtensions.FromCultureNeutralDateTimeString(dateTime);
            }

            return result;
        }

        /// <summary>
        /// Decrypts the auth key into the license response shape and copies its fields into a
        /// GenericAuthKey, parsing the dates and the call count along the way.
        /// </summary>
        GenericAuthKey ParseAuthKey(string authKey)
        {
            var generic = new GenericAuthKey();

            var tempResponse = LanvoLixLicenseManager.DecryptLicenseResponse(authKey, "");

            _log.LogDebug("Decrypted AuthKey: {@tempResponse}", tempResponse);

            generic.Key = tempResponse.Key;
            // The expiry is required: DateTime.Parse throws on a missing or malformed value, while
            // a blank disable date becomes null.
            generic.LicExp = DateTime.Parse(tempResponse.LicExp);
            generic.LicDis = ResolveDateTime(tempResponse.LicDis);
            generic.PbxProduct = tempResponse.PBXProduct;
            generic.PbxVersion = tempResponse.PBXVersion;
            generic.PbxSimCalls = tempResponse.PBXSimCalls.ParseInt32();
            generic.VtProduct = tempResponse.VTProduct;
            generic.VtVersion = tempResponse.VTVersion;

            return generic;
        }

        /// <summary>
        /// Every failed check goes through here, which marks the license bad and logs the reason.
        /// Callers return right after, so later checks are skipped.
        /// </summary>
        public void LicenseError(string error)
        {
            BadLicenseKey = true;
            _log.LogError(error);
        }

        /// <summary>
        /// Builds a LicenseInfo from settings, fixed product values and machine identifiers,
        /// serializes it to JSON and sends that text as part of a GET path. On a success status the
        /// reply is read and deserialized; any exception is logged, and the method returns true on
        /// every path.
        /// </summary>
        public async Task<bool> RegisterAsync()
        {

            try
            {
                var license = new LicenseInfo();
                license.Key = _mySettings.Key;
                license.AuthKey = string.Empty;
                license.GraceDuration = string.Empty;
                license.ExpireAction = string.Empty;
                license.SimultaneousCalls = string.Empty;
                license.CustName = _mySettings.CustomerName;
                license.ContactName = _mySettings.ContactName;
                license.Address1 = _mySettings.Address1;
                license.Address2 = _mySettings.Address2;
                license.Address3 = _mySettings.Address3;
                license.City = _mySettings.City;
                license.State = _mySettings.State;
                license.ZipCode = _mySettings.ZipCode;
                license.Country = _mySettings.Country;
                license.Email = _mySettings.Email;
                license.Phone = _mySettings.Phone;
                license.Reseller = _mySettings.Reseller;
                license.CXProd = ProductCode.ProductName;
                license.CXVer = "V16";
                license.VTProd = ProductCode.Product;
                license.VTVer = ProductCode.ProductSelection;
                license.CPU = LanvoLixLicenseManager.GetCPU();
                license.PC = LanvoLixLicenseManager.GetPCName();
                license.MAC = LanvoLixLicenseManager.GetMAC();
                license.HD = LanvoLixLicenseManager.GetHardDisk();

                var requestJson = JsonConvert.SerializeObject(license);

                HttpClient restClient = new HttpClient();

                var uri = "https://localhost:444/Api/";
                restClient.BaseAddress = new Uri(uri);

                restClient.DefaultRequestHeaders.Accept.Clear();
                restClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                string path = $"RegisterKey/" + requestJson;


                var response = await restClient.GetAsync(path);

                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        string jsonResult = await response.Content.ReadAsStringAsync();
                        var licenseKey = JsonConvert.DeserializeObject<LicenseInfo>(jsonResult);
                        var localKey = licenseKey.Key;
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return true;
        }

        

        /// <summary>
        /// Fills a LicenseRegisterRequest from settings, product constants, the PBX simultaneous
        /// call count and local machine and network identifiers. The PBX version field is set to
        /// the fixed text "16.0". If building the request throws, the error is logged and the empty
        /// request created first is returned instead.
        /// </summary>
        public LicenseRegisterRequest PrepareLicenseRegisterRequest()
        {
            LicenseRegisterRequest licenseRequest = new LicenseRegisterRequest();

            var pbxVersion = Get3cxVersion();
            if (string.IsNullOrWhiteSpace(pbxVersion))
                pbxVersion = "16.0";

            // Get TCX sim calls
            var pbxSimCalls = Get3cxSimultaneousCalls();


            // Read outside the try, so a failure here propagates to the caller; in
            // ValidateLicenseKey that ends in its outer catch.
            var networkInformation = LanvoLixLicenseManager.GetLocalNicProperties();

            try
            {
                licenseRequest = new LicenseRegisterRequest
                {
                    Key = _mySettings.Key,
                    CustomerName = _mySettings.CustomerName,
                    ContactName = _mySettings.ContactName,
                    Address1 = _mySettings.Address1,
                    Address2 = _mySettings.Address2,
                    Address3 = _mySettings.Address3,
                    City = _mySettings.City,
                    State = _mySettings.State,
                    Zip = _mySettings.ZipCode,
                    Country = _mySettings.Country,
                    Phone = _mySettings.Phone,
                    Email = _mySettings.Email,
                    Reseller = _mySettings.Reseller,
                    VTProduct = ProductCode.Product,
                    VTVersion = ProductCode.ProductSelection,
                    PBXVersion= "16.0",  
                    PBXProduct = ProductCode.ProductName,
                    PBXSimCalls = pbxSimCalls.ToString(),
                    CPU = LanvoLixLicenseManager.GetCPU(),
                    HD = LanvoLixLicenseManager.GetHardDisk(),
                    MAC = networkInformation.MacAddress,
                    PC = LanvoLixLicenseManager.GetPCName(),
                    IP = networkInformation.IpAddress
                };

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }



            return licenseRequest;
        }

        /// <summary>
        /// Returns an empty string when the reply decrypts and carries no error text, and the
        /// server's Err text when it has one. A blank reply gives "Empty license result", and a
        /// decryption or other exception gives its message. ValidateLicenseKey treats any non-empty
        /// return as a registration failure.
        /// </summary>
        public string ProcessAuthKey(string receivedEncryptedReponse)
        {
            string errorMessage = String.Empty;
            string myLogFilePath = String.Empty;

            

            try
            {
                if (String.IsNullOrWhiteSpace(receivedEncryptedReponse))                
                    return "Empty license result";

                var licenseResponse = LanvoLixLicenseManager.DecryptLicenseResponse(receivedEncryptedReponse, "");

                //Check for error
                var hasError = string.IsNullOrWhiteSpace(licenseResponse.Err);
                // hasError is true when Err is blank, so this branch runs only when the server
                // filled Err.
                if (hasError == false)
                {
                    errorMessage = licenseResponse.Err;
                }

            }
            catch (Exception ex)
            {
                _log.LogError("ProcessAuthKey: " + ex.ToString());
                errorMessage = ex.Message;
            }

            return errorMessage;
        }
    }


    // Generic object to compare all kinds of AuthKeys
    class GenericAuthKey
    {
        public string Key { get; set; }
        public DateTime LicExp { get; set; }
        /// <summary>
        /// Null when the auth key carries no disable date, which ValidateLicenseKey accepts.
        /// </summary>
        public DateTime? LicDis { get; set; }        
        public string PbxProduct { get; set; }
        /// <summary>
        /// Expected to carry one leading character before the numeric version, since validation
        /// drops the first character before parsing.
        /// </summary>
        public string PbxVersion { get; set; }
        /// <summary>
        /// A value of 0 or less skips the Linux call-count check.
        /// </summary>
        public int PbxSimCalls { get; set; }
        public string VtProduct { get; set; }
        public string VtVersion { get; set; }

    }
}
