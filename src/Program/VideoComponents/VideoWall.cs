using Renravio.Core.Sub.ConfigFile;
using Serilog;

namespace Renravio.Core.Sub.Program.VideoComponents;

/// <summary>
/// A video wall processor (the site config's VideoWalls). The processor is a device: the class keeps
/// its power, brightness (0-100), presets and layers. Changes go to the preview first (or straight
/// to the program with the Program forms); a take copies the preview to the program. The layer map
/// (the config's Layers) names each layer, a display id, with its wall input; the wall state keeps
/// the source on each input, the empty GUID when there is none.
/// </summary>
public class VideoWall
{
    private static readonly string NoSource = Guid.Empty.ToString();
    private readonly ILogger _log = Log.ForContext<VideoWall>();
    private readonly Dictionary<string, int> _layerMap;
    private readonly object _lock = new();
    private int _previewPreset;
    private int _programPreset;

    public VideoWall(VideoWallConfig config)
    {
        Id = config.Id;
        _layerMap = (config.Layers ?? new()).ToDictionary(l => l.Id, l => l.Input);
        foreach (var input in _layerMap.Values.Select(i => i.ToString()))
            WallState.PreviewLayerInfo[input] = WallState.ProgramLayerInfo[input] = NoSource;
    }

    public string Id { get; }
    public VideoWallState WallState { get; } = new();
    public bool Power { get; private set; }
    public int Brightness { get; private set; }

    public void VideoWallPower(bool state)
    {
        Power = state;
        _log.Information("Video wall {Id} power {State}", Id, state);
    }

    public void VideoWallOff() => VideoWallPower(false);

    public void Reboot() => _log.Information("Video wall {Id} rebooted", Id);

    public void SetBrightness(int level) => Brightness = Math.Clamp(level, 0, 100);

    /// <summary>The program (on-wall) preset number.</summary>
    public int GetPreset() => _programPreset;

    public int GetPreviewPreset() => _previewPreset;

    public int ChangePreset(int preset) => _previewPreset = preset;

    public int ChangeProgramPreset(int preset) => _programPreset = preset;

    /// <summary>Puts the preview preset on the wall and answers it.</summary>
    public int TakePreset() => _programPreset = _previewPreset;

    /// <summary>The wall input of a layer; 0 when the layer is not on the wall.</summary>
    public int GetLayerMapInput(string layer) => _layerMap.GetValueOrDefault(layer);

    /// <summary>Stages a source on a layer of the preview.</summary>
    public bool ChangeLayer(string layerOrDisplayId, string sourceId) =>
        SetLayer(WallState.PreviewLayerInfo, layerOrDisplayId, sourceId);

    public bool ChangeProgramLayer(string displayId, string sourceId) =>
        SetLayer(WallState.ProgramLayerInfo, displayId, sourceId);

    /// <summary>Puts every preview layer on the wall.</summary>
    public bool TakeLayers()
    {
        lock (_lock)
            foreach (var (input, source) in WallState.PreviewLayerInfo)
                WallState.ProgramLayerInfo[input] = source;
        return true;
    }

    private bool SetLayer(Dictionary<string, string> layers, string layer, string sourceId)
    {
        var input = GetLayerMapInput(layer);
        if (input == 0)
            throw new ArgumentException($"Layer {layer} is not on video wall {Id}");
        lock (_lock)
            layers[input.ToString()] = sourceId;
        return true;
    }
}

/// <summary>The source on each wall input (keyed by the input number), in the preview and the program.</summary>
public class VideoWallState
{
    public Dictionary<string, string> PreviewLayerInfo { get; } = new();
    public Dictionary<string, string> ProgramLayerInfo { get; } = new();
}
