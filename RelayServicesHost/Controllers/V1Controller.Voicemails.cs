/*
 * Voicemail file endpoints and a single-extension lookup on the shared V1Controller. Each
 * voicemail action checks the license flag, parses a JSON string taken from the route, builds
 * paths under a voicemail root, and uses IsInsideFolder to reject any path that leaves its
 * expected folder before touching the disk. Each action takes its root from a different source: a
 * "VOICEMAILBOX_PATH" parameter plus "Extensions", _apiMethods.GetVoicemailRootPath(), or
 * _mySettings.VoicemailRootPath. Exceptions inside the try blocks are logged by message only and
 * turned into a bare 500.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using TCX.Configuration;
using RelayServices.Data;
using Microsoft.AspNetCore.Authorization;
using RelayServices.Utilities;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Options;
using RelayServices.Data.TcxClones;
using RelayServices.Clone;


namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// Deletes a Voicemail File.
        /// Send a JSON string formated as :
        /// {
        /// "extension": "9191",
        /// "voicemailFileName": "Voicemail_1_2018_11_07-09_57_30.wav"
        /// }
        /// Returns true for items deleted.
        /// Returns false for if file was not found
        [ApiExplorerSettings(GroupName = "Voicemails")]
        [HttpGet("DeleteVoiceMailFile/{json}", Name = "DeleteVoiceMailFile")]
        public ActionResult<bool> DeleteVoiceMailFile(string json)
        {
            // Stays false unless a file is actually deleted, so a rejected extension and a missing
            // file both return 200 with false.
            bool result = false;
            try
            {
                // The license check sits inside the try, so a bad key gives 401 with BADKEYERROR
                // before any JSON is parsed.
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // Malformed JSON makes Parse throw, which ends in a 500; a missing property casts
                // to a null string.
                dynamic o = JObject.Parse(json);
                string ExtensionNumber = (string)o.extension;

                Debug.WriteLine(String.Format("Extension={0}", ExtensionNumber));
                _log.LogDebug("Extension={extension}", ExtensionNumber);

                string voiceMailFileName = (string)o.voicemailFileName;
                // Only the file name is Base64-decoded as UTF-8; the extension number is used
                // exactly as sent.
                voiceMailFileName = _apiMethods.DecodeBase64UTF8(voiceMailFileName);

                Debug.WriteLine(String.Format("voiceMailFileName={0}", voiceMailFileName));
                _log.LogDebug("voiceMailFileName={voicemailFileName}", voiceMailFileName);

                // The check ignores case, so "a.WAV" and "a.Xml" pass, while any other name is
                // only logged.
                if (voiceMailFileName.ToLower().EndsWith(".wav") || voiceMailFileName.ToLower().EndsWith(".xml"))
                {
                    // If the parameter is missing, ?.Value yields null, Path.Combine throws, and
                    // the caller gets a 500.
                    string voicemailPath = _apiMethods.GetParameterByName("VOICEMAILBOX_PATH")?.Value;
                    string extensionsPath = System.IO.Path.Combine(voicemailPath, "Extensions");
                    string extensionPath = System.IO.Path.Combine(extensionsPath, ExtensionNumber);
                    string VoicemailFilePath = System.IO.Path.Combine(extensionPath, voiceMailFileName);
                    // The extension number must stay inside the Extensions folder and the file
                    // name inside that extension's folder. A value such as ".." fails the check
                    // and gets 400 without any file being deleted.
                    if (!IsInsideFolder(extensionsPath, extensionPath) || !IsInsideFolder(extensionPath, VoicemailFilePath))
                    {
                        _log.LogError("Specified file {voicemailFileName} is not inside the extension voicemail folder", voiceMailFileName);
                        return BadRequest();
                    }
                    // A file that is not there is not an error; the method simply returns false.
                    if (System.IO.File.Exists(VoicemailFilePath))
                    {
                        System.IO.File.Delete(VoicemailFilePath);
                        result = true;
                    }
                }
                else
                {
                    _log.LogError("Specified file {voicemailFileName} is not a .wav/.xml file", voiceMailFileName);
                }

            }
            catch (Exception exc)
            {
                _log.LogError(exc.Message);
                return StatusCode(500);
            }

            return Ok(result);

        }

        /// Moves the voicemail to a different users folder.  
        /// Send a JSON string formated as :
        /// {
        /// "sourceExt": "9191",
        /// "destExt": "9192"
        /// }
        /// Returns true for all items moved to the new location
        [ApiExplorerSettings(GroupName = "Voicemails")]
        [HttpGet("MoveAllVoicemails/{json}", Name = "MoveAllVoicemails")]

        public ActionResult<bool> MoveAllVoicemails(string json)
        {
            // Returns true only when the source folder is empty after the moves.
            bool result = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic o = JObject.Parse(json);
                string sourceExtNumber = (string)o.sourceExt;
                Debug.WriteLine(String.Format("sourceExt={0}", sourceExtNumber));
                _log.LogDebug("sourceExt={sourceExt}", sourceExtNumber);
                string destExtNumber = (string)o.destExt;
                Debug.WriteLine(String.Format("destExt={0}", destExtNumber));
                _log.LogDebug("destExt={destExt}", destExtNumber);
                // Extension folders sit directly under this root, with no "Extensions" level as in
                // DeleteVoiceMailFile.
                string voicemailPath = _apiMethods.GetVoicemailRootPath();
                string sourceExtPath = System.IO.Path.Combine(voicemailPath, sourceExtNumber);
                string destExtPath = System.IO.Path.Combine(voicemailPath, destExtNumber);
                // Both extension numbers are checked against the same root, so neither can point
                // outside it.
                if (!IsInsideFolder(voicemailPath, sourceExtPath) || !IsInsideFolder(voicemailPath, destExtPath))
                {
                    _log.LogError("Specified extension folder is not inside the voicemail folder");
                    return BadRequest();
                }
                // With no source folder the method returns 200 with false and does not create the
                // destination.
                if (!Directory.Exists(sourceExtPath))
                {
                    // no source, get out of here
                    return Ok(result);
                }
                // The destination is created on demand; on Linux its ownership is then set so the
                // phone system can use it.
                if (!Directory.Exists(destExtPath))
                {
                    // Extension does not exist for some reason, create folder

                    Directory.CreateDirectory(destExtPath);
                    if (this._mySettings.Platform == OSPlatform.Linux)
                        _apiMethods.SetLinuxFolderPermissions(destExtPath, "phonesystem");  //chown -R phonesystem.phonesystem destExtPath

                }

                // Only files directly in the source folder are listed; subfolders and their
                // contents stay where they are.
                string[] files = Directory.GetFiles(sourceExtPath);

                if (files.Count() > 0)
                {
                    foreach (string s in files)
                    {
                        // Use static Path methods to extract only the file name from the path.
                        string fileName = Path.GetFileName(s);
                        string destFile = Path.Combine(destExtPath, fileName);
                        // Overwrite is true, so a file of the same name already in the destination
                        // is replaced.
                        System.IO.File.Move(s, destFile, true);
                        // The permission call runs on the whole destination folder once for each
                        // moved file, not once at the end.
                        if (this._mySettings.Platform == OSPlatform.Linux)
                            _apiMethods.SetLinuxFolderPermissions(destExtPath, "phonesystem"); //chown -R phonesystem.phonesystem destExtPath
                    }
                }
                // This only clears the local array and has no effect on the disk.
                Array.Clear(files, 0, files.Length);
                // The source is listed again, so any file left behind makes the result false. A
                // source folder that was already empty gives true.
                string[] checkFiles = Directory.GetFiles(sourceExtPath);
                if (checkFiles.Count() < 1) result = true;
            }
            catch (Exception exc)
            {
                _log.LogError(exc.Message);
                return StatusCode(500);
            }

            return Ok(result);

        }

        /// Gets the voicemail extension voicemail XML file (which if exists, contains information about a voicemail).
        /// Send a JSON string formated as :
        /// {
        /// "extension": "9191",
        /// "voicemailFileName": "Voicemail_1_2021_02_10-08_12_04"
        /// }
        /// Returns an object containing the voice mail XML file details
        [ApiExplorerSettings(GroupName = "Voicemails")]
        [HttpGet("GetVoicemailXml/{json}", Name = "GetVoicemailXml")]
        public ActionResult<VoicemailXml> GetVoicemailXml(string json)
        {
            // Whatever CloneVoicemailXml returns is sent back as 200, including null.
            VoicemailXml result = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic o = JObject.Parse(json);
                string ExtensionNumber = (string)o.extension;

                Debug.WriteLine(String.Format("Extension={0}", ExtensionNumber));

                string voicemailFileName = (string)o.voicemailFileName;
                // Unlike DeleteVoiceMailFile, the decoded name is not limited to .wav or .xml;
                // only the folder checks below apply.
                voicemailFileName = _apiMethods.DecodeBase64UTF8(voicemailFileName);

                Debug.WriteLine(String.Format("voicemailFileName={0}", voicemailFileName));
                _log.LogDebug("voicemailFileName={voicemailFileName}", voicemailFileName);
                // Here the root comes from settings, and the extension folder sits directly
                // beneath it.
                string extensionPath = System.IO.Path.Combine(_mySettings.VoicemailRootPath, ExtensionNumber);
                string voicemailXmlPath = System.IO.Path.Combine(extensionPath, voicemailFileName);
                // The same two containment checks as in delete: the extension must stay under the
                // root and the file under the extension.
                if (!IsInsideFolder(_mySettings.VoicemailRootPath, extensionPath) || !IsInsideFolder(extensionPath, voicemailXmlPath))
                {
                    _log.LogError("Specified file {voicemailFileName} is not inside the extension voicemail folder", voicemailFileName);
                    return BadRequest();
                }
                // The path is handed to the cloner, which produces the VoicemailXml object for
                // that file.
                result = _tcxObjectCloner.CloneVoicemailXml(voicemailXmlPath);
            }
            catch (Exception exc)
            {
                _log.LogError(exc.Message);
                return StatusCode(500);
            }

            return Ok(result);

        }
        /// Gets the specified Extension / DN by its phone number
        /// Phone number such as "9191"
        /// Returns an object containing the Extension information
        /// Sample request:
        ///
        ///     GET /api/Extensions/9191
        ///
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("Extensions/{extNumber}", Name = "GetExtension")]
        public ActionResult<RelayServices.Data.TcxClones.Extension> GetExtensionByNumber(string extNumber)
        {
            // Here the license check comes before the try block.
            if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
            TCX.Configuration.Extension ext = null;
            try
            {
                // All extensions are fetched and filtered in memory by exact string match; no
                // match leaves ext null.
                ext = _tcxUtilities.ps.GetExtensions().Where(e => e.Number == extNumber).FirstOrDefault();
            }
            catch (Exception exc)
            {
                _log.LogError(exc.Message);
                return StatusCode(500);
            }

            // Cloning runs outside the try, so an exception here is not turned into a 500 by this
            // method. The value 3 is passed to the cloner unchanged.
            return Ok(_tcxObjectCloner.CloneExtension(ext, 3));

        }

        /// <summary>
        /// Answers OPTIONS requests on the Extensions route by listing the allowed methods in the
        /// Allow header.
        /// </summary>
        [HttpOptions("Extensions")]
        public IActionResult GetExtensionsOptions()
        {
            Response.Headers.Add("Allow", "GET,OPTIONS,POST");

            return this.Ok();
        }

    }
}
