/*
 * Exposes two GET endpoints that take a JSON object in the URL path and forward its fields to
 * _apiMethods, either to place a call that plays a sound file or to drop a call. Each endpoint
 * checks the licence flag, then parses and validates the JSON, then delegates. Any exception is
 * logged and becomes a 500; otherwise the boolean result is returned with 200.
 */
#pragma warning disable CS1591

using System;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("MakeCallPlayFile/{json}", Name = "MakeCallPlayFile")]
        public ActionResult<bool> MakeCallPlayFile(string json)
        {

            bool returnValue = false;
            try
            {
                // The licence is checked before parsing, so an unlicensed relay answers 401 even
                // when the JSON is malformed.
                if (_licensing.BadLicenseKey)
                {
                    _log.LogDebug($"The relay that recevied a MakeCallPlayFile request is not licensed.");

                    return Unauthorized(BADKEYERROR);
                }

                // JObject.Parse throws on invalid JSON, and the catch block turns that into a 500.
                dynamic o = JObject.Parse(json);

                // Content returns a plain-text 200 response, so a caller missing a field gets a
                // success status carrying this message instead of a boolean.
                if (o.phoneNumber == null || o.wavFile == null)
                {
                    return Content("Please check the parameters you passed." + json +
                                   " actual paramters are  {'phoneNumber': '100', 'wavFile': '\u202AEncodeBase64UTF8 file path' }  ");
                }

                string phoneNumber = o.phoneNumber;
                _log.LogDebug("phoneNumber={phoneNumber}", phoneNumber);


                string wavFile = o.wavFile;
                // The path arrives Base64-encoded and is decoded before it is logged and used.
                wavFile = _apiMethods.DecodeBase64UTF8(wavFile);
                _log.LogDebug("wavFile={wavFile}", wavFile);

                returnValue = _apiMethods.MakeCallPlayFile(phoneNumber, wavFile);


            }
            catch (Exception e)
            {
                _log.LogError(e.Message);

                return StatusCode(500);
            }

            return Ok(returnValue);

        }


        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("DropCall/{json}", Name = "DropCall")]
        public ActionResult<bool> DropCall(string json)
        {
            bool returnValue = false;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                dynamic o = JObject.Parse(json);

                if (o.callId == null || o.extNumber == null)
                {
                    return BadRequest("Please check the parameters you passed." + json +
                                      " actual paramters are  { 'callId': '12', 'extNumber': '100' }  ");
                }

                // A callId that cannot be converted to int throws here and ends as a 500.
                int callId = o.callId;
                _log.LogDebug("callId={callId}", callId);

                string extNumber = o.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);


                returnValue = _apiMethods.DropCall(callId, extNumber);


            }
            catch (Exception e)
            {
                _log.LogError(e.Message);

                return StatusCode(500);
            }

            return Ok(returnValue);

        }
    }

}
