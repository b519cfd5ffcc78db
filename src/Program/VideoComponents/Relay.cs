using Renravio.Core.Sub.ConfigFile;
using Serilog;

namespace Renravio.Core.Sub.Program.VideoComponents;

/// <summary>
/// A relay of a relay card. The relay is a device: the class keeps whether its contact is closed.
/// A pulse closes it and opens it again after the pulse length (milliseconds); a close or open
/// ends a running pulse.
/// </summary>
public class Relay
{
    private readonly ILogger _log = Log.ForContext<Relay>();
    private readonly object _lock = new();
    private CancellationTokenSource _pulse;

    public Relay(RelaySettings settings)
    {
        Id = settings.Id;
    }

    public string Id { get; }
    public bool IsClosed { get; private set; }

    public void Close() => Set(true, null);

    public void Open() => Set(false, null);

    public void Pulse(int pulseLength)
    {
        var pulse = new CancellationTokenSource();
        Set(true, pulse);
        _ = OpenAfter(pulseLength, pulse);
    }

    private void Set(bool closed, CancellationTokenSource pulse)
    {
        lock (_lock)
        {
            _pulse?.Cancel();
            _pulse = pulse;
            IsClosed = closed;
        }
        _log.Debug("Relay {Id} {State}", Id, closed ? "closed" : "open");
    }

    private async Task OpenAfter(int milliseconds, CancellationTokenSource pulse)
    {
        try
        {
            await Task.Delay(milliseconds, pulse.Token);
            lock (_lock)
            {
                if (pulse.IsCancellationRequested)
                    return;
                _pulse = null;
                IsClosed = false;
            }
            _log.Debug("Relay {Id} open after a {Length}ms pulse", Id, milliseconds);
        }
        catch (OperationCanceledException)
        {
        }
    }
}
