using RenravioInterfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.ConfigFile
{
    /// <summary>
    /// Fire feature configuration that implements IFireFeature. The device is addressed by
    /// IpAddress, PortNumber and ControlId. Options and Metadata start empty rather than null, so
    /// callers can read keys without a null check.
    /// </summary>
    public class FireFeature : IFireFeature
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string IpAddress { get; set; }
        public int PortNumber { get; set; }
        public string ControlId { get; set; }
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();


        /// <summary>
        /// No command leaves for the hardware: the feature keeps its level (0 = off), the level On
        /// turns it to, the saved auto-off delay and the running countdown, one tick a minute.
        /// </summary>
        private readonly ILogger _log = Log.ForContext<FireFeature>();
        private readonly object _sync = new();
        private int _state;
        private int _level = 1;
        private int _delayTotalMinutes;
        private int _delayRemainingMinutes;
        private ITimer _countdown;
        private int _countdownRun;
        internal TimeProvider Clock { get; set; } = TimeProvider.System;

        public Task<bool> On()
        {
            lock (_sync) Run(_level, _delayTotalMinutes);
            return Task.FromResult(true);
        }
        public Task<bool> Off()
        {
            lock (_sync) Run(0, 0);
            return Task.FromResult(true);
        }
        public Task<int> GetState()
        {
            return Task.FromResult(_state);
        }
        public Task<int> UpdateState(int state)
        {
            lock (_sync)
            {
                if (state > 0)
                    _level = state;
                if (state <= 0 || _state == 0)
                    Run(state, _delayTotalMinutes);
                else
                    SetState(state);
                return Task.FromResult(_state);
            }
        }
        public Task<int> GetDelayTimeRemainingMinutes()
        {
            return Task.FromResult(_delayRemainingMinutes);
        }
        public Task<int> GetDelayTimeTotalMinutes()
        {
            return Task.FromResult(_delayTotalMinutes);
        }
        public Task<int> UpdateDelayTimeRemainingMinutes(int time)
        {
            lock (_sync)
            {
                _delayTotalMinutes = Math.Max(0, time);
                DelayTimeTotalMinutesChanged?.Invoke(this, _delayTotalMinutes);
                if (_state > 0)
                    StartCountdown(_delayTotalMinutes);
                return Task.FromResult(_delayTotalMinutes);
            }
        }
        public Task<int> TriggerWithoutSave(int state, int delayTimeMinutes)
        {
            lock (_sync)
            {
                Run(state, delayTimeMinutes);
                return Task.FromResult(_state);
            }
        }

        public Task SetCommand(string command, string value)
        {
            _log.Debug("{Name}: command {Command} = {Value}", Name, command, value);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the level and, when on, counts the given minutes down to the auto-off; a level of 0
        /// or less turns the feature off and ends the countdown.
        /// </summary>
        private void Run(int state, int minutes)
        {
            SetState(Math.Max(0, state));
            StartCountdown(_state > 0 ? Math.Max(0, minutes) : 0);
        }

        private void SetState(int state)
        {
            if (_state == state)
                return;
            _state = state;
            StateChanged?.Invoke(this, _state);
        }

        private void StartCountdown(int minutes)
        {
            _countdown?.Dispose();
            _countdown = null;
            var run = ++_countdownRun;
            if (_delayRemainingMinutes != minutes)
            {
                _delayRemainingMinutes = minutes;
                DelayTimeMinutesChanged?.Invoke(this, minutes);
            }
            if (minutes > 0)
                _countdown = Clock.CreateTimer(_ => Tick(run), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        private void Tick(int run)
        {
            lock (_sync)
            {
                if (run != _countdownRun)
                    return;
                _delayRemainingMinutes--;
                DelayTimeMinutesChanged?.Invoke(this, _delayRemainingMinutes);
                if (_delayRemainingMinutes > 0)
                    return;
                _log.Information("{Name}: auto-off delay ran out", Name);
                Run(0, 0);
            }
        }

        /// <summary>
        /// Each event passes the new int value: the state, the remaining delay minutes, or the
        /// total delay minutes.
        /// </summary>
        public event EventHandler<int> StateChanged;
        public event EventHandler<int> DelayTimeMinutesChanged;
        public event EventHandler<int> DelayTimeTotalMinutesChanged;
    }
}
