/*
 * Models a device with gateway, RF and zone ids and a fixed set of eight button assignments, all
 * read from JSON as strings. The button config is read from the key "BUttonConfig". Reading
 * matches keys without regard to case, but writing uses the attribute's spelling exactly. A key
 * that is absent leaves its property null.
 */
using Newtonsoft.Json;

namespace Renravio.Core.Sub.ConfigFile;

public class Hr310Info
{
    [JsonProperty("Id")]
    public string Id { get; set; }

    [JsonProperty("GatewayId")]
    public string GatewayId { get; set; }

    [JsonProperty("RfId")]
    public string RfId { get; set; }

    [JsonProperty("ZoneId")]
    public string ZoneId { get; set; }

    [JsonProperty("BUttonConfig")]
    public Hr310ButtonConfig ButtonConfig { get; set; }
}

public class Hr310ButtonConfig
{
    [JsonProperty("Button1")]
    public string Button1 { get; set; }
    [JsonProperty("Button2")]
    public string Button2 { get; set; }
    [JsonProperty("Button3")]
    public string Button3 { get; set; }
    [JsonProperty("Button4")]
    public string Button4 { get; set; }
    [JsonProperty("Button5")]
    public string Button5 { get; set; }
    [JsonProperty("Button6")]
    public string Button6 { get; set; }
    [JsonProperty("Button7")]
    public string Button7 { get; set; }
    [JsonProperty("Button8")]
    public string Button8 { get; set; }
}
