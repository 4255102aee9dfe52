/*
 * Serves three GET endpoints that return lists of active connections by handing their parameters
 * to _apiMethods. Each one checks the licensing flag first and returns 401 with BADKEYERROR when
 * the key is bad. Two of them read their parameters from a JSON object placed in the route and log
 * each value before the call. The third takes an optional clone depth straight from the route.
 */
#region Using directives

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using RelayServices.Data.TcxClones;
using System;
using System.Collections.Generic;
using TCX.Configuration;
using ActiveConnection = RelayServices.Data.TcxClones.ActiveConnection;
using ConnectionStatus = TCX.Configuration.ConnectionStatus;

#endregion

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <param name="json">JSON of this form:{
        /// "callerId": "0",
        /// "agentExtension": "101",
        /// "filterByStatus": "Connected",
        /// "cloneDepth": "1"
        ///}
        ///</param>
        /// <returns>Arrarys</returns>
        [HttpGet("GetAgentActiveConnection/{json}", Name = "GetAgentActiveConnection")]
        public ActionResult<List<ActiveConnection>> GetAgentActiveConnection(string json)
        {
            // This stays null if anything in the try block throws, so a failure here still ends in
            // a 200 response with a null body rather than an error status.
            List<ActiveConnection> activeConnections=null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);


                // Malformed JSON throws here, and so does a missing key when it is converted to
                // int or to the enum below; both fall through to the catch.
                dynamic dObj = JObject.Parse(json);
                int callerId = dObj.callerId;
                _log.LogDebug("callerId={callerId}", callerId);
                string agentExtension = dObj.agentExtension;
                _log.LogDebug("agentExtension={agentExtension}", agentExtension);
                // filterByStatus is read from its JSON value, given as "Connected" in the
                // documented example.
                ConnectionStatus filterByStatus= dObj.filterByStatus;
                _log.LogDebug("filterByStatus={filterByStatus}", filterByStatus);
                int cloneDepth = dObj.cloneDepth;
                _log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);

                activeConnections = _apiMethods.GetAgentActiveConnection(callerId, agentExtension, filterByStatus, cloneDepth);

            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace.
                _log.LogError(ex.Message);
            }
            return Ok(activeConnections);
        }

        /// <param name="cloneDepth">Depth of the returned clones</param>
        /// <returns>Arrarys</returns>
        [ApiExplorerSettings(GroupName = "Active Connection")]
        [HttpGet("GetActiveConnection/{cloneDepth?}", Name = "GetActiveConnection")]
        public ActionResult<List<ActiveConnection>> GetActiveConnection(int cloneDepth = 1)
        {
            List<ActiveConnection> activeConnections=null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // When the optional route segment is omitted, cloneDepth is 1, so GET
                // GetActiveConnection behaves like GetActiveConnection/1.
                activeConnections = _apiMethods.GetActiveConnection(cloneDepth);

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                // Unlike GetAgentActiveConnection, a failure here returns a bare 500 instead of
                // Ok(null).
                return StatusCode(500);
            }
            return Ok(activeConnections);
        }



        /// <param name="json">PLease use this format to pass parameters eg {"extNumber":100, "filterByStatus":"Connected", "cloneDepth":2  }  </param>
        [ApiExplorerSettings(GroupName = "Active Connection")]
        [HttpGet("GetActiveConnectionsByNumber/{json}", Name = "GetActiveConnectionsByNumber")]
        public ActionResult<ActiveConnection> GetActiveConnectionsByNumber(string json)
        {
            List<ActiveConnection> activeConnections=null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic dObj = JObject.Parse(json);
                // An absent key reads as null through the dynamic JObject, so each required key is
                // checked up front. The reply is plain text with a 200 status that echoes the
                // caller's JSON.
                if(dObj.extNumber == null )
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '100', 'filterByStatus': 'Connected', 'cloneDepth': '2' }  ");
                if (dObj.filterByStatus == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '100', 'filterByStatus': 'Connected', 'cloneDepth': '2' }  ");
                if (dObj.cloneDepth == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '100', 'filterByStatus': 'Connected', 'cloneDepth': '2' }  ");
                // extNumber is converted to a string, so the numeric 100 from the documented
                // example arrives as "100".
                string extNumber = dObj.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);
                ConnectionStatus filterByStatus = dObj.filterByStatus;
                _log.LogDebug("filterByStatus={filterByStatus}", filterByStatus);
                int cloneDepth = dObj.cloneDepth;
                _log.LogDebug("cloneDepth={cloneDepth}", cloneDepth);


                activeConnections = _apiMethods.GetActiveConnectionsByNumber(extNumber, filterByStatus, cloneDepth);

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                // Conversion errors for filterByStatus or cloneDepth end up here, because their
                // presence is checked but their type is not.
                return StatusCode(500);
            }
            return Ok(activeConnections);
        }

    }

}
