using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using System.Web;
using RelayServicesHost.Data;
using RelayServices.Data.TcxClones;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using System.Transactions;
using TCX.Configuration;
using Newtonsoft.Json;
using Group = RelayServices.Data.TcxClones.Group;
using Extension = RelayServices.Data.TcxClones.Extension;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// Gets an extension group by name
        /// </summary>
        /// <response code="401">Returned when the RELAY is NOT REGISTERED or NOT LICENSED</response>
        /// <response code="500">Most likely a validation error or missing parameter.</response>
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("GetExtensionGroupByName/{json}", Name = "GetExtensionGroupByName")]
        public ActionResult<Group> GetExtensionGroupByName(string json)
        {
            if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

            Group t = new Group();

            try
            {
                dynamic dbJSON = JObject.Parse(json);

                // Both keys must be present; a missing one returns 200 with a plain-text message
                // instead of a Group, so callers cannot rely on the status code alone.
                if (dbJSON.groupName == null || dbJSON.cloneDepth == null)
                    return Content("Please check the parameters you passed." + json);

                string strGroupName = dbJSON.groupName;
                // The group name travels base64-encoded inside the route segment, so it is decoded
                // before use and before logging.
                strGroupName = _apiMethods.DecodeBase64UTF8(strGroupName);

                _log.LogDebug("groupName={groupName}", strGroupName);

                // Converting the dynamic value to int throws when cloneDepth is not numeric, which
                // the catch turns into a 500.
                int icloneDepth = dbJSON.cloneDepth;

                _log.LogDebug("cloneDepth={cloneDepth}", icloneDepth);

                t = _apiMethods.GetExtensionGroupByName(strGroupName, icloneDepth);
            }
            catch (Exception ex)
            {
                // Only the message is logged and the client receives an empty 500, so details such
                // as the stack trace stay out of the response.
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(t);
        }


        /// <summary>
        /// Adds Extension To Group
        /// </summary>
        /// <response code="401">Returned when the RELAY is NOT REGISTERED or NOT LICENSED</response>
        /// <response code="500">Most likely a validation error or missing parameter.</response>
        [HttpGet("AddExtensionToGroup/{json}", Name = "AddExtensionToGroup")]
        public ActionResult<Group> AddExtensionToGroup(string json)
        {
            if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

            Group t = new Group();

            try
            {
                // A body that is not valid JSON throws here and ends up as a bare 500 through the
                // catch below.
                dynamic dbJSON = JObject.Parse(json);

                // Unlike GetExtensionGroupByName, missing keys are not checked first; an absent
                // groupName, extension or role reaches the decode or the add call as null and any
                // resulting exception becomes a 500.
                string strGroupName = dbJSON.groupName;
                strGroupName = _apiMethods.DecodeBase64UTF8(strGroupName);

                _log.LogDebug("groupName={groupName}", strGroupName);

                string strExtension = dbJSON.extension;

                _log.LogDebug("extension={extension}", strExtension);

                string strRole = dbJSON.role;

                _log.LogDebug("role={role}", strRole);

                t = _apiMethods.AddExtensionToGroup(strExtension, strGroupName, strRole);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(t);
        }


        /// <summary>
        /// Gets all extensions
        /// </summary>
        /// <response code="401">Returned when the RELAY is NOT REGISTERED or NOT LICENSED</response>
        /// <response code="500">Most likely a validation error or missing parameter.</response>
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("GetExtensions/{cloneDepth?}", Name = "GetExtensions")]
        public ActionResult<List<Extension>> GetExtensions(int cloneDepth = 1)
        {
            List<Extension> t = new List<Extension>();

            try
            {
                // The licence check sits inside the try here, so a failure while reading
                // BadLicenseKey yields a 500 rather than escaping the action.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                t = _apiMethods.GetExtensions(cloneDepth);


            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(t);
        }


        /// <summary>
        /// Deletes an extension
        /// </summary>
        /// <response code="400">If no extension number is given</response>
        /// <response code="401">Returned when the RELAY is NOT REGISTERED or NOT LICENSED</response>
        /// <response code="500">Most likely a validation error or missing parameter.</response>
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpDelete("Extensions/{extNumber}")]
        public ActionResult<Boolean> DeleteExtension(String extNumber)
        {
            Boolean r = false;

            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // Guards against a blank number before any phone-system lookup is made.
                if (String.IsNullOrWhiteSpace(extNumber))
                {
                    _log.LogError("No extension number was provided.  Cannot delete.");
                    return BadRequest();
                }

                TCX.Configuration.DN dn = _tcxUtilities.ps.GetDNByNumber(extNumber);

                // Only a DN that is an Extension is deleted; an unknown number or a DN of another
                // kind leaves r false, so the caller gets 200 with false rather than an error.
                if (dn is TCX.Configuration.Extension ext)
                {
                    ext.Delete();
                    r = true;
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(r);
        }
    }
}
