/*
 * JSON model for a video wall, with its address, credentials, line number and layer list. Each
 * layer reuses ZoneSourceConfig.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Renravio.Core.Sub.ConfigFile
{
    public class VideoWallConfig
    {
        [JsonProperty("Type")]
        public string Type { get; set; }
        [JsonProperty("Id")]
        public string Id { get; set; }
        [JsonProperty("IpAddress")]
        public string IpAddress { get; set; }
        /// <summary>
        /// This port is a string here, unlike the int ports in most other configs.
        /// </summary>
        [JsonProperty("Port")]
        public string Port { get; set; }
        /// <summary>
        /// No initializer, so this is null when "Layers" is missing.
        /// </summary>
        [JsonProperty("Layers")]
        public List<ZoneSourceConfig> Layers { get; set; }
        [JsonProperty("LineNumber")]
        public int LineNumber { get; set; }
        [JsonProperty("Username")]
        public string Username { get; set; }
        [JsonProperty("Password")]
        public string Password { get; set; }
        [JsonProperty("Options")]
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
    }
}
