/*
 * Exposes GET endpoints that each take a JSON object embedded in the URL path, read named fields
 * from it, log them, and pass them to _apiMethods to look up active connections or a connected
 * call id. Except for GetActiveConnectionsByIVR, each endpoint first checks
 * _licensing.BadLicenseKey and answers Unauthorized when it is set. Exceptions are logged by
 * message only; most endpoints then answer 500, while GetActiveConnectionsByExternalNumber still
 * answers 200.
 */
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
		/// The route segment must be a JSON object, or JObject.Parse throws and the call ends in
		/// 500; no license check runs on this path.
		/// </summary>
		[HttpGet("GetActiveConnectionsByIVR/{json}", Name = "GetActiveConnectionsByIVR")]
		public ActionResult<List<ActiveConnection>> GetActiveConnectionsByIVR(string json)
		{
			List<ActiveConnection> result;
			try
			{
				dynamic jsonO = JObject.Parse(json);
				// A missing IVRNumber or ExternalParty field converts to null and is passed on to
				// _apiMethods as null.
				string ivrNumber = jsonO.IVRNumber;
				_log.LogDebug("ivrNumber={ivrNumber}", ivrNumber);
				string externalParty = jsonO.ExternalParty;
				_log.LogDebug("ExternalParty={externalParty}", externalParty);
				result = _apiMethods.GetActiveConnectionsByIVR(ivrNumber, externalParty);
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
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
				if (_licensing.BadLicenseKey)
				{
					return Unauthorized(BADKEYERROR);
				}
				dynamic jsonO = JObject.Parse(json);
				// Both fields must be present; otherwise the reply is a 200 plain-text hint that
				// echoes the input instead of a list.
				if (jsonO.filterByStatus == null || jsonO.cloneDepth == null)
				{
					return Content("Please check the parameters you passed." + json + " actual paramters are  {'filterByStatus': 'Connected', 'cloneDepth': '2' }  ");
				}
				string filterByStatusName = jsonO.filterByStatus;
				_log.LogDebug("filterByStatus={filterByStatus}", filterByStatusName);
				// Matching is exact and case-sensitive, so "Ringing" gives Ringing, but
				// "connected" or any unknown text falls back to Undefined, the same as sending
				// "Undefined".
				ConnectionStatus filterByStatus = "Undefined" == filterByStatusName ? ConnectionStatus.Undefined : ("Dialing" == filterByStatusName ? ConnectionStatus.Dialing : ("Ringing" == filterByStatusName ? ConnectionStatus.Ringing : ("Connected" == filterByStatusName ? ConnectionStatus.Connected : ("Hold" == filterByStatusName ? ConnectionStatus.Hold : ("Held" == filterByStatusName ? ConnectionStatus.Held : ConnectionStatus.Undefined)))));
				// A value that cannot convert to int throws here and ends in the 500 reply.
				int cloneDepth = jsonO.cloneDepth;
				_log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);
				result = _apiMethods.GetAllActiveConnectionsEverywhere(filterByStatus, cloneDepth);
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return StatusCode(500);
			}
			return Ok(result);
		}

		[HttpGet("GetActiveConnectionsByExternalNumber/{json}", Name = "GetActiveConnectionsByExternalNumber")]
		public ActionResult<List<ActiveConnection>> GetActiveConnectionsByExternalNumber(string json)
		{
			// Starts as null so the catch path still has a value to return.
			List<ActiveConnection> collection = null;
			try
			{
				if (_licensing.BadLicenseKey)
				{
					return Unauthorized(BADKEYERROR);
				}
				dynamic jsonO = JObject.Parse(json);
				string number = jsonO.number;
				_log.LogDebug("externalNumber={externalNumber}", number);
				int cloneDepth = jsonO.cloneDepth;
				_log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);
				collection = _apiMethods.GetActiveConnectionsByExternalNumber(number, cloneDepth);
			}
			catch (Exception ex)
			{
				// Unlike the other endpoints, a failure is only logged and falls through, so the
				// reply is 200 with a null collection.
				_log.LogError(ex.Message);
			}
			return Ok(collection);
		}

		[HttpGet("GetConnectedCallId/{json}", Name = "GetConnectedCallId")]
		public ActionResult<int> GetConnectedCallId(string json)
		{
			// A parse or lookup failure answers 500, so a 0 in a 200 reply is a real result.
			int callId = 0;
			try
			{
				if (_licensing.BadLicenseKey)
				{
					return Unauthorized(BADKEYERROR);
				}
				dynamic jsonO = JObject.Parse(json);
				string ext = jsonO.ext;
				_log.LogDebug("ext={ext}", ext);
				// Unlike the text-to-status mapping in GetAllActiveConnectionsEverywhere, this
				// value is converted straight from the JSON token, so an unconvertible value
				// throws and ends in the 500 reply.
				ConnectionStatus filterByStatus = jsonO.filterByStatus;
				_log.LogDebug("filterByStatus={filterByStatus}", filterByStatus);
				int cloneDepth = jsonO.cloneDepth;
				_log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);
				// The call id from _apiMethods is returned as is.
				callId = _apiMethods.GetConnectedCallId(ext, filterByStatus, cloneDepth);
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return StatusCode(500);
			}
			return Ok(callId);
		}
	}
}
