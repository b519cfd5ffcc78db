/*
 * Models a relay chassis and its cards. Metadata has no JsonProperty attribute, so Newtonsoft.Json
 * reads it under its own property name.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Renravio.Core.Sub.ConfigFile;

public class ChassisSettings
{
    [JsonProperty("Id")]
    public string Id { get; set; }
    [JsonProperty("Ipid")]
    public string IpId { get; set; }
    [JsonProperty("Cards")]
    public List<CardSettings> Cards { get; set; }
    public Dictionary<string, string> Metadata { get; set; }
}
