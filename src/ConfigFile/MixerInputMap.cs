/*
 * JSON model that maps a mixer id to its inputs. Each input ties a numbered channel to a mic,
 * zone, output and source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Renravio.Core.Sub.ConfigFile
{
    public class MixerInputMap
    {
        [JsonProperty("Id")]
        public string Id { get; set; }
        /// <summary>
        /// No initializer, so this stays null when the JSON has no "Inputs" key.
        /// </summary>
        [JsonProperty("Inputs")]
        public List<InputConfig> Inputs { get; set; }
    }

    public class InputConfig
    {
        [JsonProperty("Number")]
        public int Number { get; set; }
        [JsonProperty("MicId")]
        public string MicId { get; set; }
        [JsonProperty("Type")]
        public string Type { get; set; }
        [JsonProperty("ZoneID")]
        public string ZoneID { get; set; }
        [JsonProperty("Output")]
        public int Output { get; set; }
        [JsonProperty("SourceID")]
        public string SourceID { get; set; }
        [JsonProperty("InputName")]
        public string InputName { get; set; }
    }
}
