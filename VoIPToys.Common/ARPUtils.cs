using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace VoIPToys.Common.Net
{
    /// <summary>Finds a device's IP address in the machine's ARP table.</summary>
    public class ARPUtils
    {
        private static string Plain(string mac) => new string((mac ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

        /// <summary>The IP address whose hardware address is mac, or "" when the table has none.</summary>
        public string GetIP(string mac)
        {
            var wanted = Plain(mac);
            // Each row starts with the IP address; the hardware address is one of the later columns.
            var rows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? ArpCommand() : File.ReadLines("/proc/net/arp").Skip(1);
            foreach (var row in rows)
            {
                var columns = row.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length > 1 && columns.Skip(1).Any(c => Plain(c) == wanted))
                    return columns[0];
            }
            return "";
        }

        private static string[] ArpCommand()
        {
            using var process = Process.Start(new ProcessStartInfo("arp", "-a") { RedirectStandardOutput = true, UseShellExecute = false });
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Split('\n');
        }
    }
}
