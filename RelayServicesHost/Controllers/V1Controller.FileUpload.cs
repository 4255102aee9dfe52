/*
 * Exposes file-system endpoints on the V1 controller for creating a directory, testing whether a
 * file exists, and accepting a multipart file upload. Each endpoint first rejects the caller when
 * the shared licensing check reports a bad key. The first two read a JSON object from the route,
 * whose path value is Base64-encoded UTF-8 text decoded by the shared API helper, while uploads
 * read form fields. On Linux, newly created folders and written files get permissions set through
 * the same helper.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RelayServices.Utilities;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using LanvoLix.Common.Utils;

namespace RelayServicesHost.Controllers
{
  public partial class V1Controller : ControllerBase
  {
    [ApiExplorerSettings (GroupName = "File / Folder")]
    [HttpPost ("Directory/{json}", Name = "Directory")]
    public ActionResult<bool> DirectoryCreate(string json)
    {
      var status = false;

      try
      {
        if (_licensing.BadLicenseKey)
          return Unauthorized(BADKEYERROR);
        
        // The route segment must be a JSON object such as { "directoryPath": "<Base64 text>" },
        // and malformed JSON throws and ends in the 500 response below.
        dynamic jsonAsDynamic = JObject.Parse(json);
        // A missing key returns a plain text hint with a success status rather than an error code.
        if (jsonAsDynamic.directoryPath == null)
          return Content("Please check the parameters you passed." + json + " actual paramters are  { 'directoryPath': 'EncodeBase64UTF8 directory path'}  ");

        var destinationPath = (string)jsonAsDynamic.directoryPath;
        destinationPath = _apiMethods.DecodeBase64UTF8(destinationPath);

        status = Directory.Exists(destinationPath);
        // An existing directory returns true at once, so its permissions are left untouched.
        if (status)
        {
          return Ok(true);
        }

        Directory.CreateDirectory(destinationPath);
        // Re-checking after creation makes the result reflect what is actually on disk.
        status = Directory.Exists(destinationPath);

        if (_mySettings.Platform == System.Runtime.InteropServices.OSPlatform.Linux)
          _apiMethods.SetLinuxFolderPermissions(destinationPath, "phonesystem");
      }
      catch (Exception ex)
      {
        // Only the exception message is logged, and the caller gets a bare 500 with no body.
        _log.LogError(ex.Message);
        return StatusCode(StatusCodes.Status500InternalServerError);
      }

      return Ok(status);
    }
   

    /// <summary>
    /// Tells the caller if a file exists on disk or not using EncodeBase64UTF8 encoding to escape special chars
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    [ApiExplorerSettings (GroupName = "File / Folder")]
    [HttpGet ("FileExists/{json}", Name = "FileExists")]
    public ActionResult<bool> FileExists(string json)
    {
      var exists = false;
      try
      {
        if (_licensing.BadLicenseKey)
          return Unauthorized(BADKEYERROR);
        // Uses the same route-JSON convention as DirectoryCreate, with the key filePath.
        dynamic jsonAsDynamic = JObject.Parse(json);
        if (jsonAsDynamic.filePath == null)
          return Content("Please check the parameters you passed." + json + " actual paramters are  { 'filePath': 'EncodeBase64UTF8 file path'}  ");

        var filePath = (string)jsonAsDynamic.filePath;
        filePath = _apiMethods.DecodeBase64UTF8(filePath);

        _log.LogDebug("filePath={0}", filePath);
        // File.Exists returns false for a directory, so a folder path yields false.
        exists = System.IO.File.Exists(filePath);
        _log.LogDebug("File Exists Result: {0}", exists);
      }
      catch (Exception ex)
      {
        _log.LogError(ex.Message);
        return StatusCode(StatusCodes.Status500InternalServerError);
      }

      return Ok(exists);
    }

    [HttpPost("UploadFile", Name = "UploadFile")]
    [RequestSizeLimit(40000000)] // Limit to 40MB
    public async Task<ActionResult<bool>> UploadFile()
    {
      bool status = false;

      try
      {
        if (_licensing.BadLicenseKey)
          return Unauthorized(BADKEYERROR);

        // Only the first uploaded file is used, and destinationPath is read as a plain full file
        // path, not Base64-encoded.
        IFormFile uploadFile = Request.Form.Files[0];

        var destinationPath = (string)Request.Form["destinationPath"];
        var createPath = SharedUtils.ParseBoolean((string)Request.Form["createPath"]);
        var overwriteFile = SharedUtils.ParseBoolean((string)Request.Form["overwriteFile"]);

        _log.LogDebug("Upload file: {0}", destinationPath);

        if (uploadFile == null)
          return Ok("false");

        // Empty files are rejected, and the upper bound matches the 40,000,000-byte request limit
        // on the attribute.
        if (uploadFile.Length == 0 || uploadFile.Length > 40000000)
          return BadRequest("Invalid file");

        // For example, /data/in/a.wav gives /data/in, and only this parent folder is created, and
        // only when createPath is true.
        var basePath = Path.GetDirectoryName(destinationPath);
        _log.LogDebug("basePath: {0}", basePath);
        var pathExists = Directory.Exists(basePath);
        _log.LogDebug("Path Exists: {0}", pathExists);
        if (!pathExists && createPath)
        {
          Directory.CreateDirectory(basePath);

          if (_mySettings.Platform == System.Runtime.InteropServices.OSPlatform.Linux)
            _apiMethods.SetLinuxFolderPermissions(basePath, "phonesystem");
        }

        var fileExists = System.IO.File.Exists(destinationPath);
        // This reduces to writing when the file is absent or overwriteFile is true, and
        // FileMode.Create truncates an existing file. When the file exists and overwriting is off,
        // nothing is written, yet status still becomes true.
        if (!fileExists || (fileExists && overwriteFile))
        {
          using (var stream = new FileStream(destinationPath, FileMode.Create))
          {
            await uploadFile.CopyToAsync(stream);
          }

          if (_mySettings.Platform == System.Runtime.InteropServices.OSPlatform.Linux)
            _apiMethods.SetLinuxFolderPermissions(destinationPath, "phonesystem");
        }

        status = true;
      }
      catch (Exception ex)
      {
        // Unlike the other endpoints, failures here, such as a missing parent folder with
        // createPath false, are logged and reported as a 200 response carrying false.
        _log.LogError(ex.Message);
      }

      return Ok(status);
    }
  }
}
