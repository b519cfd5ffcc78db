/*
 * Captures the route, level and mute of each listed zone under a preset number and later replays
 * them onto the same zones. Presets live only in this object's dictionary, and saving a number
 * that already exists replaces it.
 */
using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Helpers;

namespace Renravio.Core.Sub.Services.Controls;

/// <summary>
/// A DSP snapshot over the zones that list it among their audio controls. Saving a preset number
/// keeps each zone's route, level and mute; recalling it brings them back.
/// </summary>
public class AudioSnapshot
{
    /// <summary>
    /// Preset number, then zone id, then saved state; guarded by locking on the dictionary itself.
    /// </summary>
    private readonly Dictionary<int, Dictionary<string, SavedZone>> _presets = new();

    public AudioSnapshot(AudioControl config)
    {
        Id = config.Id;
    }

    public string Id { get; }
    public List<string> ZoneIds { get; } = new();

    public async Task<bool> SavePreset(string snapshotId, int presetNumber)
    {
        var saved = new Dictionary<string, SavedZone>();
        foreach (var zoneId in ZoneIds)
        {
            var zone = ProgramHelpers.Program.Zones[zoneId];
            saved[zoneId] = new SavedZone(await zone.GetARoute(), await zone.GetVolumePercent(), await zone.GetMuteState());
        }
        // The preset is filled completely before it is stored, so a reader never sees a
        // half-filled one.
        lock (_presets)
            _presets[presetNumber] = saved;
        return true;
    }

    public async Task<bool> SetPreset(string snapshotId, int presetNumber)
    {
        Dictionary<string, SavedZone> saved;
        // An unsaved number throws before any zone is touched.
        lock (_presets)
            if (!_presets.TryGetValue(presetNumber, out saved))
                throw new ArgumentException($"Preset {presetNumber} of snapshot {Id} has not been saved");
        // The route goes first, applied outside the lock to the zones present at save time. A
        // SetRoute from off puts a zone at its startup level, and the saved level then overrides
        // it with no ramp.
        foreach (var (zoneId, state) in saved)
        {
            var zone = ProgramHelpers.Program.Zones[zoneId];
            await zone.SetRoute(state.Route);
            await zone.SetVolumePercent(state.Level);
            await zone.SetMuteState(state.Mute);
        }
        return true;
    }

    private record SavedZone(string Route, int Level, bool Mute);
}
