/*
 * Holds a gateway's id, network address, IpId and login, read from JSON. Keys such as "IPid" still
 * match, because Newtonsoft.Json ignores case when reading.
 */
using Newtonsoft.Json;

namespace Renravio.Core.Sub.ConfigFile;

public class GatewayInfo
{
    [JsonProperty("Id")]
    public string Id { get; set; }

    [JsonProperty("IpAddress")]
    public string IpAddress { get; set; }

    [JsonProperty("IPid")]
    public string IpId { get; set; }

    [JsonProperty("Username")]
    public string Username { get; set; }

    [JsonProperty("Password")]
    public string Password { get; set; }
}
