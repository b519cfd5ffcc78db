/*
 * Base JSON model for a source, which SourceConfig extends. Port is held as a string, not an int.
 */
using Newtonsoft.Json;
using RenravioInterfaces;

namespace Renravio.Core.Sub.ConfigFile
{
    public class SourceJson
    {
        [JsonProperty("Id")]
        public string Id { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("IpAddress")]
        public string IpAddress { get; set; }
        [JsonProperty("Port")]
        public string Port { get; set; }
    }
}
