/*
 * Models one card of a relay chassis: its slot number and the relays it holds, read from JSON.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Renravio.Core.Sub.ConfigFile;

public class CardSettings
{
    [JsonProperty("Slot")]
    public int Slot { get; set; }
    [JsonProperty("Relays")]
    public List<RelaySettings> Relays { get; set; }
}
