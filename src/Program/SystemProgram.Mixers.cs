using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Services.Controls;

namespace Renravio.Core.Sub.Program;

/// <summary>
/// The mixer, microphone and room-combine part: the DSP controls the zones' AudioControls name
/// (Mixer, Ppower, Toggle, RoomCombiner), the mixer maps (MixerMaps, one per mixer, by the mixer's
/// id), the microphones (Microphones, by MicId) and the mixer's patch-info text.
/// </summary>
public partial class SystemProgram
{
    private string _mixerPatchInfo = string.Empty;

    public Dictionary<string, AudioMixer> Mixers { get; } = new();
    public Dictionary<string, MixerInputMap> MixerMaps { get; } = new();
    public Dictionary<string, PhantomPower> PhantomPowers { get; } = new();
    public Dictionary<string, InputToggle> InputToggles { get; } = new();
    public Dictionary<string, MicConfig> MicrophoneConfigs { get; } = new();
    public Dictionary<string, AudioRoomCombine> RoomCombines { get; } = new();

    private void BuildMixers(VirtualRgpConfigModel config)
    {
        var controls = (config.Zones ?? new()).Where(z => z.Id != null && Zones.ContainsKey(z.Id))
            .SelectMany(z => (z.AudioControls ?? new()).Select(c => (Zone: Zones[z.Id], Control: c))).ToList();
        IEnumerable<AudioControl> Of(QscControlTypes type) =>
            controls.Where(c => c.Control.Type == type.ToString()).Select(c => c.Control);

        var mixersBuilt = true;
        BuildPart(Of(QscControlTypes.Mixer), c => c.Id, c => new AudioMixer(c), Mixers,
            _initialization.ReportMixerMapFailure, ok => mixersBuilt = ok);
        BuildPart(config.MixerMaps, m => m.Id, m => Mixers.ContainsKey(m.Id) ? m : throw new ArgumentException($"No mixer {m.Id}"),
            MixerMaps, _initialization.ReportMixerMapFailure, ok => _initialization.MarkMixerSystemCompleted(ok && mixersBuilt));

        var controlsBuilt = true;
        BuildPart(Of(QscControlTypes.Ppower), c => c.Id, c => new PhantomPower(c), PhantomPowers,
            _initialization.ReportMicrophoneFailure, ok => controlsBuilt = ok);
        BuildPart(Of(QscControlTypes.Toggle), c => c.Id, c => new InputToggle(c), InputToggles,
            _initialization.ReportMicrophoneFailure, ok => controlsBuilt &= ok);
        foreach (var (zone, control) in controls.Where(c => PhantomPowers.ContainsKey(c.Control.Id ?? "")))
            zone.PhantomPowers.Add(PhantomPowers[control.Id]);
        BuildPart(config.Microphones, m => m.MicId, Microphone, MicrophoneConfigs,
            _initialization.ReportMicrophoneFailure, ok => _initialization.MarkMicrophoneSystemCompleted(ok && controlsBuilt));

        // The start-up state has no room-combine part: a room combine that can't be built is logged and left out.
        BuildPart(Of(QscControlTypes.RoomCombiner), c => c.Id, c => new AudioRoomCombine(c), RoomCombines, (_, _) => { }, _ => { });
    }

    /// <summary>A microphone whose phantom power and line-level toggle, where it names them, exist.</summary>
    private MicConfig Microphone(MicConfig mic)
    {
        if (mic.PhantomPowerId != null && !PhantomPowers.ContainsKey(mic.PhantomPowerId))
            throw new ArgumentException($"No phantom power {mic.PhantomPowerId}");
        if (mic.LineLevelId != null && !InputToggles.ContainsKey(mic.LineLevelId))
            throw new ArgumentException($"No input toggle {mic.LineLevelId}");
        return mic;
    }

    /// <summary>The mixer with this id (a MixerId converts to it); throws for an unknown id.</summary>
    public AudioMixer GetMixer(string mixerId) => Find(Mixers, mixerId, "mixer");

    public PhantomPower GetPhantomPower(string id) => Find(PhantomPowers, id, "phantom power");

    public InputToggle GetInputToggle(string id) => Find(InputToggles, id, "input toggle");

    public AudioRoomCombine GetRoomCombine(string combineId) => Find(RoomCombines, combineId, "room combine");

    public Task SetMixerPatchInfo(string info)
    {
        _mixerPatchInfo = info ?? string.Empty;
        return Task.CompletedTask;
    }

    public Task<string> GetMixerPatchInfo() => Task.FromResult(_mixerPatchInfo);

    private static T Find<T>(Dictionary<string, T> from, string id, string what) =>
        id != null && from.TryGetValue(id, out var found) ? found : throw new KeyNotFoundException($"No {what} {id}");
}
