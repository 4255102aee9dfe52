/*
 * Detects the host OS, runs shell commands through bash, reads text from a URL or a local path,
 * and checks or restarts the relay as a Windows service or a systemd unit. The Windows methods use
 * ServiceController with the fixed service name. The Linux methods call systemctl through BashCmd,
 * so they depend on BashCmd returning the command's printed text. Every method logs through the
 * static Serilog logger, looked up again on each call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading.Tasks;
using Serilog;

namespace RelayServices.Utilities
{
    /// <summary>
    /// Platform and service helpers shared by the relay host and its restart program.
    /// </summary>
    public class SharedUtilities
    {
        private const string WindowsServiceName = "3CX LanvoLix Relay Services";
        private const string LinuxDaemonName = "lanvolix_relay.service";
        // Taken from Log.Logger on each use: the restart program makes SharedUtilities before it sets up its logger.
        private static ILogger log => Log.ForContext<SharedUtilities>();

        public OSPlatform GetPlatform()
        {
            // A default OSPlatform is returned when the OS is none of the three or the check
            // throws. Callers comparing it with Windows or Linux then match neither.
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
                log.Error(ex.Message);
            }
            return platform;
        }

        /// <summary>
        /// Runs the command with /bin/bash and returns what it printed, errors included.
        /// </summary>
        public string BashCmd(string cmd)
        {
            try
            {
                var startInfo = new ProcessStartInfo("/bin/bash")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                // ArgumentList hands cmd to -c as one argument, so bash parses it and any quoting
                // inside cmd is bash's.
                startInfo.ArgumentList.Add("-c");
                startInfo.ArgumentList.Add(cmd);
                using var process = Process.Start(startInfo);
                // stderr is read asynchronously while stdout is read to the end. Reading both
                // synchronously, one after the other, could block once the unread pipe's buffer
                // fills.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Both streams close when the process exits, so this wait finishes. stderr text is
                // appended after stdout.
                output += error.Result;
                log.Information("{cmd}: {output}", cmd, output);
                return output;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                // A failure comes back as its message, in the same form as command output.
                // IsDaemonRunning then sees a string other than "active" and reports false.
                return ex.Message;
            }
        }

        /// <summary>
        /// Trim drops the trailing newline systemctl prints, so "active\n" becomes "active". Any
        /// other state, or error text, gives false.
        /// </summary>
        public bool IsDaemonRunning() => BashCmd("systemctl is-active " + LinuxDaemonName).Trim() == "active";

        public bool WinServiceIsRunning()
        {
            using var service = new ServiceController(WindowsServiceName);
            // If the service is not installed, reading Status throws, and nothing here catches it.
            return service.Status == ServiceControllerStatus.Running;
        }

        /// <summary>
        /// The text of a file given by an http(s) URL or a local path; any failure comes as an
        /// HttpRequestException.
        /// </summary>
        public async Task<string> GetContentForFile(string url)
        {
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    using var client = new HttpClient();
                    return await client.GetStringAsync(url);
                }
                return await File.ReadAllTextAsync(url);
            }
            catch (Exception ex) when (!(ex is HttpRequestException))
            {
                // The filter lets HttpClient's own HttpRequestException pass unchanged. File
                // errors and any other exception are wrapped, with the original as the inner
                // exception, so callers catch one type.
                throw new HttpRequestException(ex.Message, ex);
            }
        }

        public void WinServiceRestart()
        {
            using var service = new ServiceController(WindowsServiceName);
            if (service.Status != ServiceControllerStatus.Stopped)
            {
                service.Stop();
                // Waits up to one minute. If the wait times out, WaitForStatus throws and Start is
                // never reached.
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
            }
            // Both branches end here, so an already stopped service is simply started.
            service.Start();
            log.Information("Restarted service {service}", WindowsServiceName);
        }

        public void LinuxDaemonRestart(int startupArgument)
        {
            log.Information("Restarting {daemon} ({startupArgument})", LinuxDaemonName, startupArgument);
            // BashCmd logs the command's output. The return value is not checked here.
            BashCmd("sudo systemctl restart " + LinuxDaemonName);
        }
    }
}
