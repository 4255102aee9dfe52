using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// V1 Api Set queue Status, This api is used to SetQueueStatus whether a agent to be added/ set for the as login & removed/ set free or other option are present
        /// </summary>
        /// <remarks>Have login_all for login for all the list of queues, logout_all for remove all the queue list , then like this login_only_to/logout_only_from for specific pick list passed and login_current/logout_current for login only for the current session</remarks>
        /// <response code="200">success</response>
        /// <response code="401">Unauthorized</response>
        ///<param name="json">{"action":"","queueNumber":"8000","agent": "100"}</param>
        /// <response code="500">Internal Server Error</response>
        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("SetQueueStatus/{json}", Name = "SetQueueStatus")]
        public ActionResult<bool> SetQueueStatus(string json)
        {
            // Stays false unless the service call completes; every early exit returns its own
            // result instead.
            bool ret = false;
            try
            {
                // The licence is checked before the JSON is parsed, so a bad key returns 401 even
                // for malformed input.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                 // Malformed JSON makes Parse throw, which the catch below turns into a bare 500.
                 dynamic requestObj = JObject.Parse(json);

                // A missing key reads as null through dynamic access, so any absent field returns
                // the usage text with status 200 rather than an error status.
                if (requestObj.action == null || requestObj.queueNumber == null || requestObj.agent == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'action': 'login_all/logout_all/login_only_to/logout_only_from/login_current/logout_current', 'agent': '100','queueNumber': '8000' }  ");

                string actionValue = requestObj.action;
                _log.LogDebug("action={action}", actionValue);

                string queueNumber = requestObj.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);

                string agent = requestObj.agent;
                _log.LogDebug("agent={agent}", agent);

                // The agent is passed before the queue number, unlike the order of the JSON
                // fields.
                ret = _apiMethods2.SetQueueStatus(actionValue, agent, queueNumber);
            }
            catch (Exception ex)
            {
                // Only the message is logged, so the stack trace is lost.
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(ret);
        }
    }
}
