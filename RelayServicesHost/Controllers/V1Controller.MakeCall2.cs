/*
 * Handles a GET whose last path segment is a JSON object, pulls dn_from and number_to from it,
 * logs both, and passes them to _apiMethods.MakeCall2, whose boolean is returned as the 200 body.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {

        
        [ApiExplorerSettings(GroupName ="Call Control")]
        [HttpGet("MakeCall2/{json}", Name = "MakeCall2")]
        public ActionResult<bool> MakeCall2(string json)
        {
            bool success= false ;
            try
            {
                dynamic parsedJson = JObject.Parse(json);
                // A missing key reads as null through the dynamic JObject, so the request gets a
                // plain-text hint echoing the input, not a false result.
                if (parsedJson.dn_from == null || parsedJson.number_to == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  {'dn_from': '100', 'number_to': '101' }  ");

                // Parse the json
                string dn_from = parsedJson.dn_from;
                _log.LogDebug("dn_from={dn_from}", dn_from);
                string number_to = parsedJson.number_to;
                _log.LogDebug("number_to={number_to}", number_to);
                success= _apiMethods.MakeCall2( dn_from, number_to);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                // Malformed JSON also ends here, since JObject.Parse throws; only the exception
                // message is logged.
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            return Ok(success);
        }



    }

    }
