/*
 * Two GET endpoints remove a member from a queue, one naming the member by extension and one by
 * agentDN. Each reads a JSON object from the URL path and refuses with 401 when licensing reports
 * a bad key. It parses the JSON, checks that both fields are present, logs them at debug level and
 * passes them to the matching _apiMethods call. That call's boolean is returned wrapped in 200 OK,
 * and any exception is logged and turned into a bare 500.
 */
using RelayServices.Utilities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.CodeDom.Compiler;
using LanvoLix.Licensing;
using System.Linq;
using RelayServices.Data;
using Microsoft.EntityFrameworkCore;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;


namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// Removes the designated member from the queue. The member is specified by their assigned extension number.
        /// </summary>
        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("RemoveMemberFromQueue/{json}", Name = "RemoveMemberFromQueue")]
        public ActionResult<bool> RemoveMemberFromQueue(string json)
        {
            // Every early exit returns its own result, so this false only reaches the response if
            // the API call itself returns false.
            var success = false;
            try
            {
                //Is the license state valid?
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                //Deserialize the incoming JSON string
                dynamic deserialized = JObject.Parse(json);

                //sanity check parameters
                if (deserialized.queueNumber == null || deserialized.extension == null)
                {
                    // Content gives the hint with the default success status rather than an error
                    // code, so callers must tell it apart from the boolean body.
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'queueNumber': '8000', 'extension': '100' }  ");
                }

                // Assigning the dynamic token to string converts JSON numbers too, so 8000 arrives
                // as "8000".
                string queueNumber = deserialized.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);
                string extension = deserialized.extension;
                _log.LogDebug("extension={extension}", extension);

                // The boolean is passed through unchanged; a false result still goes back with
                // 200.
                success = _apiMethods.RemoveMemberFromQueue(queueNumber, extension);
            }
            catch (Exception ex)
            {
                // Malformed JSON from JObject.Parse also lands here; only the message is logged,
                // without the stack trace.
                _log.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(success);
        }


        /// <summary>
        /// Removes the designated member from the queue. The member is specified by their agent distinguished name.
        /// </summary>
        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("RemoveMemberFromQueue2/{json}", Name = "RemoveMemberFromQueue2")]
        public ActionResult<bool> RemoveMemberFromQueue2(string json)
        {
            var success = false;
            try
            {
                //Is the license state valid?
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                //Deserialize the incoming JSON string
                dynamic deserialized = JObject.Parse(json);

                //sanity check parameters
                if (deserialized.queueNumber == null || deserialized.agentDN == null)
                {
                    // Same rule as above, but the second required field is agentDN instead of
                    // extension.
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'queueNumber': '8000', 'agentDN': '100' }  ");
                }

                string queueNumber = deserialized.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);
                string agentDN = deserialized.agentDN;
                _log.LogDebug("agentDN={agentDN}", agentDN);

                // Delegates to the agentDN variant, and its result is returned as is.
                success = _apiMethods.RemoveMemberFromQueue2(queueNumber, agentDN);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(success);
        }
    }
}
