/*
 * Declares the zone audio operations: volume and its limits, mute, presets, source routing, fades,
 * volume buttons and available sources. All members but GetAudioFades take a ZoneId or a set of
 * them. Single-zone members return ServiceResult<Object>, and the Dict members take many zones and
 * return CwsResponse values keyed per zone. The volume-button and available-source members are the
 * only synchronous ones.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Sources;
using Renravio.Core.Sub.Models.Zones;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface IZoneAudioService
    {
        //Zone Settings
        public Task<ServiceResult<Object>> SetVolumePercent(ZoneId zoneId, int level, int ramp);
        public Task<ServiceResult<Object>> SetVolumeDb(ZoneId zoneId, int level, int ramp);
        public Task<ServiceResult<Object>> GetZoneSettings(ZoneId zoneId);
        public Task<ServiceResult<Object>> SetZoneSettings(ZoneId zoneId, ZoneSettings settings);
        public Task<ServiceResult<Object>> SetStartupVolume(ZoneId zoneId, int level, int ramp);
        /// <summary>
        /// Unlike the other volume setters, this one takes no ramp argument.
        /// </summary>
        public Task<ServiceResult<Object>> SetMaxVolume(ZoneId zoneId, int level);
        //VolumeMute
        public Task<ServiceResult<Object>> GetVolume(ZoneId zoneid);
        /// <summary>
        /// Keys results by string, whereas GetAvailableSourcesDict keys them by ZoneId.
        /// </summary>
        public Task<Dictionary<string, CwsResponse>> GetVolumeDict(IEnumerable<ZoneId> zones);
        public Task<ServiceResult<Object>> SetMute(ZoneId zoneid, bool state);
        public Task<ServiceResult<Object>> GetMute(ZoneId zoneid);
        public Task<Dictionary<string, CwsResponse>> GetMuteDict(IEnumerable<ZoneId> zones);
        //Presets
        public Task<ServiceResult<Object>> TriggerPreset(ZoneId zoneid, string presetid, int number);
        /// <summary>
        /// Takes both a string preset id and a number, the same parameters as TriggerPreset.
        /// </summary>
        public Task<ServiceResult<Object>> SavePreset(ZoneId zoneid, string presetid, int number);
        //Routing
        public Task<ServiceResult<Object>> SetAudioRoute(ZoneId zoneid, SourceId sourceid);
        public Task<ServiceResult<Object>> SetAudioRouteOff(ZoneId zoneid);
        // Audio Fades
        public Task<ServiceResult<Object>> GetAudioFades();
        public Task<ServiceResult<Object>> GetAudioFadeStatus(ZoneId id);
        public Task<ServiceResult<Object>> GetAudioFade(ZoneId id);
        public Task<ServiceResult<Object>> CancelAudioFade(ZoneId zoneid);
        //Volume Buttons
        public ServiceResult<Object> SetVolumeDn(ZoneId zoneid, bool state);
        /// <summary>
        /// Returns directly rather than as a Task, and each button takes a bool state.
        /// </summary>
        public ServiceResult<Object> SetVolumeUp(ZoneId zoneid, bool state);
        //Available Sources
        public ServiceResult<Object> GetAvailableSources(ZoneId zoneid);
        /// <summary>
        /// Synchronous, and keys each CwsResponse by ZoneId rather than by string.
        /// </summary>
        public Dictionary<ZoneId, CwsResponse> GetAvailableSourcesDict(IEnumerable<ZoneId> zones);
        public Task<ServiceResult<Object>> GetAudioRoute(ZoneId zoneid);
        public Task<Dictionary<string, CwsResponse>> GetAudioRouteDict(IEnumerable<ZoneId> zones);

    }
}
