/*
 * Keeps an entry system's state in memory as two separate channels, door movement and lock, and
 * each channel has its own one-second timer. Public commands take _sync and change state through
 * setters that raise an event only when the value changes. A started timer then counts the
 * remaining seconds down to an end state. Each channel also keeps a run counter that its stop step
 * bumps, so a tick from a replaced or stopped timer sees an old number and does nothing. Every
 * bool-returning command reports true, except Buzz, which can refuse.
 */
using RenravioInterfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.ConfigFile
{
    public class EntrySystem : IEntrySystem
    {

        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string IpAddress { get; set; }
        public int PortNumber { get; set; }
        /// <summary>
        /// No command leaves for the hardware: the entry system keeps its movement and lock state
        /// and counts each timed action down one second at a time. A movement takes the configured
        /// open or close seconds, then reaches its end state; a buzz unlocks for its seconds (the
        /// configured LockBuzzTimeSeconds when none are given), then locks again.
        /// </summary>
        private readonly ILogger _log = Log.ForContext<EntrySystem>();
        /// <summary>
        /// Guards every state field. Timer callbacks take it as well, so a tick never runs in the
        /// middle of a command. Events are raised while this lock is held.
        /// </summary>
        private readonly object _sync = new();
        private DoorMovementState _movementState = DoorMovementState.Closed;
        private int _movementRemainingSeconds;
        private int _movementTotalSeconds;
        private ITimer _movementTimer;
        /// <summary>
        /// StopMovementTimer bumps this counter. Each movement timer keeps the value it started
        /// with, and MovementTick ignores its ticks once the two differ.
        /// </summary>
        private int _movementRun;
        private LockState _lockState = LockState.Locked;
        private int _buzzRemainingSeconds;
        private int _buzzTotalSeconds;
        private ITimer _buzzTimer;
        /// <summary>
        /// Plays the same role for the buzz timer, and SetLock bumps it.
        /// </summary>
        private int _buzzRun;

        public Task<bool> MoveOpen()
        {
            lock (_sync) Move(DoorMovementState.Opening, DoorMovementState.Open, MovementOpenTimeSeconds);
            return Task.FromResult(true);
        }
        public Task<bool> MoveClose()
        {
            lock (_sync) Move(DoorMovementState.Closing, DoorMovementState.Closed, MovementCloseTimeSeconds);
            return Task.FromResult(true);
        }
        public Task<bool> MoveStop()
        {
            lock (_sync)
            {
                // Stopping only has an effect while the door is moving. In any other state the
                // call changes nothing and still reports true.
                if (_movementState is DoorMovementState.Opening or DoorMovementState.Closing)
                {
                    StopMovementTimer();
                    SetMovementRemaining(0);
                    SetMovementState(DoorMovementState.Stopped);
                }
            }
            return Task.FromResult(true);
        }
        public Task<DoorMovementState> GetMovementState()
        {
            return Task.FromResult(_movementState);
        }
        public Task<int> GetMovementRemainingTimeSeconds()
        {
            return Task.FromResult(_movementRemainingSeconds);
        }
        public Task<int> GetMovementTotalTimeSeconds()
        {
            return Task.FromResult(_movementTotalSeconds);
        }
        public Task<bool> Lock()
        {
            lock (_sync) SetLock(LockState.Locked);
            return Task.FromResult(true);
        }
        public Task<bool> Unlock()
        {
            lock (_sync) SetLock(LockState.Unlocked);
            return Task.FromResult(true);
        }
        public Task<bool> Buzz(int timeInSeconds)
        {
            // A positive argument takes priority; otherwise the configured time is used. For
            // example, Buzz(0) with LockBuzzTimeSeconds at 5 buzzes for 5 seconds. If both are
            // zero or below, the method returns false and leaves the lock untouched.
            var seconds = timeInSeconds > 0 ? timeInSeconds : LockBuzzTimeSeconds;
            if (seconds <= 0)
                return Task.FromResult(false);
            lock (_sync)
            {
                // SetLock ends any earlier buzz and bumps _buzzRun, so the run captured below ties
                // the new timer to this buzz alone.
                SetLock(LockState.Unlocked);
                _buzzTotalSeconds = seconds;
                // This event fires on every buzz, even when the total repeats, unlike the
                // remaining-time setter.
                LockBuzzTimeTotalSecondsChanged?.Invoke(this, seconds);
                SetBuzzRemaining(seconds);
                var run = _buzzRun;
                _buzzTimer = TimeProvider.System.CreateTimer(_ => BuzzTick(run), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            }
            return Task.FromResult(true);
        }
        public Task<LockState> GetLockState()
        {
            return Task.FromResult(_lockState);
        }
        public Task<int> GetLockBuzzTimeRemainingSeconds()
        {
            return Task.FromResult(_buzzRemainingSeconds);
        }
        public Task<int> GetLockBuzzTimeTotalSeconds()
        {
            return Task.FromResult(_buzzTotalSeconds);
        }

        public Task SetCommand(string command, string value)
        {
            // Commands are only logged and change no state.
            _log.Debug("{Name}: command {Command} = {Value}", Name, command, value);
            return Task.CompletedTask;
        }

        private void Move(DoorMovementState moving, DoorMovementState end, int seconds)
        {
            // Stopping first lets a new move replace one in progress. For example, MoveClose while
            // Opening restarts the count from the close time.
            StopMovementTimer();
            // Negative times count as zero. With zero seconds the door goes straight to its end
            // state, with no timer and no moving state in between.
            _movementTotalSeconds = Math.Max(0, seconds);
            // Raised on every move, even when the total is unchanged.
            MovementTotalTimeSecondsChanged?.Invoke(this, _movementTotalSeconds);
            SetMovementRemaining(_movementTotalSeconds);
            if (_movementTotalSeconds == 0)
            {
                SetMovementState(end);
                return;
            }
            SetMovementState(moving);
            var run = _movementRun;
            // With 3 seconds, remaining starts at 3. Ticks at 1, 2 and 3 seconds leave 2, 1 and 0,
            // and the last tick stops the timer and sets the end state.
            _movementTimer = TimeProvider.System.CreateTimer(_ => MovementTick(run, end), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        private void MovementTick(int run, DoorMovementState end)
        {
            lock (_sync)
            {
                // A tick from a disposed timer can still arrive if it was already dispatched. The
                // run check turns such a tick into a no-op.
                if (run != _movementRun)
                    return;
                SetMovementRemaining(_movementRemainingSeconds - 1);
                if (_movementRemainingSeconds > 0)
                    return;
                StopMovementTimer();
                SetMovementState(end);
            }
        }

        private void StopMovementTimer()
        {
            _movementTimer?.Dispose();
            _movementTimer = null;
            _movementRun++;
        }

        private void SetMovementState(DoorMovementState state)
        {
            // A repeated state raises no event, and SetMovementRemaining follows the same rule.
            if (_movementState == state)
                return;
            _movementState = state;
            MovementStateChanged?.Invoke(this, state);
        }

        private void SetMovementRemaining(int seconds)
        {
            if (_movementRemainingSeconds == seconds)
                return;
            _movementRemainingSeconds = seconds;
            MovementRemainingTimeSecondsChanged?.Invoke(this, seconds);
        }

        /// <summary>
        /// Sets the lock and ends a buzz that is running.
        /// </summary>
        private void SetLock(LockState state)
        {
            // This runs before the equality check. So Lock or Unlock in the current state still
            // cancels a running buzz and zeroes its remaining time, while the buzz total keeps its
            // last value.
            _buzzTimer?.Dispose();
            _buzzTimer = null;
            _buzzRun++;
            SetBuzzRemaining(0);
            if (_lockState == state)
                return;
            _lockState = state;
            LockStateChanged?.Invoke(this, state);
        }

        private void BuzzTick(int run)
        {
            lock (_sync)
            {
                if (run != _buzzRun)
                    return;
                SetBuzzRemaining(_buzzRemainingSeconds - 1);
                // With Buzz(3) the count goes 2, 1, 0, and the zero tick relocks, which also
                // disposes this timer.
                if (_buzzRemainingSeconds <= 0)
                    SetLock(LockState.Locked);
            }
        }

        private void SetBuzzRemaining(int seconds)
        {
            if (_buzzRemainingSeconds == seconds)
                return;
            _buzzRemainingSeconds = seconds;
            LockBuzzTimeRemainingSecondsChanged?.Invoke(this, seconds);
        }

        public string ControlId { get; set; }
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public int MovementOpenTimeSeconds { get; set; }
        public int MovementCloseTimeSeconds { get; set; }
        public int LockBuzzTimeSeconds { get; set; }
        public event EventHandler<DoorMovementState> MovementStateChanged;
        public event EventHandler<int> MovementRemainingTimeSecondsChanged;
        public event EventHandler<int> MovementTotalTimeSecondsChanged;
        public event EventHandler<LockState> LockStateChanged;
        public event EventHandler<int> LockBuzzTimeRemainingSecondsChanged;
        public event EventHandler<int> LockBuzzTimeTotalSecondsChanged;

        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }
}
