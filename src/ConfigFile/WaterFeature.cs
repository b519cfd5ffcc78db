using RenravioInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.ConfigFile
{
    /// <summary>
    /// Water feature configuration that implements IWaterFeature. It has the same shape as
    /// FireFeature and AirFlowSystem, so a change to one interface member usually has to be made in
    /// all three.
    /// </summary>
    public class WaterFeature : IWaterFeature
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string IpAddress { get; set; }
        public int PortNumber { get; set; }
        public string ControlId { get; set; }
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();


        public Task<bool> On()
        {
            throw new NotImplementedException();
        }
        public Task<bool> Off()
        {
            throw new NotImplementedException();
        }

        public Task<int> GetState()
        {
            throw new NotImplementedException();
        }
        public Task<int> UpdateState(int state)
        {
            throw new NotImplementedException();
        }
        public Task<int> GetDelayTimeRemainingMinutes()
        {
            throw new NotImplementedException();
        }
        public Task<int> GetDelayTimeTotalMinutes()
        {
            throw new NotImplementedException();
        }
        public Task<int> UpdateDelayTimeRemainingMinutes(int time)
        {
            throw new NotImplementedException();
        }
        public Task<int> TriggerWithoutSave(int state, int delayTimeMinutes)
        {
            throw new NotImplementedException();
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
