/*
 * Handles a GET whose URL path carries a JSON object: after a license check it reads the extension
 * number and new caller ID and passes both to the shared API methods, returning their boolean
 * result.
 */
using System;
using System.Net.NetworkInformation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using VoIPToys.Common;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.Data.SqlClient;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [HttpGet("UpdateExtOutboundCallerID/{json}", Name = "UpdateExtOutboundCallerID")]
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        public ActionResult<bool> UpdateExtOutboundCallerID(string json)
        {
            var rVal = false;

            try
            {
                // A bad license key returns 401 before any parsing.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic jsonO = Newtonsoft.Json.Linq.JObject.Parse(json);


                // Missing properties read as null on the dynamic object; the reply is then plain
                // content with status 200, echoing the input.
                if (jsonO.newCallerId == null || jsonO.extNumber == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '2000', 'newCallerId': '5555550100' }  ");

                string extNumber;
                extNumber = jsonO.extNumber;

                _log.LogDebug("extNumber={extNumber}", extNumber);

                string newCallerId;
                newCallerId = jsonO.newCallerId;
                _log.LogDebug("newCallerId={newCallerId}", newCallerId);

                rVal = _apiMethods.UpdateExtOutboundCallerID(extNumber, newCallerId);

            }
            catch (Exception exception)
            {
                // Malformed JSON from Parse also lands here, giving 500 with only the message
                // logged.
                _log.LogError(exception.Message);
                return StatusCode(500);
            }

            return Ok(rVal);

        }
    }
}
