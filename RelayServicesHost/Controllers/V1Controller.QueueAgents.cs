/*
 * Serves queue lookups over HTTP GET as part of the V1Controller partial class. Each action first
 * checks _licensing.BadLicenseKey and returns 401 with BADKEYERROR before any lookup runs.
 * Otherwise it hands its arguments to _apiMethods and wraps the result in 200 OK. Two actions take
 * their arguments as a JSON object in one route segment, parsed with JObject and read dynamically.
 * Any exception inside the try is logged by its message only and answered with a bare 500, so
 * callers get no detail.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using RelayServices.Data.TcxClones;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// cloneDepth is an optional route segment; when it is absent it defaults to 1 and is
        /// passed unchanged to _apiMethods.GetQueues2.
        /// </summary>
        [HttpGet("GetQueues2/{cloneDepth?}", Name = "GetQueues2")]
        [ApiExplorerSettings(GroupName = "Queues")]
        public IActionResult GetQueues2(int cloneDepth = 1)
        {
            List<Queue> queues = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // ToList enumerates the sequence inside the try, so any exception thrown while
                // enumerating is logged and turned into 500 here.
                queues = _apiMethods.GetQueues2(cloneDepth).ToList();
                queues = _apiMethods.GetQueues2(cloneDepth).ToList();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(queues);
        }

        [HttpGet("GetQueueExtension/{json}", Name = "GetQueueExtension")]
        [ApiExplorerSettings(GroupName = "Queues")]
        public ActionResult<Queue> GetQueueExtension(string json)
        {
            Queue queue = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // The json route value must be a JSON object naming queueNumber and cloneDepth;
                // text that is not valid JSON makes Parse throw, which ends in 500.
                dynamic jObj = JObject.Parse(json);
                // A missing property reads as null through the dynamic binder, so an absent key
                // gets a plain-text hint with the default 200 status rather than an error code.
                if (jObj.queueNumber == null || jObj.cloneDepth == null)
                {
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'queueNumber': '8000', 'cloneDepth': '1' }  ");
                }

                var queueNumber = (string)jObj.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);
                // The explicit cast converts the token to int, so a string value such as '1'
                // becomes 1; a non-numeric value throws and becomes 500.
                var cloneDepth = (int)jObj.cloneDepth;
                _log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);
                queue = _apiMethods.GetQueueExtension(queueNumber, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(queue);
        }

        [HttpGet("GetAvailableAgentsByQueue/{json}", Name = "GetAvailableAgentsByQueue")]
        [ApiExplorerSettings(GroupName = "Queues")]
        public ActionResult<List<QueueAgent>> GetAvailableAgentsByQueue(string json)
        {
            List<QueueAgent> queueAgents = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic jObj = JObject.Parse(json);
                // Uses the same parsing and parameter check as GetQueueExtension, so both
                // endpoints accept the same JSON shape.
                if (jObj.queueNumber == null || jObj.cloneDepth == null)
                {
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'queueNumber': '8000', 'cloneDepth': '1' }  ");
                }

                var queueNumber = (string)jObj.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);
                var cloneDepth = (int)jObj.cloneDepth;
                _log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);
                queueAgents = _apiMethods.GetAvailableAgentsByQueue(queueNumber, cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(queueAgents);
        }

        [HttpGet("GetQueuesLoggedInto/{extension}", Name = "GetQueuesLoggedInto")]
        [ApiExplorerSettings(GroupName = "Queues")]
        public ActionResult<string> GetQueuesLoggedInto(string extension)
        {
            string queueExtensions = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // The extension comes straight from the route and is passed on without any check
                // here.
                queueExtensions = _apiMethods.GetQueuesLoggedInto(extension);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(queueExtensions);
        }

        [HttpGet("IsQueueManager/{extension}", Name = "IsQueueManager")]
        [ApiExplorerSettings(GroupName = "Queues")]
        public ActionResult<bool> IsQueueManager(string extension)
        {
            bool b = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                b = _apiMethods.IsQueueManager(extension);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(b);
        }
    }
}
