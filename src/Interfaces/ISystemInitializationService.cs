namespace Renravio.Core.Sub.Interfaces
{
    // Interface for recording initialization failures - allows Core methods to report specific reasons
    public interface ISystemInitializationService
    {
        // Audio zone failure reporting
        void ReportAudioZoneFailure(string zoneId, string failureReason);

        // Video zone failure reporting
        void ReportVideoZoneFailure(string zoneId, string failureReason);

        // Lighting zone/load failure reporting
        void ReportLightingZoneFailure(string zoneId, string failureReason);
        /// <summary>
        /// Lighting records failures per zone and per load separately, matching the two lighting
        /// dictionaries in the state.
        /// </summary>
        void ReportLightingLoadFailure(string loadId, string failureReason);

        // Shades zone/load failure reporting
        void ReportShadesZoneFailure(string zoneId, string failureReason);
        /// <summary>
        /// Shades also keep zone and load failures apart.
        /// </summary>
        void ReportShadesLoadFailure(string loadId, string failureReason);

        // Relay failure reporting
        void ReportRelayFailure(string relayId, string failureReason);

        // Sensor failure reporting
        void ReportSensorFailure(string sensorId, string failureReason);

        // Mixer map failure reporting
        void ReportMixerMapFailure(string mixerId, string failureReason);

        // Video wall failure reporting
        void ReportVideoWallFailure(string wallId, string failureReason);

        // Microphone failure reporting
        void ReportMicrophoneFailure(string micId, string failureReason);

        // Group failure reporting
        void ReportGroupFailure(string groupId, string failureReason);

        // Remote failure reporting
        void ReportRemoteFailure(string remoteId, string failureReason);

        // Climate zone failure reporting
        void ReportClimateZoneFailure(string zoneId, string failureReason);

        // Security system failure reporting
        void ReportSecuritySystemFailure(string systemId, string failureReason);

        // Device failure reporting
        void ReportDeviceFailure(string deviceId, string failureReason);

        // Fire feature failure reporting
        void ReportFireFeatureFailure(string featureId, string failureReason);

        // Water feature failure reporting
        void ReportWaterFeatureFailure(string featureId, string failureReason);

        // Entry system failure reporting
        void ReportEntrySystemFailure(string systemId, string failureReason);

        // Air flow system failure reporting
        void ReportAirFlowSystemFailure(string systemId, string failureReason);

        // Source failure reporting
        void ReportSourceFailure(string sourceId, string failureReason);

        // System completion reporting methods
        void MarkAudioDriverCompleted(bool success, string failureReason = null);
        /// <summary>
        /// Only the audio driver completion takes a failure reason; every other system records
        /// reasons per entity through its Report method.
        /// </summary>
        void MarkAudioSystemCompleted(bool success);
        void MarkVideoSystemCompleted(bool success);
        void MarkLightingSystemCompleted(bool success);
        void MarkShadesSystemCompleted(bool success);
        void MarkRelaySystemCompleted(bool success);
        void MarkSensorSystemCompleted(bool success);
        void MarkMixerSystemCompleted(bool success);
        void MarkVideoWallSystemCompleted(bool success);
        void MarkMicrophoneSystemCompleted(bool success);
        void MarkGroupsSystemCompleted(bool success);
        void MarkRemotesSystemCompleted(bool success);
        void MarkClimateSystemCompleted(bool success);
        void MarkSecuritySystemCompleted(bool success);
        void MarkDevicesSystemCompleted(bool success);
        void MarkFireFeaturesSystemCompleted(bool success);
        void MarkWaterFeaturesSystemCompleted(bool success);
        void MarkEntrySystemsCompleted(bool success);
        void MarkAirFlowSystemsCompleted(bool success);
        void MarkSourceSystemCompleted(bool success);

        // Overall initialization status methods
        ISystemInitializationState GetState();
        /// <summary>
        /// The system name is a plain string with no enum, so a misspelled name is not caught when
        /// compiling.
        /// </summary>
        bool IsSystemInitialized(string systemName);
        /// <summary>
        /// Entity id is optional; with null the reason asked for is at system level rather than for
        /// one entity.
        /// </summary>
        string GetSystemFailureReason(string systemName, string entityId = null);
        /// <summary>
        /// Aggregate check across the per-system completion flags.
        /// </summary>
        bool AreAllSystemsInitialized();
    }
}
