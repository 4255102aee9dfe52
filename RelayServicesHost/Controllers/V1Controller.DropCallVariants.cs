/*
 * Three GET endpoints on the V1 controller end PBX calls. Each one first answers Unauthorized when
 * the license key is bad, then unpacks its route parameter and passes it to the matching
 * _apiMethods call. The boolean that call returns is sent back in a 200 response. DropCall2 parses
 * an extension and a status filter from a JSON string, DropCall3 decodes a Base64 connection
 * object, and DropCallWithExtension takes the extension directly.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using TCX.Configuration;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// This method drops the call legs of a 3CX party based on filter status connected/dialling for the specified PBX extension
        /// </summary>
        /// <param name="json">
        /// Method only accepts a json string
        /// Example json payload:
        /// { 'extNumber': '7001', 'filterStatus': 'Connected' }
        /// extNumber - extension of the party
        /// filterStatus - Connected/Dialling
        /// </param>
        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("DropCall2/{json}", Name = "DropCall2")]
        public ActionResult<bool> DropCall2(string json)
        {
            bool result = false;
            string extNumber;
            ConnectionStatus filterStatus;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic jsonObject = JObject.Parse(json);

                // A missing property returns explanatory plain text through Content, so the status
                // stays 200 and no drop is attempted.
                if ((jsonObject.extNumber == null) || (jsonObject.filterStatus == null)) return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '7001', 'filterStatus': 'Connected' }  ");

                extNumber = jsonObject.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);

                // The conversion from the JSON value to ConnectionStatus is bound at run time
                // through dynamic. If it fails, the catch below logs the error and answers 500.
                filterStatus = jsonObject.filterStatus;
                _log.LogDebug("filterStatus={filterStatus}", filterStatus);

                result = _apiMethods.DropCall2(extNumber, filterStatus);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(result);
        }

        [HttpGet("DropCall3/{json}", Name = "DropCall3")]
        public ActionResult<bool> DropCall3(string json)
        {
            bool result = false;
            string acString;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic jsonObject = JObject.Parse(json);

                // The payload is expected to look like { 'ac': '<Base64>' }, where the Base64 text
                // encodes the UTF-8 JSON of an ActiveConnection.
                acString = jsonObject.ac;

                // The value must be decoded before deserialization, because JsonConvert needs the
                // plain JSON text rather than its Base64 form.
                acString = _apiMethods.DecodeBase64UTF8(acString);

                _log.LogDebug("ac={acString}", acString);

                var acJSON = JsonConvert.DeserializeObject<ActiveConnection>(acString);
                result = _apiMethods.DropCall3(acJSON);
            }
            catch (Exception e)
            {
                // Unlike the other endpoints this one does not return 500, so after an exception
                // result is still false and the response is Ok(false).
                _log.LogError(e.Message);
            }
            return Ok(result);
        }

        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("DropCallWithExtension/{extNumber}", Name = "DropCallWithExtension")]
        public ActionResult<bool> DropCallWithExtension(string extNumber)
        {
            // Every path that reaches Ok assigns this value first, so the initial true is never
            // returned.
            bool result = true;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                result = _apiMethods.DropCallWithExtension(extNumber);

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
