/*
 * Exposes licensed GET endpoints for removing a group member, listing outbound rules, and listing
 * extension and ring groups. Each action follows the same path: if `_licensing.BadLicenseKey` is
 * set it returns 401 with `BADKEYERROR`, otherwise it delegates to `_apiMethods` or
 * `_tcxObjectCloner`. Any exception is logged by message and turned into a bare 500, and success
 * wraps the result in `Ok`.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RelayServices.Clone;
using RelayServices.Data.TcxClones;
using System;
using System.Collections.Generic;
using LanvoLix.Licensing;
using Microsoft.Extensions.Logging;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// The JSON body travels as a URL path segment, so callers must URL-encode it, e.g.
        /// `{"groupName":"sales","extension":"100"}`.
        /// </summary>
        [HttpGet("RemoveMemberFromGroup/{json}", Name = "RemoveMemberFromGroup")]
        [ApiExplorerSettings(GroupName = "Groups")]
        public ActionResult<bool> RemoveMemberFromGroup(string json)
        {
            bool result = false;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // Malformed JSON makes `Parse` throw, which the catch below turns into a 500
                // rather than the hint text.
                dynamic array = JObject.Parse(json);
                // A missing property returns the hint text with status 200, not an error status;
                // e.g. `{"groupName":"sales"}` alone gets this message echoing the input.
                if (array.groupName == null || array.extension == null) return Content("Please check the parameters you passed." + json + " actual paramters are  { 'groupName': 'sales', 'extension': '100' }  ");

                string groupName = array.groupName;
                _log.LogDebug("groupName={groupName}", groupName);
                string extension = array.extension;
                _log.LogDebug("extension={extension}", extension);

                result = _apiMethods.RemoveMemberFromGroup(groupName, extension);

            }
            catch (Exception e)
            {
                // Only the message is logged, so the stack trace is lost, and the client learns
                // nothing beyond the status code.
                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(result);
        }

        [HttpGet("GetOutboundRules/", Name = "GetOutboundRules")]
        [ApiExplorerSettings(GroupName = "Groups")]
        public ActionResult<List<OutboundRule>> GetOutboundRules()
        {
            List<OutboundRule> result = new List<OutboundRule>();

            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);
                // The clone depth here is fixed at 3, while the group endpoints take it from the
                // route.
                result = _tcxObjectCloner.CloneOutboundRuleArray(_tcxUtilities.ps.GetOutboundRules(), 3);

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(result);
        }

        /// <summary>
        /// The optional `cloneDepth` segment defaults to 1 when omitted, so `GetExtensionGroups/`
        /// and `GetExtensionGroups/1/` behave the same.
        /// </summary>
        [HttpGet("GetExtensionGroups/{cloneDepth?}/", Name = "GetExtensionGroups")]
        [ApiExplorerSettings(GroupName = "Groups")]
        public ActionResult<List<Group>> GetExtensionGroups(int cloneDepth = 1)
        {
            List<Group> result = new List<Group>();

            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);
                result = _apiMethods.GetExtensionGroups(cloneDepth);

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(result);
        }

        [HttpGet("GetRingGroups/{cloneDepth?}/", Name = "GetRingGroups")]
        [ApiExplorerSettings(GroupName = "Groups")]
        public ActionResult<List<RingGroup>> GetRingGroups(int cloneDepth = 1)
        {
            // Unlike the other actions this starts as null, so the response carries exactly what
            // `GetRingGroups` returns, including null.
            List<RingGroup> result = null;

            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);
                result = _apiMethods.GetRingGroups(cloneDepth);

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(500);
            }

            return Ok(result);
        }
    }
}
