/*
 * Runs the Windows installer through a shell script in a sandbox folder that plays the machine's
 * disks, after seeding an earlier install and a fresh package beside the installer. The test then
 * reads back the files the installer leaves to check that an install over an earlier one keeps the
 * earlier settings, fills in settings the package adds, registers and starts the service and
 * places a desktop link, and that uninstall removes the program and the service but leaves the
 * settings file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RelayServices.Tests
{
    /// <summary>The Windows installer, run with Mono under Xvfb in a sandbox that stands for the machine's disks.</summary>
    public class InstallerTests
    {
        /// <summary>
        /// The install folder as a drive-letter path; on Linux it is not rooted, so InSandbox's
        /// Path.Combine nests it under the sandbox.
        /// </summary>
        const string Relay = "C:/Program Files/LanvoLix/3CX LanvoLix Relay";
        readonly string sandbox = Repo.NewTempDir();
        /// <summary>
        /// The installer's net48 build output, in the configuration folder named by the parent of
        /// the test output folder.
        /// </summary>
        readonly string installerFolder = Path.Combine(Repo.Root, "Installer", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48");

        string InSandbox(string path) => Path.Combine(sandbox, path);

        void RunInstaller(string action)
        {
            // Runs the script from the repository root with the sandbox and the ACTION value as
            // its arguments.
            var start = new ProcessStartInfo("bash", $"stubs/windows/run-installer.sh \"{sandbox}\" ACTION={action}") { WorkingDirectory = Repo.Root };
            using var process = Process.Start(start);
            // Fails if the run takes over two minutes; the exit code is not checked, so the
            // assertions on files decide the outcome.
            Assert.True(process.WaitForExit(120000));
        }

        /// <summary>An earlier install's settings and the package beside the installer.</summary>
        void PrepareMachine()
        {
            Directory.CreateDirectory(InSandbox(Relay));
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(Repo.Root, "RelayServicesHost", "appsettings.json")));
            // Marker values that the install is expected to keep from the earlier settings.
            settings["AppSettings"]["RelayServicesPort"] = 9900;
            settings["Licensing"]["Key"] = "EARLIER-KEY";
            // The earlier install is older and lacks a setting the package has.
            ((JObject)settings["AppSettings"]).Remove("RelayServicesDnsName");
            File.WriteAllText(InSandbox(Relay + "/appsettings.json"), settings.ToString());
            File.WriteAllText(InSandbox(Relay + "/hosting.json"), "{ \"urls\": { \"urls\": \"http://*:9900\" } }");

            // ZipFile.Open in Create mode needs a new file, so a package left by an earlier run is
            // deleted first; File.Delete does nothing when there is none.
            File.Delete(Path.Combine(installerFolder, "3CXLanvoLixRelayFiles.zip"));
            using var package = ZipFile.Open(Path.Combine(installerFolder, "3CXLanvoLixRelayFiles.zip"), ZipArchiveMode.Create);
            package.CreateEntryFromFile(Path.Combine(Repo.Root, "RelayServicesHost", "appsettings.json"), "appsettings.json");
            package.CreateEntryFromFile(Path.Combine(Repo.Root, "RelayServicesHost", "hosting.json"), "hosting.json");
            package.CreateEntry("RelayServicesHost.exe");
            package.CreateEntry("ATT_MSSDK.dll");
        }

        [Fact]
        public void InstallOverAnEarlierOneKeepsItsSettingsAndStartsTheServiceAndUninstallRemovesTheProgram()
        {
            PrepareMachine();

            RunInstaller("INSTALL");

            var settings = JObject.Parse(File.ReadAllText(InSandbox(Relay + "/appsettings.json")));
            Assert.Equal("9900", (string)settings["AppSettings"]["RelayServicesPort"]);
            Assert.Equal("EARLIER-KEY", (string)settings["Licensing"]["Key"]);
            // The setting taken out of the earlier install comes back with the package's value.
            Assert.Equal("localhost", (string)settings["AppSettings"]["RelayServicesDnsName"]);
            Assert.Equal("http://*:9900", (string)JObject.Parse(File.ReadAllText(InSandbox(Relay + "/hosting.json")))["urls"]["urls"]);
            var service = File.ReadAllText(InSandbox("services/3CX LanvoLix Relay Services.service"));
            Assert.Contains("state=RUNNING", service);
            Assert.Contains("start=delayed-auto", service);
            Assert.True(File.Exists(InSandbox("Desktop/LanvoLixRelayService.url")));

            RunInstaller("UNINSTALL");

            Assert.False(File.Exists(InSandbox(Relay + "/RelayServicesHost.exe")));
            Assert.False(File.Exists(InSandbox("services/3CX LanvoLix Relay Services.service")));
            // Uninstall leaves the settings file in place.
            Assert.True(File.Exists(InSandbox(Relay + "/appsettings.json")));
        }
    }
}
