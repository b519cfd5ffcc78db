using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Lights;
using Renravio.Core.Sub.Models.Presets;
using Renravio.Core.Sub.Program;
using Renravio.Core.Sub.Program.Lights_Shades;
using RenravioInterfaces;
using Serilog;

namespace Renravio.Core.Sub.Services;

/// <summary>
/// Controls Renravio lighting loads, areas, and preset execution against the active in-memory lighting and shade model.
/// </summary>
public class LightingService : Interfaces.ILightingService
{
    /// <summary>
    /// The logger is tagged with this class as its source context, so every entry written here can
    /// be filtered by service name.
    /// </summary>
    private readonly ILogger _logger = Log.ForContext<LightingService>();


    /// <summary>
    /// Sets all loads in the selected lighting area to the requested percent level.
    /// </summary>
    /// <param name="zoneId">LightAndShadeArea ID.</param>
    /// <param name="level">Brightness percent from 0 to 100.</param>
    /// <param name="rampTimeInSeconds">DEFAULT = 0.  Time in seconds to ramp up to the desired level.</param>
    /// <returns>A completed task containing a success response or a failure response describing the area level error.</returns>
    public Task<Models.ServiceResult> SetAreaPercent(LightId zoneId, int level, int rampTimeInSeconds = 0)
    {
        try
        {
            // If the lookup throws for an unknown area ID, control jumps to the catch below, and
            // the caller gets a failure result instead of an exception.
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneId];
            // The level and ramp values are passed through unchanged. This method does no range
            // check, so any clamping or rejection of values outside 0 to 100 happens inside the
            // area.
            area.SetAreaLevelPercent(level, rampTimeInSeconds);
            // Task.FromResult means all the work above has already run on the calling thread. The
            // returned task is always completed, never pending.
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            // The name passed here is the method name, so the log line and the front-end message
            // point back to this operation. The zone ID goes in its positional slot after the run
            // of empty strings.
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "SetAreaPercent", ex, "", "", "", "", "", "", "",
                    "", "", zoneId);
            // The full exception goes to the log, while the caller receives only the front-end
            // text built from it.
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets all loads in the selected lighting area to the requested Kelvin color temperature.
    /// </summary>
    /// <param name="zoneid">LightAndShadeArea ID.</param>
    /// <param name="kelvin">Color temperature in Kelvin supported by the target lights.</param>
    /// <returns>A completed task containing a success response or a failure response describing the area color error.</returns>
    public Task<Models.ServiceResult> SetAreaKelvin(LightId zoneid, int kelvin)
    {
        try
        {
            // An unknown zone ID that makes this lookup throw ends in the catch, the same way as
            // the other area setters.
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneid];
            // The Kelvin value is not checked here. Whether an unsupported temperature is clamped,
            // ignored or thrown is up to the area.
            area.SetAreaKelvin(kelvin);
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "SetAreaKelvin", ex, "", "", "", "", "", "",
                    "", "", "", zoneid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets all loads in the selected lighting area to the requested hue and saturation.
    /// </summary>
    /// <param name="zoneid">LightAndShadeArea ID.</param>
    /// <param name="hue">Hue value from 0 to 360.</param>
    /// <param name="saturationPercent">Saturation percent from 0 to 100.</param>
    /// <returns>A completed task containing a success response or a failure response describing the area color error.</returns>
    public Task<Models.ServiceResult> SetAreaHueSaturation(LightId zoneid, int hue, int saturationPercent)
    {
        try
        {
            // Hue and saturation are passed straight through. This method does not enforce the 0
            // to 360 and 0 to 100 ranges.
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneid];
            area.SetAreaHueSaturation(hue, saturationPercent);
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "SetAreaHueSaturation", ex, "", "", "", "", "",
                    "", "", "", "", zoneid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets all loads in the selected lighting area to the requested effect number.
    /// </summary>
    /// <param name="zoneid">LightAndShadeArea ID.</param>
    /// <param name="effectNumber">Effect number supported by the target lighting controller.</param>
    /// <returns>A completed task containing a success response or a failure response describing the area effect error.</returns>
    public Task<Models.ServiceResult> SetAreaEffect(LightId zoneid, int effectNumber)
    {
        try
        {
            // A failed area lookup is reported through the catch as a failure result, not
            // rethrown.
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneid];
            area.SetAreaEffect(effectNumber);
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "SetAreaEffect", ex, "", "", "", "", "", "",
                    "", "", "", zoneid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets all loads in the selected lighting area to the requested RGB values.
    /// </summary>
    /// <param name="zoneid">LightAndShadeArea ID.</param>
    /// <param name="redLevel">Red level from 0 to 255.</param>
    /// <param name="greenLevel">Green level from 0 to 255.</param>
    /// <param name="blueLevel">Blue level from 0 to 255.</param>
    /// <returns>A completed task containing a success response or a failure response describing the area RGB error.</returns>
    public Task<Models.ServiceResult> SetAreaRbg(LightId zoneid, int redLevel, int greenLevel, int blueLevel)
    {
        try
        {
            // The area method takes red, green and blue in that order, matching the parameter
            // order of this method.
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneid];
            area.SetAreaRGB(redLevel, greenLevel, blueLevel);
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "SetAreaRbg", ex, "", "", "", "", "", "", "",
                    "", "", zoneid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Runs a lighting preset for the selected lighting area unless an active scene override blocks the preset.
    /// </summary>
    /// <param name="zoneId">LightAndShadeArea ID.</param>
    /// <param name="preset">Preset number to run.</param>
    /// <returns>A completed task containing a success response or a failure response describing the preset error.</returns>
    public Task<Models.ServiceResult> SetAreaPreset(LightId zoneId, int preset)
    {
        try
        {
            // The area is looked up before the override check. An unknown zone therefore fails
            // through the catch even when an override would have blocked the preset.
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneId];
            // The override check is keyed by the preset number as a string. When it returns true,
            // the preset is skipped, yet the method still reports success, so callers cannot tell
            // a blocked preset from one that ran.
            if (!ProgramHelpers.CheckForOverridePreset(zoneId, preset.ToString()))
            {
                // Presets started through this entry point always run as the Standard preset type.
                area.SetAreaPreset(preset, PresetType.Standard);
            }

            // This success is returned whether or not the preset actually ran.
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            // The preset number is passed as text in a later positional slot, so the error message
            // can name both the area and the preset.
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "SetAreaPreset", ex, "", "", "", "", "", "",
                    "", "", "", zoneId, "", preset.ToString());
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Runs a lighting press-and-release preset for the selected lighting area unless an active scene override blocks the preset.
    /// </summary>
    /// <param name="zoneid">LightAndShadeArea ID.</param>
    /// <param name="preset">Preset number to run.</param>
    /// <param name="pressrelease">Legacy press-and-release flag from older clients.  Ignored.</param>
    /// <returns>A completed task containing a success response or a failure response describing the preset error.</returns>
    public Task<Models.ServiceResult> SetAreaPresetPr(LightId zoneid, int preset, bool pressrelease)
    {
        try
        {
            // This path behaves the same as SetAreaPreset: lookup first, then the override check,
            // then a Standard preset run.
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneid];
            if (!ProgramHelpers.CheckForOverridePreset(zoneid, preset.ToString()))
            {
                // The pressrelease argument never reaches the area, so true and false give
                // identical behaviour.
                area.SetAreaPreset(preset, PresetType.Standard);
            }

            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "SetAreaPresetPr", ex, "", "", "", "", "", "",
                    "", "", "", zoneid, "", preset.ToString());
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets the selected lighting area to the requested actual level in level units.
    /// </summary>
    /// <param name="zoneid">LightAndShadeArea ID.</param>
    /// <param name="level">Area level from 0 to 100.</param>
    /// <returns>A completed task containing a success response or a failure response describing the area level error.</returns>
    public Task<Models.ServiceResult> SetAreaLevel(LightId zoneid, int level)
    {
        try
        {
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneid];
            // This calls the actual-level setter, not the percent setter used by SetAreaPercent,
            // so the value is read in the area's own level units.
            area.SetAreaLevelActual(level);
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "SetAreaLevel", ex, "", "", "", "", "", "",
                    "", "", "", zoneid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Changes the selected lighting area by a percentage with the requested ramp time.
    /// </summary>
    /// <param name="zoneId">Identifier of the lighting area to change.</param>
    /// <param name="percent">Percentage change to apply.</param>
    /// <param name="ramp">Ramp time in seconds.</param>
    /// <returns>A completed task containing a success response or a failure response describing the area adjustment error.</returns>
    public Task<Models.ServiceResult> ChangeAreaLevelByPercent(LightId zoneId, int percent, int ramp)
    {
        try
        {
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneId];
            // The percent is a relative change applied by the area, not an absolute target. The
            // ramp is forwarded in seconds.
            area.ChangeAreaLevelByPercent(percent, ramp);
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "ChangeAreaLevelByPercent", ex, "", "", "", "",
                    "", "", "", "", "", zoneId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets a light load to the requested level percent.
    /// </summary>
    /// <param name="loadid">LightLoad ID</param>
    /// <param name="level">1-100, percent</param>
    /// <returns>Task of result</returns>
    public Task<Models.ServiceResult> SetLoadPercent(LightLoadId loadid, int level)
    {
        try
        {
            // A load ID can be present in more than one area, and every area that holds it
            // receives the call. If no area holds it, the loop body never runs and the method
            // still returns success, with nothing changed and no warning logged.
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                // This overload carries no ramp argument, so the area's default ramp applies.
                area.SetLoadLevelPercent(loadid, level);
            }

            return Task.FromResult(Models.ServiceResult.Success());
        }

        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "SetLoadPercent", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets a light load to the requested level percent with the requested ramp time.
    /// </summary>
    /// <param name="loadid">LightLoad ID.</param>
    /// <param name="level">Brightness percent from 0 to 100.</param>
    /// <param name="ramp">Ramp time in seconds.</param>
    /// <returns>A completed task containing a success response or a failure response describing the load percentage error.</returns>
    public Task<Models.ServiceResult> SetLoadPercentRamp(LightLoadId loadid, int level, int ramp)
    {
        try
        {
            // Every area containing the load gets the same level and ramp. An unmatched load ID
            // silently returns success.
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                area.SetLoadLevelPercent(loadid, level, ramp);
            }

            return Task.FromResult(Models.ServiceResult.Success());
        }

        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "SetLoadPercentRamp", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets the actual load level in load-specific level units.
    /// </summary>
    /// <param name="loadid">LightLoad ID</param>
    /// <param name="level">Load level in load-specific units.</param>
    /// <returns>Task of result</returns>
    public Task<Models.ServiceResult> SetLoadValue(LightLoadId loadid, int level)
    {
        try
        {
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                // The explicit 0 asks the area for no ramp, so the actual level is applied at
                // once.
                area.SetLoadLevelActual(loadid, level, 0);
            }

            return Task.FromResult(Models.ServiceResult.Success());
        }

        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "SetLoadValue", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets the color temperature of a light load.
    /// </summary>
    /// <param name="loadid">LightLoad ID</param>
    /// <param name="kelvin">LED, 1700-6500</param>
    /// <returns>Task of result</returns>
    public Task<Models.ServiceResult> SetLoadKelvin(LightLoadId loadid, int kelvin)
    {
        try
        {
            // Each area holding the load is updated in turn. If one of them throws, areas later in
            // the enumeration are not updated, even though earlier ones already were.
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                area.SetLoadKelvin(loadid, kelvin);
            }

            return Task.FromResult(Models.ServiceResult.Success());
        }

        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "SetLoadKelvin", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets the requested hue and saturation for a color-capable light load.
    /// </summary>
    /// <param name="loadid">LightLoad ID</param>
    /// <param name="hue">value between 0 and 360</param>
    /// <param name="saturationPercent">value between 1 and 100</param>
    /// <returns>Task of result</returns>
    public Task<Models.ServiceResult> SetLoadHueSaturation(LightLoadId loadid, int hue, int saturationPercent)
    {
        try
        {
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                // Hue and saturation are not range-checked here and are passed to every matching
                // area.
                area.SetLoadHueSaturation(loadid, hue, saturationPercent);
            }

            return Task.FromResult(Models.ServiceResult.Success());
        }

        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "SetLoadHueSaturation", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Sets the effect number of a light load.
    /// </summary>
    /// <param name="loadid">LightLoad ID</param>
    /// <param name="effectNumber">Effect number supported by the load.</param>
    /// <returns>Task of result</returns>
    public Task<Models.ServiceResult> SetLoadEffect(LightLoadId loadid, int effectNumber)
    {
        try
        {
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                // As with the other load setters, an unknown load ID matches nothing and the
                // method reports success.
                area.SetLoadEffect(loadid, effectNumber);
            }

            return Task.FromResult(Models.ServiceResult.Success());
        }

        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "SetLoadEffect", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets the current load mode.
    /// </summary>
    /// <param name="loadid">LightLoad ID</param>
    /// <returns>Mode name</returns>
    public Task<ServiceResult<object>> GetMode(LightLoadId loadid)
    {
        try
        {
            // Only the first area in enumeration order that holds the load is read. The return
            // inside the loop ends the search there.
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                return Task.FromResult(ServiceResult<object>.Success(new { Value = area.Loads[loadid].GetMode() }));
            }

            // This point is reached only when no area holds the load. The not-found exception is
            // built, not thrown, and is logged at Warning level rather than Error.
            Models.ErrorMessageContainer notFoundResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "GetMode", new KeyNotFoundException($"Load {loadid} not found"), "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Warning(notFoundResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(notFoundResponse.FrontEndResponse));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "GetMode", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets the preset number for the selected lighting area.
    /// </summary>
    /// <param name="zoneid">LightAndShadeArea ID</param>
    /// <returns>Preset number for the selected area.</returns>
    public Task<ServiceResult<object>> GetAreaPreset(LightId zoneid)
    {
        try
        {
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneid];
            // The value is wrapped in an anonymous object with a single Value property, the shape
            // all the getters here use.
            return Task.FromResult(ServiceResult<object>.Success(new { Value = area.ActivePreset }));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "GetAreaPreset", ex, "", "", "", "", "", "", "",
                    "", "", zoneid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Runs a lighting preset by preset ID.
    /// </summary>
    /// <param name="presetId">Identifier of the preset to run.</param>
    /// <returns>A completed task containing a success response or a failure response describing the preset error.</returns>
    public Task<Models.ServiceResult> RunPreset(LightPresetId presetId)
    {
        try
        {
            // Only the first area whose preset table contains the ID is used. If the same preset
            // ID is present in several areas, the others are never touched.
            var area = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Presets.ContainsKey(presetId));
            // An unknown preset ID gives a failure logged as a Warning. Exceptions from the steps
            // below are logged as Errors instead.
            if (area == null)
            {
                Models.ErrorMessageContainer notFoundResponse =
                    ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "RunPreset", new KeyNotFoundException($"Preset {presetId} not found"), "", "", "", "", "", "", "", "", "", "", "", presetId);
                _logger.Warning(notFoundResponse.LogMessage);
                return Task.FromResult(Models.ServiceResult.Failure(notFoundResponse.FrontEndResponse));
            }

            // Here the override check takes the matched area's ID and the preset ID itself, not a
            // preset number string.
            if (!ProgramHelpers.CheckForOverridePreset(area.Id, presetId))
            {
                // A preset blocked by an override is skipped without an error, and the method
                // still returns success below.
                area.Presets[presetId].Run();
            }

            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "RunPreset", ex, "", "", "", "", "", "", "", "",
                    "", "", "", presetId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Records the current lighting area levels as the selected lighting preset.
    /// </summary>
    /// <param name="presetId">Identifier of the preset to learn.</param>
    /// <returns>A completed task containing a success response or a failure response describing the preset error.</returns>
    public Task<Models.ServiceResult> LearnPreset(LightPresetId presetId)
    {
        try
        {
            // The first area holding the preset is the one whose preset is saved.
            var area = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Presets.ContainsKey(presetId));
            if (area == null)
            {
                Models.ErrorMessageContainer notFoundResponse =
                    ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "LearnPreset", new KeyNotFoundException($"Preset {presetId} not found"), "", "", "", "", "", "", "", "", "", "", "", presetId);
                _logger.Warning(notFoundResponse.LogMessage);
                return Task.FromResult(Models.ServiceResult.Failure(notFoundResponse.FrontEndResponse));
            }
            // Saving is not gated by the scene override check, unlike running a preset.
            area.Presets[presetId].Save();
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "LearnPreset", ex, "", "", "", "", "", "", "", "",
                    "", "", "", presetId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Resets the stored state of a lighting preset.
    /// </summary>
    /// <param name="presetId">Identifier of the preset to reset.</param>
    /// <returns>A completed task containing a success response or a failure response describing the preset error.</returns>
    public Task<Models.ServiceResult> ResetPreset(LightPresetId presetId)
    {
        try
        {
            var area = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Presets.ContainsKey(presetId));
            if (area == null)
            {
                Models.ErrorMessageContainer notFoundResponse =
                    ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "ResetPreset", new KeyNotFoundException($"Preset {presetId} not found"), "", "", "", "", "", "", "", "", "", "", "", presetId);
                _logger.Warning(notFoundResponse.LogMessage);
                return Task.FromResult(Models.ServiceResult.Failure(notFoundResponse.FrontEndResponse));
            }
            // Reset is applied only to the preset in the first matching area and is not gated by
            // an override.
            area.Presets[presetId].Reset();
            return Task.FromResult(Models.ServiceResult.Success());
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "ResetPreset", ex, "", "", "", "", "", "", "", "",
                    "", "", "", presetId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(Models.ServiceResult.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets all lighting presets configured for the selected lighting area.
    /// </summary>
    /// <param name="zoneId">LightAndShadeArea ID</param>
    /// <returns>Presents for the selected area.</returns>
    public Task<ServiceResult<object>> GetAreaPresets(LightId zoneId)
    {
        try
        {
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneId];
            return Task.FromResult(ServiceResult<object>.Success(new { Value = area.GetAreaPresets() }));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "GetAreaPresets", ex, "", "", "", "", "", "", "",
                    "", "", zoneId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets the load pairs assigned to the selected lighting area.
    /// </summary>
    /// <param name="zoneid">LightAndShadeArea ID</param>
    /// <returns>List of two items [area.AreaStatus, area.GetAreaLoads()].  GetAreaLoads is a list of loadId's and their levels.</returns>
    public Task<ServiceResult<object>> GetAreaLoads(LightId zoneid)
    {
        try
        {
            LightsShade area = ProgramHelpers.Program.LightsAndShades[zoneid];
            // The order of the list is fixed: index 0 holds the area status and index 1 holds the
            // load list. Clients read the two entries by position.
            var areaLoads = new List<object>() { new { Value = area.AreaStatus }, new { Value = area.GetAreaLoads() } };
            return Task.FromResult(ServiceResult<object>.Success(areaLoads));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "GetAreaLoads", ex, "", "", "", "", "", "", "",
                    "", "", zoneid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets the active state of a lighting preset.
    /// </summary>
    /// <param name="presetId">Identifier of the preset to read.</param>
    /// <returns>A completed task containing a success response with the preset state or a failure response describing the preset error.</returns>
    public Task<ServiceResult<object>> GetPresetState(LightPresetId presetId)
    {
        try
        {
            // The state comes from the first area that holds the preset ID.
            var area = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Presets.ContainsKey(presetId));
            if (area == null)
            {
                Models.ErrorMessageContainer notFoundResponse =
                    ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "GetPresetState", new KeyNotFoundException($"Preset {presetId} not found"), "", "", "", "", "", "", "", "", "", "", "", presetId);
                _logger.Warning(notFoundResponse.LogMessage);
                return Task.FromResult(ServiceResult<object>.Failure(notFoundResponse.FrontEndResponse));
            }
            return Task.FromResult(ServiceResult<object>.Success(new { Value = area.Presets[presetId].State }));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "GetPresetState", ex, "", "", "", "", "", "", "", "",
                    "", "", "", presetId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets the percent and current level for an assigned light load.
    /// </summary>
    /// <param name="loadid">LightLoad ID</param>
    /// <returns>New list of first=Percent Level and second=Load Level.</returns>
    public Task<ServiceResult<object>> GetLoadValue(LightLoadId loadid)
    {
        try
        {
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                // Index 0 holds the percent level and index 1 holds the load's raw Level, both
                // read from the first area that holds the load.
                var loadInfo = new List<object>()
                {
                    new { Value = area.Loads[loadid].GetLoadPercent()}, new { Value = area.Loads[loadid].Level }
                };
                return Task.FromResult(ServiceResult<object>.Success(loadInfo));
            }

            Models.ErrorMessageContainer notFoundResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "GetLoadValue", new KeyNotFoundException($"Load {loadid} not found"), "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Warning(notFoundResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(notFoundResponse.FrontEndResponse));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "GetLoadValue", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets the current color temperature for an assigned light load.
    /// </summary>
    /// <param name="loadid">LightLoad ID</param>
    /// <returns>Task of result</returns>
    public Task<ServiceResult<object>> GetLoadKelvin(LightLoadId loadid)
    {
        try
        {
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                return Task.FromResult(ServiceResult<object>.Success(new { Value = area.Loads[loadid].GetKelvin() }));
            }

            Models.ErrorMessageContainer notFoundResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "GetLoadKelvin", new KeyNotFoundException($"Load {loadid} not found"), "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Warning(notFoundResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(notFoundResponse.FrontEndResponse));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "GetLoadKelvin", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets the current hue and saturation for an assigned light load.
    /// </summary>
    /// <param name="loadid">LightLoad ID</param>
    /// <returns>Hue and Saturation</returns>
    public Task<ServiceResult<object>> GetLoadHueSaturation(LightLoadId loadid)
    {
        try
        {
            foreach (var area in ProgramHelpers.Program.LightsAndShades.Values
                         .Where(light => light.Loads.ContainsKey(loadid)))
            {
                // Index 0 of the returned array is taken as hue and index 1 as saturation. If the
                // array is shorter than two, the indexing throws and the catch reports a failure.
                int[] result = area.Loads[loadid].GetHueSaturation();
                var loadInfo = new List<object>()
                {
                    new { Value = result[0]}, new { Value = result[1] }
                };
                return Task.FromResult(ServiceResult<object>.Success(loadInfo));
            }

            Models.ErrorMessageContainer notFoundResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "GetLoadHueSaturation", new KeyNotFoundException($"Load {loadid} not found"), "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Warning(notFoundResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(notFoundResponse.FrontEndResponse));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "GetLoadHueSaturation", ex, "", "", "", "", "", "", "", "", "", "", loadid);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets whether a light load is parked in manual control state.
    /// </summary>
    /// <param name="loadId">Load ID</param>
    /// <returns>ok/notok, true/false</returns>
    public Task<ServiceResult<object>> GetLoadParkState(LightLoadId loadId)
    {
        try
        {
            // The parked status is read from the first area that holds the load.
            var area = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Loads.ContainsKey(loadId));
            if (area == null)
            {
                Models.ErrorMessageContainer notFoundResponse =
                    ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "GetLoadParkState", new KeyNotFoundException($"Load {loadId} not found"), "", "", "", "", "", "", "", "", "", "", loadId);
                _logger.Warning(notFoundResponse.LogMessage);
                return Task.FromResult(ServiceResult<object>.Failure(notFoundResponse.FrontEndResponse));
            }
            return Task.FromResult(ServiceResult<object>.Success(new { Value = area.GetLoadParkedStatus(loadId) }));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "GetLoadParkState", ex, "", "", "", "", "", "", "", "",
                    "", "", loadId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Gets the loads currently parked in manual control state for the selected lighting area.
    /// </summary>
    /// <param name="areaId">LightAndShadeArea ID</param>
    /// <returns>Ok/NotOk, {ParkedLoads}</returns>
    public Task<ServiceResult<object>> GetParkedLoads(LightLoadId areaId)
    {
        try
        {
            // The areaId here is typed as a load ID but is used as the key of the area table.
            LightsShade area = ProgramHelpers.Program.LightsAndShades[areaId];
            return Task.FromResult(ServiceResult<object>.Success(new { Value = area.GetParkedLoads() }));
        }
        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse =
                ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "GetParkedLoads", ex, "", "", "", "", "", "", "",
                    "", "", areaId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Parks a light load in manual control state and returns the updated parked load list.
    /// </summary>
    /// <param name="loadId">LightLoad ID</param>
    /// <returns>Ok/NotOk, {ParkedLoads}</returns>
    public Task<ServiceResult<object>> ParkLoad(LightLoadId loadId)
    {
        try
        {
            var area = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Loads.ContainsKey(loadId));
            if (area == null)
            {
                Models.ErrorMessageContainer notFoundResponse =
                    ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "ParkLoad", new KeyNotFoundException($"Load {loadId} not found"), "", "", "", "", "", "", "", "", "", "", loadId);
                _logger.Warning(notFoundResponse.LogMessage);
                return Task.FromResult(ServiceResult<object>.Failure(notFoundResponse.FrontEndResponse));
            }
            // After parking, the area's full parked-load list is returned, not just this load, so
            // the caller gets the updated set in one call.
            area.ParkLoad(loadId);
            return Task.FromResult(ServiceResult<object>.Success(new { Value = area.GetParkedLoads() }));
        }

        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "ParkLoad", ex, "", "", "", "", "", "", "", "", "", "", loadId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }

    /// <summary>
    /// Unparks a light load and returns the updated parked load list.
    /// </summary>
    /// <param name="loadId">LightLoad ID</param>
    /// <returns>Ok/NotOk, {ParkedLoads}</returns>
    public Task<ServiceResult<object>> UnParkLoad(LightLoadId loadId)
    {
        try
        {
            var area = ProgramHelpers.Program.LightsAndShades.Values
                .FirstOrDefault(ls => ls.Loads.ContainsKey(loadId));
            if (area == null)
            {
                Models.ErrorMessageContainer notFoundResponse =
                    ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights, "UnParkLoad", new KeyNotFoundException($"Load {loadId} not found"), "", "", "", "", "", "", "", "", "", "", loadId);
                _logger.Warning(notFoundResponse.LogMessage);
                return Task.FromResult(ServiceResult<object>.Failure(notFoundResponse.FrontEndResponse));
            }
            // After unparking, the remaining parked loads of the same area are returned. The list
            // can come back empty.
            area.UnParkLoad(loadId);
            return Task.FromResult(ServiceResult<object>.Success(new { Value = area.GetParkedLoads() }));
        }

        catch (Exception ex)
        {
            Models.ErrorMessageContainer errorResponse = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Lights,
                "UnParkLoad", ex, "", "", "", "", "", "", "", "", "", "", loadId);
            _logger.Error(ex, errorResponse.LogMessage);
            return Task.FromResult(ServiceResult<object>.Failure(errorResponse.FrontEndResponse));
        }
    }
}
