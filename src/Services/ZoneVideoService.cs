/*
 * Exposes display, video-wall and relay control as service calls. Each call looks its device up in
 * the shared ProgramHelpers.Program registry, invokes one device method, and wraps the outcome in
 * a ServiceResult. Every Task-returning method does its work synchronously and returns an already
 * completed Task.FromResult, so the ...Dict helpers can read .Result without waiting. Exceptions
 * are caught per call and turned by ProgramHelpers.CreateErrorMessage into a logged message plus a
 * front-end failure response. Video-wall layer reads share one private routine that maps layer ids
 * to the source stored in the wall's program or preview state.
 */
using Renravio.Core.Sub.Helpers;
using static Renravio.Core.Sub.Helpers.ProgramHelpers;
using Newtonsoft.Json;
using RenravioInterfaces;
using Serilog;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Displays;
using Renravio.Core.Sub.Models.Relays;
using Renravio.Core.Sub.Models.Sources;
using Renravio.Core.Sub.Program.VideoComponents;

namespace Renravio.Core.Sub.Services;

/// <summary>
/// Holds no device state of its own, only the logger. All displays, walls and relays live in
/// ProgramHelpers.Program, so calls made through any instance act on the same devices.
/// </summary>
public class ZoneVideoService : IZoneVideoService
{
    /// <summary>
    /// Serilog logger tagged with this class as its source context. Most commands log at Debug and
    /// several reads log at Verbose, so read traffic stays out of Debug output.
    /// </summary>
    private readonly ILogger _logger = Log.ForContext<ZoneVideoService>();

    /// <summary>
    /// Routes one source to many displays and builds one CwsResponse per display. A successful
    /// SetRoute has its payload wrapped as the only Message item, and a failed one has its
    /// ErrorResponse reused. ToDictionary throws ArgumentException on a repeated display id, and
    /// nothing here catches it.
    /// </summary>
    public Dictionary<DisplayId, CwsResponse> SetRouteDict(IEnumerable<DisplayId> displays, SourceId sourceid)
    {
        return displays.ToDictionary(zone => zone,
            display =>
            {
                // .Result never waits here, because SetRoute always hands back a task created by
                // Task.FromResult.
                var result = SetRoute(display, sourceid).Result;
                if (!result.IsSuccess)
                {
                    return result.ErrorResponse;
                }

                // For a success the Message is a one-item list holding the anonymous object from
                // SetRoute, with its success and currentSource fields.
                return new CwsResponse { Status = "Success", Message = new List<object> { result.Data } };
            });
    }
    
    /// <summary>
    /// Sets the source and then reads it back, so the payload carries both the set call's return
    /// value and the source the program reports afterwards. A caller can compare currentSource with
    /// the requested source id.
    /// </summary>
    public Task<ServiceResult> SetRoute(DisplayId displayid, SourceId sourceid)
    {
        try
        {
            _logger.Debug("Setting Route for Display {Displayid}, For Source {Sourceid}", displayid, sourceid);
            var success = ProgramHelpers.Program.SetDisplaySource(displayid, sourceid);
            // Read after the set so that it reflects the effect of the set call rather than the
            // earlier route.
            var currentSource = ProgramHelpers.Program.GetDisplaySource(displayid);
            var result = new { success, currentSource };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            // CreateErrorMessage builds both the log text and the front-end response from the
            // error type, the method name, the exception and the display id. Every public method
            // below ends its catch block in the same way.
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "SetRoute", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    public Task<ServiceResult> RebootDisplay(DisplayId displayId)
    {
        try
        {
            _logger.Debug("Reboot request for Display {DisplayId}", displayId);
            // A missing display is turned into an InvalidOperationException so that it takes the
            // same catch path, and gets the same error formatting, as a device failure.
            if (!ProgramHelpers.Program.Displays.TryGetValue(displayId, out var display))
            {
                throw new InvalidOperationException($"Displays do not contain {displayId}");
            }

            display.Reboot();

            // result is the string "true", not a bool. It is set whenever Reboot returns without
            // throwing, because Reboot's outcome is not inspected.
            var result = new { action = "reboot", result = "true" };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "RebootDisplay", ex, displayId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Uses the same result shape as the reboot calls, with the action "power".
    /// </summary>
    public Task<ServiceResult> VideoWallPowerOff(WallId wallId)
    {
        try
        {
            _logger.Debug("Power Off request for VideoWall {WallId}", wallId);
            // Missing walls are raised as exceptions, as in RebootDisplay, so the catch reports
            // them with the VideoWall error type.
            if (!ProgramHelpers.Program.VideoWalls.TryGetValue(wallId, out var wall))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            // Takes no state argument. The payload is identical to a successful VideoWallPower
            // call, so the response alone does not show which call was made.
            wall.VideoWallOff();
            var result = new { action = "power", result = "true" };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            // The wall id goes in as the named wallid argument, and the positional display id used
            // by the display methods is not supplied.
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "VideoWallPowerOff", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Forwards the requested on or off state to the wall. The payload does not echo state, so true
    /// and false requests produce the same response.
    /// </summary>
    public Task<ServiceResult> VideoWallPower(WallId wallId, bool state)
    {
        try
        {
            _logger.Debug("Power request for VideoWall {WallId} state {State}", wallId, state);
            if (!ProgramHelpers.Program.VideoWalls.TryGetValue(wallId, out var wall))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            // Any exception from the wall call goes to the catch, and no success payload is built
            // in that case.
            wall.VideoWallPower(state);
            var result = new { action = "power", result = "true" };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "VideoWallPower", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Uses the same lookup-then-act flow as RebootDisplay, but against VideoWalls and with the
    /// VideoWall error type.
    /// </summary>
    public Task<ServiceResult> RebootVideoWall(WallId wallId)
    {
        try
        {
            _logger.Debug("Reboot request for VideoWall {WallId}", wallId);
            if (!ProgramHelpers.Program.VideoWalls.TryGetValue(wallId, out var wall))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            wall.Reboot();
            var result = new { action = "reboot", result = "true" };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "RebootVideoWall", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Reads the wall's current preset through GetPreset and returns it as active_preset.
    /// </summary>
    public Task<ServiceResult> GetVideoWallPreset(WallId wallId)
    {
        try
        {
            _logger.Debug("Setting WallPreset for Wall {WallId}", wallId);
            // No ContainsKey check comes before this indexer. A missing wall therefore surfaces as
            // whatever the indexer throws, and the catch converts that into a failure just like
            // the explicit checks elsewhere.
            var wallComponents = ProgramHelpers.Program.VideoWalls[wallId];
            var result = new { active_preset = wallComponents.GetPreset() };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "GetVideoWallPreset", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Mirrors GetVideoWallPreset but reads GetPreviewPreset. The payload key is still
    /// active_preset, so callers tell preview from program only by which method they called.
    /// </summary>
    public Task<ServiceResult> GetVideoWallPreviewPreset(WallId wallId)
    {
        try
        {
            _logger.Verbose("Getting WallPreset for Wall {WallId}", wallId);
            // Checked first so that the failure message names the missing wall id.
            if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            var wallComponents = ProgramHelpers.Program.VideoWalls[wallId];
            var result = new { active_preset = wallComponents.GetPreviewPreset() };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "GetVideoWallPreviewPreset", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Wraps the single layer id in a list so that the shared routine serves both single and
    /// multi-layer reads, then unwraps the first entry's value.
    /// </summary>
    public Task<ServiceResult> GetVideoWallLayer(WallId wallid, string layerId)
    {
        try
        {
            var layers = new List<string> { layerId };
            // false selects the program side of the wall state, and the preview method below
            // passes true.
            var layerObject = GetVideoWallLayerLogic(false, wallid, layers);

            // First() normally takes the only entry. With the all-f wall id the entry is keyed by
            // the wall id instead. With the all-f layer id the map is empty, so First throws and
            // the catch returns a failure.
            var result = new { active_source = layerObject.First().Value };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error in GetVideoWallLayer {WallId}, {LayerIds}", wallid, layerId);
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "GetVideoWallLayer", ex, wallid: wallid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Returns the whole layer-id-to-source map as active_source. For example, layers [L1, L2] give
    /// { L1: source of L1, L2: source of L2 }.
    /// </summary>
    public Task<ServiceResult> GetVideoWallLayerDict(WallId wallid, IEnumerable<string> layerids)
    {
        // The ids are copied into a list before the try block. An exception raised while
        // enumerating the caller's sequence therefore escapes this method instead of becoming a
        // failure result.
        var enumerable = layerids.ToList();

        try
        {
            var layersDict = GetVideoWallLayerLogic(false, wallid, enumerable);

            var result = new { active_source = layersDict };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "GetVideoWallLayerDict", ex, wallid: wallid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
        
    }

    /// <summary>
    /// Same as GetVideoWallLayer, but the routine reads the wall's preview layer table.
    /// </summary>
    public Task<ServiceResult> GetVideoWallPreviewLayer(WallId wallid, string layerId)
    {
        try
        {
            var layers = new List<string> { layerId };
            var layerObject = GetVideoWallLayerLogic(true, wallid, layers);

            var result = new { active_source = layerObject.First().Value };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "GetVideoWallPreviewLayer", ex, wallid: wallid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Same as GetVideoWallLayerDict, but over the preview layer table. The id list is again
    /// materialised outside the try block.
    /// </summary>
    public Task<ServiceResult> GetVideoWallPreviewLayerDict(WallId wallid, IEnumerable<string> layerids)
    {
        var enumerable = layerids.ToList();

        try
        {
            var layersDict = GetVideoWallLayerLogic(true, wallid, enumerable);

            var result = new { active_source = layersDict };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "GetVideoWallPreviewLayerDict", ex, wallid: wallid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Changes the layer identified by a display id to the given source through ChangeLayer and
    /// reports its return value as changed. SetVideoWallProgramLayer differs only in the wall
    /// method it calls.
    /// </summary>
    public Task<ServiceResult> SetVideoWallLayer(WallId wallId, DisplayId displayid, SourceId sourceid)
    {
        try
        {
            _logger.Debug("Setting Wall Layer for Wall {WallId}", wallId);
            if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            var wallComponents = ProgramHelpers.Program.VideoWalls[wallId];

            // changed holds exactly what ChangeLayer returns. This method neither compares nor
            // verifies the resulting layer.
            var result = new { changed = wallComponents.ChangeLayer(displayid, sourceid) };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "SetVideoWallLayer", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Program-side counterpart of SetVideoWallLayer, calling ChangeProgramLayer with the same
    /// display and source ids.
    /// </summary>
    public Task<ServiceResult> SetVideoWallProgramLayer(WallId wallId, DisplayId displayid, SourceId sourceid)
    {
        try
        {
            _logger.Debug("Setting Program Wall Layer for Wall {WallId}", wallId);
            if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            var wallComponents = ProgramHelpers.Program.VideoWalls[wallId];

            var result = new { changed = wallComponents.ChangeProgramLayer(displayid, sourceid) };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "SetVideoWallProgramLayer", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Calls TakeLayers on the wall and returns its result as changed. It takes no layer or source
    /// arguments.
    /// </summary>
    public Task<ServiceResult> TakeVideoWallLayer(WallId wallId)
    {
        try
        {
            _logger.Debug("Setting Wall Layer for Wall {WallId}", wallId);
            if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            var wallComponents = ProgramHelpers.Program.VideoWalls[wallId];

            // Any state TakeLayers acts on is held by the wall object, not by this service.
            var result = new { changed = wallComponents.TakeLayers() };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "TakeVideoWallLayer", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Calls TakePreset on the wall and returns its result as changed, following the same lookup
    /// and error path as TakeVideoWallLayer.
    /// </summary>
    public Task<ServiceResult> TakeVideoWallPresets(WallId wallId)
    {
        try
        {
            _logger.Debug("Setting Wall Layer for Wall {WallId}", wallId);
            if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            var wallComponents = ProgramHelpers.Program.VideoWalls[wallId];

            var result = new { changed = wallComponents.TakePreset() };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "TakeVideoWallPresets", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// active_preset holds ChangePreset's return value, which need not equal presetNumber. No range
    /// check is made here, so whether a number is valid is left to the wall.
    /// </summary>
    public Task<ServiceResult> SetVideoWallPreset(WallId wallId, int presetNumber)
    {
        try
        {
            _logger.Debug("Setting WallPreset for Wall {WallId}", wallId);
            if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            var wallComponents = ProgramHelpers.Program.VideoWalls[wallId];
            var result = new { active_preset = wallComponents.ChangePreset(presetNumber) };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "SetVideoWallPreset", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Program-side counterpart of SetVideoWallPreset, calling ChangeProgramPreset with the same
    /// unchecked preset number.
    /// </summary>
    public Task<ServiceResult> SetVideoWallProgramPreset(WallId wallId, int presetNumber)
    {
        try
        {
            _logger.Debug("Setting WallPreset for Wall {WallId}", wallId);
            if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
            {
                throw new InvalidOperationException($"VideoWalls does not contain {wallId}");
            }

            var wallComponents = ProgramHelpers.Program.VideoWalls[wallId];
            var result = new { active_preset = wallComponents.ChangeProgramPreset(presetNumber) };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoWall, "SetVideoWallProgramPreset", ex, wallid: wallId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Wraps the display's current source in a one-item list under input_source. The list shape
    /// lets GetRouteDict copy it straight into a CwsResponse Message.
    /// </summary>
    public Task<ServiceResult> GetRoute(DisplayId displayid)
    {
        try
        {
            _logger.Verbose("Getting Route for Display {Displayid}", displayid);
            var route = ProgramHelpers.Program.GetDisplaySource(displayid);
            var result = new List<object> { new { input_source = route } };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "GetRoute", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Reads the route of each display into its own CwsResponse. A repeated display id makes
    /// ToDictionary throw, and that exception is not caught here.
    /// </summary>
    public Dictionary<DisplayId, CwsResponse> GetRouteDict(IEnumerable<DisplayId> displays)
    {
        return displays.ToDictionary(zone => zone, display =>
        {
            var result = GetRoute(display).Result;
            if (!result.IsSuccess)
            {
                return result.ErrorResponse;
            }

            // The as cast falls back to an empty list whenever Data is not a List<object>, so
            // Message is never null.
            return new CwsResponse
            {
                Status = "Success", Message = result.Data as List<object> ?? new List<object>()
            };
        });
    }
    
    /// <summary>
    /// Passes level through unchanged and reports DisplayVolumeSet's return value as VolumeSet.
    /// </summary>
    public Task<ServiceResult> SetVolume(DisplayId displayid, int level)
    {
        try
        {
            _logger.Debug("Setting volume for Display {Display}, to level {Level}", displayid, level);
            // A missing display id ends in the catch below, through either the lookup or the call
            // on its result. The remaining volume and brightness methods behave the same way.
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object> { new { VolumeSet = display.DisplayVolumeSet(level) } };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "SetVolume", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }
    
    /// <summary>
    /// Reports DisplayVolumeGet's return value under the key volume, inside a one-item list.
    /// </summary>
    public Task<ServiceResult> GetVolume(DisplayId displayid)
    {
        try
        {
            _logger.Verbose("Getting volume for display {Display}", displayid);
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object> {new {volume = display.DisplayVolumeGet()}};

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "GetVolume", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }
    
    /// <summary>
    /// Forwards state to the volume-up trigger. The payload key is VolumeSet, the same key
    /// SetVolume uses.
    /// </summary>
    public Task<ServiceResult> SetVolumeUp(DisplayId displayid, bool state)
    {
        try
        {
            _logger.Debug("Set Volume Up for display {Display} at state {State}", displayid, state);
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object> { new { VolumeSet = display.DisplayVolumeUpTrigger(state) } };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "SetVolumeUp", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }
    
    /// <summary>
    /// Takes no state argument. MuteOn carries whatever the mute trigger returns.
    /// </summary>
    public Task<ServiceResult> SetMuteToggle(DisplayId displayid)
    {
        try
        {
            _logger.Debug("Setting Mute Toggle for display {Display}", displayid);
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object> { new { MuteOn = display.DisplayVolumeMuteTrigger() } };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "SetMuteToggle", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }
    
    /// <summary>
    /// Forwards state to the volume-down trigger and reports its return value under VolumeDn.
    /// </summary>
    public Task<ServiceResult> SetVolumeDn(DisplayId displayid, bool state)
    {
        try
        {
            _logger.Debug("Setting Volume down for Display {Display} at state {State}", displayid, state);
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object> { new { VolumeDn = display.DisplayVolumeDnTrigger(state) } };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "SetVolumeDn", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }
    
    /// <summary>
    /// Calls the display's brightness-up step and reports its return value as BrightnessUp.
    /// </summary>
    public Task<ServiceResult> DisplayBrightnessUp(DisplayId displayid)
    {
        try
        {
            _logger.Debug("Turning Display {DisplayId} brightness up", displayid);
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object>{new {BrightnessUp = display.DisplayBrightnessUp()}};
            
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "DisplayBrightnessUp", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }
    
    /// <summary>
    /// Calls the display's brightness-down step and reports its return value as BrightnessDn.
    /// </summary>
    public Task<ServiceResult> DisplayBrightnessDown(DisplayId displayid)
    {
        try
        {
            _logger.Debug("Turning Display {DisplayId} brightness down", displayid);
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object> {new {BrightnessDn = display.DisplayBrightnessDown()}};

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "DisplayBrightnessDown", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }
    
    /// <summary>
    /// BrightnessPercent carries DisplayBrightnessLevel's return value. level is not clamped or
    /// checked here.
    /// </summary>
    public Task<ServiceResult> DisplayBrightnessLevel(DisplayId displayid, int level)
    {
        try
        {
            _logger.Debug("Turning Display {DisplayId} brightness to level {Level}", displayid, level);
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object> {new {BrightnessPercent = display.DisplayBrightnessLevel(level)}};

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "DisplayBrightnessLevel", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }
    /// <summary>
    /// Reads the display's BrightnessSupported property and sends no command to the device.
    /// </summary>
    public Task<ServiceResult> CheckBrightnessSupported(DisplayId displayid)
    {
        try
        {
            _logger.Debug("Checking Display {DisplayId} brightness enabled", displayid);
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object> { new { BrightnessSupported = display.BrightnessSupported } };

            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "CheckBrightnessSupported", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Uses the same per-display pattern as GetRouteDict. Each display gets either its error
    /// response or a Success whose Message is the one-item list.
    /// </summary>
    public Dictionary<DisplayId, CwsResponse> CheckBrightnessSupportedDict(IEnumerable<DisplayId> displayids)
    {
        return displayids.ToDictionary(zone => zone,
            displayid =>
            {
                var result = CheckBrightnessSupported(displayid).Result;
                if (!result.IsSuccess)
                {
                    return result.ErrorResponse;
                }

                return new CwsResponse { Status = "Success", Message = result.Data as List<object> ?? new List<object>() };
            });
        
    }

    /// <summary>
    /// A missing display is answered directly with a locally built Failure instead of
    /// CreateErrorMessage. That case is therefore not logged at Error level.
    /// </summary>
    public Task<ServiceResult> GetVideoMuteState(DisplayId displayId)
    {
        try
        {
            _logger.Verbose("Getting {DisplayId} Video Mute State", displayId);
            if (!ProgramHelpers.Program.Displays.TryGetValue(displayId, out var display))
            {
                var result = new CwsResponse()
                {
                    Status = "Error",
                    Message = new List<object> { new { Error = ($"Display {displayId} not found") } }
                };
                return Task.FromResult(ServiceResult.Failure(result));
            }

            // Reached only when the display exists, so display is non-null here.
            var state = display.GetVideoMute();
            var response = new List<object> { new { VideoMute = state } };

            return Task.FromResult(ServiceResult.Success(response));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "GetVideoMuteState", ex, displayId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }
    
    /// <summary>
    /// The payload echoes the requested state rather than reading it back from the display. For
    /// example, state true gives [{ VideoMute = true }] whenever VideoMute returns without
    /// throwing.
    /// </summary>
    public Task<ServiceResult> VideoMute(DisplayId displayId, bool state)
    {
        try
        {
            _logger.Debug("Setting {DisplayId} Video Mute State To {State}", displayId, state);
            if (!ProgramHelpers.Program.Displays.TryGetValue(displayId, out var display))
            {
                var result = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { Error = $"Display {displayId} not found" } }
                };
                return Task.FromResult(ServiceResult.Failure(result));
            }

            display.VideoMute(state);
            var response = new List<object> { new { VideoMute = state } };
            return Task.FromResult(ServiceResult.Success(response));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "VideoMute", ex, displayId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Always passes true to the display's DisplayOff, and PowerState is that call's return value.
    /// </summary>
    public Task<ServiceResult> DisplayOff(DisplayId displayid)
    {
        try
        {
            _logger.Debug("Turning Display {Displayid} Off", displayid);
            var display = ProgramHelpers.Program.Displays[displayid];
            var result = new List<object> { new { PowerState = display.DisplayOff(true) } };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "DisplayOff", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// The payload is the requested input, so input 3 gives [{ input = 3 }] whether or not the
    /// display changed input.
    /// </summary>
    public Task<ServiceResult> DisplayInput(DisplayId displayid, int input)
    {
        try
        {
            _logger.Debug("Selecting Input {Input} on {Displayid}", input, displayid);
            var display = ProgramHelpers.Program.Displays[displayid];
            display.DisplaySetInput(input);
            var result = new List<object> { new { input } };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "DisplayInput", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Drives the display's lift relay up or down and reports LiftRelayControl's return value as
    /// PowerUp.
    /// </summary>
    public Task<ServiceResult> RelayLift(DisplayId displayId, bool up)
    {
        try
        {
            _logger.Debug("Changing Display {DisplayId} Lift {State}", displayId, up);
            var display = ProgramHelpers.Program.Displays[displayId];
            var result = new List<object> { new { PowerUp = display.LiftRelayControl(up) } };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            // The relay id is looked up only to enrich the error message. It is taken from the
            // DisplayPowerOn or DisplayPowerOff function according to up, and it keeps its initial
            // value when the display itself is missing.
            var relayId = "";
            if (ProgramHelpers.Program.Displays.TryGetValue(displayId, out var display))
            {
                relayId = display.GetRelayScreenId(up ? RelayFunctions.DisplayPowerOn : RelayFunctions.DisplayPowerOff);
            }
            
            // VideoAndRelay lets the error message carry both the display id and the relay id.
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoAndRelay, "change lift relay", ex, displayId, relayId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// A pulseLength above 0 takes precedence over state. For example, state false with pulseLength
    /// 500 calls Pulse(500) and never Open. With a pulseLength of 0 or less, true closes and false
    /// opens the relay. A success returns an empty list.
    /// </summary>
    public Task<ServiceResult> Relay(RelayId relayId, bool state = true, int pulseLength = 0)
    {
        try
        {
            _logger.Debug("Changing Relay {RelayId} {State}", relayId, state);
            // The bool from TryGetValue is ignored. A null relay after the call is what marks a
            // missing id.
            ProgramHelpers.Program.Relays.TryGetValue(relayId, out var relay);
            if (relay is null)
            {
                throw new ArgumentException("Relay Id Not found");
            }

            if (pulseLength > 0)
            {
                relay.Pulse(pulseLength);
            }
            else
            {
                if (state)
                {
                    relay.Close();
                }
                else
                {
                    relay.Open();
                }
            }

            var result = new List<object>();
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Relay, "Relay", ex, relayid: relayId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Same shape as RelayLift, but for the screen relay, reporting ScreenRelayControl's return
    /// value as ScreenUp.
    /// </summary>
    public Task<ServiceResult> RelayScreen(DisplayId displayId, bool up)
    {
        try
        {
            _logger.Debug("Changing Display {DisplayId} Screen {State}", displayId, up);
            var display = ProgramHelpers.Program.Displays[displayId];
            var result = new List<object> { new { ScreenUp = display.ScreenRelayControl(up) } };
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            // Filled only if the display can still be found, and otherwise left at its initial
            // value.
            var relayId = "";
            if (ProgramHelpers.Program.Displays.TryGetValue(displayId, out var display))
            {
                relayId = display.GetRelayScreenId(up ? RelayFunctions.DisplayPowerOn : RelayFunctions.DisplayPowerOff);
            }
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.VideoAndRelay, "change screen relay", ex, displayId, relayId);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Returns only the Id of each available source.
    /// </summary>
    public Task<ServiceResult> GetAvailableSources(DisplayId displayid)
    {
        try
        {
            _logger.Verbose("Getting Available Video Sources for zone {Displayid}", displayid);
            var availableSources = ProgramHelpers.Program.Displays[displayid].AvailableSources;
            // The JSON serialisation is an argument to the call, so it runs even when Verbose
            // logging is off.
            _logger.Verbose("Found Available Video Sources {SerializeObject} for zone {Displayid}",
                JsonConvert.SerializeObject(availableSources), displayid);
            // Cast<object> boxes the ids so that the result is a List<object>, which the Dict
            // helper's as cast expects.
            var result = availableSources.Select(config => config.Id).Cast<object>().ToList();
            return Task.FromResult(ServiceResult.Success(result));
        }
        catch (Exception ex)
        {
            var errorMessageContainer = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "GetAvailableSources", ex, displayid);
            _logger.Error(ex, errorMessageContainer.LogMessage);
            return Task.FromResult(ServiceResult.Failure(errorMessageContainer.FrontEndResponse));
        }
    }

    /// <summary>
    /// Keyed by string, so each DisplayId is converted when it is added. Per-display errors are
    /// already caught inside GetAvailableSources and become entries. Anything that still throws
    /// here discards the partly filled map, for example [D1, D2, D1] failing on the second Add of
    /// D1.
    /// </summary>
    public Dictionary<string, CwsResponse> GetAvailableSourcesDict(IEnumerable<DisplayId> displays)
    {
        var dictionary = new Dictionary<string, CwsResponse>();
        try
        {
            foreach (var displayid in displays)
            {
                var result = GetAvailableSources(displayid).Result;
                if (!result.IsSuccess)
                {
                    dictionary.Add(displayid, result.ErrorResponse);
                }
                else
                {
                    dictionary.Add(displayid, new CwsResponse
                    {
                        Status = "Success",
                        Message = result.Data as List<object> ?? new List<object>()
                    });
                }
            }

            return dictionary;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Unable to get {Method}", "GetAvailableSourcesDict");
            // The caller gets an empty dictionary and no per-display errors. The exception is only
            // logged.
            return new Dictionary<string, CwsResponse>();
        }
    }

    /// <summary>
    /// Method for error handling and preventing repetitive code.
    /// </summary>
    private Dictionary<string, string> GetVideoWallLayerLogic(bool preview, string wallid, IEnumerable<string> layers)
    {
        // Builds a map from each requested layer id to the source id stored for it in the wall
        // state. wallid is a string, so the public callers' WallId is converted on the way in.
        var outputDict = new Dictionary<string, string>();
        _logger.Debug("GetVideoWallLayerLogic for Wall {Wallid}", wallid);
        // A wall id equal to the all-f GUID string short-circuits. The map gets one entry keyed by
        // the wall id itself with Guid.Empty's string, and no wall or layer lookup happens.
        if (wallid == "ffffffff-ffff-ffff-ffff-ffffffffffff")
        {
            outputDict.Add(wallid, Guid.Empty.ToString());
            return outputDict;
        }

        // If wall doesn't exist, throw not found
        if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallid))
        {
            // Propagates to the public caller, whose catch turns it into a failure response.
            throw new InvalidOperationException("VideoWalls does not contain " + wallid);
        }

        var wallComponents = ProgramHelpers.Program.VideoWalls[wallid];


        // Layers are handled in order. For example, [L1, all-f, L2], where L1 maps to input 3 and
        // L2 is not a display, gives { L1: ProgramLayerInfo["3"], L2: Guid.Empty string }. A
        // repeated layer id makes Add throw and aborts the whole call.
        foreach (var layer in layers)
        {
            //skip empty layer
            if (layer == "ffffffff-ffff-ffff-ffff-ffffffffffff")
            {
                continue;
            }
            
            

            // Each layer id is looked up as a display id. An unknown id still gets an entry with
            // Guid.Empty's string, so the caller sees every non-skipped layer it asked for.
            var display = ProgramHelpers.Program.Displays.GetValueOrDefault(layer);
            if (display == null)
            {
                outputDict.Add(layer, Guid.Empty.ToString());
                _logger.Error("Wall Layer status requested but Display {Layer} not found", layer);
                continue;
            }
            
            _logger.Debug("Found Display for layer {Layer} with ID {DisplayId}", layer, display.Id);

            // Both branches get the input through GetLayerMapInput and treat 0 as no input. They
            // differ only in reading PreviewLayerInfo or ProgramLayerInfo.
            if (preview)
            {
                // get layer map input
                int previewInput = wallComponents.GetLayerMapInput(layer);
                if (previewInput == 0)
                {
                    outputDict.Add(layer, Guid.Empty.ToString());
                }
                else
                {
                    // The layer tables are keyed by the input number as a string, so input 3 reads
                    // the key "3".
                    outputDict.Add(layer, wallComponents.WallState.PreviewLayerInfo[previewInput.ToString()]);
                    _logger.Debug("Preview Layer {Layer} has input {Input}", layer,
                        wallComponents.WallState.PreviewLayerInfo[previewInput.ToString()]);
                }
            }
            else
            {
                // The value found is logged before the 0 check, so layers without an input also
                // show up in Debug output.
                var programInput = wallComponents.GetLayerMapInput(layer);
                _logger.Debug("Program Input found using LayerMapInput for layer {Layer} is {ProgramInput}", layer,
                    programInput);
                // if input is 0, output the empty guid
                if (programInput == 0)
                {
                    // Input 0 writes Guid.Empty's string, which matches the placeholder used for
                    // unknown displays.
                    outputDict.Add(layer, Guid.Empty.ToString());
                }
                else
                    outputDict.Add(layer, wallComponents.WallState.ProgramLayerInfo[programInput.ToString()]);
            }
        }

        // Contains no entry for skipped all-f layers, and can therefore be empty when every
        // requested layer was skipped.
        return outputDict;
    }
}
