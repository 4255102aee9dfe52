/*
 * HTTP endpoints that switch the voicemail, recording and CDR watchers on or off, list billing
 * codes, and check for or create directories. The enable endpoints write the flag into
 * appsettings.json through _helpers.UpdateAppSettings and then start or stop the matching watcher,
 * so the running state follows the stored setting. Billing codes come from tenant properties whose
 * names start with "BILL_", and each value is parsed into a BillingCodeInfo. Endpoints that check
 * _licensing return Unauthorized before doing any work, and caught exceptions are logged and
 * answered with 500, NotFound or the value reached so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCX.Configuration;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Net.Http.Headers;
using RelayServices.Data.DTO;

namespace RelayServicesHost.Controllers
{
  public partial class V1Controller : ControllerBase
  {
    /// <summary>
    /// Writes "true" under whatever section and setting name the JSON gives, even for an unknown
    /// section, which still returns true. Only the four known section names also update
    /// _mySettings. For example, {"section":"CdrWatcher","settingName":"CdrWatcherEnable"} also
    /// starts _cdrWatcher, without first checking IsWatching.
    /// </summary>
    [HttpPost("EnableEventSetting/{json}", Name = "EnableEventSetting")]
    public ActionResult<bool> EnableEventSetting(string json)
    {
      try
      {
        if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
        dynamic data = JObject.Parse(json);
        // A missing property gets a 200 text reply that echoes the input, not an error status.
        if (data.section == null || data.settingName == null) return Content("Please check the parameters you passed." + json + " actual paramters are " + " { 'section': 'RecordingWatcher', 'settingName': 'RecordingWatcherEnable' } " + " ");
        string section = data.section;
        _log.LogDebug("section={section}",section);
        string settingName = data.settingName;
        _log.LogDebug("settingName={settingName}",settingName);
        bool enableEventSetting = true;
        // The file is written before any in-memory change, so a throw here leaves _mySettings
        // untouched and returns 500.
        _helpers.UpdateAppSettings(section, settingName, "true", "appsettings.json");
        if (section == "VoicemailWatcher") {
          _mySettings.VoicemailWatcherEnable = enableEventSetting;
          if (enableEventSetting)
            _voicemailWatcher.StartWatcher();
        }
        if (section == "RecordingWatcher") {
          _mySettings.RecordingWatcherEnable = enableEventSetting;
          if (enableEventSetting)
            _recordingWatcher.StartWatcher();
        }
        if (section == "CdrWatcher") {
          _mySettings.CdrWatcherEnable = enableEventSetting;
          if (enableEventSetting)
            _cdrWatcher.StartWatcher();
        }
        // This section only flips the flag; no watcher is started.
        if (section == "TcxEventsEnable") {
          _mySettings.TcxEventsEnable = enableEventSetting;
        }
      }
      catch (Exception err)
      {
        _log.LogError(err.Message);
        return StatusCode(500);
      }
      return true;
    }

    [HttpGet("BillingCodes/", Name = "BillingCodes")]
    public ActionResult<IEquatable<BillingCodeInfo>> GetBillingCodes()
    {
      IEnumerable<BillingCodeInfo> billingCodes = null;
      try
      {
        if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

        // GetTenantProperties runs now, but the filtering and parsing are deferred until the
        // result is enumerated.
        billingCodes = _apiMethods
          .GetTenantProperties()
          .Where(p => p.Name.StartsWith("BILL_"))
          .Select(p => BillingCodeInfo.Parse(p.Value));

        // Select never yields null, so when nothing matches this returns Ok with an empty list.
        if (billingCodes != null) return Ok(billingCodes);

        return NotFound();
      }
      catch (Exception err)
      {
        _log.LogError(err.Message);
      }

      return NotFound();
    }

    [HttpGet("BillingCodes/{prefix?}", Name = "BillingCodes2")]
    public ActionResult<IEquatable<BillingCodeInfo>> GetBillingCode(string prefix)
    {
      IEnumerable<BillingCodeInfo> billingCodes = null;
      try
      {
        _log.LogDebug("prefix={prefix}",prefix);

        // A blank or whitespace prefix lists every billing code.
        if (string.IsNullOrWhiteSpace(prefix))
        {
          billingCodes = _apiMethods
              .GetTenantProperties()
              .Where(p => p.Name.StartsWith("BILL_"))
              .Select(p => BillingCodeInfo.Parse(p.Value));
          // Count() enumerates the query inside the try, and serialization enumerates it again.
          if (billingCodes.Count() > 0) return Ok(billingCodes);
          return NotFound();
        }

        // Matches the prefix anywhere in the raw property value, so "12" also matches a value
        // containing "512".
        var lookups = _apiMethods
            .GetTenantProperties()
            .Where(p => p.Name.StartsWith("BILL_") && p.Value.Contains(prefix))
            .Select(p => BillingCodeInfo.Parse(p.Value));
        if (lookups.Count() > 0)
          return Ok(lookups);
      }
      catch (Exception err)
      {
        _log.LogError(err.Message);
      }

      return NotFound();
    }

    [HttpGet("VoicemailWatcher")]
    public ActionResult<WatcherSettings> GetVoicemailWatcher()
    {
      return Ok(_voicemailWatcher.GetWatcherSettings());
    }

    /// <summary>
    /// Stores bool.ToString(), "True" or "False", then acts only on a real change: start when off,
    /// stop when on. The reply is IsWatching() read after the change.
    /// </summary>
    [HttpGet("VoicemailWatcher/{enable}")]
    public ActionResult<bool> EnableVoicemailWatcher(bool enable)
    {
      _helpers.UpdateAppSettings("VoicemailWatcher", "VoicemailWatcherEnable", enable.ToString(), "appsettings.json");
      bool isWatching = _voicemailWatcher.IsWatching();
      if (enable && !isWatching) _voicemailWatcher.StartWatcher();
      else if (!enable & isWatching) _voicemailWatcher.StopWatcher();
      return Ok(_voicemailWatcher.IsWatching());
    }

    [HttpGet("RecordingWatcher")]
    public ActionResult<WatcherSettings> GetRecordingWatcher()
    {
      return Ok(_recordingWatcher.GetWatcherSettings());
    }

    /// <summary>
    /// Same pattern as the voicemail switch, applied to _recordingWatcher.
    /// </summary>
    [HttpGet("RecordingWatcher/{enable}")]
    public ActionResult<bool> EnableRecordingWatcher(bool enable)
    {
      _helpers.UpdateAppSettings("RecordingWatcher", "RecordingWatcherEnable", enable.ToString(), "appsettings.json");
      bool isWatching = _recordingWatcher.IsWatching();
      if (enable && !isWatching) _recordingWatcher.StartWatcher();
      else if (!enable & isWatching) _recordingWatcher.StopWatcher();
      return Ok(_recordingWatcher.IsWatching());
    }

    [HttpGet("CdrWatcher")]
    public ActionResult<WatcherSettings> GetCdrWatcher()
    {
      return Ok(_cdrWatcher.GetWatcherSettings());
    }

    /// <summary>
    /// Same pattern as the voicemail switch, applied to _cdrWatcher.
    /// </summary>
    [HttpGet("CdrWatcher/{enable}")]
    public ActionResult<bool> EnableCdrWatcher(bool enable)
    {
      _helpers.UpdateAppSettings("CdrWatcher", "CdrWatcherEnable", enable.ToString(), "appsettings.json");
      bool isWatching = _cdrWatcher.IsWatching();
      if (enable && !isWatching) _cdrWatcher.StartWatcher();
      else if (!enable & isWatching) _cdrWatcher.StopWatcher();
      return Ok(_cdrWatcher.IsWatching());
    }

    /// <summary>
    /// Expects a base64 directoryPath and a createIfNotExists flag. Any exception is logged and the
    /// method replies with the value directoryExists held at that point, so a failure after
    /// creation can still return true.
    /// </summary>
    [HttpGet("DirectoryExists/{json}", Name = "DirectoryExists")]
    public ActionResult<bool> DirectoryExists(string json)
    {
      bool directoryExists = false;
      try
      {

        if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

        dynamic data = JObject.Parse(json);
        string directoryPath = data.directoryPath;
        directoryPath = _apiMethods.DecodeBase64UTF8(directoryPath);

        directoryExists = Directory.Exists(directoryPath);
        bool createIfNotExists = data.createIfNotExists;
        if (!directoryExists & createIfNotExists)
        {
          Directory.CreateDirectory(directoryPath);
          // Checks again so the reply reflects the filesystem after the creation attempt.
          directoryExists = Directory.Exists(directoryPath);
          // On Linux, the new folder's permissions are set for "phonesystem".
          if (_mySettings.Platform == OSPlatform.Linux) 
            _apiMethods.SetLinuxFolderPermissions(directoryPath, "phonesystem");
        }

      }
      catch (Exception err)
      {
        _log.LogError(err.Message);
      }
      return Ok(directoryExists);
    }

  }
}
