/*
 * Handles an HTTP PATCH that sets an agent's skill group within one call queue, taking a JSON
 * object from the route segment. After the license and field checks, it looks up the extension and
 * the queue, and if the extension is one of the queue's agents, it updates every matching agent
 * entry and saves the queue. An empty 200 result is returned even when the agent isn't in the
 * queue.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using RelayServices.Data.Models;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// Sample of the expected JSON, appended to the missing-field reply.
        /// </summary>
        private const string BADPARAMERROR =  " actual paramters are  { 'queueNumber': '8000', 'extNumber': '100', 'skillGroup': '1' }  ";


        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpPatch("SetSkillGroupByQueueAgent/{json}", Name = "SetSkillGroupByQueueAgent")]
        public ActionResult<string> SetSkillGroupByQueueAgent(string json)
        {
            var response = string.Empty;
            try
            {
                // The license check runs before parsing, so a bad key gives 401 whatever the JSON
                // holds.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);



                // Malformed JSON makes Parse throw, which the catch turns into a 500.
                dynamic dynamicObject = JObject.Parse(json);


                // A missing field returns plain content with the default 200 status, not an error
                // code.
                if (dynamicObject.queueNumber == null || dynamicObject.extNumber == null || dynamicObject.skillGroup == null)
                    return Content("Please check the parameters you passed."   + json + BADPARAMERROR);


                string queueNumber = dynamicObject.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);

                string extNumber = dynamicObject.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);

                string skillGroup = dynamicObject.skillGroup;
                _log.LogDebug("extNumber={skillGroup}", skillGroup);


                // The `as` cast yields null when the number resolves to something other than an
                // Extension.
                var ext = _tcxUtilities.ps.GetDNByNumber(extNumber) as TCX.Configuration.Extension;

                _log.LogWarning(ext.Number);


                var queue = _tcxUtilities.ps.GetQueues().Where(e => e.Number == queueNumber).FirstOrDefault();


                _log.LogWarning(queue.Number);
                var extensionInQueue = false;
                if (ext != null && queue != null)
                {
                    // Membership is matched on the agent DN's number string, not on object
                    // identity.
                    extensionInQueue = queue.QueueAgents.Where(m => m.DN.Number == extNumber).Count() > 0;
                }
                _log.LogWarning(extensionInQueue.ToString());

                if (extensionInQueue)
                {
                    foreach (TCX.Configuration.QueueAgent qam in queue.QueueAgents)
                    {
                        if (qam.DN.Number == extNumber)
                        {
                            qam.SkillGroup = skillGroup;

                            _log.LogWarning(skillGroup);
                        }
                    }
                    // A single save persists all entries changed in the loop.
                    queue.Save();
                }



            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            
            return Ok(response);
        }
    }
}
