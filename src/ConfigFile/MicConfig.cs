/*
 * JSON model for a microphone input, with ids for the mic and its phantom-power and line-level
 * controls, plus a network address.
 */
using Newtonsoft.Json;

namespace Renravio.Core.Sub.ConfigFile
{
    public class MicConfig
    {
        [JsonProperty("MicId")]
        public string MicId { get; set; }
        [JsonProperty("PhantomPowerId")]
        public string PhantomPowerId { get; set; }
        [JsonProperty("LineLevelId")]
        public string LineLevelId { get; set; }
        [JsonProperty("IpAddress")]
        public string IpAddress { get; set; }
        [JsonProperty("Port")]
        public int Port { get; set; }

    }
}
