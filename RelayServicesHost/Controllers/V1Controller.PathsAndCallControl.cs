/*
 * Exposes read-only HTTP GET endpoints for active connections, file-system root paths and basic
 * call control. Each action checks _licensing.BadLicenseKey first and returns 401 with
 * BADKEYERROR, then hands the work to _apiMethods (AnswerCall uses _apiMethods2) and wraps the
 * result. Failures are handled in two ways: the two active-connection actions and
 * GetCFDVoiceAppRootPath only log and still return their default value, while the rest return a
 * bare 500. Get3cxBinPath computes its answer locally from _mySettings.Platform. MakeCall takes
 * its arguments as a JSON object carried in the route segment itself.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using RelayServices.Data.TcxClones;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// returns a list of active conenctions using queue call data
        /// </summary>
        [HttpGet("GetActiveConnectionsByQueue/", Name = "GetActiveConnectionsByQueue")]
        public ActionResult<List<ActiveConnection>> GetActiveConnectionsByQueue()
        {
            // Stays null if the delegate throws, because the catch below only logs; the caller
            // then gets an Ok result wrapping null rather than an error status.
            List<ActiveConnection> activeConnections = null;
            try
            {
                // The license check sits inside the try and runs before any lookup, so an
                // unlicensed caller gets 401 and no call data is read.
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                //using queue calldata
                activeConnections = _apiMethods.GetActiveConnectionsByQueue();
            }
            catch (Exception e)
            {
                // Only the exception message is logged, without the stack trace, and control falls
                // through to the Ok return below.
                _log.LogError(e.Message);
            }
            return Ok(activeConnections);
        }

        /// <summary>
        /// returns a list of active conenctions using ring group call data
        /// </summary>
        [HttpGet("GetActiveConnectionsByRingGroup/{cloneDepth?}", Name = "GetActiveConnectionsByRingGroup")]
        public ActionResult<List<ActiveConnection>> GetActiveConnectionsByRingGroup(int cloneDepth = 3)
        {
            // Same swallow-and-return-null pattern as the queue variant, so a failure and an empty
            // result can only be told apart by the body.
            List<ActiveConnection> activeConnections = null;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // cloneDepth comes from the optional route segment.
                // GetActiveConnectionsByRingGroup/ yields 3 and GetActiveConnectionsByRingGroup/5
                // yields 5. The value is passed through without any range check.
                activeConnections = _apiMethods.GetActiveConnectionsByRingGroup(cloneDepth);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
            }
            return Ok(activeConnections);
        }

        [ApiExplorerSettings(GroupName = "Paths")]
        [HttpGet("GetRecordingRootPath/", Name = "GetRecordingRootPath")]
        public ActionResult<string> GetRecordingRootPath()
        {
            // The empty default is never returned on error, since the catch returns 500. It is
            // replaced by whatever the delegate yields on success.
            var recordingRootPath = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                recordingRootPath = _apiMethods.GetRecordingRootPath();
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                // Unlike the active-connection actions, a failure here produces a bodyless 500 so
                // callers never receive a blank path as if it were valid.
                return StatusCode(500);
            }
            return Ok(recordingRootPath);
        }

        [ApiExplorerSettings(GroupName = "Paths")]
        [HttpGet("GetVoicemailRootPath/", Name = "GetVoicemailRootPath")]
        public ActionResult<string> GetVoicemailRootPath()
        {
            var voicemailRootPath = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                voicemailRootPath = _apiMethods.GetVoicemailRootPath();
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(voicemailRootPath);
        }

        /// <summary>
        /// Declared as IActionResult rather than ActionResult&lt;string&gt;, but behaves the same
        /// as the other path actions: 401, 500 or Ok with the string.
        /// </summary>
        [ApiExplorerSettings(GroupName = "Paths")]
        [HttpGet("GetSelfIdRootPath/", Name = "GetSelfIdRootPath")]
        public IActionResult GetSelfIdRootPath()
        {
            var selfIdRootPath = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                selfIdRootPath = _apiMethods.GetSelfIdRootPath();
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(selfIdRootPath);
        }

        [HttpGet("GetCFDVoiceAppRootPath/", Name = "GetCFDVoiceAppRootPath")]
        public ActionResult GetCFDVoiceAppRootPath()
        {
            // Kept empty on failure. The catch has no return, so an exception still yields a
            // success response with an empty body.
            var CFDVoiceAppRootPath = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                CFDVoiceAppRootPath = _apiMethods.GetCFDVoiceAppRootPath();
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
            }
            // Content writes the string directly as the response body instead of passing it
            // through content negotiation, so it is not wrapped as a JSON string.
            return Content(CFDVoiceAppRootPath);
        }


        [ApiExplorerSettings(GroupName = "Paths")]
        [HttpGet("GetPromptsPath/", Name = "GetPromptsPath")]
        public ActionResult<string> GetPromptsPath()
        {
            // Returns 500 on failure like the other path actions.
            var promptsPath = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                promptsPath = _apiMethods.GetPromptsPath();
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            // Uses Content like GetCFDVoiceAppRootPath, so the declared ActionResult<string> type
            // is not what shapes the body. The raw path text is sent.
            return Content(promptsPath);
        }

        [ApiExplorerSettings(GroupName = "Paths")]
        [HttpGet("GetCdrPath/", Name = "GetCdrPath")]
        public ActionResult<string> GetCdrPath()
        {
            var cdrPath = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                cdrPath = _apiMethods.GetCdrPath();
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(cdrPath);
        }

        [ApiExplorerSettings(GroupName = "Paths")]
        [HttpGet("SetCdrSettings/", Name = "SetCdrSettings")]
        public ActionResult<bool> SetCdrSettings()
        {
            // Only reached as the response when the delegate returns false. An exception returns
            // 500 instead of this default.
            var bSetCdrSettings = false;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // The whole operation is delegated, and the bool it returns is passed back
                // unchanged. Although it changes settings, it is exposed on a GET route.
                bSetCdrSettings = _apiMethods.SetCdrSettings();
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(bSetCdrSettings);
        }

        [ApiExplorerSettings(GroupName = "Paths")]
        [HttpGet("Get3cxBinPath/", Name = "Get3cxBinPath")]
        public ActionResult<string> Get3cxBinPath()
        {
            // Built locally from the configured platform, without consulting _apiMethods.
            var _3cxBinPath = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // Only an exact match with OSPlatform.Windows takes the first branch. Any other
                // configured platform, not just Linux, gets the Linux path.
                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    // Verbatim interpolated string with no placeholders. Both paths end with a
                    // trailing separator, so callers can append file names directly.
                    _3cxBinPath = $@"C:\Program Files\3CX Phone System\Bin\";
                }
                else //Linux
                {
                    _3cxBinPath = @"/var/lib/3cxpbx/Bin/";
                }

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(_3cxBinPath);
        }


        /// <summary>
        /// Sends an answer call request
        /// </summary>
        /// <remarks>
        /// Sample request: \
        /// 
        ///     ExtensionCallStatus\
        ///     {'800' : true}\
        ///     {'woodiRoodi': -1}\
        ///     {'5678' : false}
        ///
        /// Possible Extension Call Status values\
        ///     Idle \
        ///     /// Both Ringing\
        ///     /// One Ringing\
        ///     MutedSpeakingIncoming \
        ///     MutedSpeakingOutgoing \
        ///     MutedSpeaking \
        ///     Speaking \
        ///     Conference \
        ///     Holding \
        ///     HoldingRing \
        ///     RingingUnSeen \
        ///     RingingSeen \
        ///     Dialing \
        ///     OffHook \
        ///     OnHook
        /// </remarks>
        /// <param name="agentExtension">The agent to answer a call for</param>
        /// <response code="200">Returns dictionary{extension: callstatus} or String</response>
        /// <response code="500">Internal server Error occured</response>

        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("AnswerCall/{agentExtension}", Name = "AnswerCall")]
        public ActionResult<string> AnswerCall(string agentExtension)
        {
            // Holds the string answer from _apiMethods2. The "false" default is overwritten on
            // success and is never sent on failure, because the catch returns 500.
            var status = "false";
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // Unlike the other actions, this one goes through _apiMethods2. agentExtension is
                // passed as the raw route value.
                status = _apiMethods2.AnswerCall(agentExtension);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(status);
        }

        /// <summary>
        /// Sends a current current user status request
        /// </summary>
        /// <remarks>
        /// Sample request: \
        /// 
        ///     ExtensionCallStatus\
        ///     {'800' : true}\
        ///     {'woodiRoodi': -1}\
        ///     {'5678' : false}
        ///
        /// Possible Extension Call Status values\
        ///     Idle \
        ///     /// Both Ringing\
        ///     /// One Ringing\
        ///     MutedSpeakingIncoming \
        ///     MutedSpeakingOutgoing \
        ///     MutedSpeaking \
        ///     Speaking \
        ///     Conference \
        ///     Holding \
        ///     HoldingRing \
        ///     RingingUnSeen \
        ///     RingingSeen \
        ///     Dialing \
        ///     OffHook \
        ///     OnHook
        /// </remarks>
        /// <param name="agentExtension">The agent extension number</param>
        /// <response code="200">Returns ExtensionCallStatus</response>
        /// <response code="500">Internal server Error occured</response>
        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("GetCurrentUserStatus/{agentExtension}", Name = "GetCurrentUserStatus")]
        public ActionResult<string> GetCurrentUserStatus(string agentExtension)
        {
            // Filled with the status string from the delegate. An exception returns 500 instead of
            // this empty default.
            var agentStatus = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                agentStatus = _apiMethods.GetCurrentUserStatus(agentExtension);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(agentStatus);
        }


        /// <summary>
        /// Make a call
        /// </summary>
        /// <remarks>
        /// Sample request: \
        /// {"dn_from": "100", "number_to": "101"}
        /// </remarks>
        /// <param name="json">Contains the extension as the dn_from parameter and the outbound number as the number_to parameter</param>
        /// <response code="200">Returns whether or not the operation succeeded</response>
        /// <response code="500">Internal server error occured</response>
        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("MakeCall/{json}", Name = "MakeCall")]
        public ActionResult<bool> MakeCall(string json)
        {
            // Only returned when parsing and the delegate call succeed. Any parse error is caught
            // below and becomes a 500.
            var status = false;
            try
            {
                // The JSON travels in a route segment, so characters such as slashes must be
                // URL-encoded by the caller. Invalid JSON makes JObject.Parse throw, which ends in
                // the 500 branch.
                dynamic jObject = JObject.Parse(json);
                // Through dynamic access, a missing key reads as null. For example {"dn_from":
                // "100"} has no number_to, so this branch runs and returns a 200 text message
                // echoing the input rather than a bool.
                if (jObject.dn_from == null || jObject.number_to == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  {'dn_from': '100', 'number_to': '101' }  ");

                // The dynamic token is converted to string by assignment. The same conversion
                // applies to number_to below.
                string dn_from = jObject.dn_from;
                // Structured log template: the named placeholder is filled from the argument, so
                // dn_from is recorded as a separate property as well as in the text.
                _log.LogDebug("dn_from={dn_from}", dn_from);
                string number_to = jObject.number_to;
                _log.LogDebug("number_to={number_to}", number_to);
                // Both values are forwarded unchanged. The bool result is what the caller receives
                // on the normal path.
                status = _apiMethods.MakeCall(dn_from, number_to);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }
            return Ok(status);
        }
    }
}
