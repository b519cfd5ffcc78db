using System.Globalization;
using Renravio.Core.Sub.ConfigFile;
using Serilog;

namespace Renravio.Core.Sub.Program.Lights_Shades;

/// <summary>
/// One preset of an area: a level per load, configured as options keyed by load id (percent).
/// Its number is its place in the area's preset list, from 1. The option "Override": "true" makes
/// it an override preset (see ProgramHelpers.CheckForOverridePreset).
/// </summary>
public class LightsShadePreset
{
    private readonly ILogger _log = Log.ForContext<LightsShadePreset>();
    private readonly LightsShade _area;
    private readonly Dictionary<string, int> _configured;
    private Dictionary<string, int> _levels;

    internal LightsShadePreset(LightsShade area, ShadeAreaPresetJson config, int number)
    {
        _area = area;
        Id = config.Id;
        Name = config.Name;
        Number = number;
        var options = config.Options ?? new Dictionary<string, string>();
        Override = options.TryGetValue("Override", out var value) && bool.TryParse(value, out var isOverride) && isOverride;
        _configured = options.Where(o => area.Loads.ContainsKey(o.Key))
            .ToDictionary(o => o.Key, o => area.Loads[o.Key].ToLevel(int.Parse(o.Value, CultureInfo.InvariantCulture)));
        _levels = new Dictionary<string, int>(_configured);
    }

    internal string Id { get; }
    internal string Name { get; }
    internal int Number { get; }
    internal bool Override { get; }

    /// <summary>Active: every load of the preset that isn't parked is at the preset's level.</summary>
    public bool State
    {
        get
        {
            var levels = _levels.Where(l => !_area.Loads[l.Key].Parked).ToList();
            return levels.Count > 0 && levels.All(l => _area.Loads[l.Key].Level == l.Value);
        }
    }

    /// <summary>Sets the preset's loads to their levels; parked loads are passed by.</summary>
    public void Run()
    {
        _log.Information("Running preset {Preset} ({Name}) of area {Area}", Id, Name, _area.Id);
        foreach (var (loadId, level) in _levels.Where(l => !_area.Loads[l.Key].Parked))
            _area.Loads[loadId].SetLevel(level);
    }

    /// <summary>Learns the area's loads' current levels as the preset's levels.</summary>
    public void Save()
    {
        _levels = _area.Loads.ToDictionary(l => l.Key, l => l.Value.Level);
        _log.Information("Learnt preset {Preset} of area {Area}: {Levels}", Id, _area.Id, _levels);
    }

    /// <summary>Puts back the configured levels, undoing what was learnt.</summary>
    public void Reset()
    {
        _levels = new Dictionary<string, int>(_configured);
        _log.Information("Reset preset {Preset} of area {Area}", Id, _area.Id);
    }
}
