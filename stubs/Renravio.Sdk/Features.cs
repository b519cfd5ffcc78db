// Stand-in for the controller SDK's outdoor device interfaces (RenravioInterfaces): fire and water
// features, air-flow systems, entry systems (gate movement and lock) and doorbells.
using RenravioInterfaces.Devices;

namespace RenravioInterfaces;

/// <summary>
/// What fire and water features and air-flow systems share: a level (0 = off) and an auto-off delay.
/// </summary>
public interface IFeature : IDevice
{
    Task<bool> On();
    Task<bool> Off();
    Task<int> GetState();
    Task<int> UpdateState(int state);
    Task<int> GetDelayTimeRemainingMinutes();
    Task<int> GetDelayTimeTotalMinutes();
    Task<int> UpdateDelayTimeRemainingMinutes(int time);
    Task<int> TriggerWithoutSave(int state, int delayTimeMinutes);
}

public interface IFireFeature : IFeature
{
}

public interface IWaterFeature : IFeature
{
}

public interface IAirFlowSystem : IFeature
{
}

public interface IEntrySystem : IDevice
{
    Task<bool> MoveOpen();
    Task<bool> MoveClose();
    Task<bool> MoveStop();
    Task<DoorMovementState> GetMovementState();
    Task<int> GetMovementRemainingTimeSeconds();
    Task<int> GetMovementTotalTimeSeconds();
    Task<bool> Lock();
    Task<bool> Unlock();
    Task<bool> Buzz(int timeInSeconds);
    Task<LockState> GetLockState();
    Task<int> GetLockBuzzTimeRemainingSeconds();
    Task<int> GetLockBuzzTimeTotalSeconds();
}

public interface IDoorbell
{
    string EntrySystemId { get; }
}

public enum DoorMovementState
{
    Closed,
    Opening,
    Open,
    Closing,
    Stopped
}

public enum LockState
{
    Locked,
    Unlocked
}
