/*
 * Starts the relay process. Main reads appsettings.json and hosting.json from the executable's
 * folder into the shared static configuration, builds a Serilog file logger from the second
 * WriteTo entry, then builds and runs a generic host that runs Worker as a background service and
 * serves Startup over Kestrel on the bindings listed in AppSettings:WebServerBindings. The
 * configuration field must be assigned before the helper methods and the Kestrel callback read it,
 * which Main guarantees by building it first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace RelayServicesHost
{
    public class Program
    {
        /// <summary>
        /// Assigned once at the top of Main. GetRollingInterval, GetRetainedFileCountLimit and the
        /// Kestrel options callback all read it, so CreateHostBuilder relies on Main having run
        /// first.
        /// </summary>
        private static IConfigurationRoot configuration;
        public static async Task Main(string[] args)
        {
            // Paths are anchored to the entry assembly's folder rather than the working directory,
            // so a process started by systemd or the Windows service manager, whose working
            // directory differs, still finds its JSON files.
            var pathToContentRoot = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string pathToAppSettings = Path.Combine(pathToContentRoot, "appsettings.json").Replace("\\", "/");
            string pathToHostingFile = Path.Combine(pathToContentRoot, "hosting.json").Replace("\\", "/");
            // Both files are required (optional: false), so a missing one throws here, before the
            // logger exists, and the error never reaches the log file; reloadOnChange is on for
            // both.
            configuration = new ConfigurationBuilder()
                .SetBasePath(pathToContentRoot)
                .AddJsonFile(pathToAppSettings, false, true)
                .AddJsonFile(pathToHostingFile, false, true)
                .Build();

            var logPath = GetLogPath(pathToContentRoot, configuration);
            var rollingInterval = GetRollingInterval();
            var retainedFileCountLimit = GetRetainedFileCountLimit();

            // The Serilog section is applied first, then one more file sink is added with the
            // path, interval and retention derived below; fileSizeLimitBytes is 1024 * 1024 *
            // 1024, that is 1 GiB per file.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .WriteTo.File(logPath, rollingInterval: rollingInterval, 
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] ({SourceContext}.{Method}) {Message}{NewLine}{Exception}", 
                    retainedFileCountLimit: retainedFileCountLimit, 
                    fileSizeLimitBytes: 1024 * 1024 * 1024)
                .Enrich.FromLogContext()
                .CreateLogger();

            // ForContext<Program> sets SourceContext to the type's full name, which fills the
            // {SourceContext} slot of the output template.
            var log = Log.Logger.ForContext<Program>();

            try
            {
                log.Information("Current diretory: {dir}", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));   
                log.Information("Current logs directory {logPath}", logPath);
                log.Information("Starting up API and background service");
                // RunAsync completes only when the host shuts down. An exception from building or
                // running is logged as fatal and not rethrown, so Main still returns normally.
                await CreateHostBuilder(args)
                    .Build().RunAsync();
            }
            catch (Exception ex)
            {
                log.Fatal(ex, "Relay service shutdown");
            }
            finally
            {
                log.Information("Relay Stopped");
                // Flushes buffered events to the file before the process exits.
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// UseSystemd and UseWindowsService each take effect only when the process runs under that
        /// service manager, so the same binary also runs as a plain console program.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) => 
            Host.CreateDefaultBuilder(args)
                .UseSerilog()
                .UseSystemd()
                .UseWindowsService()
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService<Worker>();                    
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {                     
                    webBuilder.UseKestrel(options =>
                    {
                        // The key must be present. Each comma-separated entry is passed as is to
                        // Certificate.ParseUrl, with no trimming of spaces after commas.
                        string[] bindings = configuration.GetValue<string>("AppSettings:WebServerBindings").Split(",");
                        foreach (var binding in bindings)
                        {
                            var url = Certificate.ParseUrl(binding);
                            // Only the exact lowercase string "http" gets a plain listener; every
                            // other protocol value takes the HTTPS branch.
                            if (url.Protocol == "http")
                                options.Listen(url.IpAddress, url.Port);
                            else
                            {
                                try
                                {
                                    // The certificate is loaded anew for each HTTPS binding. A
                                    // failure is written to the console instead of stopping
                                    // startup, and the remaining bindings are still processed.
                                    options.Listen(url.IpAddress, url.Port, ListenOptions =>
                                    {
                                        var certificate = Certificate.LoadCertificate(configuration);
                                        ListenOptions.UseHttps(certificate);
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }                                
                            }
                        }

                    });
                    webBuilder.UseStartup<Startup>();
                })
                .ConfigureHostConfiguration(configHost =>
                {
                    // Adds hosting.json, again required, to the host's own configuration, looked
                    // up by its bare file name.
                    configHost.AddJsonFile("hosting.json", false);
                });

        /// <summary>
        /// Takes the path from the second WriteTo entry (index 1) and makes it relative to
        /// rootPath. Example: "..\\logs\\relay.log" becomes "logs/relay.log", then
        /// "&lt;root&gt;/logs/relay.log". A missing key takes the shipped setting, "logs/relay.txt".
        /// </summary>
        private static string GetLogPath(string rootPath, IConfigurationRoot configuration)
        {
            string fullLogPath = string.Empty;

            try
            {
                fullLogPath = configuration.GetSection("Serilog:WriteTo:1:Args:path").Value ?? "logs/relay.txt";
                //replace '\\''
                fullLogPath = fullLogPath.Replace("\\", "/");
                rootPath = rootPath.Replace("\\", "/");

                //remove ..\
                bool removeHierarchalPath = true;
                // Strips leading '/' and '.' one character at a time. For example, "../logs/x.txt"
                // becomes "logs/x.txt", and "/var/log/x.txt" becomes "var/log/x.txt", which is
                // then placed under rootPath.
                while (removeHierarchalPath)
                {
                    if (fullLogPath.StartsWith("/") || fullLogPath.StartsWith("."))
                        fullLogPath = fullLogPath.Substring(1);
                    else
                        removeHierarchalPath = false;
                }
                // A value reduced to nothing, such as ".." or "./", stays empty and is not
                // combined with rootPath.
                if (!string.IsNullOrWhiteSpace(fullLogPath))
                    fullLogPath = Path.Combine(rootPath, fullLogPath);

                // Path.Combine inserts a backslash on Windows, so separators are normalised again
                // after combining.
                fullLogPath = fullLogPath.Replace("\\", "/");
            }
            catch (Exception ex)
            {
                // On an exception the method returns whatever fullLogPath held at that point.
                Console.WriteLine(ex.Message);
            }

            return fullLogPath;
        }

        private static RollingInterval GetRollingInterval()
        {
            RollingInterval intervalValue = RollingInterval.Day;

            try
            {
                string interval = configuration.GetSection("Serilog:WriteTo:1:Args:rollingInterval").Value;

                // A missing key leaves interval null, so ToLower throws; the exception is caught
                // and Day is kept. Matching is case-insensitive, so "Hour" selects
                // RollingInterval.Hour.
                switch (interval.ToLower())
                {
                    case "infinite":
                        intervalValue = RollingInterval.Infinite;
                        break;
                    case "year":
                        intervalValue = RollingInterval.Year;
                        break;
                    case "month":
                        intervalValue = RollingInterval.Month;
                        break;
                    case "day":
                        intervalValue = RollingInterval.Day;
                        break;
                    case "hour":
                        intervalValue = RollingInterval.Hour;
                        break;
                    case "minute":
                        intervalValue = RollingInterval.Minute;
                        break;
                    default:
                        intervalValue = RollingInterval.Day;
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return intervalValue;
        }

        /// <summary>
        /// A missing or empty value, or text that is not a number, leaves the file sink's own
        /// default of 31 files.
        /// </summary>
        private static int GetRetainedFileCountLimit()
        {
            int fileCountLimit = 31;

            try
            {
                string fileCount = configuration.GetSection("Serilog:WriteTo:1:Args:retainedFileCountLimit").Value;

                if (!string.IsNullOrEmpty(fileCount))
                    fileCountLimit = Convert.ToInt32(fileCount);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return fileCountLimit;
        }
    }
}
