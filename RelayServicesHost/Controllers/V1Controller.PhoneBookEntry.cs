/*
 * Exposes a GET endpoint that takes a JSON object as a route segment and turns it into a phone
 * book create, update or delete request. After a license check, the JSON is parsed and eight
 * properties are required. Seven of them are copied into a dictionary, which goes to
 * `_apiMethods2.PhoneBookEntry` together with the action. That call's string result becomes the
 * 200 response body, and any exception becomes a 500.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using RelayServices.Data.TcxClones;



namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {

        /// <param name="json"></param>
        /// <returns>
        /// "200 = OK"
        /// "500 Server internal error"
        /// </returns>
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("PhoneBooKEntry/{json}", Name = "PhoneBooKEntry")]
        public ActionResult<Extension> PhoneBooKEntry(string json)
        {
            var returnValue = "false";
            try
            {
                // The license check runs before parsing, so a bad key gets 401 Unauthorized even
                // when the JSON is malformed.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // Malformed JSON throws here, and the catch turns that into a 500.
                dynamic obj = Newtonsoft.Json.Linq.JObject.Parse(json);

                // If any property is absent, the response is plain text with the default 200
                // status, so callers cannot tell the failure apart from success by status code.
                if (obj.action == null || obj.newFirstName == null || obj.newLastName == null || obj.PhoneNumber == null || obj.CompanyName == null || obj.Tag == null || obj.CrmContactData == null || obj.ContactImage == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'action': 'create/update/delete','PhoneNumber': '1027', 'CompanyName': 'xxx', 'newFirstName': 'xxx', 'newLastName': 'xxx', 'Tag': '', 'CrmContactData': 'xxx', 'ContactImage': '' }  ");

                string action = obj.action;
                _log.LogDebug("action=" + action);
                string newFirstName = obj.newFirstName;
                _log.LogDebug("newFirstName=" + newFirstName);
                string newLastName = obj.newLastName;
                _log.LogDebug("newLastName=" + newLastName);
                string PhoneNumber = obj.PhoneNumber;
                _log.LogDebug("PhoneNumber=" + PhoneNumber);
                string CompanyName = obj.CompanyName;
                _log.LogDebug("CompanyName=" + CompanyName);
                string Tag = obj.Tag;
                _log.LogDebug("Tag=" + Tag);
                string CrmContactData = obj.CrmContactData;
                _log.LogDebug("CrmContactData=" + CrmContactData);
                string ContactImage = obj.ContactImage;
                _log.LogDebug("ContactImage=" + ContactImage);



                // The action is passed separately and is not stored in this dictionary. The `new`
                // prefix is dropped from the name keys.
                var c = new Dictionary<string, string>();
                c.Add("FirstName", newFirstName);
                c.Add("LastName", newLastName);
                c.Add("CompanyName", CompanyName);
                c.Add("PhoneNumber", PhoneNumber);
                c.Add("Tag", Tag);
                c.Add("CrmContactData", CrmContactData);
                c.Add("ContactImage", ContactImage);
                returnValue = _apiMethods2.PhoneBookEntry(action, c);

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the client receives an empty 500.
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(returnValue);
        }
    }
}
