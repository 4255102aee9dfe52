using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using RelayServices.Data;
using RelayServices.Data.TcxClones;
using TCX.Configuration;
using ActiveConnection = RelayServices.Data.TcxClones.ActiveConnection;
using ConnectionStatus = TCX.Configuration.ConnectionStatus;

namespace RelayServicesHost.Controllers
{
	public partial class V1Controller : ControllerBase
	{
		/// <summary>
		/// Parses the route segment as a JSON object and reads IVRNumber and ExternalParty; any
		/// parse or lookup exception is logged and answered with status 500.
		/// </summary>
		[HttpGet("GetActiveConnectionsByIVR/{json}", Name = "GetActiveConnectionsByIVR")]
		public ActionResult<List<ActiveConnection>> GetActiveConnectionsByIVR(string json)
		{
			List<ActiveConnection> result;
			try
			{
				dynamic val = JObject.Parse(json);
				string text = val.IVRNumber;
				ILogger log = _log;
				LoggerExtensions.LogDebug(log, "ivrNumber={ivrNumber}", new object[1] { text });
				string text2 = val.ExternalParty;
				ILogger log2 = _log;
				LoggerExtensions.LogDebug(log2, "ExternalParty={externalParty}", new object[1] { text2 });
				result = _apiMethods.GetActiveConnectionsByIVR(text, text2);
			}
			catch (Exception ex)
			{
				ILogger log3 = _log;
				LoggerExtensions.LogError(log3, ex.Message, Array.Empty<object>());
				return StatusCode(500);
			}
			return Ok(result);
		}

		[ApiExplorerSettings(GroupName = "Active Connection")]
		[HttpGet("GetAllActiveConnectionsEverywhere/{json}", Name = "GetAllActiveConnectionsEverywhere")]
		public ActionResult<List<ActiveConnection>> GetAllActiveConnectionsEverywhere(string json)
		{
			List<ActiveConnection> result;
			try
			{
				// The licence check runs before the JSON is parsed, so a refused request gets 401
				// whatever the payload holds.
				if (_licensing.BadLicenseKey)
				{
					return Unauthorized(BADKEYERROR);
				}
				dynamic val = JObject.Parse(json);
				// A missing key yields a plain-text reply with status 200 that echoes the caller's
				// JSON, not an error status.
				if (val.filterByStatus == null || val.cloneDepth == null)
				{
					return Content("Please check the parameters you passed." + json + " actual paramters are  {'filterByStatus': 'Connected', 'cloneDepth': '2' }  ");
				}
				string text = val.filterByStatus;
				ILogger log = _log;
				LoggerExtensions.LogDebug(log, "filterByStatus={filterByStatus}", new object[1] { text });
				// The match is exact and case-sensitive: "connected" or any unknown word falls
				// through to Undefined rather than failing.
				ConnectionStatus filterByStatus = "Undefined" == text ? ConnectionStatus.Undefined : ("Dialing" == text ? ConnectionStatus.Dialing : ("Ringing" == text ? ConnectionStatus.Ringing : ("Connected" == text ? ConnectionStatus.Connected : ("Hold" == text ? ConnectionStatus.Hold : ("Held" == text ? ConnectionStatus.Held : ConnectionStatus.Undefined)))));
				int cloneDepth = val.cloneDepth;
				ILogger log2 = _log;
				LoggerExtensions.LogDebug(log2, "cloneDepth={cloneDepth}", new object[1] { cloneDepth });
				result = _apiMethods.GetAllActiveConnectionsEverywhere(filterByStatus, cloneDepth);
			}
			catch (Exception ex)
			{
				ILogger log3 = _log;
				LoggerExtensions.LogError(log3, ex.Message, Array.Empty<object>());
				return StatusCode(500);
			}
			return Ok(result);
		}

		[HttpGet("GetActiveConnectionsByExternalNumber/{json}", Name = "GetActiveConnectionsByExternalNumber")]
		public ActionResult<List<ActiveConnection>> GetActiveConnectionsByExternalNumber(string json)
		{
			// Starts as null, so a failed lookup is still answered with 200 and a null body
			// instead of 500.
			List<ActiveConnection> collection = null;
			try
			{
				if (_licensing.BadLicenseKey)
				{
					return Unauthorized(BADKEYERROR);
				}
				dynamic val = JObject.Parse(json);
				string text = val.number;
				ILogger log = _log;
				LoggerExtensions.LogDebug(log, "externalNumber={externalNumber}", new object[1] { text });
				int cloneDepth = val.cloneDepth;
				ILogger log2 = _log;
				LoggerExtensions.LogDebug(log2, "cloneDepth={cloneDepth}", new object[1] { cloneDepth });
				collection = _apiMethods.GetActiveConnectionsByExternalNumber(text, cloneDepth);
			}
			catch (Exception ex)
			{
				ILogger log3 = _log;
				LoggerExtensions.LogError(log3, ex.Message, Array.Empty<object>());
			}
			return Ok(collection);
		}

		[HttpGet("GetConnectedCallId/{json}", Name = "GetConnectedCallId")]
		public ActionResult<int> GetConnectedCallId(string json)
		{
			// A parse or lookup failure answers 500, so a 0 in a 200 reply is a real result.
			int num = 0;
			try
			{
				if (_licensing.BadLicenseKey)
				{
					return Unauthorized(BADKEYERROR);
				}
				dynamic val = JObject.Parse(json);
				string text = val.ext;
				ILogger log = _log;
				LoggerExtensions.LogDebug(log, "ext={ext}", new object[1] { text });
				// Unlike the text-to-status mapping in GetAllActiveConnectionsEverywhere, this
				// value is converted straight from the JSON token, so an unconvertible value
				// throws and ends in the 500 reply.
				ConnectionStatus filterByStatus = val.filterByStatus;
				ILogger log2 = _log;
				LoggerExtensions.LogDebug(log2, "filterByStatus={filterByStatus}", new object[1] { filterByStatus });
				int cloneDepth = val.cloneDepth;
				ILogger log3 = _log;
				LoggerExtensions.LogDebug(log3, "cloneDepth={cloneDepth}", new object[1] { cloneDepth });
				num = _apiMethods.GetConnectedCallId(text, filterByStatus, cloneDepth);
			}
			catch (Exception ex)
			{
				ILogger log4 = _log;
				LoggerExtensions.LogError(log4, ex.Message, Array.Empty<object>());
				return StatusCode(500);
			}
			return Ok(num);
		}
	}
}
