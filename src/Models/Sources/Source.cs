using System.Collections.Concurrent;
using Renravio.Core.Sub.ConfigFile;
using Serilog;

namespace Renravio.Core.Sub.Models.Sources;

/// <summary>
/// A source (player, receiver, set-top box) with digital, analog and serial signals by index. The
/// source is a device: it keeps the values sent to it and reads them back. Only a controllable
/// source takes signals or a reboot request.
/// </summary>
public class Source
{
    private readonly ILogger _log = Log.ForContext<Source>();
    private readonly ConcurrentDictionary<int, bool> _digitals;
    private readonly ConcurrentDictionary<int, ushort> _analogs;
    private readonly ConcurrentDictionary<int, string> _serials;

    public Source(SourceConfig config)
    {
        Id = config.Id;
        Name = config.Name;
        Controllable = config.Controllable;
        _digitals = new(config.Digitals ?? new());
        _analogs = new(config.Analogs ?? new());
        _serials = new(config.Serials ?? new());
    }

    public string Id { get; }
    public string Name { get; }
    public bool Controllable { get; }

    public IEnumerable<int> GetDigitalKeys() => _digitals.Keys.Order();
    public IEnumerable<int> GetAnalogKeys() => _analogs.Keys.Order();
    public IEnumerable<int> GetSerialKeys() => _serials.Keys.Order();

    /// <summary>A signal that was never set reads as false, 0 or "".</summary>
    public bool GetDigital(int number) => _digitals.GetValueOrDefault(number);
    public ushort GetAnalog(int number) => _analogs.GetValueOrDefault(number);
    public string GetSerial(int number) => _serials.GetValueOrDefault(number) ?? "";

    public void SendDigital(int number, bool value) => _digitals[Check(number)] = value;
    public void SendAnalog(int number, ushort value) => _analogs[Check(number)] = value;
    public void SendSerial(int number, string value) => _serials[Check(number)] = value ?? "";

    /// <summary>The answer contains "Error" when the source refuses the reboot.</summary>
    public Task<string> RequestReboot()
    {
        if (!Controllable)
            return Task.FromResult($"Error: source {Id} is not controllable");
        _log.Information("Reboot of source {Id} requested", Id);
        return Task.FromResult($"Reboot of source {Id} requested");
    }

    private int Check(int number)
    {
        if (!Controllable)
            throw new InvalidOperationException($"Source {Id} is not controllable");
        return number;
    }
}

/// <summary>
/// The stream endpoint of a source: its route (multicast and unicast address) and the
/// time-to-live its packets are sent with.
/// </summary>
public class SourceEndpoint
{
    private int _ttl;

    public SourceEndpoint(SourceConfig config)
    {
        SetTtl(config.Ttl);
    }

    /// <summary>A time-to-live is 1 to 255 hops.</summary>
    public void SetTtl(int ttl)
    {
        if (ttl is < 1 or > 255)
            throw new ArgumentOutOfRangeException(nameof(ttl), ttl, "A time-to-live is 1 to 255");
        _ttl = ttl;
    }

    public int GetTtl() => _ttl;
}
