/*
 * Two GET endpoints look up queue data for an agent. Each checks the licensing flag, hands its
 * route value to _apiMethods and returns the result with 200. Any exception is logged by message
 * only and turned into a bare 500. The second endpoint reads two fields from a JSON object passed
 * in the route.
 */
using System;
using System.Collections.Generic;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Microsoft.Extensions.Logging;

using RelayServices.Data.Models;


using RelayServices.Utilities;
using RelayServicesHost.Controllers;
using Microsoft.AspNetCore.Cors;

using Microsoft.Extensions.DependencyInjection;


using RelayServices.Clone;
using Microsoft.Azure.ServiceBus;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using RelayServices.Data;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
            [ApiExplorerSettings(GroupName = "Queues")]
      [HttpGet("GetQueuesByAgentDN/{extension}", Name = "GetQueuesByAgentDN")]
        public ActionResult<List<queuedetails>> GetQueuesByAgentDN(string extension)
        {

            // Declared before the try so the Ok after the catch can return it.
            List<queuedetails> queuedetails = new List<queuedetails>();
                         
             try
            {
                // This runs before any lookup, so an unlicensed call gets 401 with BADKEYERROR and
                // touches no data.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                queuedetails = _apiMethods.GetQueuesByAgentDN(extension);
            }
            catch (Exception ex)
            {

                // Only the message is logged, not the stack trace, and the caller gets a 500 with
                // no body.
                _log.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(queuedetails);

        }


        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("GetSkillGroupByQueueAgent/{json}", Name = "GetSkillGroupByQueueAgent")]
        public ActionResult<string> GetSkillGroupByQueueAgent(string json)
        {

            string data = string.Empty;
                         
             try
            {

                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // Malformed JSON or a non-object value throws here and ends as a 500.
                dynamic parsedParams = Newtonsoft.Json.Linq.JObject.Parse(json);
                
                // A missing key reads as null. For example, {"queueNumber":"8000"} lacks
                // extNumber, so the reply is plain text echoing the input with status 200, not an
                // error code.
                if ( (parsedParams.queueNumber == null) || (parsedParams.extNumber == null) )
                { return Content("Please check the parameters you passed." + json + " actual paramters are  { 'queueNumber': '8000', 'extNumber': '100' }  "); }

                // Convert.ToString accepts the value as a JSON number or string, so 8000 and
                // "8000" both give "8000".
                string queueId = Convert.ToString(parsedParams.queueNumber);
                _log.LogDebug("queueNumber={queueNumber}", queueId);

                string agentId = Convert.ToString(parsedParams.extNumber);
                _log.LogDebug("extNumber={extNumber}", agentId);

                data = _apiMethods.GetSkillGroupByQueueAgent(queueId,agentId);
            }
            catch (Exception ex)
            {

                _log.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(data);

        }


    }
}
