/*
 * Exposes recording-management endpoints that each read a JSON object from the route, act on
 * folders under the root path stored in the CALLRECORDSROOT parameter, and return a bool or a
 * list. MoveAllRecordings and ChangeRecordingState first check the license flag and turn any
 * exception into a 500 response. GetAllRecordingsPathByExtension has no license check and returns
 * an empty list on failure. Every path built from request input goes through IsInsideFolder before
 * the file system is touched, so a request can only reach folders inside the recordings root.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        #region Recordings

        /// <summary>
        /// Moves all recordings from <see cref="sourceExt"/>  to  <see cref="destExt"/> 
        /// </summary>
        /// <remarks>
        /// Sample Request:
        /// 
        ///        Get /api/MoveAllRecordings/?json=        
        ///        {
        ///        "sourceExt": "100",
        ///        "destExt": "101"
        ///        }
        ///
        /// </remarks>
        /// <response code="200">Returns true/false </response>
        /// <response code="401">If license authorization failed </response>
        [ApiExplorerSettings(GroupName = "Recordings")]
        [HttpGet("MoveAllRecordings/{json}", Name = "MoveAllRecordings")]
        public ActionResult<bool> MoveAllRecordings(string json)

        {
            bool ret = false;

            try
            {
                // The license check comes before parsing, so an unlicensed caller gets 401
                // whatever JSON it sends.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic j = JObject.Parse(json);

                if (j.sourceExt == null || j.destExt == null)
                {
                    // Missing keys produce a 200 text reply rather than a bool, so callers must
                    // handle both shapes.
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'sourceExt': '100', 'destExt': '101' }  ");
                }

                string sourceExt = j.sourceExt;
                _log.LogDebug("sourceExt={sourceExt}", sourceExt);
                string destExt = j.destExt;
                _log.LogDebug("destExt={destExt}", destExt);

                var recordingDrive = _apiMethods.GetParameterByName("CALLRECORDSROOT").Value;

                // Path.Combine returns the second argument unchanged when it is absolute, such as
                // "/etc", so the containment check below is what keeps the result under the root.
                string sourceDir = Path.Combine(recordingDrive, sourceExt); // If sourceDir not exist. return false
                // A missing or out-of-root source gives false without creating anything.
                if (!IsInsideFolder(recordingDrive, sourceDir) || !Directory.Exists(sourceDir))
                    return Ok(ret);

                string destDir = Path.Combine(recordingDrive, destExt); // if Destdir not exist - create it
                // The destination is checked before it is created, so no folder is ever made
                // outside the root.
                if (!IsInsideFolder(recordingDrive, destDir))
                    return Ok(ret);
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                    // Permissions are applied only to a newly created folder; an existing
                    // destination keeps its current permissions.
                    if (_mySettings.Platform == OSPlatform.Linux)
                        _apiMethods.SetLinuxFolderPermissions(destDir, "phonesystem");
                }

                string[] files = Directory.GetFiles(sourceDir);

                if (files.Count() > 0)
                {
                    foreach (var file in files)
                    {
                        string fileName = Path.GetFileName(file);
                        string destFile = Path.Combine(destDir, fileName);
                        // Overwrite is true, so a file with the same name in the destination is
                        // replaced rather than causing an exception.
                        System.IO.File.Move(file, destFile, true);
                        if (_mySettings.Platform == OSPlatform.Linux)
                            _apiMethods.SetLinuxFolderPermissions(destFile, "phonesystem");
                    }
                }

                Array.Clear(files, 0, files.Length);
                // The source folder is read again so the result reflects what is actually left on
                // disk. For example, if a file appears in the source after the listing above,
                // fileCounter is 1 and the method returns false. An empty source folder gives
                // true.
                int fileCounter = Directory.GetFiles(sourceDir).Count();
                if (fileCounter < 1) ret = true;


            }

            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(ret);
        }


        /// <summary>
        /// Changes recording state for an extension provided. 
        /// </summary>
        /// <remarks>
        /// Sample Request:
        /// 
        ///        Get /api/ChangeRecordingState/?json=        
        ///        {
        ///        "extNumber": "100",
        ///        "recordingAction": "1"
        ///        }
        ///
        /// </remarks>
        /// <response code="200">Returns true/false </response>
        /// <response code="401">If license authorization failed </response>
        [ApiExplorerSettings(GroupName = "Recordings")]
        [HttpGet("ChangeRecordingState/{json}", Name = "ChangeRecordingState")]
        public ActionResult<bool> ChangeRecordingState(string json)
        {
            bool ret = false;

            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

                dynamic j = JObject.Parse(json);

                if (j.recordingAction == null || j.extNumber == null)
                {
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '100', 'recordingAction': '1'}  ");
                }

                // The dynamic token is converted to int here; a value that cannot be converted
                // throws and ends in the 500 response.
                int recordingAction = j.recordingAction;
                _log.LogDebug("recordingAction={recordingAction}", recordingAction);
                string extNumber = j.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);


                // The returned value is whatever the helper reports and is passed straight back to
                // the caller.
                ret = _apiMethods.ChangeRecordingState(extNumber, recordingAction);

            }

            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            return Ok(ret);
        }



        /// <summary>
        /// Returns directory list of all recordings 
        /// </summary>
        /// <remarks>
        /// Sample Request:
        /// 
        ///        Get /api/GetAllRecordingsPathByExtension/?json=        
        ///        {
        ///        "filePath": "<base64 encoded string path>"
        ///        }
        ///
        /// </remarks>
        /// <response code="200">Returns the list of sub directories of the given path</response>
        [HttpGet("GetAllRecordingsPathByExtension/{json}", Name = "GetAllRecordingsPathByExtension")]
        public ActionResult<List<string>> GetAllRecordingsPathByExtension(string json)

        {

            List<string> lstRecordingsDir = new List<string>();

            try
            {
                dynamic j = JObject.Parse(json);

                string fileFolder = j.filePath;
                // The request carries a full path, not a folder name, so after decoding it is
                // checked against the root as an absolute path.
                fileFolder = _apiMethods.DecodeBase64UTF8(fileFolder);
                _log.LogDebug("filePath={filePath}", fileFolder);

                var recordingDrive = _apiMethods.GetParameterByName("CALLRECORDSROOT").Value;
                if (!IsInsideFolder(recordingDrive, fileFolder))
                    return Ok(lstRecordingsDir);

                // Only direct subfolders are listed, as full paths; a missing folder throws, is
                // logged, and the empty list is returned.
                lstRecordingsDir = Directory.GetDirectories(fileFolder).ToList();


            }

            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return Ok(lstRecordingsDir);
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Paths are compared case-insensitively on Windows and exactly elsewhere, matching how
            // each platform's file system usually treats case.
            StringComparison cmp = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            // An empty root falls back to the process working folder, so the check still has a
            // real base to compare against.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            string full = Path.GetFullPath(path);
            // The trailing separator stops sibling names from matching. With root "/rec", the path
            // "/recx" fails because it does not start with "/rec/".
            string rootWithSep = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." first, so "/rec/../etc" becomes "/etc" and is rejected,
            // while the root itself is accepted.
            return string.Equals(full, root, cmp) || full.StartsWith(rootWithSep, cmp);
        }
        #endregion
    }
}
