using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Serilog;

namespace Renravio.Core.Sub.Program.VideoComponents;

/// <summary>
/// A display of a zone (the zone config's Video entries). The display is a device: the class keeps
/// the input, route, video mute, volume (0-100), mute and brightness (0-100) it is given and
/// reads them back. Brightness is supported when the DisplayControl's ControlCommands name a
/// brightness command. The lift and screen are driven through the relays their LiftControls name:
/// a pulse relay is pulsed for its PulseTime, a hold relay is closed and the other direction's
/// opened.
/// </summary>
public class Display
{
    private const int VolumeStep = 1;
    private const int BrightnessStep = 10;
    private static readonly string Off = Guid.Empty.ToString();

    private readonly ILogger _log = Log.ForContext<Display>();
    private readonly VideoControl _config;
    private string _route = Off;
    private bool _videoMute;
    private int _volume;
    private bool _muted;
    private int _brightness = 50;
    private readonly HeldButton _button = new();

    public Display(VideoControl config)
    {
        _config = config;
        Id = config.Id;
        AvailableSources = config.AvailableSources ?? new();
        var commands = config.DisplayControl?.ControlCommands;
        BrightnessSupported = !string.IsNullOrEmpty(commands?.BrightnessLevel)
            || !string.IsNullOrEmpty(commands?.BrightnessUp) || !string.IsNullOrEmpty(commands?.BrightnessDown);
    }

    public string Id { get; }
    public List<ZoneSourceConfig> AvailableSources { get; }
    public bool BrightnessSupported { get; }
    public int Input { get; private set; }
    public AccessoryStatus LiftStatus { get; private set; }
    public AccessoryStatus ScreenStatus { get; private set; }

    /// <summary>The routed source id; the empty GUID when the display is off.</summary>
    public string GetRoute() => _route;

    /// <summary>
    /// Turns the display on to the input of a source it offers, or off with the empty GUID.
    /// </summary>
    public bool SetRoute(string sourceId)
    {
        if (sourceId == Off)
            return DisplayOff();
        var source = AvailableSources.FirstOrDefault(s => s.Id == sourceId)
            ?? throw new ArgumentException($"Source {sourceId} is not available to display {Id}");
        Input = source.Input;
        _route = source.Id;
        _log.Information("Display {Id} on input {Input} for source {SourceId}", Id, Input, sourceId);
        return true;
    }

    /// <summary>
    /// Turns the display off. ZoneVideo passes true, ZoneAudioVideo nothing; no caller says what
    /// the flag is for.
    /// </summary>
    public bool DisplayOff(bool reserved = false)
    {
        _route = Off;
        _log.Information("Display {Id} off", Id);
        return true;
    }

    /// <summary>Turns the display on to an input; the route is the source on that input, if any.</summary>
    public void DisplaySetInput(int input)
    {
        Input = input;
        _route = AvailableSources.FirstOrDefault(s => s.Input == input)?.Id ?? Off;
    }

    public void VideoMute(bool state) => _videoMute = state;

    public bool GetVideoMute() => _videoMute;

    public void Reboot() => _log.Information("Display {Id} rebooted", Id);

    public int DisplayVolumeSet(int level) => _volume = Math.Clamp(level, 0, 100);

    public int DisplayVolumeGet() => _volume;

    /// <summary>While pressed, steps the volume up until 100; released, stops.</summary>
    public bool DisplayVolumeUpTrigger(bool state) => _button.Press(state, () => DisplayVolumeSet(_volume + VolumeStep));

    /// <summary>While pressed, steps the volume down until 0; released, stops.</summary>
    public bool DisplayVolumeDnTrigger(bool state) => _button.Press(state, () => DisplayVolumeSet(_volume - VolumeStep));

    /// <summary>Toggles the mute and answers the new state.</summary>
    public bool DisplayVolumeMuteTrigger() => _muted = !_muted;

    public int DisplayBrightnessUp() => DisplayBrightnessLevel(_brightness + BrightnessStep);

    public int DisplayBrightnessDown() => DisplayBrightnessLevel(_brightness - BrightnessStep);

    /// <summary>Sets the brightness (0-100); a display without brightness control refuses it.</summary>
    public int DisplayBrightnessLevel(int level)
    {
        if (!BrightnessSupported)
            throw new NotSupportedException($"Display {Id} does not support brightness");
        return _brightness = Math.Clamp(level, 0, 100);
    }

    public bool LiftRelayControl(bool up)
    {
        var lift = _config.LiftControls;
        if (lift?.HasLift != true)
            throw new InvalidOperationException($"Display {Id} has no lift");
        Drive(up ? lift.LiftUpControls : lift.LiftDownControls, up ? lift.LiftDownControls : lift.LiftUpControls);
        LiftStatus = up ? AccessoryStatus.Up : AccessoryStatus.Down;
        return true;
    }

    public bool ScreenRelayControl(bool up)
    {
        var screen = _config.LiftControls;
        if (screen?.HasScreen != true)
            throw new InvalidOperationException($"Display {Id} has no screen");
        Drive(up ? screen.ScreenUpControls : screen.ScreenDownControls, up ? screen.ScreenDownControls : screen.ScreenUpControls);
        ScreenStatus = up ? AccessoryStatus.Up : AccessoryStatus.Down;
        return true;
    }

    /// <summary>The relay id of a function (see RelayFunctions); empty when the display has none.</summary>
    public string GetRelayScreenId(RelayFunctions function)
    {
        var controls = _config.LiftControls;
        var relay = function switch
        {
            RelayFunctions.DisplayPowerOn => controls?.LiftUpControls ?? controls?.ScreenUpControls,
            RelayFunctions.DisplayPowerOff => controls?.LiftDownControls ?? controls?.ScreenDownControls,
            _ => null
        };
        return relay?.RelayId ?? "";
    }

    private static void Drive(DisplayRelayConfig relay, DisplayRelayConfig opposite)
    {
        var target = Find(relay);
        if (relay.Pulse)
        {
            target.Pulse(relay.PulseTime);
            return;
        }
        if (opposite != null)
            Find(opposite).Open();
        target.Close();
    }

    private static Relay Find(DisplayRelayConfig relay)
    {
        if (relay?.RelayId == null || !ProgramHelpers.Program.Relays.TryGetValue(relay.RelayId, out var found))
            throw new InvalidOperationException($"Relay {relay?.RelayId} not found");
        return found;
    }
}
