/*
 * Serves call recordings over HTTP: one action streams a single WAV file chosen by extension and
 * file name, and the other lists every file under the recordings root. Both read the root folder
 * from the CALLRECORDSROOT parameter, return Unauthorized when the license check fails, and log
 * any exception before answering 500. The private folder check keeps the extension segment from
 * leading outside the root.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.FileProviders;
using System.IO;
using Newtonsoft.Json.Linq;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        #region Actions

        [HttpGet("GetRecording/{json}", Name = "GetRecording")]
        [ApiExplorerSettings(GroupName = "Recordings")]
        public ActionResult GetRecording(string json)
        {
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic paramters = JObject.Parse(json);
                // The route segment is parsed as a JSON object; a missing key answers with a plain
                // text message and status 200, not an error code.
                if (paramters.extNumber == null || paramters.fileName == null)
                {
                    return Content("Please check the parameters you passed." + json + " actual paramters are  { 'extNumber': '100', 'fileName': 'sample.wav'}  ");
                }
                string extNumber = paramters.extNumber;
                _log.LogDebug("extNumber={extNumber}", extNumber);
                // use pass encoded using base64 utf8 so that we have commas in filename 
                string fileName = paramters.fileName;
                string decodedFileName = _apiMethods.DecodeBase64UTF8(fileName);
                // An empty or null decode result keeps the raw fileName as passed.
                if (!string.IsNullOrEmpty(decodedFileName)) fileName = decodedFileName;
                _log.LogDebug("fileName={fileName}", fileName);
                // that should be avilable in Config table
                string recordsRoot = _tcxUtilities.ps.GetParameterByName("CALLRECORDSROOT").Value;
                // An empty root setting falls back to the current directory.
                string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(recordsRoot) ? "." : recordsRoot);
                string rootFolder = Path.GetFullPath(Path.Combine(baseFolder, extNumber));
                // GetFullPath resolves ".." in extNumber, so base /rec with extNumber "../etc"
                // becomes /etc, fails this check and returns 400.
                if (!IsWithinFolder(baseFolder, rootFolder))
                    return BadRequest();
                
                var provider = new PhysicalFileProvider(rootFolder);
                // PhysicalFileProvider resolves fileName only inside rootFolder; a path reaching
                // outside reports Exists as false and ends in 404.
                var fileInfo = provider.GetFileInfo(fileName);

                if (fileInfo.Exists)
                    return File(fileInfo.CreateReadStream(), "audio/wav");
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }

            // A missing file answers 404.
            return NotFound();
        }

        [HttpGet("Recordings/", Name = "Recordings")]
        [ApiExplorerSettings(GroupName = "Recordings")]
        public ActionResult<List<string>> GetRecordings()
        {
            
            List<String> recordings = new List<string>();
            try
            {
                 if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                string rootPath = _tcxUtilities.ps.GetParameterByName("CALLRECORDSROOT").Value;
                int rootPathLen = rootPath.Length;
                // Each full path loses rootPath plus one separator, so /rec/100/a.wav under root
                // /rec becomes 100/a.wav, with backslashes turned into slashes.
                foreach (string fileName in Directory.GetFiles(rootPath, "*.*", SearchOption.AllDirectories))
                    recordings.Add(fileName.Substring(rootPathLen+1).Replace("\\","/"));
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
    
            return Ok(recordings);
        }

        /// <summary>
        /// Equal paths count as inside; otherwise the path must start with the base plus a
        /// separator, so /rec2 is not taken as inside /rec.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            string basePath = Path.TrimEndingDirectorySeparator(baseFolder);
            string fullPath = Path.TrimEndingDirectorySeparator(path);
            if (string.Equals(fullPath, basePath, StringComparison.Ordinal)) return true;
            string prefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.Ordinal);
        }


        #endregion

    }
}
