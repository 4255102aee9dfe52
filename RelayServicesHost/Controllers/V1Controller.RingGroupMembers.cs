/*
 * Serves three GET endpoints for ring group membership: adding an extension to a group, removing
 * one, and listing a group's members. Each endpoint first returns 401 if the license key is
 * flagged bad. It then passes its parameters to _apiMethods and wraps the returned value in a 200
 * response. The add and remove endpoints read their parameters from a JSON object carried in the
 * route segment itself. Any exception, including a JSON parse failure, is logged by its message
 * alone and turned into a bare 500.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using RelayServices;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "Groups")]
        [HttpGet("AddMemberToRingGroup/{json}", Name = "AddMemberToRingGroup")]
        public  ActionResult<bool> AddMemberToRingGroup([FromRoute] string json)
        {
            // first load the result to false and if the ringgroup and the member are aded then return true
            bool result = false;
            try
            {
                // The license check sits inside the try, so an exception while reading the flag
                // also ends as a 500.
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // get the paramters from the json
                dynamic data = JObject.Parse(json);

                // Reading an absent key through dynamic on a JObject gives null, so a missing
                // field is caught here; the reply is a 200 text body that echoes the input, not an
                // error status.
                if (data.ringGroupNumber == null || data.extension==null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'ringGroupNumber': '8001', 'extension': '1000' }  ");

                // Assigning the dynamic token to a string converts it, so a numeric value such as
                // 8001 arrives as "8001".
                string rgn = data.ringGroupNumber;
                string ext = data.extension;

                _log.LogDebug("ringGroupNumber={ringGroupNumber}", rgn);
                _log.LogDebug("extension={extension}", ext);


                // The result stays false unless _apiMethods reports success, and it is returned
                // with 200 either way.
                result = _apiMethods.AddMemberToRingGroup(rgn, ext);


            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(result);
        }

        [ApiExplorerSettings(GroupName = "Groups")]
        [HttpGet("RemoveMemberFromRingGroup/{json}", Name = "RemoveMemberFromRingGroup")]
        public  ActionResult<bool> RemoveMemberFromRingGroup([FromRoute] string json)
        {
            // first load the result to false and if the member is removed from the ringgroup then return true
            bool result = false;
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // get the paramters from the json
                dynamic data = JObject.Parse(json);

                // Same missing-field check as the add endpoint, with a 200 text reply rather than
                // an error code.
                if (data.ringGroupNumber == null || data.extension == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'ringGroupNumber': '8001', 'extension': '100' }  ");

                string rgn = data.ringGroupNumber;
                string ext = data.extension;

                _log.LogDebug("ringGroupNumber={ringGroupNumber}", rgn);
                _log.LogDebug("extension={extension}", ext);

                result = _apiMethods.RemoveMemberFromRingGroup(rgn, ext);

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(result);
        }

        [ApiExplorerSettings(GroupName = "Groups")]
        [HttpGet("GetGroupMembership/{groupName}", Name = "GetGroupMembership")]
        public ActionResult<System.Collections.Generic.List<string>> GetGroupMembership([FromRoute] string groupName)
        {
            System.Collections.Generic.List<string> result = null;

            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // groupName is passed on unchecked, and a null list from _apiMethods is still
                // returned inside Ok.
                result = _apiMethods.GetGroupMembership(groupName);

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(result);
        }
    }
}
