/*
 * Configures the ASP.NET Core host that serves the sub program's SignalR hubs and its Prometheus
 * metrics. ConfigureServices sets up logging, a CORS policy, SignalR with a client-metadata
 * filter, and the singleton services the hubs depend on. Configure wires up routing, CORS and one
 * endpoint per hub. SystemConfig selects this class through UseStartup.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Prometheus;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Services;
using Renravio.Core.Sub.SignalR.Climate;
using Renravio.Core.Sub.SignalR.Device;
using Renravio.Core.Sub.SignalR.Logging;
using Renravio.Core.Sub.SignalR.ZoneControl;

namespace Renravio.Core.Sub.SignalR;

public class Startup
{
    public Startup(IConfiguration configuration)
    {
        Configuration = configuration;
    }

    public IConfiguration Configuration { get; }

    // This method gets called by the runtime. Use this method to add services to the container.
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddLogging(config =>
        {
            // Removes the default providers so only the Debug provider remains, and the filters
            // below drop anything under Warning for these categories.
            config.ClearProviders();
            config.AddFilter("Default", LogLevel.Warning);
            config.AddFilter("Microsoft", LogLevel.Warning);
            config.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Warning);
            config.AddDebug();
        });

        services.AddCors(options => options.AddPolicy("CorsPolicy", builder =>
        {
            // If CorsOrigins is missing, the origin list is empty and no cross-origin browser
            // request is allowed.
            builder.AllowAnyHeader()
                .AllowAnyMethod()
                .WithOrigins(Configuration.GetSection("CorsOrigins").Get<string[]>() ?? []) // only the listed origins, with credentials
                .AllowCredentials();
        }));

        services.AddMvc();
        // The filter is registered globally, so it applies to every hub mapped below.
        services.AddSignalR(o => o.AddFilter<ClientMetadataHubFilter>());

        // One instance of each service is shared by every hub object for the whole host lifetime,
        // even though SignalR creates a new hub object for each invocation.
        services.AddSingleton<ISystemInitializationState, SystemInitializationState>();
        services.AddSingleton<ISystemInitializationService, SystemInitializationService>();
        services.AddSingleton<IClimateService, ClimateService>();
        services.AddSingleton<IDeviceService, DeviceService>();
        services.AddSingleton<IZoneAudioService, ZoneAudioService>();
        services.AddSingleton<ILightingService, LightingService>();
        services.AddSingleton<IShadesService, ShadesService>();
        services.AddSingleton<IMixerService, MixerService>();
        services.AddSingleton<IRoomCombineService, RoomCombineService>();
        services.AddSingleton<IZoneVideoService, ZoneVideoService>();
        services.AddSingleton<ISourceControlService, SourceControlService>();
        services.AddSingleton<ISourceInfoService, SourceInfoService>();
        services.AddSingleton<IGroupsService, GroupsService>();
        services.AddSingleton<ITimerService, TimerService>();
    }

    // Each hub is served at "/" + its class name; the metrics at /metrics.
    public void Configure(IApplicationBuilder app)
    {
        // Order matters: UseCors must sit between UseRouting and UseEndpoints for the policy to
        // apply to the hub endpoints.
        app.UseRouting();
        app.UseCors("CorsPolicy");
        app.UseEndpoints(endpoints =>
        {
            // nameof gives only the simple class name, so Lights.LightsControl is served at
            // /LightsControl, and renaming a hub class changes its URL for every client.
            endpoints.MapHub<Version>("/" + nameof(Version));
            endpoints.MapHub<ClimateControl>("/" + nameof(ClimateControl));
            endpoints.MapHub<DeviceControl>("/" + nameof(DeviceControl));
            endpoints.MapHub<ZoneAudio>("/" + nameof(ZoneAudio));
            endpoints.MapHub<AudioShow>("/" + nameof(AudioShow));
            endpoints.MapHub<Lights.LightsControl>("/" + nameof(Lights.LightsControl));
            endpoints.MapHub<Shades.ShadesControl>("/" + nameof(Shades.ShadesControl));
            endpoints.MapHub<Mixer.MixerControl>("/" + nameof(Mixer.MixerControl));
            endpoints.MapHub<Microphone.MicController>("/" + nameof(Microphone.MicController));
            endpoints.MapHub<RoomCombine.RoomCombine>("/" + nameof(RoomCombine.RoomCombine));
            endpoints.MapHub<ZoneVideo>("/" + nameof(ZoneVideo));
            endpoints.MapHub<ZoneAudioVideo>("/" + nameof(ZoneAudioVideo));
            endpoints.MapHub<SourceControl.SourceControl>("/" + nameof(SourceControl.SourceControl));
            endpoints.MapHub<SourceControl.SourceInfo>("/" + nameof(SourceControl.SourceInfo));
            endpoints.MapHub<Groups.GroupsControl>("/" + nameof(Groups.GroupsControl));
            endpoints.MapHub<Scheduler.ScheduledEvents>("/" + nameof(Scheduler.ScheduledEvents));
            endpoints.MapHub<Timers.TimerControl>("/" + nameof(Timers.TimerControl));
            endpoints.MapMetrics();
        });
    }
}
