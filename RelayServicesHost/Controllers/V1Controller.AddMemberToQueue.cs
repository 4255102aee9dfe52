/*
 * Exposes a GET endpoint that takes a JSON object embedded in the URL path, checks licensing and
 * the required fields, and passes the queue number and extension to _apiMethods.AddMemberToQueue,
 * whose boolean result is returned.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;


namespace RelayServicesHost.Controllers
{
    /// <summary>
    /// End point controller for calls from 3CX
    /// </summary>
    public partial class V1Controller : ControllerBase
    {
        // ---------------------------------------------------- Queues  ----------------------------------------------

        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("AddMemberToQueue/{json}", Name = "AddMemberToQueue")]
        public ActionResult<bool> AddMemberToQueue(string json)
        {
            // Stays false unless the call to _apiMethods succeeds.
            bool retVal = false;
            try
            {

                // The license check runs before parsing, so a bad key yields 401 even for
                // malformed JSON.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // Invalid JSON throws here and ends in the catch as a 500; the field check below
                // answers with plain text and HTTP 200 rather than a boolean.
                dynamic foo = JObject.Parse(json);

                // The following should ensure that the json passed is actually something resembling the required object.
                // It checks for the queueNumber and extension, 
                if ((foo.queueNumber == null) || (foo.extension == null))
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'queueNumber': '8000', 'extension': '100' }  ");
                string queueNumber = foo.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);

                string extension = foo.extension;
                _log.LogDebug("extension={extension}", extension);
                retVal = _apiMethods.AddMemberToQueue(queueNumber, extension);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the caller gets a bare 500.
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            // A false result from _apiMethods still returns HTTP 200.
            return Ok(retVal);
        }
    }
}
