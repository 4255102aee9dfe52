/*
 * Handles a POST that carries extension settings as a JSON string in the route. It checks the
 * licence, then parses the JSON and requires four fields. It logs the fields with the password
 * masked and passes three of them as string properties to the shared API-methods helper for the
 * given extension number. Any exception is logged and becomes a 500 response.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.Logging;
using RelayServices.Utilities;
using Microsoft.AspNetCore.Http;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {

        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpPost("UpdateExtProperties/{json}", Name = "UpdateExtProperties")]
        public IActionResult UpdateExtProperties(string json)
        {
            bool ret = false;

            try
            {
                // The licence check runs before parsing, so an unlicensed call gets 401 without
                // the payload being read.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic jObject = Newtonsoft.Json.Linq.JObject.Parse(json);

                // This only checks that each field is present; a field whose JSON value is null
                // also counts as missing. The reply is a plain-text hint, not an error status.
                if (jObject.extNumber == null || jObject.enablevm == null || jObject.emailopt == null || jObject.srvcAccessPwd == null)

                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '2000', 'enablevm': 'xxxx', 'emailopt': 'xxxx', 'srvcAccessPwd': 'xxxx' }  ");


                string enablevm = jObject.enablevm;
                _log.LogDebug("enablevm={enablevm}", enablevm);

                
                string emailopt = jObject.emailopt;
                _log.LogDebug("emailopt={emailopt}", emailopt);
                string srvcAccessPwd = jObject.srvcAccessPwd;
                // The password value is kept out of the log.
                _log.LogDebug("srvcAccessPwd=***");
                string extNumber = jObject.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);

                // These keys are the property names sent to UpdateExtStringProperties; extNumber
                // is passed on its own as the target extension.
                Dictionary<string, string> extStringProperties = new Dictionary<string, string>();

                extStringProperties.Add("enablevm", enablevm);
                extStringProperties.Add("emailopt", emailopt);
                extStringProperties.Add("srvcAccessPwd", srvcAccessPwd);

                bool res = _apiMethods.UpdateExtStringProperties(extNumber, extStringProperties);

                ret = true;
            }
            catch (Exception ex)
            {
                // Malformed JSON from Parse also ends up here and is returned as 500.
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return new OkObjectResult(ret);
        }
    }
}
