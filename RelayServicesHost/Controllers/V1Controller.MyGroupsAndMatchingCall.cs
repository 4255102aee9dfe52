/*
 * Exposes three HTTP GET endpoints that each check the license flag first, then delegate to
 * _apiMethods and return the result with 200 OK. Two endpoints take a JSON object embedded in the
 * URL path. They parse it into a dynamic JObject and read named properties from it. The third
 * takes a numeric call ID. Any exception is logged by its message only and becomes a bare 500.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using RelayServices.Data.TcxClones;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "Groups")]
        [HttpGet("GetMyGroups/{json}", Name = "GetMyGroups")]
        public ActionResult<List<Group>> GetMyGroups(string json)
		{
			List<Group> groups = new List<Group>();
			try
			{
                // The license check runs before parsing, so an unlicensed request never has its
                // JSON read.
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                dynamic data = JObject.Parse(json);
                // Missing properties give a plain-text response with the default 200 status,
                // echoing the input and the expected shape.
                if (data.extNumber == null || data.managerOnly == null || data.cloneDepth == null)
                	return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '100', 'managerOnly': 'True/false', 'cloneDepth': '2' }  ");
                string extension = data.extNumber;
				_log.LogDebug("extension={extension}", extension);
                // The dynamic conversions here throw on values that cannot become bool or int,
                // which ends in the 500 branch.
                bool managerOnly = data.managerOnly;
				_log.LogDebug("managerOnly={managerOnly}", managerOnly);
                int cloneDepth = data.cloneDepth;
				_log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);
                groups = _apiMethods.GetMyGroups(extension, managerOnly, cloneDepth);
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return StatusCode(500);
			}

			return Ok(groups);
		}

        [HttpGet("GetOriginalDestinationByCallID/{mainCallID}/", Name = "GetOriginalDestinationByCallID")]
        public ActionResult<string> GetOriginalDestinationByCallID(UInt32 mainCallID)
		{
			string returnString = string.Empty;
			try
			{
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                // The call ID comes from the route segment, and whatever string _apiMethods
                // returns is passed through unchanged.
                returnString = _apiMethods.GetOriginalDestinationByCallID(mainCallID);
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return StatusCode(500);
			}

			return Ok(returnString);
		}

        [HttpGet("GetMatchingCall/{json}", Name = "GetMatchingCall")]
        public ActionResult<ActiveConnection> GetMatchingCall(string json)
        {
            ActiveConnection connection = new ActiveConnection();
            try
            {
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);

                dynamic data = JObject.Parse(json);
                // Unlike GetMyGroups, nothing is checked here, so a missing property reaches
                // GetMatchingCall as null.
                string internalExtension = data.internalExtension;
                _log.LogDebug("internalExtension={internalExtension}", internalExtension);
                string externalNumber = data.externalNumber;
                _log.LogDebug("externalNumber={externalNumber}", externalNumber);
                connection = _apiMethods.GetMatchingCall(internalExtension, externalNumber);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(connection);
        }
    }
}
