/*
 * Holds per-schedule settings for sheers, drapes, climate, lights and back light. Each group has
 * an enable flag plus integer values, and nothing validates them, so unset members stay false or
 * zero.
 */
namespace Renravio.Core.Sub.Models {

    public class DynamicScheduleSettings {


        public bool SheersEnabled { get; set; }
        public int SheersPosition { get; set; }

        public bool DrapesEnabled { get; set; }
        public int DrapesPosition { get; set; }

        public bool ClimateEnabled { get; set; }
        public int EntryDelay { get; set; }
        public int HeatSetpoint { get; set; }
        public int CoolSetpoint { get; set; }
        public int AutoSetpoint { get; set; }

        public bool LightsEnabled { get; set; }
        public int LightsLevel { get; set; }

        public bool BackLightEnabled { get; set; }
        public int BackLightLevel { get; set; }

    }
}
