// Stand-in for the controller SDK's outdoor device interfaces (RenravioInterfaces): fire and water
// features, air-flow systems, entry systems (gate movement and lock) and doorbells.
using RenravioInterfaces.Devices;

namespace RenravioInterfaces;

public interface IFireFeature : IDevice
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

public interface IWaterFeature : IDevice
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

public interface IAirFlowSystem : IDevice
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
