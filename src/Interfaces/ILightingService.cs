/*
 * Declares lighting control at two levels, areas addressed by LightId and single loads by
 * LightLoadId, plus stored presets addressed by LightPresetId. Setters cover percent, raw level or
 * value, colour temperature, hue with saturation, separate red, green and blue levels, and effect
 * numbers, and they return a plain ServiceResult, while getters return ServiceResult<object>.
 * Presets can be run, learned and reset, and loads can be parked and unparked, with queries for
 * park state. Every member is awaited.
 */
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Lights;
using Renravio.Core.Sub.Models.Presets;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface ILightingService
    {
        /// <summary>
        /// rampTimeInSeconds defaults to 0, so a caller that omits it asks for no ramp time.
        /// </summary>
        Task<ServiceResult> SetAreaPercent(LightId zoneId, int level, int rampTimeInSeconds = 0);
        Task<ServiceResult> SetAreaPreset(LightId zoneId, int preset);
        Task<ServiceResult> SetAreaKelvin(LightId zoneid, int kelvin);
        Task<ServiceResult> SetAreaHueSaturation(LightId zoneid, int hue, int saturationPercent);
        Task<ServiceResult> SetAreaEffect(LightId zoneid, int effectNumber);
        Task<ServiceResult> SetAreaRbg(LightId zoneid, int redLevel, int greenLevel, int blueLevel);
        Task<ServiceResult> SetAreaPresetPr(LightId zoneid, int preset, bool pressrelease);
        Task<ServiceResult> SetAreaLevel(LightId zoneid, int level);
        Task<ServiceResult> ChangeAreaLevelByPercent(LightId zoneId, int percent, int ramp);
        Task<ServiceResult> SetLoadPercent(LightLoadId loadid, int level);
        Task<ServiceResult> SetLoadPercentRamp(LightLoadId loadid, int level, int ramp);
        Task<ServiceResult> SetLoadValue(LightLoadId loadid, int level);
        Task<ServiceResult> SetLoadKelvin(LightLoadId loadid, int kelvin);
        Task<ServiceResult> SetLoadHueSaturation(LightLoadId loadid, int hue, int saturationPercent);
        Task<ServiceResult> SetLoadEffect(LightLoadId loadid, int effectNumber);
        Task<ServiceResult<object>> GetMode(LightLoadId loadid);
        Task<ServiceResult<object>> GetAreaPreset(LightId zoneid);
        Task<ServiceResult> RunPreset(LightPresetId presetId);
        Task<ServiceResult> LearnPreset(LightPresetId presetId);
        Task<ServiceResult> ResetPreset(LightPresetId presetId);
        Task<ServiceResult<object>> GetAreaPresets(LightId zoneId);
        Task<ServiceResult<object>> GetAreaLoads(LightId zoneid);
        Task<ServiceResult<object>> GetPresetState(LightPresetId presetId);
        Task<ServiceResult<object>> GetLoadValue(LightLoadId loadid);
        Task<ServiceResult<object>> GetLoadKelvin(LightLoadId loadid);
        Task<ServiceResult<object>> GetLoadHueSaturation(LightLoadId loadid);
        Task<ServiceResult<object>> GetLoadParkState(LightLoadId loadId);
        Task<ServiceResult<object>> GetParkedLoads(LightLoadId areaId);
        /// <summary>
        /// Unlike the other load commands, parking and unparking return
        /// ServiceResult&lt;object&gt;, so they can carry a payload back.
        /// </summary>
        Task<ServiceResult<object>> ParkLoad(LightLoadId loadId);
        Task<ServiceResult<object>> UnParkLoad(LightLoadId loadId);
    }
}
