/*
 * Configuration record for a climate controller, giving its identity, controller number, network
 * address and free-form option and metadata maps, which start empty.
 */
using RenravioInterfaces;
using System;
using System.Collections.Generic;

namespace Renravio.Core.Sub.ConfigFile
{
    public class ClimateConfig
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public long ControllerNumber { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public Dictionary<string,string> Options { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }
}
