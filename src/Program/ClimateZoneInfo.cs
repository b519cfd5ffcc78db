using Renravio.Core.Sub.ConfigFile;
using Serilog;

namespace Renravio.Core.Sub.Program
{
    public class ClimateZoneInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public long ControllerNumber { get; set; }
        public Dictionary<string, string> Metadata { get; set; }

        public ClimateZoneInfo(ClimateConfig config)
        {
            Id = config.Id;
            Name = config.Name;
            // Lowercased so later comparisons on the type need not depend on how the config was
            // cased; a null type would throw here.
            Type = config.Type.ToLower();
            ControllerNumber = config.ControllerNumber;
            Metadata = config.Metadata;
        }
    }
}
