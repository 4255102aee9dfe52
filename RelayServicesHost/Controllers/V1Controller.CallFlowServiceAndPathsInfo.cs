/*
 * These controller actions delete call flow route points, drive the Windows call flow service,
 * report platform paths, trigger a voicemail transfer and delete call recordings. Each action
 * first checks the licensing flag and returns Unauthorized when it is set. Exceptions are logged
 * by message and the caller gets a 200 result carrying a failure value, except in
 * DeleteRecordingFile, which answers 500. AutoVoiceMailTransfer and DeleteRecordingFile take their
 * input as JSON text in a URL segment, parsed with Newtonsoft JObject and read through dynamic
 * member access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using TCX.Configuration;

namespace RelayServicesHost.Controllers
{
    /// <summary>
    /// The V1 Controller
    /// </summary>
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// Deletes a callflow control directive from the system.
        /// </summary>
        /// <returns>True if the operation completed, false if not</returns>
        [HttpGet("DeleteCFD/{callflowname}", Name = nameof(DeleteCFD))]
        public ActionResult<bool> DeleteCFD(string callflowname)
        {
            // Stays false only when an exception is thrown; a name that matches no route point
            // still reports true.
            var success = false;

            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // Matches on exact string equality of Number and takes the first hit, so any
                // further route points with the same number are left in place.
                RoutePoint routePoint = _tcxUtilities.ps.GetRoutePoints().FirstOrDefault(q => q.Number == callflowname);
                // With no match nothing is deleted, yet success is still set, so true means only
                // that no exception occurred.
                if (routePoint != null) routePoint.Delete();
                success = true;
            }
            catch (Exception e)
            {
                // Only the message is logged; the caller receives Ok(false), not an error status.
                _log.LogError(e.Message);
            }
            return Ok(success);
        }

        /// <summary>
        /// Starts, stops, pauses, continues, restarts or refreshes the call flow service.
        /// </summary>
        /// <returns></returns>
        [HttpGet("CallFlowService/{actionType}", Name = nameof(CallFlowService))]
        public ActionResult<bool> CallFlowService(string actionType)
        {
            var success = false;
            var waitForStatus = true;
            // Starts null, so the check below always sets it to one minute, and each timed wait is
            // capped at sixty seconds.
            TimeSpan? timeout = null;

            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // On any non-Windows platform nothing runs and success stays false, so the action
                // returns Ok(false).
                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    _log.LogDebug("StartAndStopCallFlowService Started");
                    ServiceController sc = new ServiceController
                    {
                        ServiceName = "3CXCallFlow01"
                    };
                    if (!timeout.HasValue) timeout = TimeSpan.FromMinutes(1);

                    // Matching is exact and case-sensitive; an unknown value such as "start" falls
                    // to default and still reports true.
                    switch (actionType)
                    {
                        case ("Start"):
                            // A service that is already running is left alone and the call still
                            // reports success.
                            if (sc.Status != ServiceControllerStatus.Running)
                            {
                                sc.Start();
                                // WaitForStatus throws System.ServiceProcess.TimeoutException when
                                // the state isn't reached in time; the catch below turns that into
                                // false.
                                if (waitForStatus) sc.WaitForStatus(ServiceControllerStatus.Running, timeout.Value);
                            }
                            break;
                        case ("Stop"):
                            if (sc.Status != ServiceControllerStatus.Stopped)
                            {
                                sc.Stop();
                                if (waitForStatus) sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout.Value);
                            }
                            break;
                        case ("Pause"):
                            if (sc.Status != ServiceControllerStatus.Paused)
                            {
                                sc.Pause();
                                if (waitForStatus) sc.WaitForStatus(ServiceControllerStatus.Paused, timeout.Value);
                            }
                            break;
                        case ("Continue"):
                            // Continue is attempted whenever the service isn't Running, which
                            // includes a stopped service as well as a paused one.
                            if (sc.Status != ServiceControllerStatus.Running)
                            {
                                sc.Continue();
                                if (waitForStatus) sc.WaitForStatus(ServiceControllerStatus.Running, timeout.Value);
                            }
                            break;
                        case ("Restart"):
                            // Only Stopped and Running are handled; pending or paused states leave
                            // the service untouched while still reporting true.
                            if (sc.Status == ServiceControllerStatus.Stopped)
                            {
                                sc.Start();
                                if (waitForStatus) sc.WaitForStatus(ServiceControllerStatus.Running, timeout.Value);
                            }
                            else if (sc.Status == ServiceControllerStatus.Running)
                            {
                                sc.Stop();
                                // This wait has no timeout, so the request blocks until the stop
                                // completes; Start must not be issued before the service has
                                // stopped.
                                sc.WaitForStatus(ServiceControllerStatus.Stopped);
                                sc.Start();
                                if (waitForStatus) sc.WaitForStatus(ServiceControllerStatus.Running, timeout.Value);
                            }
                            break;
                        case ("Refresh"):
                            // Refresh reloads the controller's cached property values and does not
                            // change the service itself.
                            sc.Refresh();
                            break;
                        default:
                            break;
                    }
                    success = true;
                }
            }
            catch (Exception ex)
            {
                success = false;
                _log.LogError("StartAndStopCallFlowService: {message}", ex.Message);
            }

            return Ok(success);
        }

        /// <summary>
        /// Gets the paths information.
        /// </summary>
        /// <returns></returns>
        [HttpGet("GetpathsInfo/", Name = "GetpathsInfo")]
        public ActionResult<Dictionary<string, string>> GetPathsInfo()
        {
            // Created outside the try so a partial dictionary is returned on failure; if
            // GetCdrPath throws, the six keys from OperatingSystem to VoicemailRootPath come back.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // OSPlatform.ToString gives the platform name, e.g. "WINDOWS" on Windows.
                dict.Add("OperatingSystem", _mySettings.Platform.ToString());
                dict.Add("PromptsPath", _apiMethods.GetPromptsPath());
                dict.Add("VoiceAppRootPath", _apiMethods.GetCFDVoiceAppRootPath());
                dict.Add("3cxFullVersion", _licensing.Get3cxFullVersion());
                dict.Add("RecordingRootPath", _apiMethods.GetRecordingRootPath());
                dict.Add("VoicemailRootPath", _apiMethods.GetVoicemailRootPath());
                dict.Add("CdrPath", _apiMethods.GetCdrPath());

                // Every non-Windows platform gets the Linux-style paths in the else branch.
                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    dict.Add("BinPath", @"C:\Program Files\3CX Phone System\Bin\");
                    // The separator is returned alongside the paths so callers can join names onto
                    // them.
                    dict.Add("PathType", @"\");
                    dict.Add("cfdZipDirectory", @"C:\Program Files\LanvoLix\3CX LanvoLix Relay\Upload\");
                }
                else
                {
                    dict.Add("BinPath", @"/var/lib/3cxpbx/Bin/");
                    dict.Add("PathType", @"/");
                    dict.Add("cfdZipDirectory", @"/opt/lanvolix/relay/Upload/");
                }
            }
            catch (Exception ex)
            {
                _log.LogError("GetpathsInfo: {message}", ex.Message);
            }
            return Ok(dict);
        }

        /// <summary>
        /// Automatic VoiceMail Transfer
        /// </summary>
        /// <param name="json"></param>
        /// <returns>boolean string</returns>
        [HttpGet("AutoVoiceMailTransfer/{json}", Name = nameof(AutoVoiceMailTransfer))]
        public IActionResult AutoVoiceMailTransfer(string json)
        {
            //- The API Method URL should look like this : /api/AutoVoiceMailTransfer/{ "extension": "100", "id": "102945", "voicemailExtension": "123456" }  
            //-extension : The extension which faces unavailability
            //-id : The call ID of the call being transferred to this extension
            //-voicemailExtension : The voicemail extenion of the extensions which faces unavailability

            string success = "Error";

            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                // Malformed JSON throws here and the action answers with "Error"; a missing
                // property converts to a null string instead of throwing.
                dynamic jsonObject = Newtonsoft.Json.Linq.JObject.Parse(json);
                string extension = jsonObject.extension;
                _log.LogDebug("extension={extension}", extension);
                string id = jsonObject.id;
                _log.LogDebug("id={id}", id);
                string voicemailExtension = jsonObject.voicemailExtension;
                _log.LogDebug("voicemailExtension={voicemailExtension}", voicemailExtension);
                // The string produced by AutoVoiceMailTransfer is passed back unchanged inside Ok.
                success = _apiMethods.AutoVoiceMailTransfer(extension, id, voicemailExtension);
             }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return Ok(success);

        }
        /// <summary>
        /// Deletes the recorded call from relay host
        /// </summary>
        /// <param name="json"></param>
        /// <remarks>
        /// URL should look like this :
        /// 
        ///     GET /DeleteRecordingFile/JSON 
        ///     JSON  {"extension": "100", "recordingFileName":"boss_170900_1.wav"} 
        /// 
        /// Here extension is the extension the recording relates too and the recordingFileName is the name of the file for the recording. Both are part of the recording path in the filesystem. \\/path/to/callrecording/extension/recordingfile
        /// </remarks>
        /// <returns>True if file deleted, false if not</returns>
        [ApiExplorerSettings(GroupName = "Recordings")]
        [HttpGet("DeleteRecordingFile/{json}", Name = nameof(DeleteRecordingFile))]
        public ActionResult<bool> DeleteRecordingFile(string json)
        {
            bool success = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic jsonObject = Newtonsoft.Json.Linq.JObject.Parse(json);
                // A missing field returns plain text with status 200 that echoes the input, rather
                // than a bool.
                if (jsonObject.extension == null || jsonObject.recordingFileName == null)
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extension': '100', 'recordingFileName': 'sample.wav'}  ");

                string extension = jsonObject.extension;
                _log.LogDebug("Extension={extension}", extension);
                string recordingFileName = jsonObject.recordingFileName;
                // The file name is supplied as Base64 of UTF-8 text and is decoded before any
                // check or use.
                recordingFileName = _apiMethods.DecodeBase64UTF8(recordingFileName);
                _log.LogDebug("recordingFileName={recordingFileName}", recordingFileName);
                // The comparison ignores case, so "Boss_1.WAV" passes, while "notes.txt" returns
                // Ok(false) without touching the disk.
                if (!recordingFileName.ToLower().EndsWith(".wav"))
                {
                    _log.LogError("DeleteRecordingFile: Specified file {recordingFileName} is not a .wav file", recordingFileName);
                    return Ok(success);
                }
                string callRecordsPath = _apiMethods.GetParameterByName("CALLRECORDSROOT").Value;
                // Combine keeps ".." segments and drops earlier parts when a later part is rooted,
                // which is why the result is compared with the recordings root next.
                string fileNamepath = System.IO.Path.Combine(callRecordsPath, extension, recordingFileName);

                // A path resolving outside the recordings root is refused with Ok(false) and
                // nothing is deleted.
                if (!IsInsideFolder(callRecordsPath, fileNamepath))
                {
                    _log.LogError("DeleteRecordingFile: Specified file {recordingFileName} is outside the recordings folder", recordingFileName);
                    return Ok(success);
                }

                // A file that doesn't exist gives false rather than an error.
                if (System.IO.File.Exists(fileNamepath))
                {
                    System.IO.File.Delete(fileNamepath);
                    success = true;
                }
            }

            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                // Unlike the other actions, failures here surface as a 500 status instead of a
                // false result.
                return StatusCode(500);
            }

            return Ok(success);
        }

    }
}
