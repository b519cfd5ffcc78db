/*
 * Exposes process-wide initialization progress through ISystemInitializationState by forwarding
 * every member to static members of ProgramHelpers, so no state lives in the instance. Each
 * subsystem category pairs a completion flag with a place to record failure reasons. The audio
 * driver uses a single string, and most other categories use a dictionary keyed by string. Because
 * the backing storage is static, any number of instances, and any code touching ProgramHelpers
 * directly, read and write the same values.
 */
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Helpers;
using System.Collections.Generic;

namespace Renravio.Core.Sub.Services
{
    /// <summary>
    /// Stateless adapter: it holds no fields, so creating a new instance neither resets nor
    /// snapshots progress; every value lives in ProgramHelpers.
    /// </summary>
    public class SystemInitializationState : ISystemInitializationState
    {
        // Map interface properties to new ProgramHelpers static properties
        public bool AudioDriverCompleted { get => ProgramHelpers.AudioDriverCompleted; set => ProgramHelpers.AudioDriverCompleted = value; }
        /// <summary>
        /// The audio driver keeps only one reason string, so each assignment replaces any earlier
        /// reason rather than adding to a collection.
        /// </summary>
        public string AudioDriverFailureReason { get => ProgramHelpers.AudioDriverFailureReason; set => ProgramHelpers.AudioDriverFailureReason = value; }

        public bool AudioZonesCompleted { get => ProgramHelpers.AudioZonesCompleted; set => ProgramHelpers.AudioZonesCompleted = value; }
        /// <summary>
        /// The dictionary properties are get-only and hand back whatever ProgramHelpers returns,
        /// with no copy made here; callers record failures by adding or changing entries in that
        /// shared dictionary.
        /// </summary>
        public Dictionary<string, string> AudioZonesFailureReasons => ProgramHelpers.AudioZonesFailureReasons;

        public bool SourceBuildCompleted { get => ProgramHelpers.SourceBuildCompleted; set => ProgramHelpers.SourceBuildCompleted = value; }
        public Dictionary<string, string> SourceBuildFailureReasons => ProgramHelpers.SourceBuildFailureReasons;

        public bool DoorbellBuildCompleted { get => ProgramHelpers.DoorbellBuildCompleted; set => ProgramHelpers.DoorbellBuildCompleted = value; }
        public Dictionary<string, string> DoorbellBuildFailureReasons => ProgramHelpers.DoorbellBuildFailureReasons;

        public bool VideoZonesCompleted { get => ProgramHelpers.VideoZonesCompleted; set => ProgramHelpers.VideoZonesCompleted = value; }
        public Dictionary<string, string> VideoZonesFailureReasons => ProgramHelpers.VideoZonesFailureReasons;

        public bool RelayCompleted { get => ProgramHelpers.RelayCompleted; set => ProgramHelpers.RelayCompleted = value; }
        public Dictionary<string, string> RelayFailureReasons => ProgramHelpers.RelayFailureReasons;

        public bool SensorCompleted { get => ProgramHelpers.SensorCompleted; set => ProgramHelpers.SensorCompleted = value; }
        public Dictionary<string, string> SensorFailureReasons => ProgramHelpers.SensorFailureReasons;

        public bool MixerMapCompleted { get => ProgramHelpers.MixerMapCompleted; set => ProgramHelpers.MixerMapCompleted = value; }
        /// <summary>
        /// The flag name is singular and the dictionary name is plural; both are kept exactly as
        /// ProgramHelpers names them.
        /// </summary>
        public Dictionary<string, string> MixerMapsFailureReasons => ProgramHelpers.MixerMapsFailureReasons;

        public bool VideoWallsCompleted { get => ProgramHelpers.VideoWallsCompleted; set => ProgramHelpers.VideoWallsCompleted = value; }
        public Dictionary<string, string> VideoWallFailureReasons => ProgramHelpers.VideoWallFailureReasons;

        public bool MicrophonesCompleted { get => ProgramHelpers.MicrophonesCompleted; set => ProgramHelpers.MicrophonesCompleted = value; }
        public Dictionary<string, string> MicrophonesFailureReasons => ProgramHelpers.MicrophonesFailureReasons;

        public bool GroupsCompleted { get => ProgramHelpers.GroupsCompleted; set => ProgramHelpers.GroupsCompleted = value; }
        public Dictionary<string, string> GroupsFailureReasons => ProgramHelpers.GroupsFailureReasons;

        public bool RemotesCompleted { get => ProgramHelpers.RemotesCompleted; set => ProgramHelpers.RemotesCompleted = value; }
        public Dictionary<string, string> RemotesFailureReasons => ProgramHelpers.RemotesFailureReasons;

        public bool ClimateZonesCompleted { get => ProgramHelpers.ClimateZonesCompleted; set => ProgramHelpers.ClimateZonesCompleted = value; }
        public Dictionary<string, string> ClimateZonesFailureReasons => ProgramHelpers.ClimateZonesFailureReasons;

        public bool SecuritySystemsCompleted { get => ProgramHelpers.SecuritySystemsCompleted; set => ProgramHelpers.SecuritySystemsCompleted = value; }
        public Dictionary<string, string> SecuritySystemsFailureReasons => ProgramHelpers.SecuritySystemsFailureReasons;

        /// <summary>
        /// Lights have a single completion flag but two failure dictionaries, one for zones and one
        /// for loads, and both are reported under this one flag.
        /// </summary>
        public bool LightsZonesCompleted { get => ProgramHelpers.LightsZonesCompleted; set => ProgramHelpers.LightsZonesCompleted = value; }
        public Dictionary<string, string> LightsZonesFailureReasons => ProgramHelpers.LightsZonesFailureReasons;
        public Dictionary<string, string> LightsLoadsFailureReasons => ProgramHelpers.LightsLoadsFailureReasons;

        /// <summary>
        /// Shades follow the same layout as lights: one flag covers both the zones dictionary and
        /// the loads dictionary.
        /// </summary>
        public bool ShadesZonesCompleted { get => ProgramHelpers.ShadesZonesCompleted; set => ProgramHelpers.ShadesZonesCompleted = value; }
        public Dictionary<string, string> ShadesZonesFailureReasons => ProgramHelpers.ShadesZonesFailureReasons;
        public Dictionary<string, string> ShadesLoadsFailureReasons => ProgramHelpers.ShadesLoadsFailureReasons;

        public bool DevicesCompleted { get => ProgramHelpers.DevicesCompleted; set => ProgramHelpers.DevicesCompleted = value; }
        public Dictionary<string, string> DevicesFailureReasons => ProgramHelpers.DevicesFailureReasons;

        public bool FireFeaturesCompleted { get => ProgramHelpers.FireFeaturesCompleted; set => ProgramHelpers.FireFeaturesCompleted = value; }
        public Dictionary<string, string> FireFeaturesFailureReasons => ProgramHelpers.FireFeaturesFailureReasons;

        public bool WaterFeaturesCompleted { get => ProgramHelpers.WaterFeaturesCompleted; set => ProgramHelpers.WaterFeaturesCompleted = value; }
        public Dictionary<string, string> WaterFeaturesFailureReasons => ProgramHelpers.WaterFeaturesFailureReasons;

        public bool EntrySystemsCompleted { get => ProgramHelpers.EntrySystemsCompleted; set => ProgramHelpers.EntrySystemsCompleted = value; }
        public Dictionary<string, string> EntrySystemsFailureReasons => ProgramHelpers.EntrySystemsFailureReasons;

        /// <summary>
        /// Nothing ties a flag to its dictionary, so a category can be marked completed while its
        /// failure dictionary still holds entries; readers must check both.
        /// </summary>
        public bool AirFlowSystemsCompleted { get => ProgramHelpers.AirFlowSystemsCompleted; set => ProgramHelpers.AirFlowSystemsCompleted = value; }
        public Dictionary<string, string> AirFlowSystemsFailureReasons => ProgramHelpers.AirFlowSystemsFailureReasons;
    }
}
