using System.Collections.Generic;

namespace Renravio.Core.Sub.ConfigFile
{
    /// <summary>
    /// Sources is null, not empty, when the JSON has no Sources key.
    /// </summary>
    public class SourceMainConfig
    {
        public List<SourceConfig> Sources { get; set; }
    }

    /// <summary>
    /// A multicast address and a unicast IpAddress for one route, both held as strings.
    /// </summary>
    public class SourceRouteInfo
    {
        public string MultiCastAddress { get; set; }
        public string IpAddress { get; set; }
    }

    /// <summary>
    /// One entry of SourceMainConfig.Sources; nothing reads a member.
    /// </summary>
    public class SourceConfig
    {
    }
}
