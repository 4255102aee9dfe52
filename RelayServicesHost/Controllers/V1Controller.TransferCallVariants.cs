/*
 * Two GET endpoints take a JSON object as a single path segment, check the licence flag, read
 * extNumber and toNumber from it and pass both to the matching _apiMethods transfer call. Each
 * returns that call's bool with 200, or 401 for a bad key, or a plain hint text for missing
 * fields, or 500 on any exception.
 */
using System;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using RelayServicesHost;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("TransferCall2/{json}", Name = "TransferCall2")]
        public ActionResult<bool> TransferCall2(string json)
        {
            bool result = true;
            try
            {
                // The licence is checked before parsing, so a bad key gives 401 whatever the path
                // holds.
                if (_licensing.BadLicenseKey) { return Unauthorized(BADKEYERROR); }

                // Malformed JSON throws here and ends up as a 500 from the catch below.
                dynamic jObject = JObject.Parse(json);
                // A missing property reads as null on the dynamic JObject, and the hint is sent by
                // Content with status 200, so callers must read the body to tell it from success.
                if (jObject.toNumber == null || jObject.extNumber == null)
                    return Content(@"Please check the parameters you passed." + json + @" actual paramters are  { 'extNumber': '2000', 'toNumber': '8557019280' }  ");

                string extNumber = jObject.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);
                string toNumber = jObject.toNumber;
                _log.LogDebug("toNumber={toNumber}", toNumber);
                // The initial true is never returned, because every earlier exit returns on its
                // own.
                result = _apiMethods.TransferCall2(extNumber, toNumber);
            }
            catch (Exception ex)
            {
                // Only the message is logged, without the stack trace.
                _log.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            return Ok(result);
        }

        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("TransferCall3/{json}", Name = "TransferCall3")]
        public ActionResult<bool> TransferCall3(string json)
        {
            bool result = true;
            try
            {
                if (_licensing.BadLicenseKey) { return Unauthorized(BADKEYERROR); }

                dynamic jObject = JObject.Parse(json);
                if (jObject.toNumber == null || jObject.extNumber == null)
                    return Content(@"Please check the parameters you passed." + json + @" actual paramters are  { 'extNumber': '2000', 'toNumber': '1025' }  ");

                string extNumber = jObject.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);
                string toNumber = jObject.toNumber;
                _log.LogDebug("toNumber={toNumber}", toNumber);
                // This is the same flow as TransferCall2; only the hint text and the method called
                // differ.
                result = _apiMethods.TransferCall3(extNumber, toNumber);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            return Ok(result);
        }
    }
}
