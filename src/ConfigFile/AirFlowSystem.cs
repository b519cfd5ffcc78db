/*
 * Represents an air-flow unit from the config file. The unit's switching state and delay timing
 * are handled by the private TimedFeature, and each public method forwards to it and returns its
 * task unchanged. Settings are plain properties assigned after construction, while the three
 * events are raised only through callbacks that the constructor gives to the feature.
 */
using RenravioInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.ConfigFile
{
    public class AirFlowSystem : IAirFlowSystem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string IpAddress { get; set; }
        public int PortNumber { get; set; }
        public string ControlId { get; set; }
        /// <summary>
        /// Options and Metadata start empty, so lookups work even when the config leaves them out.
        /// </summary>
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();


        private readonly TimedFeature _feature;

        public AirFlowSystem()
        {
            // Name is passed as a getter, not a value, so the feature sees whatever Name holds
            // when it reads it, including a value set after this constructor returns.
            _feature = new TimedFeature(typeof(AirFlowSystem), () => Name, v => StateChanged?.Invoke(this, v),
                v => DelayTimeMinutesChanged?.Invoke(this, v), v => DelayTimeTotalMinutesChanged?.Invoke(this, v));
        }

        public Task<bool> On()
        {
            return _feature.On();
        }
        public Task<bool> Off()
        {
            return _feature.Off();
        }
        public Task<int> GetState()
        {
            return _feature.GetState();
        }
        public Task<int> UpdateState(int state)
        {
            return _feature.UpdateState(state);
        }
        public Task<int> GetDelayTimeRemainingMinutes()
        {
            return _feature.GetDelayTimeRemainingMinutes();
        }
        public Task<int> GetDelayTimeTotalMinutes()
        {
            return _feature.GetDelayTimeTotalMinutes();
        }
        public Task<int> UpdateDelayTimeRemainingMinutes(int time)
        {
            return _feature.UpdateDelayTimeRemainingMinutes(time);
        }
        public Task<int> TriggerWithoutSave(int state, int delayTimeMinutes)
        {
            return _feature.TriggerWithoutSave(state, delayTimeMinutes);
        }

        public Task SetCommand(string command, string value)
        {
            return _feature.SetCommand(command, value);
        }

        /// <summary>
        /// Raised only from the feature's callbacks, always with this unit as sender. With no
        /// handlers attached, the null-conditional call makes the raise a no-op.
        /// </summary>
        public event EventHandler<int> StateChanged;
        public event EventHandler<int> DelayTimeMinutesChanged;
        public event EventHandler<int> DelayTimeTotalMinutesChanged;
    }
}
