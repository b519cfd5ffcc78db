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
    private static readonly TimeSpan FadeInterval = TimeSpan.FromMilliseconds(100);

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
    /// (seconds). The fade replaces one running on the zone and moves the volume step by step
    /// to the target over the fade time, unless it is cancelled.
    /// </summary>
    public async Task HandleZoneVolumeFade(string triggerId, ActionsObject action)
    {
        if (!Zones.TryGetValue(action.Parameters[0], out var zone))
        {
            _log.Warning("Fade of unknown zone {ZoneId} ignored", action.Parameters[0]);
            return;
        }
        var fade = new ZoneVolumeFade(triggerId, zone.Id, await zone.GetVolumePercent(),
            Convert.ToInt32(action.Parameters[1]), Convert.ToInt32(action.Parameters[2]));
        if (ActiveFades.TryRemove(zone.Id, out var previous))
            previous.Cancel();
        ActiveFades[zone.Id] = fade;
        RenravioCoreMetrics.ActiveAudioFades.Set(ActiveFades.Count);
        _log.Information("Fade of zone {ZoneId} from {Start} to {Target} over {Seconds}s started by {TriggerId}",
            zone.Id, fade.StartLevel, fade.TargetLevel, fade.FadeSeconds, triggerId);
        _ = RunFade(zone, fade);
    }

    /// <summary>Stops the zone's fade where it is; false when the zone has none.</summary>
    public Task<bool> CancelActiveFade(string zoneId)
    {
        if (!ActiveFades.TryRemove(zoneId, out var fade))
            return Task.FromResult(false);
        fade.Cancel();
        RenravioCoreMetrics.ActiveAudioFades.Set(ActiveFades.Count);
        return Task.FromResult(true);
    }

    private async Task RunFade(AudioZone zone, ZoneVolumeFade fade)
    {
        try
        {
            while (!fade.Token.IsCancellationRequested)
            {
                var (level, done) = fade.LevelAt(DateTime.UtcNow);
                await zone.SetVolumePercent(level);
                fade.CurrentLevel = level;
                if (done)
                    break;
                await Task.Delay(FadeInterval, fade.Token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            _log.Error(e, "Fade of zone {ZoneId} failed", fade.ZoneId);
        }
        finally
        {
            ActiveFades.TryRemove(new KeyValuePair<string, ZoneVolumeFade>(fade.ZoneId, fade));
            RenravioCoreMetrics.ActiveAudioFades.Set(ActiveFades.Count);
        }
    }
}
