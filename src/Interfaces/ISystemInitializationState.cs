using System.Collections.Generic;

namespace Renravio.Core.Sub.Interfaces
{
    // Interface for just the state model - pure data structure
    public interface ISystemInitializationState
    {
        // Audio Driver Support
        bool AudioDriverCompleted { get; set; }
        /// <summary>
        /// A single string, not a dictionary, because the driver is one unit rather than a set of
        /// entities.
        /// </summary>
        string AudioDriverFailureReason { get; set; }

        // Audio System
        bool AudioZonesCompleted { get; set; }
        /// <summary>
        /// Getter only: callers add and remove entries in the existing dictionary but cannot
        /// replace it.
        /// </summary>
        Dictionary<string, string> AudioZonesFailureReasons { get; } // zoneId -> failure reason

        // Source Control System
        bool SourceBuildCompleted { get; set; }
        /// <summary>
        /// Source build failures, filled through ReportSourceFailure.
        /// </summary>
        Dictionary<string, string> SourceBuildFailureReasons { get; } // sourceId -> failure reason

        // Doorbell System
        bool DoorbellBuildCompleted { get; set; }
        /// <summary>
        /// Doorbell reasons are keyed by source id, and the service has no matching report or mark
        /// method.
        /// </summary>
        Dictionary<string, string> DoorbellBuildFailureReasons { get; } // sourceId -> failure reason

        // Video System
        bool VideoZonesCompleted { get; set; }
        Dictionary<string, string> VideoZonesFailureReasons { get; } // zoneId -> failure reason

        // Relay System
        bool RelayCompleted { get; set; }
        Dictionary<string, string> RelayFailureReasons { get; } // relayId -> failure reason

        // Sensor System
        bool SensorCompleted { get; set; }
        Dictionary<string, string> SensorFailureReasons { get; } // sensorId -> failure reason

        // Mixer System
        bool MixerMapCompleted { get; set; }
        /// <summary>
        /// The property names Maps, while its completion flag is MixerMapCompleted in the singular.
        /// </summary>
        Dictionary<string, string> MixerMapsFailureReasons { get; } // mixerId -> failure reason

        // Video Walls System
        bool VideoWallsCompleted { get; set; }
        Dictionary<string, string> VideoWallFailureReasons { get; } // wallId -> failure reason

        // Microphones System
        bool MicrophonesCompleted { get; set; }
        Dictionary<string, string> MicrophonesFailureReasons { get; } // micId -> failure reason

        // Groups System
        bool GroupsCompleted { get; set; }
        Dictionary<string, string> GroupsFailureReasons { get; } // groupId -> failure reason

        // Remotes System
        bool RemotesCompleted { get; set; }
        Dictionary<string, string> RemotesFailureReasons { get; } // remoteId -> failure reason

        // Climate System
        bool ClimateZonesCompleted { get; set; }
        Dictionary<string, string> ClimateZonesFailureReasons { get; } // zoneId -> failure reason

        // Security System
        bool SecuritySystemsCompleted { get; set; }
        Dictionary<string, string> SecuritySystemsFailureReasons { get; } // systemId -> failure reason

        // Lighting System
        bool LightsZonesCompleted { get; set; }
        /// <summary>
        /// Keyed by lighting zone id.
        /// </summary>
        Dictionary<string, string> LightsZonesFailureReasons { get; }
        /// <summary>
        /// Keyed by lighting load id; the lighting completion flag covers both zones and loads.
        /// </summary>
        Dictionary<string, string> LightsLoadsFailureReasons { get; }

        // Shades System
        bool ShadesZonesCompleted { get; set; }
        /// <summary>
        /// Keyed by shade zone id.
        /// </summary>
        Dictionary<string, string> ShadesZonesFailureReasons { get; }
        /// <summary>
        /// Keyed by shade load id; one completion flag covers both dictionaries.
        /// </summary>
        Dictionary<string, string> ShadesLoadsFailureReasons { get; }

        // Device System
        bool DevicesCompleted { get; set; }
        /// <summary>
        /// Devices as a whole, separate from the fire, water, entry and airflow dictionaries that
        /// follow.
        /// </summary>
        Dictionary<string, string> DevicesFailureReasons { get; } // deviceId -> failure reason

        // Fire Features System
        bool FireFeaturesCompleted { get; set; }
        Dictionary<string, string> FireFeaturesFailureReasons { get; } // featureId -> failure reason

        // Water Features System
        bool WaterFeaturesCompleted { get; set; }
        Dictionary<string, string> WaterFeaturesFailureReasons { get; } // featureId -> failure reason

        // Entry Systems System
        bool EntrySystemsCompleted { get; set; }
        Dictionary<string, string> EntrySystemsFailureReasons { get; } // systemId -> failure reason

        // AirFlow Systems System
        bool AirFlowSystemsCompleted { get; set; }
        /// <summary>
        /// Airflow failures are kept apart from the general device dictionary, each keyed by system
        /// id.
        /// </summary>
        Dictionary<string, string> AirFlowSystemsFailureReasons { get; } // systemId -> failure reason
    }
}
