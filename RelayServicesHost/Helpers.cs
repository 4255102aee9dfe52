/*
 * Provides two logged helpers: one detects whether the process runs on Windows, Linux or macOS,
 * and the other rewrites one string value inside a section of a JSON settings file next to the
 * entry assembly. Both methods catch every exception and log only its message. Callers therefore
 * get a default platform or an unchanged file instead of an error.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

#nullable disable
namespace RelayServicesHost;

public class Helpers : IHelpers
{
    private readonly ILogger log;

    public Helpers(ILogger<Helpers> logger) => this.log = logger;

    public OSPlatform GetPlatform()
    {
        // Stays the default OSPlatform value when none of the three checks matches, so callers
        // should compare the result against the named platforms.
        OSPlatform platform = new OSPlatform();
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                platform = OSPlatform.Windows;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                platform = OSPlatform.Linux;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                platform = OSPlatform.OSX;
        }
        catch (Exception ex)
        {
            this.log.LogError(ex.Message);
        }
        return platform;
    }

    public void UpdateAppSettings(
        string section,
        string settingName,
        string settingValue,
        string fileName = "appsettings.json")
    {
        try
        {
            string directoryName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string filePath = Path.Combine(directoryName, fileName);
            // A missing file is skipped silently, without a log entry.
            if (!System.IO.File.Exists(filePath))
                return;
            dynamic settings = JsonConvert.DeserializeObject(System.IO.File.ReadAllText(filePath));
            // A missing section throws here and is caught, leaving the file unchanged. A missing
            // setting inside an existing section reads as null and is then added by the assignment
            // below.
            string previousValue = (string) settings[section][settingName];
            settings[section][settingName] = settingValue;
            string newValue = (string) settings[section][settingName];
            this.log.LogDebug("Changed setting " + section + ":" + settingName + " from: " + previousValue + ", To: " + newValue);
            // Rewrites the whole file as indented JSON, so its original formatting is not kept.
            System.IO.File.WriteAllText(filePath, (string) JsonConvert.SerializeObject(settings, Formatting.Indented));
        }
        catch (Exception ex)
        {
            this.log.LogError(ex.Message);
        }
    }
}
