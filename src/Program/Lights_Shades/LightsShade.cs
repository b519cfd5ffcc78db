using Renravio.Core.Sub.ConfigFile;
using RenravioInterfaces;
using Serilog;

namespace Renravio.Core.Sub.Program.Lights_Shades;

/// <summary>
/// A lighting or shade area of the lighting/shade processor, with its loads and presets. The
/// processor is a device: no command leaves the program, the loads keep what they are set to.
/// Area-wide level, colour and preset changes pass parked loads by (held in manual control) until
/// they are unparked; the load setters reach a parked load too.
/// </summary>
public class LightsShade
{
    private readonly ILogger _log = Log.ForContext<LightsShade>();

    public LightsShade(ShadeAreaJson config, LoadType loadType, Action<string, string> reportLoadFailure)
    {
        Id = config.Id;
        foreach (var load in config.Loads ?? new List<ShadeAreaLoadJson>())
        {
            try
            {
                if (!Guid.TryParse(load.Id, out _))
                    throw new ArgumentException($"Id '{load.Id}' is not a GUID");
                Loads[load.Id] = new LightsShadeLoad(load, loadType);
            }
            catch (Exception e)
            {
                _log.Error(e, "Unable to build load {Id} of area {Area}", load.Id, Id);
                reportLoadFailure(load.Id ?? "", e.Message);
                AreaStatus = false;
            }
        }

        var number = 0;
        foreach (var preset in config.Presets ?? new List<ShadeAreaPresetJson>())
            Presets[preset.Id] = new LightsShadePreset(this, preset, ++number);
        AreaControls = new LightsShadeAreaControls(this);
    }

    public string Id { get; }
    public Dictionary<string, LightsShadeLoad> Loads { get; } = new();
    public Dictionary<string, LightsShadePreset> Presets { get; } = new();

    /// <summary>The number of the first preset that is active, 0 when none is.</summary>
    public int ActivePreset => Presets.Values.FirstOrDefault(p => p.State)?.Number ?? 0;

    /// <summary>Ok when every configured load of the area was built.</summary>
    public bool AreaStatus { get; } = true;

    public LightsShadeAreaControls AreaControls { get; }

    internal IEnumerable<LightsShadeLoad> UnparkedLoads => Loads.Values.Where(l => !l.Parked);

    public void SetAreaLevelPercent(int level, int ramp)
    {
        foreach (var load in UnparkedLoads)
            load.SetLevelPercent(level, ramp);
    }

    public void SetAreaLevelActual(int level)
    {
        foreach (var load in UnparkedLoads)
            load.SetLevel(level);
    }

    /// <summary>Each load moves by the percent from its own current level, within 0..100.</summary>
    public void ChangeAreaLevelByPercent(int percent, int ramp)
    {
        foreach (var load in UnparkedLoads)
            load.SetLevelPercent(load.GetLoadPercent() + percent, ramp);
    }

    public void SetAreaKelvin(int kelvin)
    {
        foreach (var load in UnparkedLoads)
            load.SetKelvin(kelvin);
    }

    public void SetAreaHueSaturation(int hue, int saturation)
    {
        foreach (var load in UnparkedLoads)
            load.SetHueSaturation(hue, saturation);
    }

    public void SetAreaEffect(int effectNumber)
    {
        foreach (var load in UnparkedLoads)
            load.SetEffect(effectNumber);
    }

    /// <summary>The colour (each 0..255) is set as its hue and saturation.</summary>
    public void SetAreaRGB(int red, int green, int blue)
    {
        double r = Math.Clamp(red, 0, 255) / 255.0, g = Math.Clamp(green, 0, 255) / 255.0, b = Math.Clamp(blue, 0, 255) / 255.0;
        var max = Math.Max(r, Math.Max(g, b));
        var delta = max - Math.Min(r, Math.Min(g, b));
        var hue = delta == 0 ? 0 : max == r ? 60 * ((g - b) / delta) : max == g ? 60 * ((b - r) / delta + 2) : 60 * ((r - g) / delta + 4);
        SetAreaHueSaturation((int)Math.Round(hue < 0 ? hue + 360 : hue), max == 0 ? 0 : (int)Math.Round(delta / max * 100));
    }

    /// <summary>Recalls the area's preset with this number; an unknown number throws.</summary>
    public void SetAreaPreset(int preset, PresetType presetType = PresetType.Standard)
    {
        _log.Debug("Area {Area} preset {Preset} ({Type})", Id, preset, presetType);
        PresetNumber(preset).Run();
    }

    public void ResetAreaPreset(int preset) => PresetNumber(preset).Reset();

    /// <summary>A shade area's position, percent open.</summary>
    public void SetAreaPosition(int position) => SetAreaLevelPercent(position, 0);

    public void SetAreaPositionOpen() => AreaControls.SetAreaLoadsOpen();

    public void SetAreaPositionClose() => AreaControls.SetAreaLoadsClose();

    public void SetAreaPositionStop() => AreaControls.SetAreaLoadsStop();

    public void SetLoadLevelPercent(string loadId, int level, int ramp = 0) => Loads[loadId].SetLevelPercent(level, ramp);

    public void SetLoadLevelActual(string loadId, int level, int ramp) => Loads[loadId].SetLevel(level, ramp);

    public void SetLoadKelvin(string loadId, int kelvin) => Loads[loadId].SetKelvin(kelvin);

    public void SetLoadHueSaturation(string loadId, int hue, int saturation) => Loads[loadId].SetHueSaturation(hue, saturation);

    public void SetLoadEffect(string loadId, int effectNumber) => Loads[loadId].SetEffect(effectNumber);

    public List<object> GetAreaPresets() =>
        Presets.Values.Select(p => (object)new { p.Id, p.Name, p.Number, p.State }).ToList();

    /// <summary>The area's load ids with their levels (percent).</summary>
    public List<object> GetAreaLoads() =>
        Loads.Select(l => (object)new { Id = l.Key, Level = l.Value.GetLoadPercent() }).ToList();

    public bool GetLoadParkedStatus(string loadId) => Loads[loadId].Parked;

    public List<string> GetParkedLoads() => Loads.Where(l => l.Value.Parked).Select(l => l.Key).ToList();

    public void ParkLoad(string loadId)
    {
        Loads[loadId].Parked = true;
        _log.Information("Load {Load} of area {Area} parked", loadId, Id);
    }

    public void UnParkLoad(string loadId)
    {
        Loads[loadId].Parked = false;
        _log.Information("Load {Load} of area {Area} unparked", loadId, Id);
    }

    private LightsShadePreset PresetNumber(int preset) =>
        Presets.Values.FirstOrDefault(p => p.Number == preset)
        ?? throw new KeyNotFoundException($"Preset {preset} not found in area {Id}");
}

/// <summary>
/// Open, close and stop for all the area's loads; each says whether there was a load to command.
/// </summary>
public class LightsShadeAreaControls
{
    private readonly LightsShade _area;

    internal LightsShadeAreaControls(LightsShade area)
    {
        _area = area;
    }

    public bool SetAreaLoadsOpen() => Command(load => load.On());

    public bool SetAreaLoadsClose() => Command(load => load.Off());

    public bool SetAreaLoadsStop() => Command(load => load.Stop());

    private bool Command(Action<LightsShadeLoad> command)
    {
        var loads = _area.UnparkedLoads.ToList();
        loads.ForEach(command);
        return loads.Count > 0;
    }
}
