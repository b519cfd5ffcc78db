/*
 * Declares shade control for areas by ShadeId, single loads by ShadeLoadId and presets by
 * ShadePresetId, with percent, level, preset and load setters. Open, close and stop exist for both
 * areas and loads, but the area versions return ServiceResult<object> while the load versions
 * return a plain ServiceResult. Presets can be run, learned, reset and queried. All members are
 * awaited.
 */
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Presets;
using Renravio.Core.Sub.Models.Shades;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface IShadesService
    {
        Task<ServiceResult> SetAreaPercent(ShadeId zoneId, int level);
        Task<ServiceResult> SetAreaLevel(ShadeId zoneId, int level);
        Task<ServiceResult> SetAreaPreset(ShadeId zoneId, int preset);
        Task<ServiceResult> SetAreaPresetPr(ShadeId zoneId, int preset, bool pressrelease);
        Task<ServiceResult<object>> SetAreaOpen(ShadeId zoneId);
        Task<ServiceResult<object>> SetAreaClose(ShadeId zoneId);
        Task<ServiceResult<object>> SetAreaStop(ShadeId zoneId);
        Task<ServiceResult> SetLoadOpen(ShadeLoadId loadId);
        Task<ServiceResult> SetLoadClose(ShadeLoadId loadId);
        Task<ServiceResult> SetLoadStop(ShadeLoadId loadId);
        Task<ServiceResult> SetLoadPercent(ShadeLoadId loadId, int level);
        Task<ServiceResult> SetLoadValue(ShadeLoadId loadId, int level);
        Task<ServiceResult> RunPreset(ShadePresetId presetId);
        Task<ServiceResult> LearnPreset(ShadePresetId presetId);
        Task<ServiceResult> ResetPreset(ShadePresetId presetId);
        Task<ServiceResult<object>> GetPresetState(ShadePresetId presetId);
        Task<ServiceResult<object>> GetAreaPreset(ShadeId zoneId);
        Task<ServiceResult<object>> GetAreaLoads(ShadeId zoneId);
        Task<ServiceResult<object>> GetLoadValue(ShadeLoadId loadId);
    }
}
