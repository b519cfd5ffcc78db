using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Services.Controls;
using RenravioInterfaces;
using Serilog;

namespace Renravio.Core.Sub.Services.Audio;

/// <summary>
/// An audio zone of the DSP. The DSP is a device: the zone keeps the level, mute, route and
/// settings it is given and reads them back. The level is held in percent; in dB it is the same
/// level on a linear scale from MinDb (0 %) to MaxDb (100 %).
/// Settings come from the zone's Options: MaxVolume, StartupVolume, StartupRamp (seconds), Bass,
/// Treble and Volume (the level at start, else the startup level).
/// </summary>
public partial class AudioZone
{
    public const double MinDb = -80;
    public const double MaxDb = 0;
    private const int ButtonStep = 1;
    private static readonly string Off = Guid.Empty.ToString();

    private readonly ILogger _log = Log.ForContext<AudioZone>();
    private readonly ZoneConfig _config;
    private readonly RampedLevel _level;
    private bool _muted;
    private string _route = Off;
    private readonly HeldButton _button = new();

    public AudioZone(ZoneConfig config)
    {
        _config = config;
        Id = config.Id;
        MaxVolume = Option("MaxVolume", 100);
        StartupVolumeLevel = Option("StartupVolume", 50);
        StartupRampTime = Option("StartupRamp", 0);
        Bass = Option("Bass", 0);
        Treble = Option("Treble", 0);
        _level = new RampedLevel(Math.Clamp(StartupVolumeLevel, 0, 100));
        AvailableSources = config.AvailableAudioSources ?? new();
        Followers = config.Follows ?? new();
        AudioRouter = (config.AudioControls ?? new())
            .Where(c => c.Type == nameof(QscControlTypes.Router))
            .ToDictionary(c => c.Id, c => (IAudioRouter)new AudioRouter(c.Id, c.Output));
    }

    public string Id { get; }
    public int MaxVolume { get; set; }
    public int StartupVolumeLevel { get; set; }
    public int StartupRampTime { get; set; }
    public int Bass { get; set; }
    public int Treble { get; set; }
    public List<AudioZoneSourceConfig> AvailableSources { get; }
    /// <summary>Zones that take this zone's route whenever it is set.</summary>
    public List<string> Followers { get; }
    public Dictionary<string, IAudioRouter> AudioRouter { get; }

    /// <summary>Sets the level (0-100 %), at once or over ramp seconds.</summary>
    public Task<bool> SetVolumePercent(int level, int ramp = 0)
    {
        _level.Set(Math.Clamp(level, 0, 100), ramp);
        return Task.FromResult(true);
    }

    public Task<bool> SetVolumeDb(int level, int ramp)
    {
        _level.Set(PercentOf(Math.Clamp(level, MinDb, MaxDb)), ramp);
        return Task.FromResult(true);
    }

    public Task<int> GetVolumePercent() => Task.FromResult((int)Math.Round(_level.Value));

    public Task<double> GetVolumeDb() => Task.FromResult(Math.Round(DbOf(_level.Value), 2));

    /// <summary>dB on the linear scale from MinDb at 0 % to MaxDb at 100 %.</summary>
    public static double DbOf(double percent) => MinDb + percent * (MaxDb - MinDb) / 100;

    public static double PercentOf(double db) => (db - MinDb) * 100 / (MaxDb - MinDb);

    /// <summary>The level as a share of the zone's max volume (100 = at the max).</summary>
    public Task<int> GetZoneVolumeMaxScaled(int percent) =>
        Task.FromResult(MaxVolume <= 0 ? 0 : Math.Min(100, (int)Math.Round(percent * 100.0 / MaxVolume)));

    /// <summary>The zone keeps its settings; the DSP stand-in has nothing more to apply.</summary>
    public Task UpdateZoneSettings()
    {
        _log.Information("Zone {Id} settings: max {Max}, startup {Startup} over {Ramp}s, bass {Bass}, treble {Treble}",
            Id, MaxVolume, StartupVolumeLevel, StartupRampTime, Bass, Treble);
        return Task.CompletedTask;
    }

    public Task<bool> SetMuteState(bool state)
    {
        _muted = state;
        return Task.FromResult(true);
    }

    public Task<bool> GetMuteState() => Task.FromResult(_muted);

    /// <summary>The routed source id; the empty GUID when the zone is off.</summary>
    public Task<string> GetARoute() => Task.FromResult(_route);

    /// <summary>
    /// Routes a source available to the zone, or turns the zone off with the empty GUID. Each router
    /// takes the source's input (a stereo source: input, input + 1, ...), 0 when off. A zone turned
    /// on from off goes to its startup level over its startup ramp.
    /// </summary>
    public Task<bool> SetRoute(string sourceId) => Route(sourceId == Off ? null
        : AvailableSources.FirstOrDefault(s => s.Id == sourceId)
          ?? throw new ArgumentException($"Source {sourceId} is not available to zone {Id}"));

    /// <summary>
    /// The same route by the source's input (0 = off): the available source on that input,
    /// preferring one of the same stereo setting.
    /// </summary>
    public Task<bool> SetARoute(int input, bool? stereo) => Route(SourceOnInput(input, stereo));

    private AudioZoneSourceConfig SourceOnInput(int input, bool? stereo) => input == 0 ? null
        : AvailableSources.Where(s => s.Input == input).OrderBy(s => s.Stereo == stereo ? 0 : 1).FirstOrDefault()
          ?? throw new ArgumentException($"No source on input {input} is available to zone {Id}");

    private async Task<bool> Route(AudioZoneSourceConfig source)
    {
        var off = source == null;
        var wasOff = _route == Off;
        _route = off ? Off : source.Id;
        var routers = AudioRouter.Values.Cast<AudioRouter>().ToList();
        for (var i = 0; i < routers.Count; i++)
            routers[i].Input = off ? 0 : source.Input + (source.Stereo == true ? i : 0);
        if (wasOff && !off)
            await SetVolumePercent(Math.Min(StartupVolumeLevel, MaxVolume), StartupRampTime);
        return true;
    }

    /// <summary>
    /// Gives each follower zone the same route; a follower to which the source isn't available is
    /// left as it is. Answers, per follower, whether it was routed.
    /// </summary>
    public async Task<Dictionary<string, bool>> SetFollowers(string sourceId)
    {
        var status = new Dictionary<string, bool>();
        foreach (var id in Followers)
        {
            var follower = ProgramHelpers.Program.Zones.GetValueOrDefault(id);
            var routable = follower != null && (sourceId == Off || follower.AvailableSources.Any(s => s.Id == sourceId));
            if (routable)
                await follower.SetRoute(sourceId);
            status[id] = routable;
        }
        return status;
    }

    /// <summary>The followers by input (0 = off): they take this zone's source on that input.</summary>
    public Task<Dictionary<string, bool>> SetFollowers(int input, bool stereo) =>
        SetFollowers(SourceOnInput(input, stereo)?.Id ?? Off);

    /// <summary>While pressed, steps the level up until the max volume; released, stops.</summary>
    public bool VolumeUpTrigger(bool state) => _button.Press(state, () => StepLevel(ButtonStep));

    /// <summary>While pressed, steps the level down until 0; released, stops.</summary>
    public bool VolumeDnTrigger(bool state) => _button.Press(state, () => StepLevel(-ButtonStep));

    private void StepLevel(int step)
    {
        var next = Math.Round(_level.Value) + step;
        if (next >= 0 && next <= Math.Min(100, MaxVolume))
            _level.Set(next, 0);
    }

    private int Option(string key, int fallback) =>
        _config.Options != null && _config.Options.TryGetValue(key, out var value) ? int.Parse(value) : fallback;
}

/// <summary>A router output of a zone and the DSP input it takes (0 = none).</summary>
public class AudioRouter : IAudioRouter
{
    public AudioRouter(string id, int output)
    {
        Id = id;
        Output = output;
    }

    public string Id { get; }
    public int Output { get; }
    public int Input { get; set; }
}

/// <summary>
/// A running fade of a zone's volume from its level at the start to the target, over FadeSeconds.
/// </summary>
public class ZoneVolumeFade
{
    private readonly CancellationTokenSource _cancel = new();

    public ZoneVolumeFade(string triggerId, string zoneId, int startLevel, int targetLevel, int fadeSeconds)
    {
        TriggerId = triggerId;
        ZoneId = zoneId;
        StartLevel = startLevel;
        TargetLevel = targetLevel;
        FadeSeconds = fadeSeconds;
    }

    public string TriggerId { get; }
    public string ZoneId { get; }
    public int StartLevel { get; }
    public int TargetLevel { get; }
    public int FadeSeconds { get; }
    public DateTime StartedAt { get; } = DateTime.UtcNow;

    internal CancellationToken Token => _cancel.Token;

    internal void Cancel() => _cancel.Cancel();
}
