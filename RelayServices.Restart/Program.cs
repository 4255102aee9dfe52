/*
 * Restarts the relay service: sets up daily file and console logging, reads an optional integer
 * from the first argument, then chooses a Windows service restart or a Linux daemon restart by
 * platform.
 */
using System;
using LanvoLix.Common.Utils;
using Serilog;
using System.Runtime.InteropServices;
using RelayServices.Utilities;

namespace RelayServices.Restart {
    class Program {
        static void Main(string[] args) {
            try {
                var utilities = new SharedUtilities();

                // Keeps seven daily files capped at 1 GiB each; without size rolling, events past
                // the cap are dropped until the next day.
                Log.Logger = new LoggerConfiguration()
                    .WriteTo.File("./logs/log.txt", rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1024 * 1024 * 1024, rollOnFileSizeLimit: false, encoding: null, retainedFileCountLimit: 7)
                    .WriteTo.Console()
                    .Enrich.FromLogContext()
                    .MinimumLevel.Information()
                    .CreateLogger();

                // Defaults to 0 without arguments; only the Linux path uses it.
                var startupArgument = 0;
                if (args.Length > 0) startupArgument = args[0].ParseInt32();

                if (utilities.GetPlatform() == OSPlatform.Windows)
                    utilities.WinServiceRestart();
                else
                    utilities.LinuxDaemonRestart(startupArgument);
            } catch (Exception ex) {
                Log.Error(ex.Message);
            }
        }
    }
}
