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
    /// One entry of SourceMainConfig.Sources. Digitals, Analogs and Serials give the source's
    /// signals by index with their values at start; Route, when set, is the source's stream
    /// endpoint, sent with the time-to-live Ttl (1-255).
    /// </summary>
    public class SourceConfig : SourceJson
    {
        public bool Controllable { get; set; }
        public Dictionary<int, bool> Digitals { get; set; }
        public Dictionary<int, ushort> Analogs { get; set; }
        public Dictionary<int, string> Serials { get; set; }
        public SourceRouteInfo Route { get; set; }
        public int Ttl { get; set; } = 64;
    }
}
