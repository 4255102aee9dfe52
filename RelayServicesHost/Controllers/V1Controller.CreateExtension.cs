/*
 * Creates a PBX extension from JSON passed in the route, holding base64 first and last names and
 * an optional number, and returns a cloned copy of it. The flow is license check, parse, decode
 * names, create on the tenant, set a random password and voicemail PIN, save, then find the saved
 * extension again by that password and clone it. Any exception is logged and becomes a 500.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using RelayServices.Data.TcxClones;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpPost("Extensions/{json}")]
        public ActionResult<Extension> CreateExtension(string json)
        {
            Extension newExtensionDN = new Extension();
            try
            {
                // The license is checked before the JSON is parsed, so a bad key gets 401 whatever
                // the input.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                TCX.Configuration.Extension pbxExtension = null;

                dynamic parameters = JObject.Parse(json);

                // Only absent properties fail here; an empty extNumber passes and means
                // auto-numbering.
                if (parameters.encodedFirstName == null || parameters.encodedLastName == null || parameters.extNumber == null)
                {
                    return Content($"Please check the parameters you passed.{json} actual paramters are  {{{{ 'encodedFirstName': 'c293amk=', 'encodedLastName': 'ZyAzMg==', 'extNumber': '' }}  ");
                }

                string firstName = parameters.encodedFirstName;
                firstName = _apiMethods.DecodeBase64UTF8(firstName);

                _log.LogDebug("firstName={firstName}", firstName);

                string lastName = parameters.encodedLastName;
                lastName = _apiMethods.DecodeBase64UTF8(lastName);
                _log.LogDebug("lastName={lastName}", lastName);

                string extNumber = parameters.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);
                // Blank or whitespace lets the tenant choose the number.
                if (string.IsNullOrWhiteSpace(extNumber))
                    pbxExtension = _tcxUtilities.ps.GetTenant().CreateExtension();
                else
                    pbxExtension = _tcxUtilities.ps.GetTenant().CreateExtension(extNumber);

                pbxExtension.FirstName = firstName;
                pbxExtension.LastName = lastName;

                // Custom password generation
                string password = System.Security.Cryptography.RandomNumberGenerator.GetString("23456789abcdef", 12);
                // The password is 12 characters drawn from the 14-character alphabet above, and it
                // is also the key used to find the saved extension.
                pbxExtension.AuthPassword = password;
                pbxExtension.VMPIN = _apiMethods.CreateVMPIN(4);
                pbxExtension.Save();

                TCX.Configuration.Extension foundPBXExtension = _tcxUtilities.ps.GetExtensions().Where(e => e.AuthPassword == password).FirstOrDefault();
                // With no match, newExtensionDN stays the empty Extension from the start, and Ok
                // returns that.
                if (foundPBXExtension != null)
                    newExtensionDN = _tcxObjectCloner.CloneExtension(foundPBXExtension);
                else
                    NotFound();

            }
            catch (Exception ex)
            {
                // Only the exception message is logged.
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(newExtensionDN);

        }
    }
}
