/*
 * Two GET endpoints that each read one named property, one for an extension and one for a DN, from
 * a JSON object carried in the URL path. Each checks the license flag, parses the JSON into a
 * dynamic object, rejects it if either key is absent, and passes both strings to _apiMethods for
 * the lookup. Any parse or lookup exception is logged and answered with a bare 500.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RelayServices.Data.TcxClones;
using System;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("GetExtensionProperty/{json}", Name = "GetExtensionProperty")]
        public ActionResult<string> GetExtensionProperty(string json)
        {
            // The license check runs before parsing, so a bad key gets 401 whatever the JSON
            // holds.
            if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
            string result = string.Empty;
            try
            {
                dynamic config = JObject.Parse(json);

                // A missing key reads as null on the dynamic JObject; the hint goes back through
                // Content, so it carries a 200 status and echoes the input.
                if (config.extNumber == null || config.prop == null)
                {
                    return Content("Please check the parameters you passed." + json);
                }

                // Assigning the dynamic token to a string converts the JSON value to text.
                string extNumber = config.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);

                string prop = config.prop;
                _log.LogDebug("prop={prop}", prop);

                result = _apiMethods.GetExtensionPropertyValue(extNumber, prop);

            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the client gets no body.
                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(result);
        }

        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("GetDNProperty/{json}", Name = "GetDNProperty")]
        public ActionResult<DNProperty> GetDNProperty(string json)
        {
            if (_licensing.BadLicenseKey)
                return Unauthorized(BADKEYERROR);

            DNProperty result = null;
            try
            {
                dynamic config = JObject.Parse(json);

                // Same key check as the extension endpoint, but the hint also shows a sample of
                // the expected object.
                if (config.dnNumber == null || config.prop == null)
                {
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'dnNumber': '1026', 'prop': 'WEBMEETING_FQDN' }  ");
                }

                string dnNumber = config.dnNumber;
                _log.LogDebug("dnNumber={dnNumber}", dnNumber);

                string prop = config.prop;
                _log.LogDebug("prop={prop}", prop);

                result = _apiMethods.GetDNProperty(dnNumber, prop);

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(result);
        }

    }


}
