/*
 * Holds mute and gain for each input, output and crosspoint of a DSP mixer, sized from its config
 * options. Every public call first maps its 1-based channel numbers to array indexes through Input
 * and Output, which throw on out-of-range numbers, and only then reads or writes the matching
 * slot. Gains are stored in dB, and the percent forms convert through AudioZone.DbOf and
 * AudioZone.PercentOf in both directions.
 */
using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Services.Audio;

namespace Renravio.Core.Sub.Services.Controls;

/// <summary>
/// A mixer of the DSP (an audio control of type Mixer; Options "Inputs" and "Outputs" give its
/// size). Inputs and outputs are numbered from 1. Each input, output and crosspoint keeps its mute
/// and gain; the gain is held in dB and read in percent on the zones' scale (AudioZone.MinDb at
/// 0 %, AudioZone.MaxDb at 100 %). A gain set with a ramp (seconds) moves there on the clock.
/// </summary>
public class AudioMixer
{
    /// <summary>
    /// One ramped level for each input and each output, held in dB; index 0 is channel 1.
    /// </summary>
    private readonly RampedLevel[] _inputGains, _outputGains;
    /// <summary>
    /// Gain of each input-to-output crosspoint, indexed [input - 1, output - 1].
    /// </summary>
    private readonly RampedLevel[,] _crosspoints;
    private readonly bool[] _inputMutes, _outputMutes;

    public AudioMixer(AudioControl config)
    {
        Id = config.Id;
        // A missing Options map or key throws ArgumentException, and a value that is not an
        // integer makes int.Parse throw.
        MaxInputs = int.Parse(config.Options?.GetValueOrDefault("Inputs") ?? throw new ArgumentException("Option Inputs is missing"));
        MaxOutputs = int.Parse(config.Options?.GetValueOrDefault("Outputs") ?? throw new ArgumentException("Option Outputs is missing"));
        if (MaxInputs < 1 || MaxOutputs < 1)
            throw new ArgumentException("A mixer needs at least one input and one output");
        // Every gain, crosspoints included, starts at AudioZone.MaxDb (0 dB), which reads back as
        // 100 %; every mute starts off.
        _inputGains = Enumerable.Range(0, MaxInputs).Select(_ => new RampedLevel(AudioZone.MaxDb)).ToArray();
        _outputGains = Enumerable.Range(0, MaxOutputs).Select(_ => new RampedLevel(AudioZone.MaxDb)).ToArray();
        _crosspoints = new RampedLevel[MaxInputs, MaxOutputs];
        for (var i = 0; i < MaxInputs; i++)
        for (var o = 0; o < MaxOutputs; o++)
            _crosspoints[i, o] = new RampedLevel(AudioZone.MaxDb);
        _inputMutes = new bool[MaxInputs];
        _outputMutes = new bool[MaxOutputs];
    }

    public string Id { get; }
    public int MaxInputs { get; }
    public int MaxOutputs { get; }

    /// <summary>
    /// Mutes are plain flags with no ramp, and they leave the stored gain as it is.
    /// </summary>
    public Task SetInputMute(int input, bool value)
    {
        _inputMutes[Input(input)] = value;
        return Task.CompletedTask;
    }

    public Task SetOutputMute(int output, bool value)
    {
        _outputMutes[Output(output)] = value;
        return Task.CompletedTask;
    }

    public Task<bool> GetInputMute(int input) => Task.FromResult(_inputMutes[Input(input)]);
    public Task<bool> GetOutputMute(int output) => Task.FromResult(_outputMutes[Output(output)]);

    public Task SetInputGainPercent(int input, int value, int ramp) => SetPercent(_inputGains[Input(input)], value, ramp);
    public Task SetInputGainDb(int input, int value, int ramp) => SetDb(_inputGains[Input(input)], value, ramp);
    public Task SetOutputGainPercent(int output, int value, int ramp) => SetPercent(_outputGains[Output(output)], value, ramp);
    public Task SetOutputGainDb(int output, int value, int ramp) => SetDb(_outputGains[Output(output)], value, ramp);

    public Task SetInputOutputGainPercent(int input, int output, int value, int ramp) =>
        SetPercent(_crosspoints[Input(input), Output(output)], value, ramp);

    public Task SetInputOutputGainDb(int input, int output, int value, int ramp) =>
        SetDb(_crosspoints[Input(input), Output(output)], value, ramp);

    public Task<object> GetGainInputPercent(int input) => Percent(_inputGains[Input(input)]);
    public Task<double> GetGainInputDb(int input) => Db(_inputGains[Input(input)]);
    public Task<object> GetGainOutputPercent(int output) => Percent(_outputGains[Output(output)]);
    public Task<double> GetGainOutputDb(int output) => Db(_outputGains[Output(output)]);
    public Task<object> GetGainInputOutputPercent(int input, int output) => Percent(_crosspoints[Input(input), Output(output)]);
    public Task<double> GetGainInputOutputDb(int input, int output) => Db(_crosspoints[Input(input), Output(output)]);

    /// <summary>
    /// Turns a 1-based input number into its array index, so input 1 is slot 0; 0 or anything above
    /// MaxInputs throws ArgumentOutOfRangeException before any state changes.
    /// </summary>
    private int Input(int input) => input >= 1 && input <= MaxInputs ? input - 1
        : throw new ArgumentOutOfRangeException(nameof(input), input, $"Mixer {Id} has inputs 1 to {MaxInputs}");

    /// <summary>
    /// Same mapping for outputs, bounded by MaxOutputs.
    /// </summary>
    private int Output(int output) => output >= 1 && output <= MaxOutputs ? output - 1
        : throw new ArgumentOutOfRangeException(nameof(output), output, $"Mixer {Id} has outputs 1 to {MaxOutputs}");

    /// <summary>
    /// Clamps to 0-100 before converting to dB, so 50 is stored as -40 dB and 150 as 0 dB.
    /// </summary>
    private static Task SetPercent(RampedLevel gain, int percent, int ramp)
    {
        gain.Set(AudioZone.DbOf(Math.Clamp(percent, 0, 100)), ramp);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clamps to the zone scale's range, so -90 is stored as -80 dB and 6 as 0 dB.
    /// </summary>
    private static Task SetDb(RampedLevel gain, int db, int ramp)
    {
        gain.Set(Math.Clamp(db, AudioZone.MinDb, AudioZone.MaxDb), ramp);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reads the current ramped value back through PercentOf and rounds it to a whole percent,
    /// boxed as object; -40 dB reads 50 and -20 dB reads 75.
    /// </summary>
    private static Task<object> Percent(RampedLevel gain) =>
        Task.FromResult<object>((int)Math.Round(AudioZone.PercentOf(gain.Value)));

    /// <summary>
    /// The dB reading is the current ramped value rounded to two decimals.
    /// </summary>
    private static Task<double> Db(RampedLevel gain) => Task.FromResult(Math.Round(gain.Value, 2));
}
