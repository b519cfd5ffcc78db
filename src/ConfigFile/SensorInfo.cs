/*
 * Configuration record for a sensor, with its address, module and port. Sensor configs list scene
 * ids to trigger; the list and both maps start empty, never null.
 */
using RenravioInterfaces;
using System;
using System.Collections.Generic;

namespace Renravio.Core.Sub.ConfigFile
{
    public class SensorInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string IpAddress { get; set; }
        public int ModuleNumber { get; set; }
        public int PortNumber { get; set; }
        public List<string> TriggerSceneIds { get; set; } = new List<string>();
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }
}
