using Serilog;

namespace Renravio.Core.Sub.ConfigFile
{
    /// <summary>
    /// The on/off level and auto-off delay that fire features, water features and air-flow systems
    /// share; each of them keeps one and answers through it.
    /// </summary>
    public class TimedFeature
    {
        /// <summary>
        /// No command leaves for the hardware: the feature keeps its level (0 = off), the level On
        /// turns it to, the saved auto-off delay and the running countdown, one tick a minute.
        /// </summary>
        private readonly ILogger _log;
        private readonly Func<string> _name;
        private readonly Action<int> _stateChanged;
        private readonly Action<int> _delayChanged;
        private readonly Action<int> _totalChanged;
        private readonly object _sync = new();
        private int _state;
        private int _level = 1;
        private int _delayTotalMinutes;
        private int _delayRemainingMinutes;
        private ITimer _countdown;
        private int _countdownRun;
        internal TimeProvider Clock { get; set; } = TimeProvider.System;

        /// <summary>
        /// The owner's name is read when logging; the actions raise the owner's change events.
        /// </summary>
        public TimedFeature(Type owner, Func<string> name, Action<int> stateChanged, Action<int> delayChanged,
            Action<int> totalChanged)
        {
            _log = Log.ForContext(owner);
            _name = name;
            _stateChanged = stateChanged;
            _delayChanged = delayChanged;
            _totalChanged = totalChanged;
        }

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
                _totalChanged(_delayTotalMinutes);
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
            _log.Debug("{Name}: command {Command} = {Value}", _name(), command, value);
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
            _stateChanged(_state);
        }

        private void StartCountdown(int minutes)
        {
            _countdown?.Dispose();
            _countdown = null;
            var run = ++_countdownRun;
            if (_delayRemainingMinutes != minutes)
            {
                _delayRemainingMinutes = minutes;
                _delayChanged(minutes);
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
                _delayChanged(_delayRemainingMinutes);
                if (_delayRemainingMinutes > 0)
                    return;
                _log.Information("{Name}: auto-off delay ran out", _name());
                Run(0, 0);
            }
        }
    }
}
