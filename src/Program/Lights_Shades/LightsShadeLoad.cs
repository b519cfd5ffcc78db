using System.Globalization;
using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using RenravioInterfaces;

namespace Renravio.Core.Sub.Program.Lights_Shades;

/// <summary>
/// One load of the lighting/shade processor: a dimmer or colour fixture, or a shade motor. The
/// processor is a device, so this class keeps what the load was set to and runs the ramps itself.
/// Levels are in the load's own units, 0 to the option "MaxLevel" (default 65535); the percent is
/// derived from them. A shade's option "TravelTime" (seconds from closed to open) makes each move
/// take its share of that time, so a move can be stopped on its way.
/// </summary>
public class LightsShadeLoad
{
    private const int RampStepMilliseconds = 50;
    private readonly object _sync = new();
    private CancellationTokenSource _ramp;
    private int _level;

    internal LightsShadeLoad(ShadeAreaLoadJson config, LoadType loadType)
    {
        LoadType = loadType;
        Metadata = config.Metadata ?? new Dictionary<string, string>();
        var options = config.Options ?? new Dictionary<string, string>();
        MaxLevel = options.TryGetValue("MaxLevel", out var max) ? Math.Max(1, int.Parse(max, CultureInfo.InvariantCulture)) : 65535;
        TravelTime = options.TryGetValue("TravelTime", out var travel) ? double.Parse(travel, CultureInfo.InvariantCulture) : 0;
    }

    public LoadType LoadType { get; }
    public Dictionary<string, string> Metadata { get; }

    /// <summary>The current level in the load's own units (mid-ramp, the level reached so far).</summary>
    public int Level
    {
        get { lock (_sync) return _level; }
    }

    internal int MaxLevel { get; }
    internal double TravelTime { get; }
    internal bool Parked { get; set; }
    internal int Kelvin { get; private set; }
    internal int Hue { get; private set; }
    internal int Saturation { get; private set; }
    internal string Mode { get; private set; } = LightingHelpers.ModeMono;

    /// <summary>
    /// Goes to the level (clamped to 0..MaxLevel) at once, or in steps over the ramp seconds (a
    /// shade: over its travel time). A new level or Stop ends a running ramp where it is.
    /// </summary>
    public void SetLevel(int level, int ramp = 0)
    {
        level = Math.Clamp(level, 0, MaxLevel);
        lock (_sync)
        {
            _ramp?.Cancel();
            _ramp = null;
            var seconds = Math.Max(ramp, TravelTime * Math.Abs(level - _level) / MaxLevel);
            if (seconds <= 0 || level == _level)
            {
                _level = level;
                return;
            }

            var steps = Math.Max(1, (int)(seconds * 1000 / RampStepMilliseconds));
            var values = new RampFactory(Math.Max(1, Math.Abs(level - _level) / (double)steps), 0, MaxLevel)
                .ComputeFixedIntervalRampIntegers(_level, level);
            _ramp = new CancellationTokenSource();
            _ = RunRamp(values, TimeSpan.FromMilliseconds(seconds * 1000 / values.Length), _ramp.Token);
        }
    }

    public void SetLevelPercent(int level, int ramp) => SetLevel(ToLevel(level), ramp);

    public int GetLoadPercent() => (int)Math.Round(Level * 100.0 / MaxLevel);

    public string GetMode() => Mode;

    public int GetKelvin() => Kelvin;

    public int[] GetHueSaturation() => new[] { Hue, Saturation };

    /// <summary>Open (a shade) or full on.</summary>
    public void On() => SetLevel(MaxLevel);

    /// <summary>Close (a shade) or off.</summary>
    public void Off() => SetLevel(0);

    /// <summary>Ends a running move or ramp at the level reached.</summary>
    public void Stop()
    {
        lock (_sync)
        {
            _ramp?.Cancel();
            _ramp = null;
        }
    }

    internal int ToLevel(int percent) => (int)Math.Round(Math.Clamp(percent, 0, 100) * MaxLevel / 100.0);

    internal void SetKelvin(int kelvin)
    {
        Kelvin = kelvin;
        Mode = LightingHelpers.ModeCCT;
    }

    internal void SetHueSaturation(int hue, int saturation)
    {
        Hue = Math.Clamp(hue, 0, 360);
        Saturation = Math.Clamp(saturation, 0, 100);
        Mode = LightingHelpers.ModeColor;
    }

    internal void SetEffect(int effectNumber)
    {
        Mode = LightingHelpers.ModeEffect;
    }

    private async Task RunRamp(int[] values, TimeSpan interval, CancellationToken token)
    {
        try
        {
            foreach (var value in values)
            {
                await Task.Delay(interval, token);
                lock (_sync)
                {
                    if (token.IsCancellationRequested)
                        return;
                    _level = value;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
