/*
 * Exposes GET endpoints that check the license, then read parameters from a JSON object in the URL
 * path or from a plain extension segment. Each parameter is logged and passed to _apiMethods for
 * line forwarding, phone reboot or auto-provisioning, moving phone devices between extensions, or
 * deleting voicemails. Each action starts from false and returns that value when parsing or the
 * downstream call throws, so callers get a bool rather than an error status. A bad license key
 * yields 401 before anything is parsed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using RelayServices.Data.TcxClones;
using System;
using System.Net.Http;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// Static, so one instance is shared by every controller instance for the life of the
        /// process.
        /// </summary>
        private static HttpClient httpClient = new HttpClient();

        [HttpGet("UpdateExternalLineForwardRule/{json}", Name = nameof(UpdateExternalLineForwardRule))]
        public ActionResult<bool> UpdateExternalLineForwardRule(string json)
        {
            var response = false;
            try
            {
                // The check sits inside the try, so the early Unauthorized return skips all
                // parsing and the call to _apiMethods.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // The json segment must be a single JSON object. A parse error is caught below and
                // leaves response false, and a missing property reads as null for the string
                // fields.
                dynamic data = JObject.Parse(json);
                string extNumber = data.extNumber;
                _log.LogDebug("extNumber=" + extNumber);
                // The status argument is read from the did property of the object.
                string status = data.did;
                _log.LogDebug("status=" + status);
                string forwardToNumber = data.forwardToNumber;
                _log.LogDebug("forwardToNumber=" + forwardToNumber);
                // The dynamic binder converts forwardType to DestinationType at run time. A value
                // that can't convert throws and is caught, so the update is never attempted.
                DestinationType forwardType = data.forwardType;
                _log.LogDebug($"forwardType={forwardType}");

                response = _apiMethods.UpdateExternalLineForwardRule(extNumber, status, forwardToNumber, forwardType);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            // Even after an exception, this is a 200 OK carrying false.
            return Ok(response);
        }

        //http://127.0.0.1:5009/api/RebootPhonesForExtensionSip/2001
        [HttpGet("RebootPhonesForExtensionSip/{extension}", Name = nameof(RebootPhonesForExtensionSip))]
        public ActionResult<bool> RebootPhonesForExtensionSip(string extension)
        {
            var response = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                _log.LogDebug("extension=" + extension);
                // Passing true selects reboot, and the auto-provision endpoint below calls the
                // same method with false.
                response = _apiMethods.SendSipNotifyForExtensionAllPhones(extension, true);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"extension={extension}");
            }
            // Returned through the implicit bool-to-ActionResult conversion rather than Ok, but
            // the body is still the same bool.
            return response;
        }

        //http://127.0.0.1:5009/api/AutoProvisionPhonesForExtensionSip/2001
        [HttpGet("AutoProvisionPhonesForExtensionSip/{extension}", Name = nameof(AutoProvisionPhonesForExtensionSip))]
        public ActionResult<bool> AutoProvisionPhonesForExtensionSip(string extension)
        {
            var response = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                _log.LogDebug("extension=" + extension);
                response = _apiMethods.SendSipNotifyForExtensionAllPhones(extension, false);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"extension={extension}");
            }
            return response;
        }

        [HttpGet("MoveAllPhoneDevices/{json}", Name = nameof(MoveAllPhoneDevices))]
        public ActionResult<bool> MoveAllPhoneDevices(string json)
        {
            var response = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic data = JObject.Parse(json);
                string fromExtension = data.fromExtension;
                _log.LogDebug("fromExtension=" + fromExtension);
                string toExtension = data.toExtension;
                _log.LogDebug("toExtension=" + toExtension);
                // autoProv and reboot must be present and convertible to bool. A missing one is
                // null, which can't convert, so it throws and the move is skipped.
                bool autoProv = data.autoProv;
                _log.LogDebug($"autoProv={autoProv}");
                bool reboot = data.reboot;
                _log.LogDebug($"reboot={reboot}");
                string firstName = data.firstName;
                _log.LogDebug("firstName=" + firstName);
                string lastName = data.lastName;
                _log.LogDebug("lastName=" + lastName);

                response = _apiMethods.MoveAllPhoneDevices(fromExtension, toExtension, autoProv, reboot, firstName, lastName);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return Ok(response);
        }

        [HttpGet("ExtensionDeleteAllVoicemails/{json}", Name = nameof(ExtensionDeleteAllVoicemails))]
        public ActionResult<bool> ExtensionDeleteAllVoicemails(string json)
        {
            var response = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic data = JObject.Parse(json);
                string extNumber = data.extNumber;
                // Message template: the argument fills the placeholder by position, not by name.
                _log.LogDebug("extNumber={extNumber}", extNumber);
                bool status = data.delGreeting;
                // The delGreeting flag is logged and then passed to _apiMethods as the second
                // argument.
                _log.LogDebug("status={delGreeting}", status);

                response = _apiMethods.ExtensionDeleteAllVoicemails(extNumber, status);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return Ok(response);
        }
    }
}
