/*
 * Two GET endpoints log an extension into or out of queues, reading a JSON object embedded in the
 * URL path. Each checks the license flag first, parses the JSON, answers missing keys with a
 * plain-text hint, and passes both values as strings to _apiMethods. Its bool result is returned
 * wrapped in Ok. Any exception from parsing or the call is logged by message only and becomes a
 * bare 500.
 */
using System;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [Microsoft.AspNetCore.Mvc.ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("LogIntoQueue/{json}", Name = "LogIntoQueue")]
        public ActionResult<bool> LogIntoQueue(string json)
        {

            bool success = false;

            try
            {
                // The license check comes before parsing, so a bad key yields 401 even when the
                // JSON is malformed.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic j = JObject.Parse(json);
                // A dynamic lookup on a JObject gives null for an absent key. The hint goes back
                // through Content, so it carries status 200 rather than an error code.
                if (j.logIntoTheseQueue == null || j.extension == null)
                {
                    return
                        Content("Please check the parameters you passed." + json + " actual paramters are  { 'logIntoTheseQueue': '8000', 'extension': '100' }  ");
                }
                // The key is singular, "logIntoTheseQueue", and that exact name must be sent.
                var logIntoTheseQueues = (string)j.logIntoTheseQueue;
                _log.LogDebug("logIntoTheseQueues={logIntoTheseQueue}", logIntoTheseQueues);
                var extension = (string)j.extension;
                _log.LogDebug("extension={extension}", extension);
                success = _apiMethods.LogIntoQueue(extension, logIntoTheseQueues);

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                // The response has no body, so callers cannot see the cause.
                return StatusCode(500);
            }

            return Ok(success);

        }


        [Microsoft.AspNetCore.Mvc.ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("LogOutOfQueue/{json}", Name = "LogOutOfQueue")]
        public ActionResult<bool> LogOutOfQueue(string json)
        {

            bool success = false;

            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic j = JObject.Parse(json);
                // The key read here is "logOutTheseQueue", not "logOutOfTheseQueue".
                if (j.logOutTheseQueue == null || j.extension == null)
                {
                    return
                        Content("Please check the parameters you passed." + json + " actual paramters are  { 'logOutTheseQueue': '8000', 'extension': '100' }  ");
                }
                var logOutOfTheseQueues = (string)j.logOutTheseQueue;
                _log.LogDebug("logOutTheseQueue={logOutTheseQueue}", logOutOfTheseQueues);
                var extension = (string)j.extension;
                _log.LogDebug("extension={extension}", extension);
                success = _apiMethods.LogOutOfQueue(extension, logOutOfTheseQueues);

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            // A false result still returns 200, so callers must check the body.
            return Ok(success);

        }

    }
}
