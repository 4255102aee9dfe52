/*
 * Handles a GET whose route segment is a JSON object: it checks the license, reads queueNumber,
 * agentDN and skillGroup, logs each, and returns the boolean from _apiMethods.AddMemberToQueue2
 * inside a 200 OK.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;

namespace RelayServicesHost.Controllers
{
  /// <summary>
  /// API Methods that are agent-driven
  /// </summary>
  public partial class V1Controller : ControllerBase
  {
    /// <summary>
    /// API method
    /// </summary>
    [ApiExplorerSettings(GroupName = "Queues")]
    [HttpGet("AddMemberToQueue2/{json}", Name = "AddMemberToQueue2")]
    public ActionResult<bool> AddMemberToQueue2(string json)
    {
      bool ok = false;
      try
      {
        // The license is checked before parsing, so a bad key gives 401 even when the JSON is
        // malformed.
        if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

        // Malformed JSON throws here and reaches the catch below, which returns 500.
        dynamic jo = JObject.Parse(json);
        // A missing property returns a 200 text response that echoes the input and a sample
        // object, not an error status.
        if (jo.queueNumber == null || jo.agentDN == null || jo.skillGroup == null) return Content("Please check the parameters you passed." + json + " actual paramters are " +
          " {  " +
            "'queueNumber': '8000', " +
            "'agentDN': '100', " +
            "'skillGroup': '1' " +
          "} " +
          " ");
        string queueNumber = jo.queueNumber;
        _log.LogDebug("queueNumber={queueNumber}", queueNumber);
        string agentDN = jo.agentDN;
        _log.LogDebug("agentDN={agentDN}", agentDN);
        string skillGroup = jo.skillGroup;
        _log.LogDebug("skillGroup={skillGroup}", skillGroup);

        ok = _apiMethods.AddMemberToQueue2(queueNumber, agentDN, skillGroup);
      }
      catch (Exception e)
      {
        // Only the exception message is logged, and the caller gets a bare 500.
        _log.LogError(e.Message);
        return StatusCode(500);
      }

      return Ok(ok);
    }
  }
}
