using Renravio.Core.Sub.ConfigFile;

namespace Renravio.Core.Sub.Services.Controls;

/// <summary>
/// The phantom power of one DSP input channel (an audio control of type Ppower; its Output is the
/// channel). It keeps the state it is set to.
/// </summary>
public class PhantomPower
{
    private bool _on;

    public PhantomPower(AudioControl config)
    {
        Id = config.Id;
        Output = config.Output;
    }

    public string Id { get; }
    public int Output { get; }

    public Task SetPhantomPower(bool value)
    {
        _on = value;
        return Task.CompletedTask;
    }

    public bool GetPhantomPower() => _on;
}

/// <summary>
/// A DSP input toggle (an audio control of type Toggle), here the mic/line-level switch; its Output
/// is the input channel it switches. It keeps the state of each input it is set for (off until set).
/// </summary>
public class InputToggle
{
    private readonly Dictionary<int, bool> _states = new();

    public InputToggle(AudioControl config)
    {
        Id = config.Id;
        Input = config.Output;
    }

    public string Id { get; }
    public int Input { get; }

    public Task SetToggleState(int input, bool state)
    {
        lock (_states)
            _states[input] = state;
        return Task.CompletedTask;
    }

    public bool GetToggleStatus(int input)
    {
        lock (_states)
            return _states.GetValueOrDefault(input);
    }
}
