/*
 * Configures the web host: the hosting-startup attribute makes the host run
 * DevExpressHostingStartup before the app's own registrations, and Startup supplies the two phases
 * the runtime calls in order. ConfigureServices registers MVC controllers with JSON and XML
 * formatters, Serilog, bound settings, application singletons, JWT authentication, CORS, SignalR,
 * server-side Blazor, a PostgreSQL context, a typed HttpClient and Swagger. Configure then builds
 * the request pipeline from that container: lifetime logging, error handling, an optional IP allow
 * list, static files, routing, auth, Swagger UI under /docs, and the controller, Razor, Blazor and
 * SignalR endpoints.
 */
[assembly: Microsoft.AspNetCore.Hosting.HostingStartup(typeof(RelayServicesHost.DevExpressHostingStartup))]

namespace RelayServicesHost
{
    using Blazored.SessionStorage;
    using global::Microsoft.AspNetCore.Authorization;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Components.Authorization;
    using global::Microsoft.AspNetCore.Cors.Infrastructure;
    using global::Microsoft.AspNetCore.Hosting;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc.Authorization;
    using global::Microsoft.AspNetCore.SignalR;
    using global::Microsoft.EntityFrameworkCore;
    using global::Microsoft.Extensions.Configuration;
    using global::Microsoft.Extensions.DependencyInjection;
    using global::Microsoft.Extensions.Hosting;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Http.Connections;
    using Microsoft.IdentityModel.Tokens;
    using Newtonsoft.Json.Serialization;
    using RelayServices.Clone;
    using RelayServices.Utilities;
    using RelayServicesHost.Data;
    using Serilog;
    using Swashbuckle.AspNetCore.SwaggerUI;
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Reflection;

    public class Startup
    {
        /// <summary>
        /// The runtime passes in the host's merged configuration, and both setup phases read their
        /// sections and keys from it.
        /// </summary>
        public Startup(IConfiguration configuration)
        {
            this.Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// ForContext captures Log.Logger when Startup is constructed, so the global Serilog logger
        /// must be configured before the host builds Startup or these lifetime messages go to the
        /// default silent logger.
        /// </summary>
        private Serilog.ILogger log = Log.Logger.ForContext<Startup>();

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers(setupAction =>
            {
                // With this set, a request whose Accept header names only formats that no
                // registered formatter can write gets 406 rather than falling back to JSON.
                setupAction.ReturnHttpNotAcceptable = true;
            }).AddNewtonsoftJson((setupAction) =>
            {
                // Serializes outgoing property names in camelCase, so a property FirstName is
                // written as "firstName".
                setupAction.SerializerSettings.ContractResolver = new
                    CamelCasePropertyNamesContractResolver();
            }).AddXmlDataContractSerializerFormatters();
            //To Support XML and Json Content Negotiation .XML Has been supported in OutPutFormater.
            services.AddLogging(configure => configure.AddSerilog());
            //Setting is value appsettings.json and return Configuration for Pass value .THis is used for Get and Set value .
            //Set Value.
            services.Configure<MySettings>(Configuration.GetSection("Serilog:MinimumLevel"));
            // Each Configure call adds another binder for the same MySettings type, and they run
            // in registration order into one instance, so a key present in several sections ends
            // up with the value from the last section bound.
            services.Configure<MySettings>(Configuration.GetSection("VoicemailWatcher"));
            services.Configure<MySettings>(Configuration.GetSection("RecordingWatcher"));
            services.Configure<MySettings>(Configuration.GetSection("CdrWatcher"));
            services.Configure<MySettings>(Configuration.GetSection("AppSettings"));
            services.Configure<MySettings>(Configuration.GetSection("Licensing"));
            services.Configure<MySettings>(Configuration.GetSection("urls"));
            services.Configure<MySettings>(Configuration.GetSection("Jwt"));
            services.Configure<MySettings>(Configuration.GetSection("IPRestriction"));
            #region Dependency Injection

            // Singletons are created once and shared by every request, hub and Blazor circuit for
            // the app's lifetime, so any state they hold is shared across users.
            services.AddSingleton<ILicensing, Licensing>();
            services.AddSingleton<IApiMethods, ApiMethods>();
            services.AddSingleton<IApiMethods2, ApiMethods2>();
            services.AddSingleton<IHelpers, Helpers>();
            services.AddSingleton<ITcxUtilities, TcxUtilities>();
            services.AddSingleton<IVoicemailWatcher, VoicemailWatcher>();
            services.AddSingleton<IRecordingWatcher, RecordingWatcher>();
            services.AddSingleton<ICdrWatcher, CdrWatcher>();
            services.AddSingleton<ITcxObjectCloner, TcxObjectCloner>();
            services.AddSingleton<ITcxListener, TcxListener>();
            services.AddSingleton<SharedUtilities, SharedUtilities>();
            services.AddSingleton<AutoUpdate, AutoUpdate>();
            services.AddSingleton<Certificate>();
            services.AddSingleton<TokenHelpers>();
            // Tokens are validated against TokenHelpers.Issuer for both issuer and audience, with
            // a signing key built from Jwt:Secret; tokens issued elsewhere must use the same
            // issuer string and secret to pass.
            services.AddAuthentication(Microsoft.AspNetCore.Authentication.JwtBearer.JwtBearerDefaults.AuthenticationScheme)
                .AddJwtBearer(options => options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidIssuer = TokenHelpers.Issuer,
                    ValidAudience = TokenHelpers.Issuer,
                    IssuerSigningKey = TokenHelpers.SigningKey(Configuration.GetValue<string>("Jwt:Secret"))
                });
            // A single HttpClient instance is handed to every consumer that asks for HttpClient
            // directly, separate from the typed client registered further down.
            services.AddSingleton<HttpClient>();
            services.AddCors(c =>
            {
                // The named policy accepts requests from any origin; the pipeline applies an
                // inline any-origin policy rather than referring to this name.
                c.AddPolicy("AllowOrigin", options => options.AllowAnyOrigin());
            });
            //SIGNLAR Realtime
            services.AddSignalR()
                 .AddMessagePackProtocol();

            #endregion Dependency Injection

            #region Blazor Configuration
            //Blazor Configuration
            services.AddRazorPages().AddNewtonsoftJson();
            services.AddServerSideBlazor();
            services.AddBlazoredSessionStorage();
            // Scoped registration gives each Blazor server circuit its own authentication state
            // provider instead of sharing one across users.
            services.AddScoped<AuthenticationStateProvider, CustomAuthenticationStateProvider>();
            services.AddDistributedMemoryCache();
            services.AddHttpContextAccessor();

            #endregion Blazor Configuration

            #region Database
            // AddDbContext registers the context with a scoped lifetime, so each request or
            // circuit gets its own PostgreSqlContext.
            services.AddDbContext<PostgreSqlContext>();
            #endregion Database


            #region Integrate with HttpClient Factory
            // The factory builds UserService with an HttpClient that already carries the
            // User-Agent header, so callers don't set it themselves.
            services.AddHttpClient<IUserService, UserService>(x => x.DefaultRequestHeaders.Add("User-Agent", "BlazorServer"));

            #endregion Integrate with HttpClient Factory

            services.AddSwaggerGen(setupAction =>
            {
                setupAction.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "LanvoLix Relay API", Version = "3CX V16" });
                setupAction.EnableAnnotations();
                // Only actions with a non-blank GroupName appear in the generated document;
                // tagging and ordering then group operations by that same name.
                setupAction.DocInclusionPredicate((_, api) => !string.IsNullOrWhiteSpace(api.GroupName));
                setupAction.TagActionsBy(api => api.GroupName);
                setupAction.OrderActionsBy(api => api.GroupName);
                // The XML comments file is expected beside the binaries, named after the assembly,
                // for example RelayServicesHost.xml in AppContext.BaseDirectory.
                var xmlFile = $"{Assembly.GetExecutingAssembly().GetName().Name}.xml";
                var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
                setupAction.IncludeXmlComments(xmlPath);
            });

        }
        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHostApplicationLifetime appLifetime)
        {
            appLifetime.ApplicationStarted.Register(() =>
             {
                 log.Information("Relay started.");
             });

            appLifetime.ApplicationStopping.Register(() =>
             {
                 log.Information("Relay is stopping...");
             });

            appLifetime.ApplicationStopped.Register(() =>
            {
                log.Information("Relay stopped.");
            });

            // Development shows full exception details; other environments re-execute failed
            // requests against the /Error page.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Error");
            }

            // Configuration keys are case-insensitive, so IpRestriction here reads the same
            // section bound earlier as IPRestriction.
            bool ipRestrictionEnable = Configuration.GetValue<bool>("IpRestriction:RestrictionEnable");
            if (ipRestrictionEnable)
            {
                var whiteList = Configuration.GetValue<string>("IpRestriction:WhiteList");
                if (!string.IsNullOrEmpty(whiteList))
                    app.UseMiddleware<WhiteList>(whiteList.TrimEnd(';') + ";127.0.0.1;::1");
                else
                    app.UseMiddleware<WhiteList>("127.0.0.1;::1"); // define in config file
            }

            app.UseStaticFiles();
            app.UseRouting();
            // Authentication and authorization sit between routing and endpoints so they can read
            // the matched endpoint's authorization metadata before it runs.
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseCors(options => options.AllowAnyOrigin());

            app.UseSwagger();

            //Serve the swagger UI assets.
            app.UseSwaggerUI(c =>
            {
                c.DocExpansion(DocExpansion.None);
                // The JSON path matches the "v1" document registered in ConfigureServices, and the
                // UI itself is served under /docs.
                c.SwaggerEndpoint("/swagger/v1/swagger.json", "");
                c.RoutePrefix = "docs";
            });

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapRazorPages();
                endpoints.MapBlazorHub();
                // A fallback route has the lowest priority, so the hub routes mapped after it
                // still match; only otherwise unmatched paths are handed to the _Host page for
                // Blazor routing.
                endpoints.MapFallbackToPage("/_Host");
                //for SignaIr
                endpoints.MapHub<VoicemailHub>("/voicemailHub");
                endpoints.MapHub<RecordingHub>("/recordingHub");
                endpoints.MapHub<CdrHub>("/cdrHub");
                endpoints.MapHub<TcxInsertHub>("/TcxInsertHub");
                endpoints.MapHub<TcxUpdateHub>("/TcxUpdateHub");
                endpoints.MapHub<TcxDeleteHub>("/TcxDeleteHub");
                endpoints.MapHub<ConnectionInsertHub>("/ConnectionInsertHub");
                endpoints.MapHub<ConnectionUpdateHub>("/ConnectionUpdateHub");
                endpoints.MapHub<ConnectionDeleteHub>("/ConnectionDeleteHub");
                endpoints.MapHub<DnInsertHub>("/DnInsertHub");
                endpoints.MapHub<DnUpdateHub>("/DnUpdateHub");
                endpoints.MapHub<DnDeleteHub>("/DnDeleteHub");
                endpoints.MapHub<FwdProfileInsertHub>("/FwdProfileInsertHub");
                endpoints.MapHub<FwdProfileUpdateHub>("/FwdProfileUpdateHub");
                endpoints.MapHub<FwdProfileDeleteHub>("/FwdProfileDeleteHub");
                endpoints.MapHub<GroupInsertHub>("/GroupInsertHub");
                endpoints.MapHub<GroupUpdateHub>("/GroupUpdateHub");
                endpoints.MapHub<GroupDeleteHub>("/GroupDeleteHub");
                endpoints.MapHub<ParameterInsertHub>("/ParameterInsertHub");
                endpoints.MapHub<ParameterUpdateHub>("/ParameterUpdateHub");
                endpoints.MapHub<ParameterDeleteHub>("/ParameterDeleteHub");
                endpoints.MapHub<RegistrationInsertHub>("/RegistrationInsertHub");
                endpoints.MapHub<RegistrationUpdateHub>("/RegistrationUpdateHub");
                endpoints.MapHub<RegistrationDeleteHub>("/RegistrationDeleteHub");
                endpoints.MapHub<OutboundRuleInsertHub>("/OutboundRuleInsertHub");
                endpoints.MapHub<OutboundRuleUpdateHub>("/OutboundRuleUpdateHub");
                endpoints.MapHub<OutboundRuleDeleteHub>("/OutboundRuleDeleteHub");
                endpoints.MapHub<TransactionInsertHub>("/TransactionInsertHub");
                endpoints.MapHub<TransactionUpdateHub>("/TransactionUpdateHub");
                endpoints.MapHub<TransactionDeleteHub>("/TransactionDeleteHub");
                endpoints.MapHub<PresenceUpdateHub>("/PresenceUpdateHub");
                endpoints.MapHub<QueueLoginStatusUpdateHub>("/QueueLoginStatusUpdateHub");
            });
        }
    }
    public class DevExpressHostingStartup : IHostingStartup
    {
        /// <summary>
        /// Runs when the host applies the hosting-startup attribute, adding DevExpress Blazor
        /// component services to the same container that ConfigureServices fills.
        /// </summary>
        void IHostingStartup.Configure(IWebHostBuilder builder)
        {
            builder.ConfigureServices((serviceCollection) =>
            {
                serviceCollection.AddDevExpressBlazor();
            });
        }
    }
}
