/*
 * Serves a GET endpoint that takes a JSON object from the URL path and checks the license and
 * three required fields. It then passes queueNumber, agentDN and skillGroup as strings to
 * _apiMethods2.AddAgentToQueue and returns its boolean result with 200.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanvoLix.Common;
using LanvoLix.Licensing;


namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("AddAgentToQueue/{json}", Name = "AddAgentToQueue")]
        public ActionResult<bool> AddAgentToQueue(string json)
        {
            bool returnValue = false;
            try
            {
                // The license is checked before parsing, so a bad key gets 401 even when the JSON
                // is malformed.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic obj = JObject.Parse(json);
                // A missing field gets a plain text reply with the default 200 status instead of a
                // boolean.
                if (obj.queueNumber == null || obj.agentDN == null || obj.skillGroup == null) return Content("Please check the parameters you passed." + json + " actual paramters are  {  'queueNumber': '8000', 'agentDN': '100', 'skillGroup': '1' }  ");
                string queueNumber = obj.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);
                string agentDN = obj.agentDN;
                _log.LogDebug("agentDN={agentDN}", agentDN);
                string skillGroup = obj.skillGroup;
                _log.LogDebug("skillGroup={skillGroup}", skillGroup);
                returnValue = _apiMethods2.AddAgentToQueue(queueNumber, agentDN, skillGroup);

            }
            catch (Exception ex)
            {
                // Any failure, including a JSON parse error, logs only the message and returns a
                // bare 500.
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(returnValue);
        }
    }
}
