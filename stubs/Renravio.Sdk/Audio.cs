// Stand-in for the controller SDK's audio interfaces (RenravioInterfaces).
namespace RenravioInterfaces;

/// <summary>
/// One router output of an audio zone: its id and the DSP output it drives.
/// </summary>
public interface IAudioRouter
{
    string Id { get; }
    int Output { get; }
}

/// <summary>
/// A room combiner: walls numbered from 1 that open or close, each with a config string.
/// </summary>
public interface IAudioRoomCombine
{
    int MaxWalls { get; }
    Task<bool> GetWallStatus(int wall);
    Task<string> GetWallConfigStatus(int wall);
    Task SetWallConfig(int wall, string config);
    Task SetWall(int wall, bool state);
    Task GetStatus();
    Task<object> GetAllWallConfigStatus();
}
