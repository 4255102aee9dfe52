/*
 * Exposes HTTP actions for extension groups, the system-admin check, presence status, registered
 * devices, office hours and holidays on the phone-system tenant. Most actions first check the
 * license flag, read parameters from a JSON route segment or body, and pass the work to
 * _apiMethods or to the tenant reached through _tcxUtilities.ps, returning the result wrapped in
 * Ok. Exceptions are logged; most actions then answer 500, but CreateOfficeHoliday and
 * OverrideOfficeState answer Ok with their default value. Group names and holiday payloads arrive
 * base64-encoded and are decoded with _apiMethods.DecodeBase64UTF8 before use.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;

using Microsoft.Extensions.Logging;
using RelayServices.Clone;
using TCX.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static RelayServices.Clone.ClassCloner;

using TcxClones = RelayServices.Data.TcxClones;
using RelayServices.Data.Models;



namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpPost("CreateGroup/{json}")]
        public ActionResult<TcxClones.Group> CreateGroup(string json)
        {
            TcxClones.Group clone = new TcxClones.Group();
            Group newGroup = null;
            try
            {
                // The license check runs before parsing, so a bad key returns 401 before any input
                // is read.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic records = JObject.Parse(json);

                // Dynamic member access on a JObject yields null for an absent key, so a missing
                // groupName returns a 200 plain-text hint that echoes the JSON received, not an
                // error status.
                if (records.groupName == null) return Content($"Please check the parameters you passed.{json} actual paramters are  {"{ 'groupName': 'U2FsZXNBZ2VudA==' }"} (\'groupName\': SalesAgent)  ");

                string groupName = records.groupName;

                // Decoding happens before the lookup, so both the search and the saved group use
                // the plain-text name.
                groupName = _apiMethods.DecodeBase64UTF8(groupName);

                _log.LogDebug("groupName={groupName}", groupName);

                // Looking the name up first means an existing group is returned unchanged rather
                // than a second group being created with the same name.
                clone = _apiMethods.GetExtensionGroupByName(groupName, 3);

                if (clone == null)
                {
                    // The group is saved and then fetched again through the same lookup, so a new
                    // group comes back in the same clone shape as an existing one; if that second
                    // lookup finds nothing, the response is Ok(null).
                    newGroup = _tcxUtilities.ps.GetTenant().CreateGroup();
                    newGroup.Name = groupName;
                    newGroup.Save();
                    clone = _apiMethods.GetExtensionGroupByName(groupName, 3);
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(clone);
        }

       
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("IsSysAdmin/{extNumber}", Name = "IsSysAdmin")]
        public ActionResult<bool> IsSysAdmin(string extNumber)
        {
            bool isAdmin = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                isAdmin = _apiMethods.IsSysAdmin(extNumber);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(isAdmin);
        }

       

        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("UpdateExtPresencestatus/{json}", Name = "UpdateExtPresencestatus")]
        public ActionResult<bool> UpdateExtPresencestatus(string json)
        {
            bool valueOK = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic records = JObject.Parse(json);
                // Both extNumber and status must be present; either one missing returns the
                // plain-text hint instead of calling the update.
                if (records.extNumber == null || records.status == null) return Content($"Please check the parameters you passed.{json} actual paramters are  {"{ 'extNumber': '2000', 'status': 'Away' }"}  ");

                string extNumber = records.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);

                string status = records.status;
                _log.LogDebug("status={status}", status);

                valueOK = _apiMethods.UpdateExtPresencestatus(extNumber, status);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(valueOK);
        }

        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("GetRegisteredDevices/{extNumber}", Name = "GetRegisteredDevices")]
        public ActionResult<List<TcxClones.RegistrarRecord>> GetRegisteredDevices(string extNumber)
        {
            List<TcxClones.RegistrarRecord> listRegistrarRecord = new List<TcxClones.RegistrarRecord>();
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // The as cast gives null for any DN that is not an Extension, and the action then
                // returns an empty list, the same response as an extension with no registered
                // devices.
                Extension ext= _tcxUtilities.ps.GetDNByNumber(extNumber) as Extension;
                if (ext != null)
                {
                    TCX.Configuration.RegistrarRecord[] recordlist = ext.GetRegistrarContactsEx();
                    // The registrar records are cloned into TcxClones types so that the response
                    // serializes as plain data.
                    listRegistrarRecord = _tcxObjectCloner.CloneRegistrarRecordArray(recordlist);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(listRegistrarRecord);
        }

        [ApiExplorerSettings(GroupName = "Holidays / Office Hours")]
        [HttpGet("GetGlobalOfficeHours/", Name = "GetGlobalOfficeHours")]
        public ActionResult GetGlobalOfficeHours()
        {
            Schedule clone = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // Unlike the other actions, this returns the tenant's Schedule object itself
                // rather than a clone.
                clone = _tcxUtilities.ps.GetTenant().Hours;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(clone);
        }

        [ApiExplorerSettings(GroupName = "Holidays / Office Hours")]
        [HttpDelete("DeleteMyHolidays/", Name = "DeleteMyHolidays")]
        public ActionResult<bool> DeleteMyHolidays()
        {
            bool deleted = false;
            try
            {
                // Each holiday is deleted in turn; if one Delete throws, the holidays already
                // deleted stay deleted and the action returns 500.
                foreach (OfficeHoliday holiday in _tcxUtilities.ps.GetTenant().GetOfficeHolidays()) { holiday.Delete(); };
                deleted = true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(deleted);
        }

        [HttpPost("CreateOfficeHoliday/{encodedString}", Name = "CreateOfficeHoliday")]
        public ActionResult<bool> CreateOfficeHoliday(string encodedString)
        {
            bool created = false;
            try
            {
                // The payload is encoded at two levels: the route segment is base64 JSON, its
                // newHoliday property is itself a JSON string, and the holiday's Name inside that
                // string is base64 again.
                string json = _apiMethods.DecodeBase64UTF8(encodedString);

                dynamic records = JObject.Parse(json);
                string holidayJson = records.newHoliday;

                TcxClones.OfficeHoliday holiday = JsonConvert.DeserializeObject<TcxClones.OfficeHoliday>(holidayJson);
                holiday.Name = _apiMethods.DecodeBase64UTF8(holiday.Name);

                created = _apiMethods.CreateOfficeHoliday(holiday);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the caller receives Ok(false) rather than an error
                // status.
                _log.LogError(ex.Message);
            }
            return Ok(created);
        }

        [HttpPut("OverrideOfficeState/{json}", Name = "PutOverrideOfficeState")]
        public ActionResult<string> OverrideOfficeState([FromBody] object json)
        {
            string myState = string.Empty;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // The state is read from the state property of the request body, which is
                // converted to text with ToString before being parsed.
                dynamic records = JObject.Parse(json.ToString());
                myState = records.state;

                myState = _apiMethods.OverrideOfficeState(myState);

            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            // Returns the value from OverrideOfficeState, or an empty string if parsing or the
            // call threw.
            return Ok(myState);
        }
    }
}
