/*
 * Holds the application's configuration as plain settable properties with no behaviour of its own.
 * These cover watcher switches, folders and buffer sizes for voicemail, recordings and call
 * records; web binding and access-restriction values; auto-update timing; paths;
 * configuration-server and PostgreSQL connection details; keys; and customer contact fields.
 * Nothing here validates or fills in values, so each property keeps its type's default until a
 * caller sets it.
 */
using System.Runtime.InteropServices;

#nullable disable
namespace RelayServicesHost;

public class MySettings
{
    public int VoicemailBuffer { get; set; }

    public bool VoicemailWatcherEnable { get; set; }

    public string VoicemailRootPath { get; set; }

    public int VoicemailFrequencySeconds { get; set; }

    public int RecordingBuffer { get; set; }

    public bool RecordingWatcherEnable { get; set; }

    public string RecordingRootPath { get; set; }

    public int CdrBuffer { get; set; }

    public bool CdrWatcherEnable { get; set; }

    public string CdrPath { get; set; }

    public bool TcxEventsEnable { get; set; }

    public string Default { get; set; }

    public bool RestrictionEnable { get; set; }

    /// <summary>
    /// A jagged array holding each entry as its own byte array, unlike IPArray, which holds
    /// strings.
    /// </summary>
    public byte[][] SafeList { get; set; }

    public string AllowedHosts { get; set; }

    public string Secret { get; set; }

    public string WhiteList { get; set; }

    public string[] IPArray { get; set; }

    public int RelayServicesPort { get; set; }

    public string RelayServicesDnsName { get; set; }

    public string ApplicationName { get; set; }

    public string WebServerBindings { get; set; }

    /// <summary>
    /// An array of URLs, while WebServerBindings above is a single string.
    /// </summary>
    public string[] HostingUrl { get; set; }

    /// <summary>
    /// Plain ints with no range check, so nothing here keeps the hour within 0–23 or the minute
    /// within 0–59.
    /// </summary>
    public int AutoUpdateHour { get; set; }

    public int AutoUpdateMinute { get; set; }

    public bool AutoUpdateEnabled { get; set; }

    public string RelayRootPath { get; set; }

    public string AppSettingsPath { get; set; }

    /// <summary>
    /// Typed as OSPlatform, the same type that Helpers.GetPlatform returns.
    /// </summary>
    public OSPlatform Platform { get; set; }

    public string UploadPath { get; set; }

    public string IvrPromptPath { get; set; }

    public string AutoUpdateUrl { get; set; }

    public string ToolVersionUrl { get; set; }

    /// <summary>
    /// Stored as a decimal, so a version is a single number rather than a dotted string.
    /// </summary>
    public decimal PbxVersionNumber { get; set; }

    public string AppPath { get; set; }

    public string IniFilePath { get; set; }

    public string IniFilePath2 { get; set; }

    public string IniFilePath3 { get; set; }

    public string InstanceBinPath { get; set; }

    public string ContentRootPath { get; set; }

    public string CfgServerHost { get; set; }

    public int CfgServerPort { get; set; }

    public string CfgServerUser { get; set; }

    public string CfgServerPassword { get; set; }

    public bool ConnectToPostgreSQL { get; set; }

    public string DBHost { get; set; }

    public int DBPort { get; set; }

    public string DBName { get; set; }

    public string MasterDBUser { get; set; }

    public string MasterDBPassword { get; set; }

    public string Key { get; set; }

    public string AuthKey { get; set; }

    public string CustomerName { get; set; }

    public string ContactName { get; set; }

    public string Address1 { get; set; }

    public string Address2 { get; set; }

    public string Address3 { get; set; }

    public string City { get; set; }

    public string State { get; set; }

    public string ZipCode { get; set; }

    public string Country { get; set; }

    public string Phone { get; set; }

    public string Email { get; set; }

    public string Reseller { get; set; }
}
