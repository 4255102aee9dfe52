/*
 * Four HTTP GET actions on the partial V1 controller, for call whispering and queue lookups. Each
 * action first returns 401 when the licensing check reports a bad key, then reads its route input
 * and hands the work to the shared _apiMethods object. The result is returned wrapped in Ok. Any
 * exception inside an action is logged by its message and turned into a bare 500 response. The two
 * JSON actions take a whole JSON object as one route segment rather than as separate parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using RelayServices.Data;

using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("WhisperTo2/{json}", Name = "WhisperTo2")]
        public ActionResult<bool> WhisperTo2(string json)
        {
            bool retVal = false;

            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // Malformed JSON makes JObject.Parse throw, so such input reaches the catch and
                // yields 500, not the help text below.
                dynamic jsonObj = JObject.Parse(json);

                // A missing key returns a 200 plain-text hint that echoes the raw input, so
                // callers must inspect the body, not the status.
                if (jsonObj == null || jsonObj.whisperTo == null || jsonObj.extNumber == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '2000', 'whisperTo': '100' }  ");

                string extNumber = jsonObj.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);
                string whisperTo = jsonObj.whisperTo;
                _log.LogDebug("whisperTo={whisperTo}", whisperTo);

                retVal = _apiMethods.WhisperTo2(extNumber, whisperTo);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(retVal);
        }



        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("IsExtensionLoggedIntoQueue/{json}", Name = "IsExtensionLoggedIntoQueue")]
        public ActionResult<bool> IsExtensionLoggedIntoQueue(string json)
        {
            bool retVal = false;

            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);


                dynamic jsonObj = JObject.Parse(json);

                // Both keys must be present; the JSON key order does not matter, since each value
                // is read by name.
                if (jsonObj == null || jsonObj.queueNumber == null || jsonObj.extNumber == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'queueNumber': '2000', 'extNumber': '1025' }  ");

                string queueNumber = jsonObj.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);
                string extNumber = jsonObj.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);

                retVal = _apiMethods.IsExtensionLoggedIntoQueue(extNumber, queueNumber);    // extension, queue
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(retVal);
        }



        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("GetQueueMembers/{extensionNumber}", Name = "GetQueueMembers")]
        public ActionResult<List<RelayServices.Data.TcxClones.DN>> GetQueueMembers(string extensionNumber)
        {
            // Starts empty so an unknown queue number still answers 200 with an empty list instead
            // of 404.
            List<RelayServices.Data.TcxClones.DN> retVal = new List<RelayServices.Data.TcxClones.DN>();

            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);



                // Loads every queue at a fixed clone depth of 3, independent of the GetQueues
                // default of 1, then picks the first queue whose Number equals the route value.
                RelayServices.Data.TcxClones.Queue queue = _apiMethods.GetQueues(3).Where(q => q.Number == extensionNumber).FirstOrDefault();

                if (queue != null)
                    retVal = queue.Members.ToList();

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(retVal);
        }



        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpGet("GetQueues/{cloneDepth?}", Name = "GetQueues")]
        public ActionResult<List<RelayServices.Data.TcxClones.Queue>> GetQueues(int cloneDepth = 1)
        {
            // This value is only returned after a successful assignment, since every failure path
            // returns earlier.
            List<RelayServices.Data.TcxClones.Queue> retVal = null;

            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // The optional route segment defaults to 1 when omitted, so /GetQueues and
                // /GetQueues/1 behave the same.
                retVal = _apiMethods.GetQueues(cloneDepth).ToList();
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(retVal);
        }

    }
}
