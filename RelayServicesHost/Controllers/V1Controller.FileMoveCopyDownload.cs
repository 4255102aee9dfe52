/*
 * Moves, copies and streams files on the host file system through three GET endpoints. Paths
 * arrive Base64-encoded UTF-8 in route segments, either as fields of a JSON object (FileMove,
 * FileDownload) or as a JSON string array (FileCopy), and each is decoded with
 * _apiMethods.DecodeBase64UTF8 before use. FileMove and FileDownload check the license flag before
 * doing anything else; FileCopy does not. On Linux, folders created here get
 * SetLinuxFolderPermissions with "phonesystem". Exceptions are logged and turned into a 500 or a
 * false result rather than rethrown.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        /// <summary>
        /// Returns Ok(false) when the source is missing and Ok(true) only when the new path exists
        /// after the move; a failure to create the folder or to move gives 500.
        /// </summary>
        [ApiExplorerSettings(GroupName = "File / Folder")]
        [HttpGet("FileMove/{json}", Name = "FileMove")]
        public ActionResult<bool> FileMove(string json)
        {
            var toReturn = false;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                // Malformed JSON throws here and reaches the outer catch, giving 500.
                dynamic jObject = JObject.Parse(json);
                // {
                //  'oldFullPath': 'EncodeBase64UTF8 old file Full path',
                //   'newFullPath': 'EncodeBase64UTF8 new file Full path'
                // }

                if ((jObject.oldFullPath == null) || (jObject.newFullPath == null)) {return Content("Please check the parameters you passed." + json + " actual paramters are  { 'filePath': 'EncodeBase64UTF8 old file Full path', 'newFullPath': 'EncodeBase64UTF8 new file Full path'}  ");}

                string oldFullPath = jObject.oldFullPath;
                string newFullPath = jObject.newFullPath;
                oldFullPath = _apiMethods.DecodeBase64UTF8(oldFullPath);
                newFullPath = _apiMethods.DecodeBase64UTF8(newFullPath);

                if (!System.IO.File.Exists(oldFullPath))
                {
                    _log.LogDebug("FileMove: File does not exist {0}", oldFullPath);
                    return new OkObjectResult(toReturn);
                }

                // For a root path such as "/", GetDirectoryName returns null,
                // Directory.Exists(null) is false and CreateDirectory(null) throws, so the inner
                // catch returns 500.
                string destinationFolder = Path.GetDirectoryName(newFullPath);
                if (!Directory.Exists(destinationFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(destinationFolder);
                        // CreateDirectory also makes any missing parent folders, but permissions
                        // are set only on the deepest one.
                        if (_mySettings.Platform == OSPlatform.Linux) _apiMethods.SetLinuxFolderPermissions(destinationFolder, "phonesystem");
                    }
                    catch (Exception e)
                    {
                        _log.LogError("FileMove Error Level1: " + e.Message);
                        return StatusCode(500);
                    }
                }

                // The two-argument File.Move does not overwrite, so an existing newFullPath throws
                // and the outer catch returns 500.
                System.IO.File.Move(oldFullPath, newFullPath);
                if (System.IO.File.Exists(newFullPath))
                {
                    toReturn = true;
                    if (_mySettings.Platform == OSPlatform.Linux) _apiMethods.SetLinuxFolderPermissions(newFullPath, "phonesystem");
                }
            }
            catch (Exception e)
            {
                _log.LogError("FileMove: Error Level2" + e.Message);
                return StatusCode(500);
            }

            return Ok(toReturn);
        }

        /// <summary>
        /// Copies one source file to every path in the array, in parallel, and answers Ok(true)
        /// only if at least one copy succeeded and none used up its attempts; any exception gives
        /// Ok(false), not 500.
        /// </summary>
        [HttpGet("FileCopy/{sourceFilePath}/{destinationPathsList}", Name = "FileCopy")]
        public ActionResult<bool> FileCopy(string sourceFilePath, string destinationPathsList)
        {
            bool isCopied = false;
            // Set by any destination whose copy fails for good, so that a copy to another
            // destination finishing later cannot report the whole request as copied.
            bool anyFailed = false;
            try
            {
                sourceFilePath = _apiMethods.DecodeBase64UTF8(sourceFilePath);
                destinationPathsList = _apiMethods.DecodeBase64UTF8(destinationPathsList);
                // A body of "null" deserializes to null and is rejected by the check below; a
                // malformed array throws first.
                string[] destinationPaths = JsonConvert.DeserializeObject<string[]>(destinationPathsList);
                if (string.IsNullOrEmpty(sourceFilePath))
                    throw new ArgumentException("A source file must be specified.", nameof(sourceFilePath));

                if (destinationPaths == null || destinationPaths.Length == 0)
                    throw new ArgumentException("At least one destination file must be specified.", nameof(destinationPaths));

                Parallel.ForEach(destinationPaths, new ParallelOptions(), (destinationPath) =>
                {
                    // Only the source's folder is checked here; if it is missing, this destination
                    // is skipped without setting either flag.
                    bool sourceFileExists = Directory.Exists(Path.GetDirectoryName(sourceFilePath));
                    if (sourceFileExists)
                    {
                        // A missing source file throws here; Parallel.ForEach wraps it in an
                        // AggregateException that the outer catch logs. Holding the stream open
                        // with FileShare.Read keeps other writers off the source while the copies
                        // run.
                        using (var sourceStream = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The variable now holds whether the destination folder exists.
                            sourceFileExists = Directory.Exists(Path.GetDirectoryName(destinationPath));
                            if (!sourceFileExists)
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                                if (_mySettings.Platform == OSPlatform.Linux) _apiMethods.SetLinuxFolderPermissions(Path.GetDirectoryName(destinationPath), "phonesystem");
                            }

                            // Up to five tries with a 100 ms sleep after each failure, so a
                            // destination that keeps failing costs about 500 ms before anyFailed
                            // is set.
                            var copyAttemptsLeft = 5;
                            while (copyAttemptsLeft > 0)
                            {
                                try
                                {
                                    System.IO.File.Copy(sourceFilePath, destinationPath, true);
                                    // Permissions go to the destination folder, not to the copied
                                    // file itself.
                                    if (_mySettings.Platform == OSPlatform.Linux) _apiMethods.SetLinuxFolderPermissions(Path.GetDirectoryName(destinationPath), "phonesystem");
                                    copyAttemptsLeft = 0;
                                    isCopied = true;
                                }
                                catch (Exception ex)
                                {
                                    Thread.Sleep(100);
                                    copyAttemptsLeft--;
                                    _log.LogError($"FileCopy: attempt count: {copyAttemptsLeft},{ex.Message}");
                                    isCopied = false;
                                    if (copyAttemptsLeft == 0) anyFailed = true;
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
                isCopied = false;
            }

            // Example: destinations A and B; A copies on its first try and B fails all five. If A
            // finishes last, isCopied is true, but anyFailed is true, so the result is false.
            return Ok(isCopied && !anyFailed);
        }


        /// <summary>
        /// Streams the file named by sourcePath with the caller-supplied content type, returning a
        /// null result when the file does not exist.
        /// </summary>
        [HttpGet("FileDownload/{json}", Name = "FileDownload")]
        public ActionResult FileDownload(string json)
        {
            try
            {
                FileStreamResult toReturn = null;
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic jObject = JObject.Parse(json);

                string sourcePath = jObject.sourcePath;
                sourcePath = _apiMethods.DecodeBase64UTF8(sourcePath);
                _log.LogDebug("sourcePath={0}", sourcePath);
                // Despite its name, this is the folder holding the source; the provider below is
                // rooted there and looks up the bare file name.
                string destinationPath = Path.GetDirectoryName(sourcePath);
                string fileName = Path.GetFileName(sourcePath);

                string contentType = jObject.contentType;
                contentType = _apiMethods.DecodeBase64UTF8(contentType);
                // PhysicalFileProvider rejects a root that is not an absolute path, which lands in
                // the catch as 500.
                var provider = new PhysicalFileProvider(destinationPath);
                var file = provider.GetFileInfo(fileName);

                if (file.Exists)
                    toReturn = File(file.CreateReadStream(), contentType);

                return toReturn;
            }
            catch (Exception exception)
            {
                _log.LogError(exception.ToString());
                return StatusCode(500);
            }
        }
    }
}
