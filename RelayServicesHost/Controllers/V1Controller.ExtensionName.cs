/*
 * Renames an extension through an HTTP GET endpoint that takes its input as a JSON string in the
 * route. The license is checked first, then the extension number and the new first and last names
 * are read from the JSON and passed to _apiMethods as a property dictionary. The endpoint answers
 * true on success, a text hint when fields are missing, 401 for a bad key and 500 on any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using RelayServices;
using VoIPToys.Common;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RelayServicesHost.Controllers {
  public partial class V1Controller : ControllerBase {
    #region Dn/Extension
    /// <summary>
    /// Updates the Extension name.
    /// </summary>
    /// <param name="json">{"extNumber": "extension number", "newFirstName": "new first name", "newLastName": "new last name"}</param>
    /// <returns>True/False</returns>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("UpdateExtName/{json}", Name = "UpdateExtName")]
    [ApiExplorerSettings(GroupName = "DN / Extension")]
    public IActionResult UpdateExtName(string json) {
      bool rc = false;
      try {
        // The license check comes before parsing, so a bad key yields 401 even for malformed JSON.
        if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
        // Malformed JSON throws here and ends in the 500 branch.
        dynamic inputJson = JObject.Parse(json);

        // Absent properties read as null on the dynamic JObject, so missing fields get a plain 200
        // text reply.
        if (inputJson.newFirstName == null || inputJson.newLastName == null || inputJson.extNumber == null) {
          return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '2000', 'newFirstName': 'xxxx', 'newLastName': 'xxxx' }  ");
        }

        var firstName = (string)inputJson.newFirstName;
        _log.LogDebug("newFirstName={newFirstName}", firstName);

        var lastName = (string)inputJson.newLastName;
        _log.LogDebug("newLastName={newLastName}", lastName);

        var extNumber = (string)inputJson.extNumber;
        _log.LogDebug("extNumber={extNumber}", extNumber);

        // The keys name which string properties of the extension are overwritten.
        var newValues = new Dictionary<string, string>();
        newValues.Add("FirstName", firstName);
        newValues.Add("LastName", lastName);

        _apiMethods.UpdateExtStringProperties(extNumber, newValues);
        rc = true;
      } catch (Exception ex) {
        _log.LogError(ex.Message);
        return StatusCode(500);
      }

      return Ok(rc);
    }
    #endregion // Dn/Extension
  } //class
} //ns
