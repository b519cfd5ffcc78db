using RenravioInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.ConfigFile
{
    /// <summary>
    /// Gate or door entry configuration that implements IEntrySystem. It covers two separate
    /// mechanisms, movement (open, close, stop) and the lock (lock, unlock, buzz), and each has its
    /// own state and timers.
    /// </summary>
    public class EntrySystem : IEntrySystem
    {

        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string IpAddress { get; set; }
        public int PortNumber { get; set; }
        public Task<bool> MoveOpen()
        {
            throw new NotImplementedException();
        }
        public Task<bool> MoveClose()
        {
            throw new NotImplementedException();
        }
        public Task<bool> MoveStop()
        {
            throw new NotImplementedException();
        }
        public Task<DoorMovementState> GetMovementState()
        {
            throw new NotImplementedException();
        }
        public Task<int> GetMovementRemainingTimeSeconds()
        {
            throw new NotImplementedException();
        }
        public Task<int> GetMovementTotalTimeSeconds()
        {
            throw new NotImplementedException();
        }
        public Task<bool> Lock()
        {
            throw new NotImplementedException();
        }
        public Task<bool> Unlock()
        {
            throw new NotImplementedException();
        }
        public Task<bool> Buzz(int timeInSeconds)
        {
            throw new NotImplementedException();
        }
        public Task<LockState> GetLockState()
        {
            throw new NotImplementedException();
        }
        public Task<int> GetLockBuzzTimeRemainingSeconds()
        {
            throw new NotImplementedException();
        }
        public Task<int> GetLockBuzzTimeTotalSeconds()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The timing settings are whole seconds and default to 0 when they are not configured.
        /// Open and close are set separately because the two travel times can differ.
        /// </summary>
        public string ControlId { get; set; }
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public int MovementOpenTimeSeconds { get; set; }
        public int MovementCloseTimeSeconds { get; set; }
        public int LockBuzzTimeSeconds { get; set; }
        /// <summary>
        /// Movement and lock events report separately: the state enums, and the remaining and total
        /// seconds for each timed action.
        /// </summary>
        public event EventHandler<DoorMovementState> MovementStateChanged;
        public event EventHandler<int> MovementRemainingTimeSecondsChanged;
        public event EventHandler<int> MovementTotalTimeSecondsChanged;
        public event EventHandler<LockState> LockStateChanged;
        public event EventHandler<int> LockBuzzTimeRemainingSecondsChanged;
        public event EventHandler<int> LockBuzzTimeTotalSecondsChanged;

        /// <summary>
        /// This starts empty rather than null, like Options.
        /// </summary>
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }
}
