namespace Renravio.Core.Sub.Helpers;

/// <summary>
/// A press-and-hold button: while it is held, its step runs at once and then every 100 ms; a
/// release, or a new press, stops the steps of the last one.
/// </summary>
public class HeldButton
{
    private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(100);
    private readonly object _lock = new();
    private CancellationTokenSource _held;

    /// <summary>Pressed starts the steps and answers true; released stops them and answers false.</summary>
    public bool Press(bool pressed, Action step)
    {
        CancellationTokenSource held;
        lock (_lock)
        {
            _held?.Cancel();
            _held = null;
            if (!pressed)
                return false;
            held = _held = new CancellationTokenSource();
        }
        _ = StepWhileHeld(step, held.Token);
        return true;
    }

    private static async Task StepWhileHeld(Action step, CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                step();
                await Task.Delay(Interval, token);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
