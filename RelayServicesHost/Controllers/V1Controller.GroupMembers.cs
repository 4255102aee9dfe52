/*
 * Exposes two GET endpoints that return a group's members. Each first answers 401 when the
 * licensing check reports a bad key, then passes the lookup to _apiMethods. Any exception is
 * logged by its message only and turned into a bare 500.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RelayServices.Data.Models;
using RelayServices.Data.TcxClones;

using Newtonsoft.Json.Linq;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "Groups")]
        [HttpGet("GetGroupMembers/{json}", Name = "GetGroupMembers")]

        public ActionResult<List<GroupMemberExtension>> GetGroupMembers(string json)
        {
            List<GroupMemberExtension> lst = null;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);
                // The whole query arrives as one JSON object in a single route segment, such as
                // {"groupName":"Default","cloneDepth":"2"}; malformed JSON throws and ends as a
                // 500.
                dynamic param = JObject.Parse(json);
                if (param.groupName == null || param.cloneDepth == null)
                {
                    // A missing field returns 200 with a plain-text hint, not an error status.
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'groupName': 'Default', 'cloneDepth': '2' }  ");
                }
                string groupName = param.groupName;
                _log.LogDebug("groupName={groupName}", groupName);
                // A cloneDepth value that cannot convert to int throws into the catch below.
                int cloneDepth =  param.cloneDepth;
                _log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);
                lst = _apiMethods.GetGroupMembers(groupName, cloneDepth);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            // The list is passed through unchanged and may be null if _apiMethods returned null.
            return Ok(lst);
        }

        [ApiExplorerSettings(GroupName = "Groups")]
        [HttpGet("GetGroupMembersExtensions/{groupName}", Name = "GetGroupMembersExtension")]

        public ActionResult<List<Extension>> GetGroupMembersExtension(string groupName)
        {
            List<Extension> lst = null;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);
                lst = _apiMethods.GetGroupMembersExtension(groupName);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            return Ok(lst);
        }
    }
}
