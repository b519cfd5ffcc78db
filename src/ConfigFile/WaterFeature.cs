/*
 * Represents a configured water feature. Every operation is passed to a private TimedFeature and
 * returns that call's task unchanged. The constructor hands the feature a name getter and three
 * callbacks that raise this object's events, so the feature drives all state and delay
 * notifications. Unlike FireFeature, this class exposes no clock.
 */
using RenravioInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.ConfigFile
{
    public class WaterFeature : IWaterFeature
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string IpAddress { get; set; }
        public int PortNumber { get; set; }
        public string ControlId { get; set; }
        /// <summary>
        /// Start as empty maps, so code can read them without a null check.
        /// </summary>
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();


        private readonly TimedFeature _feature;

        public WaterFeature()
        {
            // The lambdas read Name and the event fields each time they run, so handlers attached
            // after construction are still reached.
            _feature = new TimedFeature(typeof(WaterFeature), () => Name, v => StateChanged?.Invoke(this, v),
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
        /// Raised only from the feature's callbacks, with this object as sender. With no handler
        /// attached, nothing happens.
        /// </summary>
        public event EventHandler<int> StateChanged;
        public event EventHandler<int> DelayTimeMinutesChanged;
        public event EventHandler<int> DelayTimeTotalMinutesChanged;
    }
}
