/*
 * Holds an IP endpoint. Port is kept as a string, not a number.
 */
namespace Renravio.Core.Sub.ConfigFile;

public class IpSettings
{
    public string IpAddress { get; set; }
    public string Port { get; set; }
    public string Type { get; set; }
    public string Id { get; set; }
}
