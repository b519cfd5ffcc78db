using Renravio.Core.Sub.ConfigFile;
using RenravioInterfaces.Climate;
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
        /// <summary>
        /// The thermostat's mode and setpoints as last set; no command leaves for the hardware.
        /// </summary>
        public int Mode { get; set; }
        public int CoolSetPoint { get; set; }
        public int HeatSetPoint { get; set; }
        public int AutoSetPoint { get; set; }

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

        /// <summary>
        /// Applies the fields the update sets; a null field keeps its value.
        /// </summary>
        public Task Update(ClimateZoneDto data)
        {
            Mode = data.Mode ?? Mode;
            CoolSetPoint = data.CoolSetPoint ?? CoolSetPoint;
            HeatSetPoint = data.HeatSetPoint ?? HeatSetPoint;
            AutoSetPoint = data.AutoSetPoint ?? AutoSetPoint;
            Log.ForContext<ClimateZoneInfo>().Information("Climate zone {Id} updated with {@Data}", Id, data);
            return Task.CompletedTask;
        }
    }
}
