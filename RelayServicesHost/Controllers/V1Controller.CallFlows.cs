/*
 * Exposes HTTP GET endpoints that list, copy and delete call-flow and VAD prompt audio files,
 * delete temporary files, read route points and publish call flows. Each action first returns
 * Unauthorized when the license flag is bad, then does its work inside a try block. Most failures
 * are logged and still come back as status 200 carrying false, null or a partial list, not as an
 * error status. Several actions take a JSON object in the route segment, parse it with JObject,
 * and check the name with a .wav suffix test and IsInsideFolder before touching disk. Publishing
 * goes through _apiMethods.CFDPublish, either directly or after the installer action unpacks
 * nested upload zips into the prompts and upload folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using TCX.Configuration;
using RelayServices.Utilities;
using System.Runtime.InteropServices;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {

        /// <summary>
        /// Lists the .wav files directly inside one call-flow folder under the CFD audio root,
        /// returned as names relative to that folder.
        /// </summary>
        [HttpGet("ListAudioFilesInCFDFolder2/{cfdFolderName}", Name = "ListAudioFilesInCFDFolder2")]
        public ActionResult<List<string>> ListAudioFilesInCFDFolder2(String cfdFolderName)
        {
            // Filled as files are found and returned even when an exception stops the work, so a
            // failure yields an empty or partial list with status 200.
            List<String> audioFileList = new List<String>();
            
                try
                {
                    if (_licensing.BadLicenseKey == true) return Unauthorized(BADKEYERROR);

                    _log.LogDebug("cfdFolderName={cfdFolderName}", cfdFolderName);

                    String rootPath = _apiMethods.GetCFDAudioRootPath();

                    String searchPath = System.IO.Path.Combine(rootPath, cfdFolderName);

                    // Despite its name, this holds the length of the full search folder, so the
                    // Substring below strips that folder and its separator. Example: searchPath
                    // C:\A\Flow1 is 10 characters, and file C:\A\Flow1\hi.wav gives Substring(11),
                    // which is hi.wav.
                    int rootPathLen = searchPath.Length;

                    // TopDirectoryOnly means subfolders are not searched; a missing folder throws
                    // and ends in the catch with an empty list.
                    String[] wavList = Directory.GetFiles(searchPath, "*.wav", SearchOption.TopDirectoryOnly);

                    // Any backslash left in a name is turned into a forward slash, so clients see
                    // one separator style.
                    foreach (String filespec in wavList)
                        audioFileList.Add(filespec.Substring(rootPathLen+1).Replace("\\", "/"));

                } catch (Exception e)
                {
                    _log.LogError("cfdFolderName={cfdFolderName}{newLine}{message}", cfdFolderName, Environment.NewLine, e.Message);
                }

                return Ok(audioFileList);
        }

        /// <summary>
        /// Copies an existing prompt from the configured IVR prompt folder into the active folder
        /// for a VAD prefix; the route segment is a JSON object with promptFileName and
        /// vadFolderPrefix.
        /// </summary>
        [HttpGet("CopyExistingPromptFileForVADDestination/{json}", Name = "CopyExistingPromptFileForVADDestination")]
        public ActionResult<bool> CopyExistingPromptFileForVADDestination(String json)
        {

            Boolean isSuccessful = false;

            try
            {
                if (_licensing.BadLicenseKey == true) return Unauthorized(BADKEYERROR);


                // Read as dynamic, so a property missing from the JSON gives a null name, and the
                // ToLower call below then throws into the catch, which returns Ok(false).
                dynamic jsonResponse = JObject.Parse(json);

                // Verify if this is a .wav file
                String promptFileName = jsonResponse.promptFileName;

                _log.LogDebug("promptFileName={0}", promptFileName);

                // Yeah, this is ugly. It does work, but it shouldn't need to be this convoluted.
                String vadFolderName = jsonResponse.vadFolderPrefix;

                _log.LogDebug("vadFolderPrefix={0}", vadFolderName);


                // The suffix test ignores case, so A.WAV passes.
                if (!promptFileName.ToLower().EndsWith(".wav"))
                {
                    return BadRequest($"CopyExistingPromptFileForVADDestination: Specified file '{promptFileName}' is not a .wav file");
                }

                // We previously assumed the IVRPROMPTPATH *should* be right. (It is only problem if the customer modified the config.xml)
                // Let's do this all the right way.
                string ivrPromptPath = _tcxUtilities.ps.GetParameterByName("IVRPROMPTPATH").Value;
                string fullSourcePath = Path.Combine(ivrPromptPath, promptFileName);
                // Derives the HTTP interface ivr folder from the prompt path: the path is
                // upper-cased, its \IVR\PROMPTS part is removed and Http\Interface\ivr is
                // appended. Example: C:\Data\Ivr\Prompts becomes C:\DATA\Http\Interface\ivr. If
                // the configured path lacks that segment, the whole upper-cased path is used as
                // the base.
                string rootPath = Path.Combine(ivrPromptPath.ToUpper().Replace(@"\IVR\PROMPTS", ""), @"Http\Interface\ivr");
                // The active subfolder for the prefix is chosen by _apiMethods and is joined under
                // rootPath.
                string destinationFolder = _apiMethods.GetActiveFolderForVad(rootPath, vadFolderName);

                string fullDestPath = System.IO.Path.Combine(rootPath, destinationFolder, promptFileName);

                // Both ends are checked: the source must resolve inside the prompt folder and the
                // target inside the chosen VAD folder. Otherwise the request gets status 400
                // before anything is copied.
                if (!IsInsideFolder(ivrPromptPath, fullSourcePath) || !IsInsideFolder(Path.Combine(rootPath, destinationFolder), fullDestPath))
                {
                    return BadRequest($"CopyExistingPromptFileForVADDestination: Specified file '{promptFileName}' is outside the prompts folders");
                }

                // File.Copy is called without overwrite, so an existing target throws and the
                // action returns Ok(false).
                System.IO.File.Copy(fullSourcePath, fullDestPath);

                isSuccessful = true;

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
            }

            // Only a bad license, a non-.wav name or an out-of-folder path get an error status;
            // every other failure, such as a missing source, ends as 200 with false.
            return Ok(isSuccessful);

        }

        /// <summary>
        /// Deletes a temporary .wav from a call flow's subfolder under the prompts path; the JSON
        /// carries promptFileName and cfdFolderPrefix.
        /// </summary>
        [HttpGet("DeleteTempAudioFileInCFDFolder/{json}", Name = "DeleteTempAudioFileInCFDFolder")]
        public ActionResult<bool> DeleteTempAudioFileInCFDFolder(String json)
        {

            bool isSuccessful = false;

            try
            {
                if (_licensing.BadLicenseKey == true) return Unauthorized(BADKEYERROR);


                dynamic jsonResponse = JObject.Parse(json);

                // Verify if this is a .wav file
                String promptFileName = jsonResponse.promptFileName;

                _log.LogDebug("promptFileName={promptFileName}", promptFileName);

                // Yeah, this is ugly. It does work, but it shouldn't need to be this convoluted.
                String callflowName = jsonResponse.cfdFolderPrefix;

                _log.LogDebug("cfdFolderPrefix={cfdFolderPrefix}", callflowName);

                // Unlike the copy action, a non-.wav name gives Ok(false) here, not status 400.
                if (!promptFileName.ToLower().EndsWith(".wav"))
                {
                    _log.LogError("DeleteTempAudioFileInCFDFolder: Specified file {promptFileName} is not a .wav file", promptFileName);
                    // To prevent TMP files from hanging out in the default directory under odd circumstances
                    // like the auto-generated CFD name is not assigned to an object and then its upload fails.
                    return Ok(false);
                }

                string hostPath = _apiMethods.GetPromptsPath();
                String destinationFolder;
                // The path is built by concatenation, so hostPath must already end with a
                // separator; only the separators added here depend on the platform. Example on
                // Linux: /p/ + Callflows/ + flow + / + a.wav gives /p/Callflows/flow/a.wav.
                if (_mySettings.Platform == OSPlatform.Linux)
                    destinationFolder = hostPath + "Callflows/" + callflowName + "/" + promptFileName;
                else
                    destinationFolder = hostPath + "Callflows\\" + callflowName + "\\" + promptFileName;

                // The check is against the Callflows folder as a whole, not the named call flow's
                // own subfolder.
                if (!IsInsideFolder(hostPath + "Callflows", destinationFolder))
                {
                    _log.LogError("DeleteTempAudioFileInCFDFolder: Specified file {promptFileName} is outside the callflows folder", promptFileName);
                    return Ok(false);
                }

                // A file that is already gone still counts as success.
                if (System.IO.File.Exists(destinationFolder))
                    System.IO.File.Delete(destinationFolder);

                isSuccessful = true;

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
            }

            return Ok(isSuccessful);

        }

        /// <summary>
        /// Deletes the file at a path sent base64-encoded in the FileNameWithPath property.
        /// </summary>
        [HttpGet("DeleteTempFile/{json}", Name = "DeleteTempFile")]
        public ActionResult<bool> DeleteTempFile(String json)
        {

            bool isSuccessful = false;

            try
            {
                if (_licensing.BadLicenseKey == true) return Unauthorized(BADKEYERROR);


                dynamic jsonResponse = JObject.Parse(json);
                // Incoming request will be base64 utf8 encoded.
                String filePath = jsonResponse.FileNameWithPath;
                // The decoded string is used as the full path as it stands.
                filePath = _apiMethods.DecodeBase64UTF8(filePath);

                _log.LogDebug("filePath={fileNameWithPath}", filePath);

                // A missing file still reports true; only an exception, such as a failed decode or
                // delete, gives false.
                if (System.IO.File.Exists(filePath))
                    System.IO.File.Delete(filePath);

                isSuccessful = true;

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
            }

            return Ok(isSuccessful);

        }

        /// <summary>
        /// Declared as IActionResult, not ActionResult&lt;bool&gt;, but the body is still a bool,
        /// built the same way as in the other delete actions.
        /// </summary>
        [HttpGet("DeleteTempAudioFileInVADFolder/{json}", Name = "DeleteTempAudioFileInVADFolder")]
        public IActionResult DeleteTempAudioFileInVADFolder(String json)
        {

            bool isSuccessful = false;

            try
            {
                if (_licensing.BadLicenseKey == true) return Unauthorized(BADKEYERROR);


                dynamic jsonResponse = JObject.Parse(json);

                // Verify if this is a .wav file
                String promptFileName = jsonResponse.promptFileName;

                _log.LogDebug("promptFileName={promptFileName}", promptFileName);

                // Yeah, this is ugly. It does work, but it shouldn't need to be this convoluted.
                String vadFolderName = jsonResponse.vadFolderPrefix;

                _log.LogDebug("vadFolderPrefix={vadFolderPrefix}", vadFolderName);

                // A non-.wav name is only logged and leaves isSuccessful false, so the result is
                // Ok(false).
                if (!promptFileName.ToLower().EndsWith(".wav"))
                {
                    _log.LogError("DeleteTempAudioFileInVADFolder: Specified file {promptFileName} is not a .wav file", promptFileName);
                    isSuccessful = false;
                }
                else
                {
                    // We previously assumed the IVRPROMPTPATH *should* be right. (It is only problem if the customer modified the config.xml)
                    // Let's do this all the right way.
                    string ivrPromptPath = _tcxUtilities.ps.GetParameterByName("IVRPROMPTPATH").Value;
                    string fullSourcePath = Path.Combine(ivrPromptPath, promptFileName);
                    // Same derivation of the ivr root as in
                    // CopyExistingPromptFileForVADDestination, so the same upper-casing and
                    // \IVR\PROMPTS removal apply.
                    string rootPath = Path.Combine(ivrPromptPath.ToUpper().Replace(@"\IVR\PROMPTS", ""), @"Http\Interface\ivr");
                    string destinationFolder = _apiMethods.GetActiveFolderForVad(rootPath, vadFolderName);

                    string fullDestPath = System.IO.Path.Combine(rootPath, destinationFolder, promptFileName);

                    // Only the target inside the active VAD folder is checked; a name resolving
                    // elsewhere is logged and yields Ok(false).
                    if (!IsInsideFolder(Path.Combine(rootPath, destinationFolder), fullDestPath))
                        _log.LogError("DeleteTempAudioFileInVADFolder: Specified file {promptFileName} is outside the VAD folder", promptFileName);
                    else
                    {
                        // A target that is already missing still counts as success.
                        if (System.IO.File.Exists(fullDestPath))
                            System.IO.File.Delete(fullDestPath);

                        isSuccessful = true;
                    }
                }

            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
            }

            return Ok(isSuccessful);

        }


        /// <summary>
        /// Returns whatever _apiMethods.GetRoutePoints yields for the call flow; on an exception
        /// routePoints stays null, so the body is null with status 200.
        /// </summary>
        [ApiExplorerSettings(GroupName = "DN / Extension")]
        [HttpGet("GetRoutePoints/{callflowName}", Name = "GetRoutePoints")]
        public ActionResult RoutePoints(string callflowName)
        {
            dynamic routePoints = null;

            try
            {
                if (_licensing.BadLicenseKey == true) return Unauthorized(BADKEYERROR);
                
                routePoints = _apiMethods.GetRoutePoints(callflowName);
            }
            catch (Exception e)
            {
                _log.LogError("CFDPublish Error: {message}", e.Message);
            }

            return Ok(routePoints);
        }


        /// <summary>
        /// Publishes a call flow by passing its name to _apiMethods.CFDPublish; the bool it returns
        /// becomes the body, and an exception gives false.
        /// </summary>
        [HttpGet("CFDPublish/{callflowName}", Name = "CFDPublish")]
        public ActionResult<bool> CFDPublish(string callflowName)
        {
            Boolean isSuccessful = false;

            try
            {
                if (_licensing.BadLicenseKey == true) return Unauthorized(BADKEYERROR);
                
                _log.LogDebug("callflowName={callflowName}", callflowName);

                isSuccessful = _apiMethods.CFDPublish(callflowName);

                
            }
            catch (Exception e)
            {
                _log.LogError("CFDPublish Error: {message}", e.Message);
            }

            return Ok(isSuccessful);
            
        }


        /// <summary>
        /// Installs call flows from uploaded zip bundles and publishes them. On Windows the
        /// call-flow service is stopped first and started again after the try/catch, whether or not
        /// the work succeeded.
        /// </summary>
        [HttpGet("GUIInstallerCFDPublish/{callflowName}", Name = "GUIInstallerCFDPublish")]
        public ActionResult<bool> GUIInstallerCFDPublish(string callflowName)
        {
            Boolean isSuccessful = false;

            try
            {
                if (_licensing.BadLicenseKey == true) return Unauthorized(BADKEYERROR);

                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    CallFlowService("Stop");
                }

                //Use the proper depending on OS
                string windowsRelayPath = String.Empty;
                string promptsPath = String.Empty;
                // The upload folder and separator are fixed per platform; the upload path ends
                // with a separator so names can be appended to it directly.
                string pathSlash = String.Empty;
                if (_mySettings.Platform == OSPlatform.Windows)
                {
                    pathSlash = @"\";
                    windowsRelayPath = @"C:\Program Files\LanvoLix\3CX LanvoLix Relay\Upload\";
                }
                else
                {
                    pathSlash = @"/";
                    windowsRelayPath = "/opt/lanvolix/relay/Upload/";
                }

                promptsPath = System.IO.Path.Combine(_apiMethods.GetPromptsPath(), @"Callflows");

                //Find all the upload zips
                string[] uploadZipFileNameList = Directory.GetFiles(windowsRelayPath, "*.zip");

                // Selection is a substring test on the full zip path, so every zip whose path
                // contains callflowName is processed, in the order GetFiles returns them.
                foreach (string filespec in uploadZipFileNameList)
                    if (filespec.Contains(callflowName))
                    {
                        string uploadedZipFileNameWOExt = Path.GetFileNameWithoutExtension(filespec);
                        // Each outer zip is unpacked into a sibling folder named after it. An
                        // earlier extraction is removed first because ExtractToDirectory throws
                        // when a target file already exists.
                        string zipOutPath = windowsRelayPath + uploadedZipFileNameWOExt;
                        if (System.IO.Directory.Exists(zipOutPath))
                        {
                            System.IO.Directory.Delete(zipOutPath, true);
                        }

                        ZipFile.ExtractToDirectory(filespec, zipOutPath);

                        //Now cycle through the zip folders
                        string[] uploadExtractedZipFileNameList = Directory.GetFiles(windowsRelayPath + uploadedZipFileNameWOExt + pathSlash, "*.zip");
                        foreach (string extracedZipFilespec in uploadExtractedZipFileNameList)
                        {
                            //Get the Callflow Name, which is the folder name
                            string callFlowFolderName = Path.GetFileNameWithoutExtension(extracedZipFilespec);
                            string zipExctractedFilespec = zipOutPath + pathSlash + callFlowFolderName;
                            // Inner zips land under the freshly recreated outer folder, so their
                            // targets start empty.
                            ZipFile.ExtractToDirectory(extracedZipFilespec, zipExctractedFilespec);
                            
                            //See what folders we have in the zip, directories only
                            string[] directoryList = Directory.GetDirectories(zipExctractedFilespec);

                            //Create our Prompts folder for this Callflow if it doesn't already exist
                            if (!System.IO.Directory.Exists(promptsPath + pathSlash + callFlowFolderName.ToLower()))
                            {
                                System.IO.Directory.CreateDirectory(promptsPath + pathSlash + callFlowFolderName.ToLower());
                                if (System.IO.Directory.Exists(promptsPath + pathSlash + callFlowFolderName.ToLower()))
                                {
                                    if (_mySettings.Platform == OSPlatform.Linux)
                                        _apiMethods.SetLinuxFolderPermissions(promptsPath + pathSlash + callFlowFolderName.ToLower(), "phonesystem");
                                }
                            }

                            //Copy the all the wav files to the prompts folder if the Audio folder exists
                            if (directoryList.Length > 0)
                            {
                                //Copy the wav files to the Prompts folder
                                var itemsDirectory = new DirectoryInfo(zipExctractedFilespec + pathSlash + @"Audio" + @pathSlash);
                                // Audio and Sources are handled only when the extracted call flow
                                // has at least one subfolder. A missing Audio folder gives an
                                // empty array, so no prompts move, but Sources is still read.
                                var files = itemsDirectory.Exists ? itemsDirectory.GetFiles("*.wav") : new FileInfo[0];

                                // Repeats the folder creation from above; by this point the folder
                                // normally exists already.
                                if (!System.IO.Directory.Exists(promptsPath + pathSlash + callFlowFolderName.ToLower()))
                                {
                                    System.IO.Directory.CreateDirectory(promptsPath + pathSlash + callFlowFolderName.ToLower());
                                    if (System.IO.Directory.Exists(promptsPath + pathSlash + callFlowFolderName.ToLower()))
                                    {
                                        if (_mySettings.Platform == OSPlatform.Linux)
                                            _apiMethods.SetLinuxFolderPermissions(promptsPath + pathSlash + callFlowFolderName.ToLower(), "phonesystem");
                                    }
                                }

                                for (int idx = 0; idx < files.Length; idx++)
                                {
                                    // File.Move throws when the target exists, so a prompt of the
                                    // same name is deleted first; uploaded prompts therefore
                                    // replace old ones.
                                    if (System.IO.File.Exists(promptsPath + pathSlash + callFlowFolderName.ToLower() + pathSlash + Path.GetFileName(files[idx].ToString())))
                                        System.IO.File.Delete(promptsPath + pathSlash + callFlowFolderName.ToLower() + pathSlash + Path.GetFileName(files[idx].ToString()));

                                    System.IO.File.Move(itemsDirectory.FullName + Path.GetFileName(files[idx].ToString()), promptsPath + pathSlash + callFlowFolderName.ToLower() + pathSlash + Path.GetFileName(files[idx].ToString()));

                                    if (System.IO.File.Exists(promptsPath + pathSlash + callFlowFolderName.ToLower() + pathSlash + Path.GetFileName(files[idx].ToString())))
                                    {
                                        if (_mySettings.Platform == OSPlatform.Linux)
                                            _apiMethods.SetLinuxFolderPermissions(promptsPath + pathSlash + callFlowFolderName.ToLower() + pathSlash + Path.GetFileName(files[idx].ToString()), "phonesystem");
                                    }
                                }

                                // Every file in Sources is moved into the upload folder as
                                // callflowName without its extension plus .cs. With several files,
                                // each one replaces the previous. A missing Sources folder throws
                                // into the catch.
                                var cFFiles = Directory.GetFiles(zipExctractedFilespec + @pathSlash + "Sources" + @pathSlash);
                                foreach (string innerFilespec in cFFiles)
                                {
                                    if (System.IO.File.Exists(windowsRelayPath + Path.GetFileNameWithoutExtension(callflowName) + ".cs"))
                                        System.IO.File.Delete(windowsRelayPath + Path.GetFileNameWithoutExtension(callflowName) + ".cs");

                                    System.IO.File.Move(zipExctractedFilespec + @pathSlash + "Sources" + @pathSlash + Path.GetFileNameWithoutExtension(innerFilespec) + ".cs", windowsRelayPath + Path.GetFileNameWithoutExtension(callflowName) + ".cs");
                                    if (System.IO.File.Exists(windowsRelayPath + Path.GetFileNameWithoutExtension(callflowName) + ".cs"))
                                    {
                                        if (_mySettings.Platform == OSPlatform.Linux)
                                            _apiMethods.SetLinuxFolderPermissions(windowsRelayPath + Path.GetFileNameWithoutExtension(callflowName) + ".cs", "phonesystem");
                                    }

                                    // Publishing runs once per source file, and isSuccessful keeps
                                    // only the last result. If no zip matched or no source file
                                    // was found, it stays false.
                                    isSuccessful = _apiMethods.CFDPublish(Path.GetFileNameWithoutExtension(callflowName));

                                }
                            }

                        }


                    }
            

                // Logged as a warning whatever the outcome, so the result shows up even at higher
                // log levels.
                _log.LogWarning("GUIInstaller CFDPublish: {success}", isSuccessful);

            }
            catch (Exception e)
            {
                _log.LogError("GUIInstaller CFDPublish: {message}", e.Message);
            }

            // Placed after the catch so the service on Windows is restarted even when an exception
            // interrupted the install.
            if (_mySettings.Platform == OSPlatform.Windows)
            {
                CallFlowService("Start");
            }

            return Ok(isSuccessful);
        }


        /// <summary>
        /// Collects the Number of each route point in the configuration. The body is that list of
        /// strings, and a failure part way through returns the numbers gathered so far.
        /// </summary>
        [HttpGet("GetAllCFDs/", Name = "GetAllCFDs")]
        public ActionResult<RoutePoint[]> GetAllCFDs()
        {
            List<String> CFDNumbers = new List<String>();

            try
            {
                if (_licensing.BadLicenseKey == true) return Unauthorized(BADKEYERROR);

                // GetAll reads the route points from the configuration held by _tcxUtilities.ps.
                RoutePoint[] cfdList = _tcxUtilities.ps.GetAll<RoutePoint>();

                foreach (RoutePoint cfd in cfdList)
                    CFDNumbers.Add(cfd.Number);

            }
            catch (Exception e)
            {
                _log.LogError("GetAllCFD: {message}", e.Message);
            }

            return Ok(CFDNumbers);
        }

    }
}
