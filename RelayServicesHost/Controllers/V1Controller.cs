/*
 * Exposes HTTP GET endpoints under the api route that report facts about the server, the PBX and
 * this host, and run a few maintenance actions. Each action checks the shared licensing service's
 * BadLicenseKey flag where it applies, answering 401 with BADKEYERROR when the flag is set. It
 * then delegates to an injected service, such as the API methods or the licensing object, and
 * wraps the value in an HTTP result. Failures are caught and logged by message only. Each action
 * then turns a failure into either a 500 status or a default value. Paths, permissions and
 * connection strings arrive Base64-encoded in the route and are decoded before use.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RelayServices.Clone;
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Mvc;
using TCX.Configuration;
using System.Security.Permissions;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Security.Principal;
using LanvoLix;


namespace RelayServicesHost.Controllers
{
    /// <summary>
    /// This Controller should contain all methods that began with v1/, v2/, v3/, v{version}/.
    /// this controller should not require authentication by default
    /// </summary>
    // GET api
    [ApiController]
    [Produces("application/json")]
    [Route("api")]
    public partial class V1Controller : ControllerBase
    {
        private readonly ILogger _log;
        private readonly ITcxUtilities _tcxUtilities;
        private readonly ITcxObjectCloner _tcxObjectCloner;
        private readonly IHelpers _helpers;
        private readonly IVoicemailWatcher _voicemailWatcher;
        private readonly IRecordingWatcher _recordingWatcher;
        private readonly ICdrWatcher _cdrWatcher;
        private readonly IApiMethods _apiMethods;
        private readonly IApiMethods2 _apiMethods2;
        /// <summary>
        /// Acts as a shared gate: most actions check BadLicenseKey before doing any work, while the
        /// version, connection-test and time or culture actions skip it.
        /// </summary>
        private readonly ILicensing _licensing;
        /// <summary>
        /// Holds the options value read once in the constructor; ToolVersionUrl and Platform are
        /// taken from it.
        /// </summary>
        private readonly MySettings _mySettings;

        private const string BADKEY = "HTTP ERROR 403 Forbidden: License key did not pass verification";
        private const string BADKEYERROR =
            "The Relay is either not registered or the license key did not pass verification";
        public V1Controller(ILogger<V1Controller> logger, ITcxUtilities tcxUtilities, IHubContext<VoicemailHub> voicemailsHubContext,
            ITcxObjectCloner tcxObjectCloner, IHelpers helpers, IVoicemailWatcher voicemailWatcher, IRecordingWatcher recordingWatcher,
            ICdrWatcher cdrWatcher, IApiMethods apiMethods, IApiMethods2 apiMethods2, ILicensing licensing, IOptions<MySettings> mySettings)
        {

            _log = logger;
            _tcxUtilities = tcxUtilities;            
            _tcxObjectCloner = tcxObjectCloner;
            _helpers = helpers;
            _voicemailWatcher = voicemailWatcher;
            _recordingWatcher = recordingWatcher;
            _cdrWatcher = cdrWatcher;
            _apiMethods = apiMethods;
            _apiMethods2 = apiMethods2;
            _licensing = licensing;
            _mySettings = mySettings.Value;
        }

        [HttpGet("EncodeBase64UTF8/{value}", Name = "EncodeBase64UTF8")]
        public ActionResult<string> EncodeBase64UTF8(string value)
        {
            // The check runs before any work, so an unlicensed host never encodes anything and the
            // caller gets 401 with BADKEYERROR.
            if (_licensing.BadLicenseKey)
            {
                return Unauthorized(BADKEYERROR);
            }
            string result = null;
            try
            {

                result = _apiMethods.EncodeBase64UTF8(value);
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the caller still gets a success result
                // carrying a null value rather than an error status.
                _log.LogError(ex.Message);
            }
            return Ok(result);
        }


        // GET api
        [HttpGet]
        public ActionResult<string> Get()
        {
            // This fixed label is logged as a structured property and echoed back, so the response
            // body is "API version: V1".
            var apiVersion = "V1";
            _log.LogInformation("LanvoLix API version: {apiVersion}",apiVersion);
            
            return Ok("API version: " + apiVersion);
        }
        // GET api/Tool/Version/907976
        [HttpGet("Tool/Version/{prodCode}")]
        public async Task<ActionResult<string>> GetLatestToolVersionNumber(string prodCode)
        {
            var versionNumber = string.Empty;
            try
            {
                // The product code is appended directly to the configured base URL with no
                // separator added; for example, a base ending in a slash plus 907976 yields that
                // base followed by 907976.
                var url = string.Format(_mySettings.ToolVersionUrl + prodCode);
                Uri uri = new Uri(url);
                // The response body is returned verbatim as the version string. Only
                // HttpRequestException is caught below, so an exception from building the Uri
                // propagates to the framework's error handling instead of becoming this method's
                // 500.
                versionNumber = await httpClient.GetStringAsync(uri);
            }
            catch (HttpRequestException ex)
            {
                _log.LogError(ex.Message);            
                return StatusCode(500);
            }
            return Ok(versionNumber);
        }
        
        // GET api/SetLinuxFolderPermissions/{json}
        [HttpGet("SetLinuxFolderPermissions/{json}", Name = "SetLinuxFolderPermissions")]
        public ActionResult<bool> SetLinuxFolderPermissions(string json)
        {
            var success = false;
            try
            {
                // A license failure returns 401 from inside the try, while any other failure, such
                // as malformed JSON, falls through to the catch and yields false.
                if (_licensing.BadLicenseKey)
                {
                    return Unauthorized(BADKEYERROR);
                }
                // Expects a JSON object with folderPath and permissions properties, each Base64
                // UTF-8 encoded and decoded below before being passed on.
                dynamic parsedJson = JObject.Parse(json);
                string folderPath = parsedJson.folderPath;
                folderPath = _apiMethods.DecodeBase64UTF8(folderPath);
                string permissions = parsedJson.permissions;
                permissions = _apiMethods.DecodeBase64UTF8(permissions);
                // success becomes true only when the service reports the permissions were applied,
                // so false covers both a refusal and an error.
                if (_apiMethods.SetLinuxFolderPermissions(folderPath, permissions)) success = true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            return success;
        }
        [ApiExplorerSettings(GroupName = "Server")]
        // GET api/GetParameterByName
        [HttpGet("GetParameterByName/{name}", Name = "GetParameterByName")]
        public ActionResult<Parameter> GetParameterByName(string name)
        {
            Parameter result = null;
            try
            {
                if (_licensing.BadLicenseKey)
                {
                    return Unauthorized(BADKEYERROR);
                }
                // A null Parameter from the lookup is still returned with a success status; only
                // exceptions map to 500.
                result = _apiMethods.GetParameterByName(name);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);            
                return StatusCode(500);
            }
            return Ok(result);
        }
        [ApiExplorerSettings(GroupName = "Server")]
        [HttpGet("3cxVersion")]
        public ActionResult<string> GetVersion()
        {
            // Reads the VERSION parameter directly, with no license gate and no try/catch, unlike
            // Get3CXVersion, which goes through the licensing service.
            var version = _tcxUtilities.ps.GetParameterValue("VERSION");
            return Ok(version);
        }

        /// <summary>
        /// True
        /// </summary>
        [ApiExplorerSettings(GroupName = "Server")]
        // GET api/TestConnection
        [HttpGet("TestConnection/", Name = "TestConnection")]
        public ActionResult<string> TestConnection()
        {                        
            _log.LogDebug("True");
            // Needs no license and touches no service, so a reply shows only that the host is up
            // and routing requests.
            return Ok("True");
        }

        /// <summary>
        /// Returns the number of simoultaneous call the 3cx License is configured for.
        /// </summary>
        /// <remarks>
        /// No sample Response
        /// </remarks>
        [ApiExplorerSettings(GroupName = "Server")]
        // GET api/Get3CXSimultaneousCalls/
        [HttpGet("Get3CXSimultaneousCalls/", Name = "Get3CXSimultaneousCalls")]
        public ActionResult<int> Get3CXSimultaneousCalls()
        {

            int result = 0;
            try
            {
                if (_licensing.BadLicenseKey)
                {
                    return Unauthorized(BADKEYERROR);
                }
                // The limit comes from the licensing service, and the initial 0 is never returned
                // on failure because the catch answers 500 instead.
                result = _licensing.Get3cxSimultaneousCalls();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);            
                return StatusCode(500);
            }
            return Ok(result);
        }
        /// <summary>
        /// Returns the version of 3cx PBX
        /// </summary>
        /// <remarks>
        /// No sample Response
        /// </remarks>
        [ApiExplorerSettings(GroupName = "Server")]
        // GET api/Get3CXVersion/
        [HttpGet("Get3CXVersion/", Name = "Get3CXVersion")]
        public ActionResult<string> Get3CXVersion()
        {
            string result = string.Empty;

            try
            {              
                // There is no license gate here, so the PBX version can be read even while
                // BadLicenseKey is set.
                result = _licensing.Get3cxVersion();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);            
                return StatusCode(500);
            }
            return Ok(result);
        }
        /// <summary>
        /// Gets the PBX full version
        /// </summary>
        [ApiExplorerSettings(GroupName = "Server")]
        // GET api/Get3CXFullVersion/
        [HttpGet("Get3CXFullVersion/", Name = "Get3CXFullVersion")]
        public ActionResult<string> Get3CXFullVersion()
        {
            string result = string.Empty;
            try
            {
                // Follows the same pattern as Get3CXVersion but returns the full version string,
                // also without a license gate.
                result = _licensing.Get3cxFullVersion();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);            
                return StatusCode(500);
            }
            return Ok(result);
        }

        [ApiExplorerSettings(GroupName = "Server")]
        // GET api/GetRelayVersion/
        [HttpGet("GetRelayVersion/", Name = "GetRelayVersion")]
        public ActionResult<string> GetRelayVersion()
        {
            string result = string.Empty;
            try
            {
                // Assembly.ToString gives the full name, "Name, Version=a.b.c.d, Culture=neutral,
                // PublicKeyToken=null". Index 1 is " Version=a.b.c.d", which the Trim on return
                // turns into "Version=a.b.c.d", so the "Version=" prefix stays in the reply.
                result = typeof(V1Controller).GetTypeInfo().Assembly.ToString().Split(',')[1];
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);            
                return StatusCode(500);
            }
            return Ok(result.Trim());
        }

        // GET api/GetServerTimeZoneInfo/
        [ApiExplorerSettings(GroupName = "Server")]
        [HttpGet("GetServerTimeZoneInfo/", Name = "GetServerTimeZoneInfo")]
        public ActionResult<TimeZoneInfo> GetServerTimeZoneInfo()
        {

            TimeZoneInfo result = null;
            try
            {
                if (_licensing.BadLicenseKey)
                {
                    return Unauthorized(BADKEYERROR);
                }
                // The returned object is serialized as JSON by the framework, so clients receive
                // its public properties.
                result = _apiMethods.GetServerTimeZoneInfo();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);            
                return StatusCode(500);
            }
            return Ok(result);
        }
        // GET api/GetServerUtcOffset/
        [ApiExplorerSettings(GroupName = "Server")]
        [HttpGet("GetServerUtcOffset/", Name = "GetServerUtcOffset")]
        public ActionResult<string> GetServerUtcOffset()
        {
            // Gives the offset of the server's local zone at the current instant, so daylight
            // saving is applied. TimeSpan formatting produces "02:00:00" for UTC+2 and "-05:00:00"
            // for UTC-5, with no plus sign.
            return Ok(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).ToString());
        }
        // GET api/GetServerDatePattern/
        [ApiExplorerSettings(GroupName = "Server")]
        [HttpGet("GetServerDatePattern/", Name = "GetServerDatePattern")]
        public ActionResult<string> GetServerDatePattern()
        {
            // Returns the short date pattern of the culture the request thread runs under, for
            // example "M/d/yyyy" for en-US.
            return Ok(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
        }

        // GET api/GetServerOperatingSystem/
        [HttpGet("GetServerOperatingSystem/", Name = "GetServerOperatingSystem")]
        public ActionResult GetServerOperatingSystem()
        {
            // Content bypasses the JSON formatter, so the platform's string form is sent as plain
            // text rather than as a quoted JSON string.
            return Content(_mySettings.Platform.ToString());            
        }
        
        // After the API folder permission has been set and also the TcxSettings.dll, we should be able to test sql connection.
        [ApiExplorerSettings(GroupName = "Server")]
        [HttpGet("TestSqlConnection/{sqlConnectionString}", Name = "TestSqlConnection")]
        public ActionResult<string> TestSqlConnection(string sqlConnectionString)
        {
            // Neither the gate nor the calls below sit in a try/catch, so any exception from
            // decoding or testing propagates instead of being logged here.
            if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
            // The route segment holds URL-safe Base64, which is decoded back to the plain
            // connection string before testing.
            sqlConnectionString = _apiMethods.Base64UrlDecode(sqlConnectionString);
            string result = _apiMethods.TestSqlConnection(sqlConnectionString);
            // The outcome string from the service is logged at debug level and also sent back as
            // the response body.
            _log.LogDebug(result);
            return Ok(result);
        }
    }     
}
