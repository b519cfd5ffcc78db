using Renravio.Core.Sub.Services.Controls;

namespace Renravio.Core.Sub.Services.Audio;

/// <summary>
/// The zone's part in the mixer and microphones: its phantom powers, and setting one of its routers
/// by source (the mixer's source select).
/// </summary>
public partial class AudioZone
{
    public List<PhantomPower> PhantomPowers { get; } = new();

    /// <summary>Gives one router the input of a source available to the zone (0 for the empty GUID); the zone's route reads that source.</summary>
    public Task SetRouter(string routerId, string sourceId)
    {
        var router = (AudioRouter)AudioRouter[routerId];
        router.Input = sourceId == Off ? 0 : AvailableSources.FirstOrDefault(s => s.Id == sourceId)?.Input
            ?? throw new ArgumentException($"Source {sourceId} is not available to zone {Id}");
        _route = sourceId;
        return Task.CompletedTask;
    }

    /// <summary>The available source whose input the router takes; the empty GUID when none.</summary>
    public Task<object> GetRouter(string routerId)
    {
        var input = ((AudioRouter)AudioRouter[routerId]).Input;
        return Task.FromResult<object>(AvailableSources.FirstOrDefault(s => s.Input == input)?.Id ?? Off);
    }
}
