/*
 * HTTP endpoints for queue fallback routing, queue deletion, and IVR listing, lookup, creation and
 * deletion. Each endpoint first checks the license flag and returns Unauthorized with BADKEYERROR
 * when it is set. Some endpoints take their input as a JSON object packed into a route segment and
 * parsed with JObject as dynamic. They then either edit TCX.Configuration objects fetched through
 * _tcxUtilities.ps and persist them with Save, or delegate to _apiMethods. GetIVR turns the live
 * configuration object into a detached copy with _tcxObjectCloner. Failures are logged by message,
 * but endpoints differ in what they then return: a 200 with false, a 500, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RelayServices;
using RelayServices.Data.TcxClones;
using RelayServices.Clone;
using Newtonsoft.Json;
using RelayServices.Data;
using RelayServices.Data.Models;
using TCX.Configuration;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using IVR = RelayServices.Data.TcxClones.IVR;
using DestinationType = TCX.Configuration.DestinationType;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// Reads queueNumber and fallbackExtension from the JSON segment and points the queue's
        /// no-answer forwarding at that extension. It returns true only once Save completes. Any
        /// exception is logged and still answered with 200 and false.
        /// </summary>
        [HttpPatch("SetQueueFallbackDestination/{json}", Name = "SetQueueFallbackDestination")]
        public ActionResult<bool> SetQueueFallbackDestination(string json)
        {
            bool ret = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // With a dynamic JObject, a property absent from the JSON reads as null, so the
                // string locals below can be null rather than throwing at this point.
                dynamic data = JObject.Parse(json);
                string queueNumber = data.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);
                string fallbackExtension = data.fallbackExtension;
                _log.LogDebug("fallbackExtension={fallbackExtension}", fallbackExtension);
                // The as cast yields null both for an unknown number and for a number that belongs
                // to another kind of DN, such as a queue. In either case the queue is left
                // untouched and false is returned.
                TCX.Configuration.Extension extension = _tcxUtilities.ps.GetDNByNumber(fallbackExtension) as TCX.Configuration.Extension;
                if (extension == null) return Ok(ret);
                TCX.Configuration.Queue queue = _tcxUtilities.ps.GetDNByNumber(queueNumber) as TCX.Configuration.Queue;
                // The destination type and the internal target are set together on the in-memory
                // object; nothing reaches the configuration until Save runs.
                queue.ForwardNoAnswer.To = DestinationType.Internal;
                queue.ForwardNoAnswer.Internal = extension;
                queue.Save();
                ret = true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            return Ok(ret);
        }



        /// <summary>
        /// Passes the result of _apiMethods.DeleteQueue straight through. Unlike
        /// SetQueueFallbackDestination, an exception here becomes a 500 instead of a 200 with
        /// false.
        /// </summary>
        [HttpGet("DeleteQueue/{queueNumber}", Name = "DeleteQueue")]
        [ApiExplorerSettings(GroupName = "Queues")]
        public ActionResult<bool> DeleteQueue(string queueNumber)
        {
            bool ret = false;
            if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
            try
            {
                ret = _apiMethods.DeleteQueue(queueNumber);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(ret);
        }

        /// <summary>
        /// cloneDepth is an optional route segment defaulting to 1 and is handed unchanged to
        /// _apiMethods.GetIVRs.
        /// </summary>
        [HttpGet("GetIVRs/{cloneDepth?}", Name = "GetIVRs")]
        [ApiExplorerSettings(GroupName = "Digital Receptionist / IVR")]
        public ActionResult<List<IVR>> GetIVRs(int cloneDepth = 1)
        {
            List<IVR> ret = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                ret = _apiMethods.GetIVRs(cloneDepth);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(ret);
        }

        /// <summary>
        /// The response is true whenever DeleteIVR returns without throwing, since no result from
        /// it is inspected.
        /// </summary>
        [HttpGet("DeleteIVR/{ivrNumber}", Name = "DeleteIVR")]
        [ApiExplorerSettings(GroupName = "Digital Receptionist / IVR")]
        public ActionResult<bool> DeleteIVR(string ivrNumber)
        {
            bool ret = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                _apiMethods.DeleteIVR(ivrNumber);
                ret = true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            return Ok(ret);
        }


        /// <summary>
        /// Finds the IVR by exact Number match among all IVRs; FirstOrDefault gives null when none
        /// matches. The result is cloned with a fixed depth of 3, deeper than the GetIVRs default
        /// of 1.
        /// </summary>
        [HttpGet("IVR/{ivrNumber}")]
        public ActionResult<IVR> GetIVR(string ivrNumber)
        {
            TCX.Configuration.IVR parentWorkingCopy = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                parentWorkingCopy = _tcxUtilities.ps.GetIVRs().Where(n => n.Number == ivrNumber).FirstOrDefault();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return Ok(_tcxObjectCloner.CloneIVR(parentWorkingCopy, 3));
        }


        /// <summary>
        /// Creates an IVR, or updates an existing one with the same number, from the JSON segment
        /// and returns the saved configuration object. ivrName, and ivrPromptFile when present,
        /// arrive as Base64-encoded UTF-8 and are decoded. The other fields are read as plain
        /// strings.
        /// </summary>
        [HttpPost("IVR/{json}")]
        public ActionResult CreateIVR(string json)
        {

            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                TCX.Configuration.IVR ivr;

                dynamic data = JObject.Parse(json);

                string ivrName = data.ivrName;

                ivrName = _apiMethods.DecodeBase64UTF8(ivrName);

                _log.LogDebug("ivrName={ivrName}", ivrName);

                string ivrNumber = data.ivrNumber;
                _log.LogDebug("ivrNumber={ivrNumber}", ivrNumber);

                string ivrPromptFileName = data.ivrPromptFile;

                // A supplied prompt name is decoded; otherwise the name is derived from the IVR
                // number. For example, number 800 gives "800.wav", and a blank number gives
                // "Empty.wav".
                if (!string.IsNullOrWhiteSpace(ivrPromptFileName))
                    ivrPromptFileName = _apiMethods.DecodeBase64UTF8(ivrPromptFileName);
                else
                {
                    if (string.IsNullOrWhiteSpace(ivrNumber))
                        ivrPromptFileName = "Empty.wav";
                    else
                        ivrPromptFileName = ivrNumber + ".wav";
                }

                _log.LogDebug("ivrPromptFileName={ivrPromptFileName}", ivrPromptFileName);

                string ivrForwardTypeString = data.ivrForwardType;
                _log.LogDebug("ivrForwardType={ivrForwardTypeString}", ivrForwardTypeString);

                string ivrTimeoutForwardDnString = data.ivrTimeoutForwardDn;
                _log.LogDebug("TimeoutForwardDN={ivrTimeoutForwardDnString}", ivrTimeoutForwardDnString);

                string ivrTimeoutString = data.ivrTimeout;
                _log.LogDebug("ivrTimeout={ivrTimeoutString}", ivrTimeoutString);

                // A blank number lets the tenant assign one. A given number that already exists
                // makes the code load that IVR and overwrite its settings, so the request acts as
                // create-or-update.
                if (string.IsNullOrWhiteSpace(ivrNumber))
                    ivr = _tcxUtilities.ps.GetTenant().CreateIVR();
                else
                {
                    try
                    {
                        ivr = _tcxUtilities.ps.GetTenant().CreateIVR(ivrNumber);
                    }
                    catch (TCX.Configuration.Exceptions.ObjectAlreadyExistsException)
                    {
                        ivr = _tcxUtilities.ps.GetIVRs().Where(i => i.Number == ivrNumber).FirstOrDefault();
                    }

                }


                ivr.Name = ivrName;

                ivr.PromptFilename = ivrPromptFileName;

                // Convert.ToUInt16 throws for non-numeric text or values outside 0 to 65535, which
                // skips Save. For example, "30" sets 30 and "70000" aborts.
                if (!string.IsNullOrWhiteSpace(ivrTimeoutString))
                    ivr.Timeout = Convert.ToUInt16(ivrTimeoutString);

                // The forward type string is matched case-sensitively against the case labels, and
                // an unrecognised value leaves the existing timeout forwarding as it was. EndCall,
                // CallByName and RepeatPrompt set only the type. The other cases also resolve
                // ivrTimeoutForwardDn to a DN with GetDNByNumber.
                if (!string.IsNullOrWhiteSpace(ivrForwardTypeString))
                {
                    //Fill in different routing options
                    switch (ivrForwardTypeString)
                    {
                        case "EndCall":
                            ivr.TimeoutForwardType = IVRForwardType.EndCall;
                            break;
                        case "Extension":
                            ivr.TimeoutForwardType = IVRForwardType.Extension;
                            ivr.TimeoutForwardDN = _tcxUtilities.ps.GetDNByNumber(ivrTimeoutForwardDnString);
                            break;
                        case "RingGroup":
                            ivr.TimeoutForwardType = IVRForwardType.RingGroup;
                            ivr.TimeoutForwardDN = _tcxUtilities.ps.GetDNByNumber(ivrTimeoutForwardDnString);
                            break;
                        case "Queue":
                            ivr.TimeoutForwardType = IVRForwardType.Queue;
                            ivr.TimeoutForwardDN = _tcxUtilities.ps.GetDNByNumber(ivrTimeoutForwardDnString);
                            break;
                        case "IVR":
                            ivr.TimeoutForwardType = IVRForwardType.IVR;
                            ivr.TimeoutForwardDN = _tcxUtilities.ps.GetDNByNumber(ivrTimeoutForwardDnString);
                            break;
                        case "VoiceMail":
                            ivr.TimeoutForwardType = IVRForwardType.VoiceMail;
                            ivr.TimeoutForwardDN = _tcxUtilities.ps.GetDNByNumber(ivrTimeoutForwardDnString);
                            break;
                        case "CallByName":
                            ivr.TimeoutForwardType = IVRForwardType.CallByName;
                            break;
                        case "RepeatPrompt":
                            ivr.TimeoutForwardType = IVRForwardType.RepeatPrompt;
                            break;
                        case "CustomInput":
                            ivr.TimeoutForwardType = IVRForwardType.CustomInput;
                            ivr.TimeoutForwardDN = _tcxUtilities.ps.GetDNByNumber(ivrTimeoutForwardDnString);
                            break;
                    }
                }


                // Name, prompt, timeout and forwarding changes are written by this single Save.
                ivr.Save();
                return Ok(ivr);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not its stack trace.
                _log.LogError(ex.Message);
            }

            return null;

        }


    }
}
