/*
 * Holds a level that Set either changes at once or moves toward a target in 50 ms steps on a task
 * that is not awaited. A later Set cancels any running ramp. Value is written only under _lock,
 * and the ramp checks its token inside that lock, so a cancelled ramp never overwrites a newer
 * level.
 */
namespace Renravio.Core.Sub.Services.Controls;

/// <summary>A level that is set at once, or moves to its target over a ramp (seconds).</summary>
public class RampedLevel
{
    private static readonly TimeSpan Step = TimeSpan.FromMilliseconds(50);
    private readonly object _lock = new();
    private CancellationTokenSource _ramp;

    public RampedLevel(double value) => Value = value;

    public double Value { get; private set; }

    public void Set(double target, int rampSeconds)
    {
        CancellationTokenSource ramp;
        lock (_lock)
        {
            _ramp?.Cancel();
            _ramp = null;
            if (rampSeconds <= 0)
            {
                Value = target;
                return;
            }
            ramp = _ramp = new CancellationTokenSource();
        }
        // The ramp starts from the Value held at this moment, so a ramp begun mid-ramp continues
        // from wherever the earlier one stopped.
        _ = Ramp(Value, target, TimeSpan.FromSeconds(rampSeconds), ramp.Token);
    }

    private async Task Ramp(double from, double to, TimeSpan time, CancellationToken token)
    {
        var start = DateTime.UtcNow;
        try
        {
            while (true)
            {
                await Task.Delay(Step, token);
                // Example: a 2 s ramp from 0 to 100 read after 500 ms gives part 0.25 and Value
                // 25. Part is capped at 1, so the last step lands exactly on the target.
                var part = Math.Min(1, (DateTime.UtcNow - start) / time);
                lock (_lock)
                {
                    if (token.IsCancellationRequested)
                        return;
                    Value = from + (to - from) * part;
                }
                if (part >= 1)
                    return;
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
