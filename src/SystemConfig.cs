/*
 * Boots the sub program. It sets up Serilog and the metrics, builds an ASP.NET Core host from
 * Startup, loads the site JSON, builds the shared SystemProgram, and then starts the host.
 * Stopping follows the platform's SystemStoping event, which stops the host and flushes the log.
 * The constructor order matters because the hubs read ProgramHelpers.Program and the host
 * services, so both are set before the host starts listening.
 */
using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Program;
using RenravioInterfaces;
using Serilog;

namespace Renravio.Core.Sub;

public class SystemConfig : ISystemConfig
{
    private readonly Serilog.ILogger _log;

    public SystemConfig(ISystemEvents sysEvents, ISystemInformation sysInfo)
    {
        try
        {
            // Configured first, so every step below logs to the console, including a failure
            // inside the metrics static constructor.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Information().Enrich.FromLogContext()
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {SourceContext} {Message:lj} {Properties}{NewLine}{Exception}")
                .CreateLogger();
            RenravioCoreMetrics.InitializeMetrics();

            _log = Serilog.Log.ForContext<SystemConfig>();
            SystemEvents = sysEvents;
            SystemInformation = sysInfo;
            SystemEvents.SystemStoping += SystemEventsOnSystemStoping;

            ApplicationSlot = (uint)SystemInformation.ApplicationNumber;

            // Settings come from appsettings.json beside the program, the environment and the command line.
            _host = Host.CreateDefaultBuilder(Environment.GetCommandLineArgs().Skip(1).ToArray())
                .UseContentRoot(AppContext.BaseDirectory)
                .ConfigureWebHostDefaults(web =>
                {
                    web.UseStartup<SignalR.Startup>();
                    // With no URL from settings or the command line, Kestrel listens only on
                    // loopback port 5000 and cannot be reached from other machines.
                    if (string.IsNullOrEmpty(web.GetSetting(WebHostDefaults.ServerUrlsKey)))
                        web.UseUrls("http://127.0.0.1:5000");
                })
                .Build();
            var settings = _host.Services.GetRequiredService<IConfiguration>();
            ProgramHelpers.HostServices = _host.Services;
            ProgramHelpers.MainServiceUrl = settings["MainServiceUrl"] ?? ProgramHelpers.MainServiceUrl;
            // Path.Combine returns the second path unchanged when it is absolute, so SiteConfig
            // may be relative to the program folder or a full path; the same holds for DataFolder
            // below.
            var siteConfigPath = Path.Combine(AppContext.BaseDirectory, settings["SiteConfig"] ?? "config/site.json");
            _log.Information("Loading site configuration {Path}", siteConfigPath);
            var siteConfig = JsonConvert.DeserializeObject<ConfigFile.VirtualRgpConfigModel>(File.ReadAllText(siteConfigPath));

            // The host is built but not yet started, so DI already resolves the singletons while
            // no hub can be called yet.
            ProgramHelpers.Program = new SystemProgram(_host.Services.GetRequiredService<ISystemInitializationService>());
            ProgramHelpers.Program.Persistence = new Database.FileStatePersistence(Path.Combine(AppContext.BaseDirectory, settings["DataFolder"] ?? "data"));
            SourceFile = new ConfigFile.SourceMainConfig { Sources = siteConfig.Sources };
            // Subscribed before Build, so the handler is already attached if Build raises
            // UpdateMainSources.
            ProgramHelpers.Program.UpdateMainSources += ProgramOnUpdateMainSources;
            ProgramHelpers.Program.Build(siteConfig);

            // Started only after Build, so the first hub call already sees a built program;
            // blocking here keeps the constructor synchronous.
            _host.StartAsync().GetAwaiter().GetResult();
            _log.Information("Listening on {Urls}", _host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses);
        }
        catch (Exception e)
        {
            Serilog.Log.ForContext<SystemConfig>().Error(e, "Unable to boot System");
            throw;
        }
    }

    private readonly IHost _host;

    /// <summary>
    /// Stops the host before flushing, so log events written during shutdown still reach the
    /// console.
    /// </summary>
    private void SystemEventsOnSystemStoping(object? sender, EventArgs e)
    {
        _host?.StopAsync().GetAwaiter().GetResult();
        Log.CloseAndFlush();
    }

    #region Config Components

    public string LicenseKey { get; set; }

    public bool ValidateLicense()
    {
        return true;
    }

    uint ApplicationSlot { get; }

    private ISystemInformation SystemInformation { get; set; }
    private ISystemEvents SystemEvents { get; set; }

    private ConfigFile.SourceMainConfig SourceFile { get; set; }

    #endregion

    /// <summary>
    /// Whenever the program raises this event, the sources read once from the site file at boot are
    /// pushed back into it.
    /// </summary>
    private void ProgramOnUpdateMainSources(object? sender, EventArgs e)
    {
        UpdateSources();
    }

    private void UpdateSources()
    {
        ProgramHelpers.Program.UpdateMainSourceConfig(SourceFile);
    }
}
