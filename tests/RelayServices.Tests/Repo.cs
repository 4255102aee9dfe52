using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace RelayServices.Tests
{
    static class Repo
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            // Walks up from the test output folder to the first folder that holds
            // RelayServices.slnx.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "RelayServices.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }

        public static string NewTempDir()
        {
            // A new GUID per call keeps folders from different tests and runs apart; nothing here
            // deletes them.
            var dir = Path.Combine(Path.GetTempPath(), "relay-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>An HTTP listener on a free loopback port, away from the ports of the README's stand-ins; its address ends in "/".</summary>
        public static HttpListener NewListener(out string address)
        {
            // Binding port 0 makes the operating system choose a free port, which is read and
            // released for the HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            return listener;
        }

        /// <summary>Runs a built program of the solution with the stubs/bin stand-ins first on PATH.</summary>
        public static void RunWithStubs(string workDir, string dll, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            start.Environment["PATH"] = Path.Combine(Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            start.Environment["SYSTEMCTL_STUB_DIR"] = Path.Combine(workDir, "systemctl");
            using var process = Process.Start(start);
            // Output is read to the end before waiting, so a full pipe cannot hold up the child.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
        }
    }
}
