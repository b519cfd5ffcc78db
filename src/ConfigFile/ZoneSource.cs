/*
 * JSON model for a source on a zone input. The audio variant adds a nullable stereo flag.
 */
using Newtonsoft.Json;

namespace Renravio.Core.Sub.ConfigFile
{
    public class ZoneSourceConfig
    {
        [JsonProperty("Id")]
        public string Id { get; set; }
        [JsonProperty("Input")]
        public int Input { get; set; }
        [JsonProperty("Cascade")]
        public string Cascade { get; set; }
    }

    public class AudioZoneSourceConfig : ZoneSourceConfig
    {
        [JsonProperty("stereo")]
        public bool? Stereo { get; set; }

    }
}
