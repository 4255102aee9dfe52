/*
 * Installs and removes a product's Windows services. A concrete installer supplies the name, the
 * four hooks and the service definitions, and Install or Uninstall runs those hooks around the
 * shared work. Install unpacks each enabled definition's zip package from the installer's folder
 * into its resolved destination, then creates the service through sc unless a service of that name
 * already exists. Uninstall stops and deletes the same services and removes the product's entry
 * from the installed-programs list. The KEY=VALUE command line is parsed once in the constructor
 * and handed to every hook, and a tenant helper built from a file beside the installer decides
 * whether service names carry the tenant name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace FenriTia.Install
{
    /// <summary>
    /// Installs or removes one product: the hooks of the product's installer run around the
    /// framework's own work (unpacking the package, registering the Windows service).
    /// </summary>
    public abstract class FenriTiaInstaller
    {
        /// <summary>
        /// The log file sits beside the installer executable rather than in the current working
        /// folder, so runs started from any folder append to the same file.
        /// </summary>
        private readonly string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.log");

        /// <summary>KEY=VALUE pairs of the command line; a missing key throws KeyNotFoundException.</summary>
        protected Dictionary<string, string> arguments;

        protected FenriTiaInstaller(string[] args)
        {
            // Each argument is split at its first '=' only, so "KEY=a=b" keeps "a=b" as the value,
            // and an argument with no '=' is dropped. Keys are upper-cased and values are kept as
            // given, so "tenantname=t1" is found under TENANTNAME. The same key given twice makes
            // ToDictionary throw ArgumentException.
            arguments = args.Select(a => a.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].ToUpperInvariant(), p => p[1]);
            // When TENANTNAME is absent, tenant stays null, and the installed-programs entry then
            // gets no tenant suffix. Service naming does not depend on this value; it follows the
            // tenant file (see ServiceName).
            arguments.TryGetValue("TENANTNAME", out var tenant);
            CommandLineTenantNameToInstall = tenant;
            // The helper reads the tenant file once, here, so a file added or changed later has no
            // effect on this installer instance.
            MyMultiTenantInstallHelper = new MultiTenantInstallHelper();
        }

        public abstract string ApplicationName { get; }
        public abstract Type InstallerType { get; }
        /// <summary>
        /// Install and Uninstall act only on entries whose InstallWindowsService is set, and they
        /// take them in list order.
        /// </summary>
        public List<WindowsServiceInstallDefinition> WindowsServiceDefinitions { get; set; } = new List<WindowsServiceInstallDefinition>();
        public bool CreateEventSources { get; set; }
        /// <summary>
        /// The form shows its open-the-application checkbox only when this is set.
        /// </summary>
        public bool ShowRunAppOnComplete { get; set; }
        public string CommandLineTenantNameToInstall { get; }
        protected MultiTenantInstallHelper MyMultiTenantInstallHelper { get; }

        /// <summary>The action the command line asks for (ACTION=INSTALL or ACTION=UNINSTALL), if any.</summary>
        public string RequestedAction => arguments.TryGetValue("ACTION", out var action) ? action.ToUpperInvariant() : null;

        /// <summary>
        /// Raised after the message is written to the file. While Install or Uninstall runs through
        /// the form's Task.Run, it is raised on a worker thread, so subscribers must move to their
        /// own thread.
        /// </summary>
        public event Action<string> Logged;

        public void Log(string message)
        {
            // The "s" format is sortable local time with no offset. If the write fails, the
            // exception is thrown before Logged is raised, so no subscriber sees that message.
            File.AppendAllText(logFile, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
            Logged?.Invoke(message);
        }

        /// <summary>
        /// Every hook gets the same parsed argument dictionary. The Pre hook runs before any
        /// package is unpacked and the Post hook after all services are handled, and an exception
        /// in any hook ends the run at that point.
        /// </summary>
        protected abstract void PreInstallMethod(Dictionary<string, string> args);
        protected abstract void PostInstallMethod(Dictionary<string, string> args);
        protected abstract void PreUninstallMethod(Dictionary<string, string> args);
        protected abstract void PostUninstallMethod(Dictionary<string, string> args);

        /// <summary>
        /// In multi-tenant mode the tenant is appended after a space. For example, definition name
        /// "Relay" with TENANTNAME=t1 gives "Relay t1". Install and Uninstall both build names
        /// here, so they address the same service.
        /// </summary>
        string ServiceName(WindowsServiceInstallDefinition definition) =>
            MyMultiTenantInstallHelper.LocalMachineIsMultiTenant ? definition.WindowsServiceName + " " + CommandLineTenantNameToInstall : definition.WindowsServiceName;

        public void Install()
        {
            // The version logged is that of the assembly holding InstallerType.
            Log("Installing " + ApplicationName + " " + InstallerType.Assembly.GetName().Version);
            PreInstallMethod(arguments);
            // An exception while handling one definition, such as a missing package file, stops
            // the remaining definitions and skips PostInstallMethod and the finish message.
            foreach (var definition in WindowsServiceDefinitions.Where(d => d.InstallWindowsService))
            {
                var folder = definition.ResolveDestinationFolder();
                // The resolved folder is stored on the definition, where the hooks that run after
                // this loop can read it.
                definition.OverrideWindowsServiceDestinationFolderPath = folder;
                Directory.CreateDirectory(folder);
                using (var package = ZipFile.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, definition.InstallPackageName)))
                {
                    // Entries with an empty Name are folder entries (their FullName ends in '/').
                    // They are skipped, and folders are created from the file paths instead.
                    foreach (var entry in package.Entries.Where(e => e.Name.Length > 0))
                    {
                        var target = Path.Combine(folder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // Overwrite is on, so a reinstall replaces existing files. A file held
                        // open by a running service makes ExtractToFile throw IOException, which
                        // aborts the install.
                        entry.ExtractToFile(target, true);
                    }
                }
                Log("Unpacked " + definition.InstallPackageName + " into " + folder);

                var name = ServiceName(definition);
                // An existing service is left as it is, so a reinstall refreshes its files but not
                // its binPath, start mode or description.
                if (!InstallUtils.WindowsServiceExists(name))
                {
                    var exe = Path.Combine(folder, definition.WindowsServiceExeFileName);
                    // ServiceControl leaves arguments ending in '=' unquoted, so sc receives
                    // binPath= "<exe>" start= "auto". An sc failure does not throw; it shows only
                    // in the logged output.
                    Log(InstallUtils.ServiceControl("create", name, "binPath=", exe, "start=", definition.UseDelayedStart ? "delayed-auto" : "auto"));
                    Log(InstallUtils.ServiceControl("description", name, definition.WindowsServiceDescription));
                }
            }
            PostInstallMethod(arguments);
            Log("Install finished");
        }

        public void Uninstall()
        {
            Log("Removing " + ApplicationName);
            PreUninstallMethod(arguments);
            // Names are built as in Install, so tenant-suffixed services are found only while the
            // same tenant file and TENANTNAME are present.
            foreach (var definition in WindowsServiceDefinitions.Where(d => d.InstallWindowsService))
            {
                var name = ServiceName(definition);
                if (InstallUtils.WindowsServiceExists(name))
                {
                    // The stop waits up to 30 seconds. If that time runs out, the timeout text is
                    // logged and the delete is still attempted.
                    Log(InstallUtils.WindowsServiceAction(name, InstallUtils.ServiceAction.Stop, true));
                    Log(InstallUtils.ServiceControl("delete", name));
                }
            }
            // The entry is found by a display name built from ApplicationName and the tenant, so
            // it is removed only if it was added under that same display name.
            InstallUtils.RemoveControlPanelProgram(ApplicationName, CommandLineTenantNameToInstall);
            PostUninstallMethod(arguments);
            Log("Uninstall finished");
        }

        /// <summary>Deletes the file; a file that is in use is left in place and logged.</summary>
        protected void RemoveFile(string path)
        {
            // Every exception is caught and logged, not only a file in use, so a failed removal
            // never aborts the calling hook.
            try
            {
                File.Delete(path);
                Log("Removed " + path);
            }
            catch (Exception ex)
            {
                Log("Could not remove " + path + ": " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Describes one service package: the zip to unpack, where it goes and how the service is
    /// registered. The owner supplies InstallerType and ApplicationName when the destination is the
    /// Program Files form.
    /// </summary>
    public class WindowsServiceInstallDefinition
    {
        private readonly FenriTiaInstaller owner;

        public WindowsServiceInstallDefinition(FenriTiaInstaller owner) => this.owner = owner;

        public bool InstallWindowsService { get; set; }
        public string InstallPackageName { get; set; }
        public string WindowsServiceName { get; set; }
        public string WindowsServiceDescription { get; set; }
        public string WindowsServiceExeFileName { get; set; }
        /// <summary>A folder, or "ProgramFilesAppFolder" for &lt;Program Files&gt;/&lt;company&gt;/&lt;application&gt;.</summary>
        public string WindowsServiceDestinationFolder { get; set; }
        public bool UseDelayedStart { get; set; }
        public bool UpdateAppConfigConnectionString { get; set; }
        /// <summary>The folder the package was unpacked into.</summary>
        public string OverrideWindowsServiceDestinationFolderPath { get; set; }

        internal string ResolveDestinationFolder()
        {
            // Any other value, including a relative path, is resolved against the current working
            // folder. A null folder makes GetFullPath throw.
            if (WindowsServiceDestinationFolder != "ProgramFilesAppFolder")
                return Path.GetFullPath(WindowsServiceDestinationFolder);
            // The company is read from AssemblyCompanyAttribute on the concrete installer's
            // assembly. Without that attribute, the application name fills both levels; for
            // example, application "Relay" gives <Program Files>/Relay/Relay.
            var company = ((System.Reflection.AssemblyCompanyAttribute)Attribute.GetCustomAttribute(owner.InstallerType.Assembly, typeof(System.Reflection.AssemblyCompanyAttribute)))?.Company;
            return Path.GetFullPath(Path.Combine(InstallUtils.ProgramFiles, company ?? owner.ApplicationName, owner.ApplicationName));
        }
    }

    /// <summary>
    /// Where the phone system is installed, and for a multi-tenant phone system its tenants, read
    /// from 3cx-tenants.txt beside the installer ("name|number|app path" a line) when there is one.
    /// </summary>
    public class MultiTenantInstallHelper
    {
        /// <summary>
        /// Holds one array of fields per line of the tenant file. Lines without '|' are skipped,
        /// and a kept line may have fewer or more than three fields.
        /// </summary>
        private readonly string[][] tenants;

        public MultiTenantInstallHelper()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "3cx-tenants.txt");
            // With no file the array is empty, which means single-tenant mode.
            tenants = File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Contains("|")).Select(l => l.Split('|')).ToArray() : new string[0][];
        }

        public bool LocalMachineIsMultiTenant => tenants.Length > 0;

        /// <summary>
        /// Names are compared ignoring case. An unknown name makes First throw
        /// InvalidOperationException, and the first matching line wins when a name appears twice.
        /// </summary>
        private string[] Tenant(string name) => tenants.First(t => string.Equals(t[0], name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A line with fewer than two fields throws IndexOutOfRangeException, and a non-numeric
        /// second field makes int.Parse throw FormatException.
        /// </summary>
        public int GetTenantNumberByName(string name) => int.Parse(Tenant(name)[1]);

        /// <summary>
        /// A relative path in the file is resolved against the current working folder, not against
        /// the installer's folder.
        /// </summary>
        public string Get3cxAppPathForSpecificTenant(string name) => Path.GetFullPath(Tenant(name)[2]);

        public string Get3cxAppPathForSingleTenant() => Path.GetFullPath(Path.Combine(InstallUtils.ProgramFiles, "3CX Phone System"));
    }

    /// <summary>
    /// Holds the helpers the installer classes share: running sc, polling service state, desktop
    /// shortcuts and the installed-programs entries under HKLM.
    /// </summary>
    public static class InstallUtils
    {
        public enum ServiceAction { Start, Stop }

        /// <summary>
        /// The path is relative to HKLM. Each product entry is a subkey named by its GUID in braces
        /// followed by the tenant name.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// Returned instead of a state when the polling loop in WindowsServiceAction runs out.
        /// </summary>
        private const string TimeOut = "Time out has expired and the operation has not been completed.";

        /// <summary>%ProgramFiles%, or "C:/Program Files" under the current folder where the system has none.</summary>
        public static string ProgramFiles
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                return string.IsNullOrEmpty(folder) ? Path.GetFullPath("C:/Program Files") : folder;
            }
        }

        /// <summary>Runs the Windows service control command (sc) and returns what it printed.</summary>
        public static string ServiceControl(params string[] args)
        {
            // Every argument is wrapped in double quotes except those ending in '=', which sc
            // takes as bare option names followed by a separate value. For example, ("query", "My
            // Svc") becomes: query "My Svc".
            var start = new ProcessStartInfo("sc", string.Join(" ", args.Select(a => a.EndsWith("=") ? a : "\"" + a + "\"")))
            {
                // Shell execution must be off for standard output to be redirected; standard error
                // is not captured.
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(start))
            {
                // Output is read to its end before WaitForExit, so a full output pipe cannot block
                // sc while this waits.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>
        /// Only output containing "1060" counts as not existing; any other output, including other
        /// failures, counts as existing.
        /// </summary>
        public static bool WindowsServiceExists(string name) => !ServiceControl("query", name).Contains("1060");

        /// <summary>Starts or stops the service, waiting up to 30 seconds for it when asked.</summary>
        public static string WindowsServiceAction(string name, ServiceAction action, bool wait)
        {
            var result = ServiceControl(action == ServiceAction.Start ? "start" : "stop", name);
            if (!wait) return result;
            // The state is matched as plain text in the query output. For a stop it polls up to 30
            // times, one second apart, for STOPPED and returns "<name> STOPPED" on the first hit,
            // so the wait lasts at most about 30 seconds.
            var state = action == ServiceAction.Start ? "RUNNING" : "STOPPED";
            for (int i = 0; i < 30; i++)
            {
                if (ServiceControl("query", name).Contains(state)) return name + " " + state;
                Thread.Sleep(1000);
            }
            return TimeOut;
        }

        /// <summary>Writes &lt;desktop&gt;/&lt;name&gt;.url; the common desktop when there is one and allUsers is set.</summary>
        public static string CreateDesktopInternetShortcut(string url, string name, string iconPath, bool allUsers)
        {
            // The empty string sends a non-all-users call to the user's desktop; an all-users call
            // also falls back there when the system reports no common desktop.
            var desktop = allUsers ? Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) : "";
            if (string.IsNullOrEmpty(desktop)) desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            Directory.CreateDirectory(desktop);
            var path = Path.Combine(desktop, name + ".url");
            // Lines end in CRLF, and an existing shortcut of the same name is overwritten.
            File.WriteAllText(path, "[InternetShortcut]\r\nURL=" + url + "\r\nIconIndex=0\r\nIconFile=" + iconPath + "\r\n");
            return "Created shortcut " + path;
        }

        /// <summary>Adds the product to the system's list of installed programs, with the installer as its remover.</summary>
        public static void AddControlPanelProgram(string productGuid, string installFolder, string displayName, string tenantName)
        {
            // CreateSubKey opens the key if it already exists, so adding again overwrites the
            // values. The tenant follows the closing brace, so GUID g with tenant t1 gives
            // "{g}t1", and each tenant gets its own entry.
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey + "{" + productGuid + "}" + tenantName))
            {
                key.SetValue("DisplayName", string.IsNullOrEmpty(tenantName) ? displayName : displayName + " " + tenantName);
                key.SetValue("InstallLocation", installFolder);
                // The uninstall command points at the executable running now, at its current
                // location.
                var installer = System.Reflection.Assembly.GetEntryAssembly().Location;
                // This gives, for example, "<exe>" ACTION=UNINSTALL TENANTNAME=t1. The installer
                // window runs that action as soon as it is shown and then closes.
                key.SetValue("UninstallString", "\"" + installer + "\" ACTION=UNINSTALL" + (string.IsNullOrEmpty(tenantName) ? "" : " TENANTNAME=" + tenantName));
                key.SetValue("ProductGuid", productGuid);
            }
        }

        internal static void RemoveControlPanelProgram(string displayName, string tenantName)
        {
            // This must equal the DisplayName that AddControlPanelProgram wrote for the same name
            // and tenant, or nothing is removed.
            var shown = string.IsNullOrEmpty(tenantName) ? displayName : displayName + " " + tenantName;
            // The key is opened writable because subkeys are deleted through it. A missing
            // Uninstall key means there is nothing to remove.
            using (var uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey, true))
            {
                if (uninstall == null) return;
                foreach (var name in uninstall.GetSubKeyNames())
                {
                    bool ours;
                    // Each subkey is closed before it is deleted. Every entry with this display
                    // name is removed, not only the first.
                    using (var key = uninstall.OpenSubKey(name)) ours = (key?.GetValue("DisplayName") as string) == shown;
                    if (ours) uninstall.DeleteSubKeyTree(name);
                }
            }
        }
    }
}
