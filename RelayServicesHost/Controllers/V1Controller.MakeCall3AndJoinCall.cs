/*
 * Exposes three GET endpoints that place or join phone calls by passing route input to an
 * API-methods object and returning its boolean result. Each one checks the licensing flag first,
 * and a bad key returns 401 with no further work. MakeCall3 takes its parameters as a single JSON
 * object in the route segment, while the other two take plain route segments. Any exception is
 * logged and becomes an empty HTTP 500, so a caller sees 401, 400, 500, or 200 with true or false.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace RelayServicesHost.Controllers
{

    public partial class V1Controller : ControllerBase
    {


        [ApiExplorerSettings(GroupName = "Call Control")]
        [HttpGet("MakeCall3/{json}", Name = nameof(MakeCall3))]
        public ActionResult<bool> MakeCall3(string json)
        {
            bool rc = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // Malformed JSON makes Parse throw, and the catch turns that into 500; reading an
                // absent property on the dynamic JObject yields null rather than throwing.
                dynamic par = JObject.Parse(json);

                // Property names match case-sensitively, so
                // {"dn_from":"100","number_to":"101","phone":"Desktop"} passes, but a key spelled
                // "Phone" counts as missing and gives 400.
                if (par.dn_from == null || par.number_to == null || par.phone == null)
                    return new BadRequestObjectResult($"Please check the parameters you passed.{json} actual paramters are  {{'dn_from': '100', 'number_to': '101', 'Phone': 'Desktop/Soft' }}  ");
                var dn_from = (string)par.dn_from;
                _log.LogDebug("dn_from={dn_from}", dn_from);
                var number_to = (string)par.number_to;
                _log.LogDebug("number_to={number_to}", number_to);
                var phone = (string)par.phone;
                _log.LogDebug("phone={phone}", phone);
                rc = _apiMethods2.MakeCall(dn_from, number_to, phone);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            return Ok(rc); // json response automatically
        }



        [ApiExplorerSettingsAttribute(GroupName = "Call Control")]
        [HttpGet("JoinCall2/{extension}", Name = nameof(JoinCall2))]
        public ActionResult<bool> JoinCall2(string extension)
        {
            bool rc = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
               
                // The extension is passed through unchecked, and the boolean result comes straight
                // from JoinCall.
                rc = _apiMethods2.JoinCall(extension);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(rc); // json response automatically
        }





        [ApiExplorerSettingsAttribute(GroupName = "Call Control")]
        [HttpGet("MakeCallwithOutboundCallerID/{extNumber}/{outboundCallerID}/{transfernumber_to}", Name = nameof(MakeCallwithOutboundCallerID))]
        public ActionResult<bool> MakeCallwithOutboundCallerID(string extNumber, string outboundCallerID, string transfernumber_to)
        {
            bool rc = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // The three route segments are passed positionally in the same order as the URL
                // template.
                rc = _apiMethods.MakeCallwithOutboundCallerID(extNumber, outboundCallerID, transfernumber_to);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }

            return Ok(rc); // json response automatically
        }
    }




}
