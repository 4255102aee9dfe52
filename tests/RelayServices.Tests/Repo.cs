using System;
using System.Diagnostics;
using System.IO;

namespace RelayServices.Tests
{
    static class Repo
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "RelayServices.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }

        public static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "relay-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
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
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
        }
    }
}
