/*
 * Tracks how each subsystem's startup build went, holding the results in a shared
 * ISystemInitializationState and mirroring them to log entries and, for most subsystems,
 * Prometheus gauges. Builders call the Report methods once per failing entity, which store a
 * reason keyed by entity id and log a warning. They call a Mark method once per subsystem, which
 * sets its completed flag, sets its gauge to 1 or 0 where one exists, and logs.
 * IsSystemInitialized, GetSystemFailureReason and AreAllSystemsInitialized read that same state
 * back, picking entries by a lower-cased system name. Report and Mark calls are independent:
 * reporting failures never changes a completed flag, so a builder must make both calls.
 */
using System;
using Microsoft.Extensions.Logging;
using Prometheus;
using Renravio.Core.Sub.Interfaces;

namespace Renravio.Core.Sub.Services
{
    /// <summary>
    /// Adds no state of its own beyond the injected state, the logger and the gauges, so two
    /// instances built over one state object read and write the same results.
    /// </summary>
    public class SystemInitializationService : ISystemInitializationService
    {
        /// <summary>
        /// The one store for every flag and reason. GetState hands out this same reference, so code
        /// outside this class can change results without going through the Mark or Report methods.
        /// </summary>
        private readonly ISystemInitializationState _state;
        private readonly ILogger<SystemInitializationService> _logger;

        /// <summary>
        /// These gauges carry no labels, so each metric name is a single series, with 1 meaning
        /// success and 0 meaning failure. The names do not line up one-to-one with the Mark
        /// methods: this audio gauge is set by MarkAudioDriverCompleted, not
        /// MarkAudioSystemCompleted.
        /// </summary>
        private readonly Gauge _audioSystemComplete = Metrics.CreateGauge("sub_program_audio_completed", "Did Audio System Complete Building");

        /// <summary>
        /// Set by MarkAudioSystemCompleted, which records audio zone completion. The source gauge
        /// on the next line is set by MarkSourceSystemCompleted.
        /// </summary>
        private readonly Gauge _audioZonesComplete = Metrics.CreateGauge("sub_program_audio_zones_complete", "Did Audio Zones Complete Building");
        private readonly Gauge _sourceBuildingComplete = Metrics.CreateGauge("sub_program_source_build_complete", "Did Building sources complete");

        /// <summary>
        /// Set by MarkVideoSystemCompleted, the same method that sets VideoZonesCompleted.
        /// </summary>
        private readonly Gauge _videoDisplaysComplete = Metrics.CreateGauge("sub_program_video_completed", "Did Video system complete building");
        private readonly Gauge _relaysComplete = Metrics.CreateGauge("sub_program_relays_completed", "Did relays complete building");
        private readonly Gauge _sensorsComplete = Metrics.CreateGauge("sub_program_sensors_completed", "Did sensors complete with out errors");
        private readonly Gauge _mixerMapsCompleted = Metrics.CreateGauge("sub_program_mixermap_completed", "Did mixer maps complete with out errors");
        private readonly Gauge _videoWallsComplete = Metrics.CreateGauge("sub_program_videowall_complete", "Did Videowalls complete with out errors");
        private readonly Gauge _microphonesComplete = Metrics.CreateGauge("sub_program_microphones_complete", "Did Microphones complete with out errors");
        private readonly Gauge _groupsComplete = Metrics.CreateGauge("sub_program_groups_complete", "Did Groups Complete with out errors");
        private readonly Gauge _remotesComplete = Metrics.CreateGauge("sub_program_remotes_complete", "Did remotes complete with out errors");
        private readonly Gauge _climateZonesComplete = Metrics.CreateGauge("sub_program_climate_zones_complete", "Did climate zones complete with out errors");
        private readonly Gauge _securityComplete = Metrics.CreateGauge("sub_program_security_complete", "Did security systems complete with out errors");
        private readonly Gauge _lightsComplete = Metrics.CreateGauge("sub_program_lights_complete", "Did Lights Zones Create with out errors");
        private readonly Gauge _shadesComplete = Metrics.CreateGauge("sub_program_shades_complete", "Did Shades Zones Create with out errors");
        /// <summary>
        /// Fire features, water features, entry systems and air flow systems have no gauge here.
        /// Their Mark methods only set the state flag and log, but AreAllSystemsInitialized still
        /// counts them, so every gauge reading 1 does not imply that method returns true.
        /// </summary>
        private readonly Gauge _devicesComplete = Metrics.CreateGauge("sub_program_devices_complete", "Did devices Create with out errors");
        /// <summary>
        /// Both dependencies are required. A null argument throws ArgumentNullException before any
        /// field is set.
        /// </summary>
        public SystemInitializationService(
            ISystemInitializationState state,
            ILogger<SystemInitializationService> logger)
        {
            _state = state ?? throw new ArgumentNullException(nameof(state));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns the live shared object, not a snapshot, so callers see later Mark and Report
        /// calls reflected in it.
        /// </summary>
        public ISystemInitializationState GetState() => _state;

        /// <summary>
        /// Writes through the dictionary indexer, so a second report for the same zone id replaces
        /// the earlier reason instead of throwing. Only the last reason is kept.
        /// GetSystemFailureReason("audio", zoneId) returns this reason ahead of the driver reason.
        /// </summary>
        public void ReportAudioZoneFailure(string zoneId, string failureReason)
        {
            _state.AudioZonesFailureReasons[zoneId] = failureReason;
            _logger.LogWarning("Audio zone {ZoneId} failed: {Reason}", zoneId, failureReason);
        }

        /// <summary>
        /// Read back by GetSystemFailureReason under the name "video" with the same zone id.
        /// </summary>
        public void ReportVideoZoneFailure(string zoneId, string failureReason)
        {
            _state.VideoZonesFailureReasons[zoneId] = failureReason;
            _logger.LogWarning("Video zone {ZoneId} failed: {Reason}", zoneId, failureReason);
        }

        /// <summary>
        /// Read back under "lighting". Lighting zone and lighting load reasons are kept in separate
        /// dictionaries.
        /// </summary>
        public void ReportLightingZoneFailure(string zoneId, string failureReason)
        {
            _state.LightsZonesFailureReasons[zoneId] = failureReason;
            _logger.LogWarning("Lighting zone {ZoneId} failed: {Reason}", zoneId, failureReason);
        }

        /// <summary>
        /// Load reasons go into LightsLoadsFailureReasons, which GetSystemFailureReason never
        /// consults. The "lighting" arm only checks zone reasons, so these are reachable only
        /// through GetState.
        /// </summary>
        public void ReportLightingLoadFailure(string loadId, string failureReason)
        {
            _state.LightsLoadsFailureReasons[loadId] = failureReason;
            _logger.LogWarning("Lighting load {LoadId} failed: {Reason}", loadId, failureReason);
        }

        /// <summary>
        /// Read back under "shades" with the zone id.
        /// </summary>
        public void ReportShadesZoneFailure(string zoneId, string failureReason)
        {
            _state.ShadesZonesFailureReasons[zoneId] = failureReason;
            _logger.LogWarning("Shades zone {ZoneId} failed: {Reason}", zoneId, failureReason);
        }

        /// <summary>
        /// As with lighting loads, shades load reasons are not looked up by GetSystemFailureReason.
        /// They stay on the state and are reachable through GetState.
        /// </summary>
        public void ReportShadesLoadFailure(string loadId, string failureReason)
        {
            _state.ShadesLoadsFailureReasons[loadId] = failureReason;
            _logger.LogWarning("Shades load {LoadId} failed: {Reason}", loadId, failureReason);
        }

        public void ReportRelayFailure(string relayId, string failureReason)
        {
            _state.RelayFailureReasons[relayId] = failureReason;
            _logger.LogWarning("Relay {RelayId} failed: {Reason}", relayId, failureReason);
        }

        public void ReportSensorFailure(string sensorId, string failureReason)
        {
            _state.SensorFailureReasons[sensorId] = failureReason;
            _logger.LogWarning("Sensor {SensorId} failed: {Reason}", sensorId, failureReason);
        }

        /// <summary>
        /// Read back under "mixer", the name IsSystemInitialized also uses for MixerMapCompleted.
        /// </summary>
        public void ReportMixerMapFailure(string mixerId, string failureReason)
        {
            _state.MixerMapsFailureReasons[mixerId] = failureReason;
            _logger.LogWarning("Mixer map {MixerId} failed: {Reason}", mixerId, failureReason);
        }

        public void ReportVideoWallFailure(string wallId, string failureReason)
        {
            _state.VideoWallFailureReasons[wallId] = failureReason;
            _logger.LogWarning("Video wall {WallId} failed: {Reason}", wallId, failureReason);
        }

        public void ReportMicrophoneFailure(string micId, string failureReason)
        {
            _state.MicrophonesFailureReasons[micId] = failureReason;
            _logger.LogWarning("Microphone {MicId} failed: {Reason}", micId, failureReason);
        }

        public void ReportGroupFailure(string groupId, string failureReason)
        {
            _state.GroupsFailureReasons[groupId] = failureReason;
            _logger.LogWarning("Group {GroupId} failed: {Reason}", groupId, failureReason);
        }

        public void ReportRemoteFailure(string remoteId, string failureReason)
        {
            _state.RemotesFailureReasons[remoteId] = failureReason;
            _logger.LogWarning("Remote {RemoteId} failed: {Reason}", remoteId, failureReason);
        }

        public void ReportClimateZoneFailure(string zoneId, string failureReason)
        {
            _state.ClimateZonesFailureReasons[zoneId] = failureReason;
            _logger.LogWarning("Climate zone {ZoneId} failed: {Reason}", zoneId, failureReason);
        }

        public void ReportSecuritySystemFailure(string systemId, string failureReason)
        {
            _state.SecuritySystemsFailureReasons[systemId] = failureReason;
            _logger.LogWarning("Security system {SystemId} failed: {Reason}", systemId, failureReason);
        }

        public void ReportDeviceFailure(string deviceId, string failureReason)
        {
            _state.DevicesFailureReasons[deviceId] = failureReason;
            _logger.LogWarning("Device {DeviceId} failed: {Reason}", deviceId, failureReason);
        }

        public void ReportFireFeatureFailure(string featureId, string failureReason)
        {
            _state.FireFeaturesFailureReasons[featureId] = failureReason;
            _logger.LogWarning("Fire feature {FeatureId} failed: {Reason}", featureId, failureReason);
        }

        public void ReportWaterFeatureFailure(string featureId, string failureReason)
        {
            _state.WaterFeaturesFailureReasons[featureId] = failureReason;
            _logger.LogWarning("Water feature {FeatureId} failed: {Reason}", featureId, failureReason);
        }

        public void ReportEntrySystemFailure(string systemId, string failureReason)
        {
            _state.EntrySystemsFailureReasons[systemId] = failureReason;
            _logger.LogWarning("Entry system {SystemId} failed: {Reason}", systemId, failureReason);
        }

        public void ReportAirFlowSystemFailure(string systemId, string failureReason)
        {
            _state.AirFlowSystemsFailureReasons[systemId] = failureReason;
            _logger.LogWarning("Air flow system {SystemId} failed: {Reason}", systemId, failureReason);
        }

        /// <summary>
        /// Read back under the name "source", matching the key IsSystemInitialized uses for
        /// SourceBuildCompleted.
        /// </summary>
        public void ReportSourceFailure(string sourceId, string failureReason)
        {
            _state.SourceBuildFailureReasons[sourceId] = failureReason;
            _logger.LogWarning("Source {SourceId} failed: {Reason}", sourceId, failureReason);
        }

        /// <summary>
        /// On success the stored driver reason is cleared to null, so a failed call followed by a
        /// successful one leaves no stale reason. On failure the given reason is stored, and it may
        /// itself be null since the parameter defaults to null. This value is what
        /// GetSystemFailureReason returns for "audio" when no zone-specific reason matches.
        /// </summary>
        public void MarkAudioDriverCompleted(bool success, string failureReason = null)
        {
            _state.AudioDriverCompleted = success;
            _state.AudioDriverFailureReason = success ? null : failureReason;
            _audioSystemComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Audio driver marked as {Status}", success ? "completed" : "failed");
        }

        /// <summary>
        /// Only the zones half of audio. IsSystemInitialized("audio") needs both this flag and the
        /// driver flag. For example, a driver marked true with zones marked false yields false.
        /// </summary>
        public void MarkAudioSystemCompleted(bool success)
        {
            _state.AudioZonesCompleted = success;
            _audioZonesComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Audio system marked as {Status}", success ? "completed" : "failed");
        }

        /// <summary>
        /// Like every Mark method, this overwrites the flag and gauge on each call. A later call
        /// with true after a false flips both back, but earlier Report entries stay in their
        /// dictionaries.
        /// </summary>
        public void MarkVideoSystemCompleted(bool success)
        {
            _state.VideoZonesCompleted = success;
            _videoDisplaysComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Video system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkLightingSystemCompleted(bool success)
        {
            _state.LightsZonesCompleted = success;
            _lightsComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Lighting system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkShadesSystemCompleted(bool success)
        {
            _state.ShadesZonesCompleted = success;
            _shadesComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Shades system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkRelaySystemCompleted(bool success)
        {
            _state.RelayCompleted = success;
            _relaysComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Relay system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkSensorSystemCompleted(bool success)
        {
            _state.SensorCompleted = success;
            _sensorsComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Sensor system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkMixerSystemCompleted(bool success)
        {
            _state.MixerMapCompleted = success;
            _mixerMapsCompleted.Set(success ? 1 : 0);
            _logger.LogInformation("Mixer system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkVideoWallSystemCompleted(bool success)
        {
            _state.VideoWallsCompleted = success;
            _videoWallsComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Video wall system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkMicrophoneSystemCompleted(bool success)
        {
            _state.MicrophonesCompleted = success;
            _microphonesComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Microphone system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkGroupsSystemCompleted(bool success)
        {
            _state.GroupsCompleted = success;
            _groupsComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Groups system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkRemotesSystemCompleted(bool success)
        {
            _state.RemotesCompleted = success;
            _remotesComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Remotes system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkClimateSystemCompleted(bool success)
        {
            _state.ClimateZonesCompleted = success;
            _climateZonesComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Climate system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkSecuritySystemCompleted(bool success)
        {
            _state.SecuritySystemsCompleted = success;
            _securityComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Security system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkDevicesSystemCompleted(bool success)
        {
            _state.DevicesCompleted = success;
            _devicesComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Devices system marked as {Status}", success ? "completed" : "failed");
        }

        /// <summary>
        /// Has no gauge, so the only trace outside the state is the log line.
        /// </summary>
        public void MarkFireFeaturesSystemCompleted(bool success)
        {
            _state.FireFeaturesCompleted = success;
            _logger.LogInformation("Fire features system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkWaterFeaturesSystemCompleted(bool success)
        {
            _state.WaterFeaturesCompleted = success;
            _logger.LogInformation("Water features system marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkEntrySystemsCompleted(bool success)
        {
            _state.EntrySystemsCompleted = success;
            _logger.LogInformation("Entry systems marked as {Status}", success ? "completed" : "failed");
        }

        public void MarkAirFlowSystemsCompleted(bool success)
        {
            _state.AirFlowSystemsCompleted = success;
            _logger.LogInformation("Air flow systems marked as {Status}", success ? "completed" : "failed");
        }

        /// <summary>
        /// The last Mark method, and the only writer of SourceBuildCompleted that this class
        /// provides.
        /// </summary>
        public void MarkSourceSystemCompleted(bool success)
        {
            _state.SourceBuildCompleted = success;
            _sourceBuildingComplete.Set(success ? 1 : 0);
            _logger.LogInformation("Source system marked as {Status}", success ? "completed" : "failed");
        }
        /// <summary>
        /// Answers for one subsystem by name. A name that matches no arm, including a misspelling
        /// or the wrong plural form, returns false rather than throwing. The keys mix singular and
        /// plural: "relay", "sensor", "mixer" and "microphone" are singular, while "groups",
        /// "remotes" and "devices" are plural, so "sensors" returns false.
        /// </summary>
        public bool IsSystemInitialized(string systemName)
        {
            // Lower-casing first makes the match case-insensitive, so "Audio" and "AUDIO" both hit
            // the "audio" arm. A null systemName throws here, because ToLower is called on it.
            return systemName.ToLower() switch
            {
                "audio" => _state.AudioDriverCompleted && _state.AudioZonesCompleted,
                "video" => _state.VideoZonesCompleted,
                "videowall" => _state.VideoWallsCompleted,
                "lighting" => _state.LightsZonesCompleted,
                "shades" => _state.ShadesZonesCompleted,
                "relay" => _state.RelayCompleted,
                "sensor" => _state.SensorCompleted,
                "mixer" => _state.MixerMapCompleted,
                "groups" => _state.GroupsCompleted,
                "microphone" => _state.MicrophonesCompleted,
                "remotes" => _state.RemotesCompleted,
                "climate" => _state.ClimateZonesCompleted,
                "security" => _state.SecuritySystemsCompleted,
                "devices" => _state.DevicesCompleted,
                "firefeatures" => _state.FireFeaturesCompleted,
                "waterfeatures" => _state.WaterFeaturesCompleted,
                "entrysystems" => _state.EntrySystemsCompleted,
                "airflowsystems" => _state.AirFlowSystemsCompleted,
                "source" => _state.SourceBuildCompleted,
                _ => false
            };
        }

        /// <summary>
        /// Returns a stored reason for one entity, or for audio the driver-wide reason. For every
        /// system but audio, a reason comes back only when entityId is non-empty and present in
        /// that system's dictionary. Otherwise the guarded arm fails and matching falls through to
        /// the default text. Example: after ReportRelayFailure("r1", "timeout"), ("relay", "r1")
        /// returns "timeout", while ("relay", null) or ("relay", "r2") returns "No failure reason
        /// available".
        /// </summary>
        public string GetSystemFailureReason(string systemName, string entityId = null)
        {
            // Unlike the other arms, "audio" has no guard, so it always matches. With no matching
            // zone id it returns AudioDriverFailureReason, which is null after a successful driver
            // mark or a failure given no reason, not the default text.
            return systemName.ToLower() switch
            {
                "audio" => !string.IsNullOrEmpty(entityId) && _state.AudioZonesFailureReasons.ContainsKey(entityId)
                    ? _state.AudioZonesFailureReasons[entityId]
                    : _state.AudioDriverFailureReason,
                "video" when !string.IsNullOrEmpty(entityId) && _state.VideoZonesFailureReasons.ContainsKey(entityId) =>
                    _state.VideoZonesFailureReasons[entityId],
                "relay" when !string.IsNullOrEmpty(entityId) && _state.RelayFailureReasons.ContainsKey(entityId) =>
                    _state.RelayFailureReasons[entityId],
                "mixer" when !string.IsNullOrEmpty(entityId) && _state.MixerMapsFailureReasons.ContainsKey(entityId) =>
                    _state.MixerMapsFailureReasons[entityId],
                "sensor" when !string.IsNullOrEmpty(entityId) && _state.SensorFailureReasons.ContainsKey(entityId) =>
                    _state.SensorFailureReasons[entityId],
                "groups" when !string.IsNullOrEmpty(entityId) && _state.GroupsFailureReasons.ContainsKey(entityId) =>
                    _state.GroupsFailureReasons[entityId],
                "shades" when !string.IsNullOrEmpty(entityId) && _state.ShadesZonesFailureReasons.ContainsKey(entityId) =>
                    _state.ShadesZonesFailureReasons[entityId],
                "source" when !string.IsNullOrEmpty(entityId) && _state.SourceBuildFailureReasons.ContainsKey(entityId) =>
                    _state.SourceBuildFailureReasons[entityId],
                "remotes" when !string.IsNullOrEmpty(entityId) && _state.RemotesFailureReasons.ContainsKey(entityId) =>
                    _state.RemotesFailureReasons[entityId],
                "climate" when !string.IsNullOrEmpty(entityId) &&
                              _state.ClimateZonesFailureReasons.ContainsKey(entityId) =>
                    _state.ClimateZonesFailureReasons[entityId],
                "devices" when !string.IsNullOrEmpty(entityId) && _state.DevicesFailureReasons.ContainsKey(entityId) =>
                    _state.DevicesFailureReasons[entityId],
                "security" when !string.IsNullOrEmpty(entityId) &&
                                _state.SecuritySystemsFailureReasons.ContainsKey(entityId) =>
                    _state.SecuritySystemsFailureReasons[entityId],
                "lighting" when !string.IsNullOrEmpty(entityId) && _state.LightsZonesFailureReasons.ContainsKey(entityId) =>
                    _state.LightsZonesFailureReasons[entityId],
                "videowall" when !string.IsNullOrEmpty(entityId) && _state.VideoWallFailureReasons.ContainsKey(entityId) =>
                    _state.VideoWallFailureReasons[entityId],
                "microphone" when !string.IsNullOrEmpty(entityId) &&
                                  _state.MicrophonesFailureReasons.ContainsKey(entityId) =>
                    _state.MicrophonesFailureReasons[entityId],
                "firefeatures" when !string.IsNullOrEmpty(entityId) &&
                                    _state.FireFeaturesFailureReasons.ContainsKey(entityId) =>
                    _state.FireFeaturesFailureReasons[entityId],
                "waterfeatures" when !string.IsNullOrEmpty(entityId) &&
                                     _state.WaterFeaturesFailureReasons.ContainsKey(entityId) =>
                    _state.WaterFeaturesFailureReasons[entityId],
                "entrysystems" when !string.IsNullOrEmpty(entityId) &&
                                    _state.EntrySystemsFailureReasons.ContainsKey(entityId) =>
                    _state.EntrySystemsFailureReasons[entityId],
                "airflowsystems" when !string.IsNullOrEmpty(entityId) &&
                                      _state.AirFlowSystemsFailureReasons.ContainsKey(entityId) =>
                    _state.AirFlowSystemsFailureReasons[entityId],
                _ => "No failure reason available"
            };
        }

        /// <summary>
        /// ANDs all twenty completion flags, including the four subsystems without gauges, and
        /// stops at the first false. A single unset or failed subsystem makes the whole result
        /// false. It reads flags only and ignores whether any failure reasons were reported.
        /// </summary>
        public bool AreAllSystemsInitialized()
        {
            return _state.AudioDriverCompleted &&
                   _state.AudioZonesCompleted &&
                   _state.VideoZonesCompleted &&
                   _state.LightsZonesCompleted &&
                   _state.ShadesZonesCompleted &&
                   _state.RelayCompleted &&
                   _state.SensorCompleted &&
                   _state.MixerMapCompleted &&
                   _state.VideoWallsCompleted &&
                   _state.MicrophonesCompleted &&
                   _state.GroupsCompleted &&
                   _state.RemotesCompleted &&
                   _state.ClimateZonesCompleted &&
                   _state.SecuritySystemsCompleted &&
                   _state.DevicesCompleted &&
                   _state.FireFeaturesCompleted &&
                   _state.WaterFeaturesCompleted &&
                   _state.EntrySystemsCompleted &&
                   _state.AirFlowSystemsCompleted &&
                   _state.SourceBuildCompleted;
        }
    }
}
