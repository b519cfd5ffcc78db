using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Program;
using Renravio.Core.Sub.SignalR;
using RenravioInterfaces;
using ILogger = Serilog.ILogger;

namespace Renravio.Core.Sub.Helpers;

/// <summary>
/// The running program, the error-message factory every service uses, and the start-up state that
/// SystemInitializationState reads and writes.
/// </summary>
public static class ProgramHelpers
{
    public static SystemProgram Program { get; set; }

    /// <summary>The running program's mixer with this id; throws for an unknown id.</summary>
    public static Services.Controls.AudioMixer GetMixer(string mixerId) => Program.GetMixer(mixerId);

    /// <summary>
    /// Builds the log text and the front-end reply for a failure. Every id that is not empty is
    /// listed in both.
    /// </summary>
    public static ErrorMessageContainer CreateErrorMessage(ErrorMessageType type, string s, Exception e,
        string path = "", string request = "", string ipAddress = "", string headers = "", string id = "",
        string mixer = "", string sourceId = "", string groupId = "", string wallid = "", string zoneid = "",
        string loadid = "", string presetId = "", string relayid = "", string updateID = "",
        string fireFeatureId = "", string combineid = "")
    {
        var ids = new[]
        {
            path, request, ipAddress, headers, id, mixer, sourceId, groupId, wallid, zoneid, loadid, presetId,
            relayid, updateID, fireFeatureId, combineid
        }.Where(v => !string.IsNullOrEmpty(v)).ToList();

        var text = $"{type} error in {s}: {e?.Message}";
        if (ids.Count > 0)
            text += $" ({string.Join(", ", ids)})";

        return new ErrorMessageContainer
        {
            LogMessage = text,
            FrontEndResponse = new CwsResponse { Status = "Error", Message = new List<object> { text } }
        };
    }

    public static ErrorMessageContainer CreateErrorMessage(ErrorMessageType type, Exception e, string zoneId = "",
        string loadId = "", string presetId = "")
    {
        return CreateErrorMessage(type, type.ToString(), e, zoneid: zoneId, loadid: loadId, presetId: presetId);
    }

    /// <summary>
    /// True when the preset (its id, or its number in the area) is an override preset, one the site
    /// config marks with the option "Override": "true": its recall is left to what overrides it, so
    /// callers skip it. An id that names no area is the processor's, and every area is looked at.
    /// </summary>
    public static bool CheckForOverridePreset(string areaOrProcessorId, string presetId)
    {
        var areas = Program.LightsAndShades.TryGetValue(areaOrProcessorId, out var area)
            ? new[] { area }
            : Program.LightsAndShades.Values.ToArray();
        return areas.SelectMany(a => a.Presets.Values)
            .Any(p => p.Override && (p.Id == presetId || p.Number.ToString() == presetId));
    }

    /// <summary>
    /// Names the calling client for the log: its reported metadata where it sent any, else its
    /// connection id.
    /// </summary>
    public static object LookupClient(HubCallerContext context, ILogger log)
    {
        if (context.Items.TryGetValue(HubWithMetrics.MetadataKey, out var raw) && raw is Dictionary<string, string> meta)
            return meta;
        log.Debug("No client metadata for connection {ConnectionId}", context.ConnectionId);
        return context.ConnectionId;
    }

    #region Site, services and scheduled events

    /// <summary>The site's position and time zone (site config), for the astronomical clock.</summary>
    public static double Latitude { get; set; }
    public static double Longitude { get; set; }
    public static TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Local;

    /// <summary>Where the main service answers GET /api/dynamicsettings (setting MainServiceUrl).</summary>
    public static string MainServiceUrl { get; set; } = "http://main-service";

    /// <summary>The web host's services, for the hubs' contexts outside a hub call.</summary>
    public static IServiceProvider HostServices { get; set; }

    /// <summary>Runs the action with the hub's context, to send to its clients.</summary>
    public static void RunInHubContext<THub>(Action<IHubContext<THub>> action) where THub : Hub
        => action(HostServices.GetRequiredService<IHubContext<THub>>());

    /// <summary>The scheduled event with this id, or null.</summary>
    public static async Task<ScheduleObject> GetScheduleEventById(string scheduleEventId)
        => (await Program.Scheduler.GetAllScheduleEvents()).FirstOrDefault(e => e.Id == scheduleEventId);

    #endregion

    #region Initialization state

    public static bool AudioDriverCompleted { get; set; }
    public static string AudioDriverFailureReason { get; set; }
    public static bool AudioZonesCompleted { get; set; }
    public static Dictionary<string, string> AudioZonesFailureReasons { get; } = new();
    public static bool SourceBuildCompleted { get; set; }
    public static Dictionary<string, string> SourceBuildFailureReasons { get; } = new();
    public static bool DoorbellBuildCompleted { get; set; }
    public static Dictionary<string, string> DoorbellBuildFailureReasons { get; } = new();
    public static bool VideoZonesCompleted { get; set; }
    public static Dictionary<string, string> VideoZonesFailureReasons { get; } = new();
    public static bool RelayCompleted { get; set; }
    public static Dictionary<string, string> RelayFailureReasons { get; } = new();
    public static bool SensorCompleted { get; set; }
    public static Dictionary<string, string> SensorFailureReasons { get; } = new();
    public static bool MixerMapCompleted { get; set; }
    public static Dictionary<string, string> MixerMapsFailureReasons { get; } = new();
    public static bool VideoWallsCompleted { get; set; }
    public static Dictionary<string, string> VideoWallFailureReasons { get; } = new();
    public static bool MicrophonesCompleted { get; set; }
    public static Dictionary<string, string> MicrophonesFailureReasons { get; } = new();
    public static bool GroupsCompleted { get; set; }
    public static Dictionary<string, string> GroupsFailureReasons { get; } = new();
    public static bool RemotesCompleted { get; set; }
    public static Dictionary<string, string> RemotesFailureReasons { get; } = new();
    public static bool ClimateZonesCompleted { get; set; }
    public static Dictionary<string, string> ClimateZonesFailureReasons { get; } = new();
    public static bool SecuritySystemsCompleted { get; set; }
    public static Dictionary<string, string> SecuritySystemsFailureReasons { get; } = new();
    public static bool LightsZonesCompleted { get; set; }
    public static Dictionary<string, string> LightsZonesFailureReasons { get; } = new();
    public static Dictionary<string, string> LightsLoadsFailureReasons { get; } = new();
    public static bool ShadesZonesCompleted { get; set; }
    public static Dictionary<string, string> ShadesZonesFailureReasons { get; } = new();
    public static Dictionary<string, string> ShadesLoadsFailureReasons { get; } = new();
    public static bool DevicesCompleted { get; set; }
    public static Dictionary<string, string> DevicesFailureReasons { get; } = new();
    public static bool FireFeaturesCompleted { get; set; }
    public static Dictionary<string, string> FireFeaturesFailureReasons { get; } = new();
    public static bool WaterFeaturesCompleted { get; set; }
    public static Dictionary<string, string> WaterFeaturesFailureReasons { get; } = new();
    public static bool EntrySystemsCompleted { get; set; }
    public static Dictionary<string, string> EntrySystemsFailureReasons { get; } = new();
    public static bool AirFlowSystemsCompleted { get; set; }
    public static Dictionary<string, string> AirFlowSystemsFailureReasons { get; } = new();

    #endregion
}
