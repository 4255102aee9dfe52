using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Blazored.SessionStorage;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using RelayServicesHost;
using RelayServicesHost.Data;
using Xunit;

namespace RelayServices.Tests
{
    /// <summary>
    /// The relay host as Program builds it (Worker, listener, watchers), on a test server, over a
    /// phone system stand-in whose folders lie in a temporary folder; its settings hold a JWT secret,
    /// and the IP restriction is on with one listed address besides loopback.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        public const string JwtSecret = "relay-tests-jwt-secret";
        public const string ListedAddress = "192.0.2.10";
        public readonly string PbxFolder = Path.Combine(Repo.NewTempDir(), "pbx");
        public readonly WebApplicationFactory<Program> Factory;
        public readonly HttpClient Client;

        public HostFixture()
        {
            foreach (var folder in new[] { "Recordings/102", "Voicemail/Extensions/101", "CDRLogs", "Prompts" })
                Directory.CreateDirectory(Path.Combine(PbxFolder, folder));
            var data = Path.Combine(PbxFolder, "phonesystem.json");
            File.WriteAllText(data, File.ReadAllText(Path.Combine(Repo.Root, "stubs", "Tcx", "phonesystem.json")).Replace("\"pbx/", "\"" + PbxFolder + "/"));
            Environment.SetEnvironmentVariable("TCX_PHONESYSTEM_DATA", data);

            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
                .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["Jwt:Secret"] = JwtSecret,
                    ["IPRestriction:RestrictionEnable"] = "true",
                    ["IPRestriction:WhiteList"] = ListedAddress + ";"
                }))
                .ConfigureServices(services => services.AddSingleton<IStartupFilter, LoopbackClients>()));
            Client = Factory.CreateClient();
            // The Worker has connected and validated the licence once the watchers run.
            var cdrWatcher = Get<ICdrWatcher>();
            for (int i = 0; i < 300 && !cdrWatcher.IsWatching(); i++) Thread.Sleep(100);
            Environment.SetEnvironmentVariable("TCX_PHONESYSTEM_DATA", null);
        }

        public T Get<T>() => Factory.Services.GetRequiredService<T>();

        public ILicensing Licensing => Get<ILicensing>();

        /// <summary>A context to render the host's pages in, with the host's services.</summary>
        public BunitContext NewPageContext()
        {
            var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.Services.AddSingleton(Get<IOptions<MySettings>>());
            context.Services.AddSingleton(Get<IDataProtectionProvider>());
            context.Services.AddScoped<ProtectedSessionStorage>();
            context.Services.AddBlazoredSessionStorage();
            context.Services.AddScoped<AuthenticationStateProvider, CustomAuthenticationStateProvider>();
            context.Services.AddFallbackServiceProvider(Factory.Services.CreateScope().ServiceProvider);
            return context;
        }

        /// <summary>Lets the test's own calls pass the licence check until disposed.</summary>
        public IDisposable PassLicenceCheck()
        {
            Licensing.BadLicenseKey = false;
            return new Restore(() => Licensing.BadLicenseKey = true);
        }

        /// <summary>The test server's requests carry no client address; like a local client's, theirs is loopback.</summary>
        sealed class LoopbackClients : IStartupFilter
        {
            public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
            {
                app.Use((context, nextMiddleware) =>
                {
                    context.Connection.RemoteIpAddress ??= IPAddress.Loopback;
                    return nextMiddleware();
                });
                next(app);
            };
        }

        sealed class Restore : IDisposable
        {
            private readonly Action action;
            public Restore(Action action) => this.action = action;
            public void Dispose() => action();
        }

        public void Dispose() => Factory.Dispose();
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
