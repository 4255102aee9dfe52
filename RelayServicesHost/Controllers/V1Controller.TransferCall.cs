/*
 * Exposes a GET endpoint that takes a JSON object in the URL path, validates its ext, toNumber and
 * filterStatus fields, and passes them to _apiMethods.TransferCall, returning that boolean. Parse,
 * conversion or transfer exceptions become HTTP 500.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using RelayServices.Data.TcxClones;
using RelayServices.Utilities;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName ="Call Control")]
        [HttpGet("TransferCall/{json}", Name = "TransferCall")]
        public ActionResult<bool> TransferCall(string json)
        {
            var result = true;
            try
            {
                // The license is checked before the JSON is parsed, so a bad key gets 401 whatever
                // the input.
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                dynamic parameter = JObject.Parse(json);
                // A missing field returns plain text with status 200 and an example payload, not
                // an error status.
                if (parameter.filterStatus == null
              || parameter.ext == null
              || parameter.toNumber == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'ext': '2000', 'toNumber': '1025', 'filterStatus': 'Connected' }  ");

                // If the value cannot be converted to ConnectionStatus, the exception is caught
                // below.
                ConnectionStatus filterByStatus = parameter.filterStatus;
                _log.LogDebug("filterByStatus={filterByStatus}", filterByStatus);
                string extNumber = parameter.ext;
                _log.LogDebug("extNumber={extNumber}", extNumber);
                string toNumber = parameter.toNumber;
                _log.LogDebug("toNumber={toNumber}", toNumber);
                result = _apiMethods.TransferCall(extNumber, toNumber, filterByStatus);
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not the stack trace.
                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(result);
        }
    }
}
