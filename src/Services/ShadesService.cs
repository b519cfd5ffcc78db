/*
 * Exposes shade control over the shared program model held in
 * ProgramHelpers.Program.LightsAndShades, wrapping each outcome in a ServiceResult. Area methods
 * index that collection directly by ShadeId. Load methods scan every area for one whose Loads
 * holds the ShadeLoadId. Preset methods take the first area whose Presets holds the ShadePresetId.
 * All work runs synchronously and is handed back through Task.FromResult, so awaiting callers
 * receive an already completed task. Exceptions raised inside each try block are turned into log
 * and front-end text by ProgramHelpers.CreateErrorMessage and logged at Error level, while the
 * explicit not-found checks log at Warning level.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Presets;
using Renravio.Core.Sub.Models.Shades;
using Renravio.Core.Sub.Program.Lights_Shades;
using RenravioInterfaces;
using Serilog;

namespace Renravio.Core.Sub.Services;

public class ShadesService : IShadesService
{
    /// <summary>
    /// Logger tagged with this class as its source context, shared by every method for both its
    /// Warning and Error entries.
    /// </summary>
    private readonly ILogger _logger = Log.ForContext<ShadesService>();
    
    /// <summary>
    /// Hands level unchanged to LightsShade.SetAreaPosition; no range check happens here, so any
    /// bounds on level are left to that method.
    /// </summary>
    public Task<ServiceResult> SetAreaPercent(ShadeId zoneId, int level)
    {
        try
        {
            // The zone is indexed without a prior ContainsKey check, so if the lookup throws for
            // an unknown zone it is reported through the catch block at Error level, unlike
            // GetAreaLoads, which reports a Warning.
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneId];
            area.SetAreaPosition(level);
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            // Passing zoneId lets both the log text and the front-end text name the zone that
            // failed.
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                zoneId: zoneId);
            _logger.Error(ex, errorMessage.LogMessage);
            // The failure carries only the front-end text; the exception itself goes only to the
            // log above.
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    /// <summary>
    /// Takes the same path as SetAreaPercent, forwarding level unchanged to SetAreaPosition, so
    /// both methods give the same result for the same input.
    /// </summary>
    public Task<ServiceResult> SetAreaLevel(ShadeId zoneId, int level)
    {
        try
        {
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneId];
            area.SetAreaPosition(level);
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                zoneId: zoneId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    /// <summary>
    /// Applies the preset number to the whole area with PresetType.Raise.
    /// </summary>
    public Task<ServiceResult> SetAreaPreset(ShadeId zoneId, int preset)
    {
        try
        {
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneId];
            area.SetAreaPreset(preset, PresetType.Raise);
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            // The preset number is converted to a string for presetId so the message can identify
            // which preset failed on this zone.
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                zoneId: zoneId,
                presetId: preset.ToString());
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    /// <summary>
    /// Issues the same SetAreaPreset call with PresetType.Raise that SetAreaPreset makes.
    /// </summary>
    public Task<ServiceResult> SetAreaPresetPr(ShadeId zoneId, int preset, bool pressrelease)
    {
        try
        {
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneId];
            area.SetAreaPreset(preset, PresetType.Raise);
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                zoneId: zoneId,
                presetId: preset.ToString());
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult<object>> SetAreaOpen(ShadeId zoneId)
    {
        try
        {
            LightsShade shades = ProgramHelpers.Program.LightsAndShades[zoneId];
            // The bool from SetAreaLoadsOpen is placed inside a successful result, so a false here
            // still yields ServiceResult Success; callers must read the Success field of the
            // payload to learn whether the command took effect.
            bool success = shades.AreaControls.SetAreaLoadsOpen();
            return Task.FromResult(ServiceResult<object>.Success(new
            {
                Success = success
            }));
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                zoneId: zoneId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult<object>> SetAreaClose(ShadeId zoneId)
    {
        try
        {
            LightsShade shades = ProgramHelpers.Program.LightsAndShades[zoneId];
            // As with SetAreaOpen, a false from SetAreaLoadsClose is reported inside a successful
            // result rather than as a failure.
            bool success = shades.AreaControls.SetAreaLoadsClose();
            return Task.FromResult(ServiceResult<object>.Success(new
            {
                Success = success
            }));
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                zoneId: zoneId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult<object>> SetAreaStop(ShadeId zoneId)
    {
        try
        {
            LightsShade shades = ProgramHelpers.Program.LightsAndShades[zoneId];
            // Same reporting as open and close: the bool from SetAreaLoadsStop travels in the
            // payload, and only an exception produces a failed result.
            bool success = shades.AreaControls.SetAreaLoadsStop();
            return Task.FromResult(ServiceResult<object>.Success(new
            {
                Success = success
            }));
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                zoneId: zoneId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult> SetLoadOpen(ShadeLoadId loadId)
    {
        try
        {
            // Where is lazy, so areas are filtered as the foreach walks them, and every area whose
            // Loads contains loadId is acted on, not just the first.
            var lightsWithLoad = ProgramHelpers.Program.LightsAndShades.Values
                .Where(light => light.Loads.ContainsKey(loadId));
            
            foreach (var light in lightsWithLoad)
            {
                // Each matching area's own load object receives On().
                light.Loads[loadId].On();
            }
            // If no area holds the load, the loop runs zero times and Success is still returned.
            // If On() throws for the second of three matching areas, the first has already changed
            // and the third is never reached.
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                loadId: loadId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult> SetLoadClose(ShadeLoadId loadId)
    {
        try
        {
            // Same scan as SetLoadOpen, with the same outcomes: an unmatched id returns Success,
            // and a throw partway through leaves the earlier areas already changed.
            var lightsWithLoad = ProgramHelpers.Program.LightsAndShades.Values
                .Where(light => light.Loads.ContainsKey(loadId));
            
            foreach (var light in lightsWithLoad)
            {
                // Off() is sent to the load in each matching area.
                light.Loads[loadId].Off();
            }
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                loadId: loadId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult> SetLoadStop(ShadeLoadId loadId)
    {
        try
        {
            // Same scan as SetLoadOpen, sending Stop() to the load in every area that holds it.
            var lightsWithLoad = ProgramHelpers.Program.LightsAndShades.Values
                .Where(light => light.Loads.ContainsKey(loadId));
            
            foreach (var light in lightsWithLoad)
            {
                // Stop() is sent to the load in each matching area.
                light.Loads[loadId].Stop();
            }
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                loadId: loadId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult> SetLoadPercent(ShadeLoadId loadId, int level)
    {
        try
        {
            var lightsWithLoad = ProgramHelpers.Program.LightsAndShades.Values
                .Where(light => light.Loads.ContainsKey(loadId));
            
            foreach (var light in lightsWithLoad)
            {
                // The level goes through the area's SetLoadLevelPercent, keyed by loadId, rather
                // than to the load object directly, once for each matching area.
                light.SetLoadLevelPercent(loadId, level);
            }
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                loadId: loadId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult> SetLoadValue(ShadeLoadId loadId, int level)
    {
        try
        {
            var lightsWithLoad = ProgramHelpers.Program.LightsAndShades.Values
                .Where(light => light.Loads.ContainsKey(loadId));
            
            foreach (var light in lightsWithLoad)
            {
                // The level goes through SetLoadLevelActual with a fixed third argument of 0.
                light.SetLoadLevelActual(loadId, level, 0);
            }
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                loadId: loadId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult> RunPreset(ShadePresetId presetId)
    {
        try
        {
            // Find the area that owns this preset
            var lightArea = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Presets.ContainsKey(presetId));
            
            // FirstOrDefault yields null when no area owns the preset. The KeyNotFoundException is
            // only constructed to build the message and is never thrown, so this path logs a
            // Warning and returns a failure without entering the catch block.
            if (lightArea == null)
            {
                var errorMessage = ProgramHelpers.CreateErrorMessage(
                    ErrorMessageType.Shades,
                    new KeyNotFoundException($"Preset {presetId} not found"),
                    presetId: presetId);
                _logger.Warning(errorMessage.LogMessage);
                return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
            }
            
            // If several areas contain the same preset id, only the first one found in the
            // enumeration order of Values is run.
            lightArea.Presets[presetId].Run();
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            // Reached only when something in the lookup or in Run throws, and logged at Error
            // level, unlike the not-found path above.
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                presetId: presetId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult> LearnPreset(ShadePresetId presetId)
    {
        try
        {
            // Find the area that owns this preset
            var lightArea = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Presets.ContainsKey(presetId));
            
            // Same not-found handling as RunPreset: a Warning-level log and a failed result, with
            // no exception thrown.
            if (lightArea == null)
            {
                var errorMessage = ProgramHelpers.CreateErrorMessage(
                    ErrorMessageType.Shades,
                    new KeyNotFoundException($"Preset {presetId} not found"),
                    presetId: presetId);
                _logger.Warning(errorMessage.LogMessage);
                return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
            }
            
            // Calls Save on the preset of the first area that owns the id.
            lightArea.Presets[presetId].Save();
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                presetId: presetId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult> ResetPreset(ShadePresetId presetId)
    {
        try
        {
            // Find the area that owns this preset
            var lightArea = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Presets.ContainsKey(presetId));
            
            // Same not-found handling as RunPreset: a Warning-level log and a failed result, with
            // no exception thrown.
            if (lightArea == null)
            {
                var errorMessage = ProgramHelpers.CreateErrorMessage(
                    ErrorMessageType.Shades,
                    new KeyNotFoundException($"Preset {presetId} not found"),
                    presetId: presetId);
                _logger.Warning(errorMessage.LogMessage);
                return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
            }
            
            // Calls Reset on the preset of the first area that owns the id.
            lightArea.Presets[presetId].Reset();
            return Task.FromResult(ServiceResult.Success());
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                presetId: presetId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult<object>> GetPresetState(ShadePresetId presetId)
    {
        try
        {
            // Find the area that owns this preset
            var lightArea = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Presets.ContainsKey(presetId));
            
            // An unknown preset returns a failed generic result instead of a payload with IsActive
            // set to false.
            if (lightArea == null)
            {
                var errorMessage = ProgramHelpers.CreateErrorMessage(
                    ErrorMessageType.Shades,
                    new KeyNotFoundException($"Preset {presetId} not found"),
                    presetId: presetId);
                _logger.Warning(errorMessage.LogMessage);
                return Task.FromResult(ServiceResult<object>.Failure(errorMessage.FrontEndResponse));
            }
            
            // The preset's State property is returned to the caller under the name IsActive.
            return Task.FromResult(ServiceResult<object>.Success(new { IsActive = lightArea.Presets[presetId].State }));
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                presetId: presetId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult<object>> GetAreaPreset(ShadeId zoneId)
    {
        try
        {
            // No existence check precedes this lookup, so any exception from an unknown zone is
            // logged at Error level.
            LightsShade shades = ProgramHelpers.Program.LightsAndShades[zoneId];
            // The area's ActivePreset is returned under the lowercase key preset.
            return Task.FromResult(ServiceResult<object>.Success(new
            {
                preset = shades.ActivePreset
            }));
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                zoneId: zoneId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult<object>> GetAreaLoads(ShadeId zoneId)
    {
        try
        {
            // Checked up front, so an unknown zone yields a failure logged as a Warning instead of
            // passing through the catch block as an Error.
            if (!ProgramHelpers.Program.LightsAndShades.ContainsKey(zoneId))
            {
                var notFoundMessage = ProgramHelpers.CreateErrorMessage(
                    ErrorMessageType.Shades,
                    new KeyNotFoundException($"Zone {zoneId} not found"),
                    zoneId: zoneId);
                _logger.Warning(notFoundMessage.LogMessage);
                return Task.FromResult(ServiceResult<object>.Failure(notFoundMessage.FrontEndResponse));
            }
            
            var shades = ProgramHelpers.Program.LightsAndShades[zoneId];
            // The payload pairs the area's AreaStatus, under the key success, with the result of
            // the area's GetAreaLoads call.
            return Task.FromResult(ServiceResult<object>.Success(new
            {
                success = shades.AreaStatus,
                loads = shades.GetAreaLoads()
            }));
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                zoneId: zoneId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorMessage.FrontEndResponse));
        }
    }

    public Task<ServiceResult<object>> GetLoadValue(ShadeLoadId loadId)
    {
        try
        {
            var lightsWithLoad = ProgramHelpers.Program.LightsAndShades.Values
                .Where(light => light.Loads.ContainsKey(loadId));
            
            // The return inside the loop ends on the first matching area. For example, if areas A
            // and B both hold the load, only A's values are reported.
            foreach (var light in lightsWithLoad)
            {
                // level carries the value from GetLoadPercent() and state carries the load's Level
                // property.
                return Task.FromResult(ServiceResult<object>.Success(new
                {
                    level = light.Loads[loadId].GetLoadPercent(),
                    state = light.Loads[loadId].Level
                }));
            }
            
            // Reached only when no area holds the load, since any match returns from inside the
            // loop above.
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                new KeyNotFoundException($"Load {loadId} not found"),
                loadId: loadId);
            _logger.Warning(errorMessage.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorMessage.FrontEndResponse));
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Shades,
                ex,
                loadId: loadId);
            _logger.Error(ex, errorMessage.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorMessage.FrontEndResponse));
        }
    }
}
