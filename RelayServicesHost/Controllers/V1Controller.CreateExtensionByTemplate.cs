/*
 * Creates a new extension by copying a template extension through a GET endpoint. It checks the
 * license, parses the JSON carried in the route segment, requires seven fields and collects five
 * override values in a dictionary. It then passes that dictionary, with the new and template
 * extension numbers, to _apiMethods. Exceptions are logged and become a bare 500 response, and a
 * successful call returns the resulting Extension with 200.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RelayServices.Clone;
using RelayServices.Data.TcxClones;
using RelayServices.Utilities;

namespace RelayServicesHost.Controllers
{
    /// <summary>
    /// API for relay services
    /// </summary>
    public partial class V1Controller : ControllerBase

    {

        #region Insert new extension


        /// <summary>
        /// Create new extension based on template extension
        /// </summary>
        /// <param name="json">The json data.</param>
        /// <returns></returns>
        /// <example>
        /// API URL:API/CreateExtensionByTemplateExtension/{json}
        /// 
        /// API parameters:
        /// {
        ///  "extNumber": "1027",
        ///  "templateExtNumber": "1026",
        ///  "newFirstName": "xxx",
        ///  "newLastName": "xxxx",
        ///  "outboundCallerID": "",
        ///  "mobileNumber": "xxxxxx",
        ///  "emailAddress": "xxx@company.com",
        /// } 
        /// </example>
        [HttpGet("CreateExtensionByTemplateExtension/{json}", Name = "CreateExtensionByTemplateExtension")]
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        public ActionResult<Extension> CreateExtensionByTemplateExtension(String json)
        {
            // The Extension is created before the try so it is definitely assigned at the final
            // Ok. After the try, only the clone call's result replaces it.
            var ext = new Extension();
            try
            {
                // The license check runs before any parsing, so a bad key gives 401 even when the
                // JSON is malformed.
                if (_licensing.BadLicenseKey)
                    return Unauthorized(BADKEYERROR);
                // Malformed JSON makes JObject.Parse throw, which reaches the catch and returns
                // 500 rather than the parameter message.
                dynamic parsedJson = JObject.Parse(json);
                // Only missing properties fail this check, so an empty value such as
                // outboundCallerID "" is accepted. On failure, Content returns status 200 with a
                // text message that echoes the caller's input.
                if (parsedJson.newFirstName == null || parsedJson.newLastName == null || parsedJson.extNumber == null || parsedJson.outboundCallerID == null || parsedJson.mobileNumber == null || parsedJson.emailAddress == null || parsedJson.templateExtNumber == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '1027', 'templateExtNumber': '1026', 'newFirstName': 'xxx', 'newLastName': 'xxxx', 'outboundCallerID': '', 'mobileNumber': 'xxxxxx', 'emailAddress': 'xxx@company.com' }  ");
                String newFirstName = parsedJson.newFirstName;
                _log.LogDebug("newFirstName=" + newFirstName);
                String newLastName = parsedJson.newLastName;
                _log.LogDebug("newLastName=" + newLastName);
                String extNumber = parsedJson.extNumber;
                _log.LogDebug("extNumber=" + extNumber);
                String outboundCallerID = parsedJson.outboundCallerID;
                _log.LogDebug("outboundCallerID=" + outboundCallerID);
                String mobileNumber = parsedJson.mobileNumber;
                _log.LogDebug("mobileNumber=" + mobileNumber);
                String emailAddress = parsedJson.emailAddress;
                _log.LogDebug("emailAddress=" + emailAddress);
                String templateExtNumber = parsedJson.templateExtNumber;
                _log.LogDebug("templateExtNumber=" + templateExtNumber);
                // The dictionary keys name the fields to override on the copy. extNumber and
                // templateExtNumber are passed as separate arguments, not as dictionary entries.
                Dictionary<String, String> newValueDictionary = new Dictionary<string, string>();
                newValueDictionary.Add("FirstName", newFirstName);
                newValueDictionary.Add("LastName", newLastName);
                newValueDictionary.Add("OutboundCallerID", outboundCallerID);
                newValueDictionary.Add("MobileNumber", mobileNumber);
                newValueDictionary.Add("EmailAddress", emailAddress);
                ext = _apiMethods.CreateExtensionByTemplateExtension(extNumber, templateExtNumber, newValueDictionary);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the client receives status 500 with no
                // body.
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(ext);

        }

        #endregion



    }


}
