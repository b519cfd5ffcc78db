using System.Collections.Concurrent;
using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Services.Audio;
using Renravio.Core.Sub.Services.Controls;
using RenravioInterfaces;

namespace Renravio.Core.Sub.Program;

/// <summary>
/// The audio part: zones (from the site config's Zones), the snapshots and media players (audio
/// shows) their AudioControls name, and the zone volume fades.
/// </summary>
public partial class SystemProgram
{
    public Dictionary<string, AudioZone> Zones { get; } = new();
    public Dictionary<string, AudioSnapshot> Snapshots { get; } = new();
    public Dictionary<string, MediaPlayer> AudioShows { get; } = new();
    public ConcurrentDictionary<string, ZoneVolumeFade> ActiveFades { get; } = new();

    private void BuildAudio(VirtualRgpConfigModel config)
    {
        BuildPart(config.Zones, z => z.Id, z => new AudioZone(z), Zones,
            _initialization.ReportAudioZoneFailure, _initialization.MarkAudioSystemCompleted);
        foreach (var zone in (config.Zones ?? new()).Where(z => z.Id != null && Zones.ContainsKey(z.Id)))
        foreach (var control in (zone.AudioControls ?? new()).Where(c => Guid.TryParse(c.Id, out _)))
        {
            if (control.Type == nameof(QscControlTypes.SnapShot))
            {
                if (!Snapshots.TryGetValue(control.Id, out var snapshot))
                    Snapshots[control.Id] = snapshot = new AudioSnapshot(control);
                snapshot.ZoneIds.Add(zone.Id);
            }
            else if (control.Type == nameof(QscControlTypes.MediaPlayer))
                AudioShows.TryAdd(control.Id, new MediaPlayer(control));
        }
        // The DSP stand-in keeps the zones' state itself, so the audio driver is connected once they are built.
        _initialization.MarkAudioDriverCompleted(true);
    }

    /// <summary>The snapshot with this id, or null.</summary>
    public AudioSnapshot GetSnapshot(string snapshotId) => Snapshots.GetValueOrDefault(snapshotId);

    /// <summary>
    /// Starts a fade of a zone's volume. Parameters: zone id, target level (percent), fade time
    /// (seconds). The fade replaces one running on the zone and ramps the volume to the target
    /// over the fade time, unless it is cancelled.
    /// </summary>
    public async Task HandleZoneVolumeFade(string triggerId, ActionsObject action)
    {
        var zone = Zones[action.Parameters[0]];
        var fade = new ZoneVolumeFade(triggerId, zone.Id, await zone.GetVolumePercent(),
            Convert.ToInt32(action.Parameters[1]), Convert.ToInt32(action.Parameters[2]));
        if (ActiveFades.TryRemove(zone.Id, out var previous))
            previous.Cancel();
        ActiveFades[zone.Id] = fade;
        RenravioCoreMetrics.ActiveAudioFades.Set(ActiveFades.Count);
        _log.Information("Fade of zone {ZoneId} from {Start} to {Target} over {Seconds}s started by {TriggerId}",
            zone.Id, fade.StartLevel, fade.TargetLevel, fade.FadeSeconds, triggerId);
        await zone.SetVolumePercent(fade.TargetLevel, fade.FadeSeconds);
        _ = EndFade(fade);
    }

    /// <summary>Stops the zone's fade where it is; false when the zone has none.</summary>
    public async Task<bool> CancelActiveFade(string zoneId)
    {
        if (!ActiveFades.TryRemove(zoneId, out var fade))
            return false;
        fade.Cancel();
        RenravioCoreMetrics.ActiveAudioFades.Set(ActiveFades.Count);
        var zone = Zones[zoneId];
        await zone.SetVolumePercent(await zone.GetVolumePercent());
        return true;
    }

    /// <summary>A fade that ran its time is no longer active.</summary>
    private async Task EndFade(ZoneVolumeFade fade)
    {
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(fade.FadeSeconds), fade.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        ActiveFades.TryRemove(new KeyValuePair<string, ZoneVolumeFade>(fade.ZoneId, fade));
        RenravioCoreMetrics.ActiveAudioFades.Set(ActiveFades.Count);
    }
}
