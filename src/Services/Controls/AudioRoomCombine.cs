using Renravio.Core.Sub.ConfigFile;
using RenravioInterfaces;

namespace Renravio.Core.Sub.Services.Controls;

/// <summary>
/// A room combiner of the DSP (an audio control of type RoomCombiner; Option "Walls" gives the
/// number of walls, numbered from 1). Each wall keeps whether it is open and its config string
/// (empty when cleared).
/// </summary>
public class AudioRoomCombine : IAudioRoomCombine
{
    private readonly bool[] _walls;
    private readonly string[] _configs;

    public AudioRoomCombine(AudioControl config)
    {
        Id = config.Id;
        MaxWalls = int.Parse(config.Options?.GetValueOrDefault("Walls") ?? throw new ArgumentException("Option Walls is missing"));
        if (MaxWalls < 1)
            throw new ArgumentException("A room combine needs at least one wall");
        _walls = new bool[MaxWalls];
        _configs = Enumerable.Repeat(string.Empty, MaxWalls).ToArray();
    }

    public string Id { get; }
    public int MaxWalls { get; }

    public Task<bool> GetWallStatus(int wall) => Task.FromResult(_walls[Wall(wall)]);

    public Task<string> GetWallConfigStatus(int wall) => Task.FromResult(_configs[Wall(wall)]);

    public Task SetWallConfig(int wall, string config)
    {
        _configs[Wall(wall)] = config ?? string.Empty;
        return Task.CompletedTask;
    }

    public Task SetWall(int wall, bool state)
    {
        _walls[Wall(wall)] = state;
        return Task.CompletedTask;
    }

    /// <summary>The combine holds its state itself, so there is nothing to fetch.</summary>
    public Task GetStatus() => Task.CompletedTask;

    public Task<object> GetAllWallConfigStatus() =>
        Task.FromResult<object>(Enumerable.Range(1, MaxWalls).ToDictionary(w => w, w => _configs[w - 1]));

    private int Wall(int wall) => wall >= 1 && wall <= MaxWalls ? wall - 1
        : throw new ArgumentOutOfRangeException(nameof(wall), wall, $"Room combine {Id} has walls 1 to {MaxWalls}");
}
