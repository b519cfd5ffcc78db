/*
 * Models a configured doorbell that links a sensor to an entry system by id. A press goes to two
 * places: local subscribers through ButtonPressed, then a ring message on the DoorbellRing topic.
 * The message carries the doorbell id, its EntrySystemId and the area's do-not-disturb flag.
 */
using Nova.Services.MessageQueueHelpers.Models;
using Nova.Services.MessageQueueHelpers.Services;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models.Doorbell;
using RenravioInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.ConfigFile
{
    public class Doorbell : IDoorbell
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string SensorId {  get; set; }
        public string EntrySystemId {  get; set; }
        public string IpAddress { get; set; }
        public int PortNumber { get; set; }
        public event EventHandler ButtonPressed;
        public Dictionary<string, string> Metadata { get; set; } = new();
        public Dictionary<string, string> Options { get; set; } = new();

        /// <summary>
        /// A press: tells the listeners, then publishes the ring with this doorbell's entry system
        /// and the area's do-not-disturb state.
        /// </summary>
        public Task HandleDoorbellPress()
        {
            // Handlers run synchronously before anything is published, so an exception in a
            // handler means no ring message goes out.
            ButtonPressed?.Invoke(this, EventArgs.Empty);
            // The do-not-disturb flag is read from the shared program state at the moment of the
            // press, not when the doorbell was configured.
            return KafkaProducerService.PublishAsync(Topics.DoorbellRing, new DoorbellRingMessage
            {
                DoorbellId = Id,
                EntrySystemId = EntrySystemId,
                DndState = ProgramHelpers.Program.AreaState.InDndState
            });
        }
    }
}
