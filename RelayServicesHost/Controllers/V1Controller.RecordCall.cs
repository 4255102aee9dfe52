/*
 * Exposes two HTTP GET endpoints in the Recordings group that switch call recording on or off.
 * Each checks the license flag first and answers 401 with BADKEYERROR when it is set. Any
 * exception is logged by message only and becomes a bare 500. RecordCall reads callId, extNumber
 * and yesNo from a JSON object in the route and hands them to _tcxUtilities.ps.RecordCall.
 * UpdateExtRecordCalls passes the extension and state to _apiMethods.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RelayServices.Data;
using RelayServices.Utilities;
using VoIPToys.Common;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "Recordings")]
        [HttpGet("RecordCall/{json}", Name = "RecordCall2")]
        public ActionResult<bool> RecordCall(string json)
        {
            bool retVal = false;
            try
            {
                // The license is checked before parsing, so an unlicensed caller gets 401 even
                // when the JSON is malformed.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic obj = JObject.Parse(json);
                // A missing key reads as null on the dynamic JObject. The reply is then a 200 text
                // message that echoes the input, not an error status.
                if (obj.callId == null || 
                    obj.extNumber == null || 
                    obj.yesNo == null)
                    return Content(
                        "Please check the parameters you passed." + json
                                                                  + " actual paramters are { 'callId': '777', 'extNumber': '101' , 'yesNo': 'true/false'}  ");

                // The explicit casts convert string tokens, so "777" becomes 777. A value such as
                // "abc" throws and ends in a 500.
                var callId = (int) obj.callId;
                _log.LogDebug("callId={callId}", callId);

                var ext = (string) obj.extNumber;
                _log.LogDebug("ext={ext}", ext);

                bool yesNo = (bool) obj.yesNo;
                _log.LogDebug("yesNo={yesNo}", yesNo);

                _tcxUtilities.ps.RecordCall(callId, ext, yesNo);

                // This line is reached only when RecordCall returns without throwing, so this
                // endpoint never answers Ok(false).
                retVal = true;
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(retVal);
        }

        [ApiExplorerSettings(GroupName = "Recordings")]
        [HttpGet("UpdateExtRecordCalls/{extNumber}/{state}/", Name = "UpdateExtRecordCalls")]
        public ActionResult<bool> UpdateExtRecordCalls(string extNumber, bool state)
        {
            bool retVal = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // The result from _apiMethods is returned unchanged, so false can reach the caller
                // here.
                retVal = _apiMethods.UpdateExtRecordCalls(extNumber, state);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(retVal);
        }
    }
}
