/*
 * Security-system connection settings. SceneTriggers is a string-to-string map, and all three maps
 * start empty.
 */
using System;
using System.Collections.Generic;

namespace Renravio.Core.Sub.ConfigFile
{
    public class SecurityControlSettings
    {
        public string IpAddress {  get; set; }
        public int Port { get; set; }
        public string Type { get; set; }
        public Dictionary<string, string> SceneTriggers { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();

    }
}
