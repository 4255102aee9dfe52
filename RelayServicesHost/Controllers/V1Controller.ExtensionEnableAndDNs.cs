/*
 * Adds four HTTP GET endpoints for extensions and DNs to the partial V1Controller. Each one first
 * checks the licensing flag and returns 401 with BADKEYERROR if the key is bad. It then hands the
 * work to _apiMethods and wraps the result in Ok. Two endpoints take a JSON object as a path
 * segment, read it through a dynamic JObject, and reply with plain text showing the expected shape
 * when a field is missing. Any exception is logged by message only and becomes a bare 500.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using RelayServices.Data;
using RelayServices.Data.TcxClones;
using System;
using System.Collections.Generic;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// The path segment must hold a JSON object with both enable and extNumber, for example
        /// {'extNumber':'1026','enable':'true'}; a missing field returns 200 text, not an error
        /// status.
        /// </summary>
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("UpdateExtEnableOrDisable/{json}", Name = "UpdateExtEnableOrDisable")]
        public IActionResult UpdateExtEnableOrDisable(string json)
        {
            // Ok is only reached after the update call returns without throwing, so the body it
            // carries is true.
            bool ret = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // Malformed JSON makes Parse throw, which the catch turns into a 500.
                dynamic o = JObject.Parse(json);

                string Enabled;
                string extNumber;

                if ((o.enable == null) || (o.extNumber == null))
                {
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '1026', 'enable': 'true' }  ");
                }

                Enabled = o.enable;
                _log.LogDebug("Enabled={Enable}", Enabled);

                extNumber = o.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);

                // Only the Enabled property is sent, and the enable text is passed through
                // unchanged, with no check that it is true or false.
                Dictionary<string, string> newProperties = new Dictionary<string, string>();
                newProperties.Add("Enabled", Enabled);

                _apiMethods.UpdateExtStringProperties(extNumber, newProperties);
                ret = true;
            }
            catch (Exception e)
            {

                // Only the message is logged, so the stack trace is lost.
                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(ret);
        }


        /// <summary>
        /// cloneDepth is an optional route segment that defaults to 1 when the URL omits it.
        /// </summary>
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("GetParkExtensions/{cloneDepth?}", Name = "GetParkExtensions")]
        public ActionResult<List<ParkExtension>> GetParkExtensions(int cloneDepth = 1)
        {
            List<ParkExtension> ret = new List<ParkExtension>();
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                ret = _apiMethods.GetParkExtensions(cloneDepth);
            }
            catch (Exception e)
            {

                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(ret);
        }

        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("GetDNByNumber/{json}", Name = "GetDNByNumber")]
        public ActionResult<DN> GetDNByNumber(string json)
        {
            DN dn = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);


                dynamic o = JObject.Parse(json);

                string extNumber;
                int cloneDepth;

                if ((o.cloneDepth == null) || (o.extNumber == null))
                {
                    return Content("Please check the parameters you passed." + json + " actual paramters are {'extNumber': '100', 'cloneDepth': '1' }  ");
                }

                extNumber = o.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);

                // The dynamic conversion accepts the string '1' and yields 1, but a non-numeric
                // value like 'abc' throws here and becomes a 500.
                cloneDepth = o.cloneDepth;
                _log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);

                dn = _apiMethods.GetDNByNumber(extNumber, cloneDepth);
               
            }
            catch (Exception e)
            {

                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(dn);
        }

        /// <summary>
        /// The route is named GetExtensionByNumber while the method is GetExtensionByNumber2, and
        /// the caller cannot choose the clone depth.
        /// </summary>
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("GetExtensionByNumber/{extNumber}", Name = "GetExtensionByNumber")]
        public ActionResult<Extension> GetExtensionByNumber2(string extNumber)
        {
            Extension ext = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // The clone depth is fixed at 3 for this endpoint.
                ext = _apiMethods.GetExtensionByNumber(extNumber,3);

            }
            catch (Exception e)
            {

                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(ext);
        }
    }
}
