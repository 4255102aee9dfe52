/*
 * Exposes two call-control GET endpoints that each read a JSON object from the URL path, refuse
 * the request when the license key is flagged bad, require two named fields and pass their values
 * to the controller's API methods object. Each endpoint returns that call's boolean in a 200 OK, a
 * plain text hint when a field is missing, or a bare 500 when parsing or the call throws.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;



namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        #region Barge in
        /// <summary>
        /// Send a GET with a JSON payload of { "bargeInWithExt":"1001" , "activeCallExt":"1002" } in the path to
        /// api/BargeInCall/{json}
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        [HttpGet("BargeInCall/{json}", Name = "BargeInCall")]
        [ApiExplorerSettings(GroupName = "Call Control")]
        public ActionResult<bool> BargeInCall(string json)
        {
            // This starting value is never returned by itself, because every path that reaches the
            // final Ok first assigns the result of the API call.
            bool retValue = false;

            try
            {
                // Check the license
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // Malformed JSON throws here and ends in the 500 branch, not in the parameter hint
                // below.
                dynamic jsonObject = JObject.Parse(json);

                #region check bargeInWithExt input
                // A missing field gives a 200 text response rather than an error status, so a
                // client has to check the body or content type, not just the status code.
                if (jsonObject.bargeInWithExt == null || jsonObject.activeCallExt == null)
                {
                    return Content("Please check the parameters you passed." + json + " actual paramters are  " +
                                    "{ 'bargeInWithExt': '2000', 'activeCallExt': '100' }  ");
                }
                #endregion
                // The dynamic value converts to a string, so an unquoted number such as 1001
                // arrives as "1001".
                string bargeInWithExt = jsonObject.bargeInWithExt;
                _log.LogDebug("bargeInWithExt={bargeInWithExt}", bargeInWithExt);

                string activeCallExt = jsonObject.activeCallExt;
                _log.LogDebug("activeCallExt={activeCallExt}", activeCallExt);

                retValue = _apiMethods.BargeInCall(bargeInWithExt, activeCallExt);
            }

            catch (Exception ex)
            {

                // Only the exception message is logged, and the client receives a 500 with no
                // body.
                _log.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(retValue);
        }
        #endregion

        #region Listen 2
        /// <summary>
        /// Send a GET with a JSON payload of { "callId":"1001" , "extNumber":"1002" } in the path to
        /// api/Listen2/{json}
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        [HttpGet("Listen2/{json}", Name = "Listen2")]
        [ApiExplorerSettings(GroupName = "Call Control")]
        public ActionResult<bool> Listen2(string json)
        {
            bool retValue = false;

            try
            {
                // Check the license
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic jsonObject = JObject.Parse(json);

                #region check extNumber input
                if (jsonObject.callId == null || jsonObject.extNumber == null)
                {
                    return Content("Please check the parameters you passed." + json + " actual paramters are  " +
                                    "{ 'callId': '240', 'extNumber': '100' }  ");
                }
                #endregion

                // The conversion to int accepts 240 or "240" but throws for text such as "abc",
                // which sends the request to the 500 branch.
                int callID = jsonObject.callId;
                _log.LogDebug("callId={callId}", callID);

   
                string extNumber = jsonObject.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);
                
                retValue = _apiMethods.Listen2(callID, extNumber);
            }
            catch (Exception ex)
            {

                _log.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(retValue);
        }
        #endregion

    }// End controller class
}
