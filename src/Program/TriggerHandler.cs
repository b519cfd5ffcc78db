/*
 * Runs scheduled events. TriggerScheduleEvent checks the enabled flag and reads an optional
 * revert-after id. It then awaits each action in order through ProcessTriggerAction, which
 * dispatches on the upper-cased action type to the audio, video, lighting, shading, climate,
 * feature, source-control and dynamic-settings handlers. Handlers look their targets up by id in
 * Program's collections, and an unknown id is logged and skipped. The audio source, mute, level
 * and video source handlers record the prior state under the revert-after id, and a later
 * REVERT_AFTER action replays those records and removes them. Dynamic actions fetch their settings
 * from the main service over one shared HttpClient.
 */
using Innovative.SolarCalculator;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Nova.Services.MessageQueueHelpers.Models;
using Nova.Services.MessageQueueHelpers.Services;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.SignalR.Mixer;
using Renravio.Core.Sub.SignalR.ZoneControl;
using RenravioInterfaces;
using RenravioInterfaces.Climate;
using RenravioInterfaces.Devices;
using RenravioInterfaces.Messages;
using RenravioInterfaces.Scheduler;
using static RenravioInterfaces.LoadType;


namespace Renravio.Core.Sub.Program;

using static Renravio.Core.Sub.Helpers.ProgramHelpers;

/// <summary>
/// One instance owns the revert store and the HTTP client, so revert records made while one event
/// runs can be replayed only through this same instance. Most device lookups go through Program's
/// collections; the SystemProgram passed in supplies the processor id for sleep timers, the fade
/// handlers, audio shows and group source changes.
/// </summary>
public class TriggerHandler
{
    private readonly Serilog.ILogger _logger;
    /// <summary>
    /// Used for the sleep-timer processor checks, the light and volume fade handoffs, the doorbell
    /// audio shows and group source changes.
    /// </summary>
    private readonly SystemProgram _program;
    /// <summary>
    /// Created once in the constructor and reused by every dynamic-settings request in
    /// GetMainDynamicSettings.
    /// </summary>
    private readonly HttpClient _client;


    /// <summary>
    /// Action type names are compared with ActionsObject.Type after ToUpper, so a stored type may
    /// use any case; the trailing comments give the expected order of action.Parameters.
    /// </summary>
    public const string SleepTimerExpireTrigger = "SLEEPTIMEREXPIRE";
    public const string CustomSleepTimerExpireTrigger = "CUSTOMSLEEPTIMEREXPIRE";
    public const string AudioSourceTrigger = "AUDIO_SOURCE"; // ZoneId, Source Id
    public const string AudioLevelTrigger = "AUDIO_LEVEL"; // ZoneId, Level
    public const string AudioMuteTrigger = "AUDIO_MUTE"; // ZoneId, Mute state (true/false)
    public const string AudioSnapshotTrigger = "AUDIO_SNAPSHOT"; // ZoneId, SnapshotId, Preset Number

    public const string VideoSourceTrigger = "VIDEO_SOURCE"; // DisplayId/GroupId, Source Id
    public const string VideoBrightnessTrigger = "VIDEO_BRIGHTNESS"; // DisplayId, Brightness level
    public const string VideoBrightnessUpTrigger = "VIDEO_BRIGHTNESS_UP"; // DisplayId
    public const string VideoBrightnessDownTrigger = "VIDEO_BRIGHTNESS_DOWN"; // DisplayId

    public const string VideoWallPowerTrigger = "VIDEO_WALL_POWER"; // WallId, State
    public const string VideoWallPowerOffTrigger = "VIDEO_WALL_OFF"; // WallId
    public const string VideoWallPresetTrigger = "VIDEO_WALL_PRESET"; // WallId, PresetId
    public const string VideoWallChangeLayerSourceTrigger = "VIDEO_WALL_CHANGE_LAYER_SOURCE"; // WallId, Layer Id, Source Id
    public const string VideoWallPresetTakeTrigger = "VIDEO_WALL_PRESET_TAKE"; // WallId

    public const string VideoWallBrightnessTrigger = "VIDEO_WALL_BRIGHTNESS"; // WallId, Brightness level

    public const string LightingPresetTrigger = "LIGHTING_PRESET"; // AreaId, Preset Index (0 or 1)
    public const string LightingPresetByIdTrigger = "LIGHTING_PRESET_BY_ID"; // AreaId, Preset Type, Preset Id
    public const string LightingPresetStopTrigger = "LIGHTING_PRESET_STOP"; // AreaId, Preset Index

    public const string LightingLevelTrigger = "LIGHTING_LEVEL"; // AreaId, Level
    public const string LightingAreaPercentTrigger = "LIGHTING_AREA_PERCENT"; // AreaId, Percent
    public const string LightingAreaLevelTrigger = "LIGHTING_AREA_LEVEL"; // AreaId, Actual Level
    public const string LightingAreaHueTrigger = "LIGHTING_AREA_HUE_SATURATION"; // AreaId, Hue, Saturation
    public const string LightingAreaKelvinTrigger = "LIGHTING_AREA_KELVIN"; // AreaId, Kelvin

    public const string LightingLoadLevelTrigger = "LIGHTING_LOAD_LEVEL"; // LoadId, Level
    public const string LightingLoadPercentTrigger = "LIGHTING_LOAD_PERCENT"; // LoadId, Percent
    public const string LightingLoadActualTrigger = "LIGHTING_LOAD_ACTUAL"; // LoadId, Actual Level
    public const string LightingLoadHueTrigger = "LIGHTING_LOAD_HUE_SATURATION"; // LoadId, Hue, Saturation
    public const string LightingLoadKelvinTrigger = "LIGHTING_LOAD_KELVIN"; // LoadId, Kelvin

    public const string ShadingPositionTrigger = "SHADING_POSITION"; // AreaId, Position(0-100)
    public const string ShadingAreaLevelTrigger = "SHADING_AREA_LEVEL"; // AreaId, Level
    public const string ShadingAreaPercentTrigger = "SHADING_AREA_PERCENT"; // AreaId, Percent
    public const string ShadingPresetTrigger = "SHADING_PRESET"; // AreaId, Preset Index (0 or 1)
    public const string ShadingLoadLevelTrigger = "SHADING_LOAD_LEVEL"; // LoadId, Level
    public const string ShadingLoadPercentTrigger = "SHADING_LOAD_PERCENT"; // LoadId, Percent
    public const string ShadingLoadActualTrigger = "SHADING_LOAD_ACTUAL"; // LoadId, Actual Level
    public const string ShadingOcsTrigger = "SHADING_OCS"; // AreaId, Open, Close, Stop

    public const string ClimateModeTrigger = "CLIMATE_MODE"; // ZoneId, Mode
    public const string ClimateCoolSetpointTrigger = "CLIMATE_COOL_SETPOINT"; // ZoneId, CoolSetPoint
    public const string ClimateHeatSetpointTrigger = "CLIMATE_HEAT_SETPOINT"; // ZoneId, HeatSetPoint
    public const string ClimateAutoSetpointTrigger = "CLIMATE_AUTO_SETPOINT"; // ZoneId, AutoSetPoint

    /// <summary>
    /// Waits inside the action loop, so it holds back every later action of the same event; a value
    /// of 1500 waits 1.5 seconds.
    /// </summary>
    public const string DelayTrigger = "DELAY"; // Delay(milliseconds)
    
    /// <summary>
    /// Both doorbell types ignore their parameter and play the first audio show whose name holds a
    /// fixed phrase.
    /// </summary>
    public const string DoorbellTrigger = "DOORBELL"; // doorbellId(not used)
    public const string FirstLookTrigger = "FIRSTLOOK"; // doorbellId(not used)

    public const string SourceControlTrigger = "SOURCE_CONTROL"; // SourceId, IO Type (DIGITAL/ANALOG/SERIAL), Index, Digital State(true/false), Analog Value(0-65535), Serial String
    /// <summary>
    /// Each dynamic type carries only a processor id; the values to apply come from the main
    /// service when the action runs.
    /// </summary>
    public const string DynamicSheersTrigger = "DYNAMIC_SHEERS"; // ProcessorId
    public const string DynamicDrapesTrigger = "DYNAMIC_DRAPES"; // ProcessorId
    public const string DynamicLightsTrigger = "DYNAMIC_LIGHTS"; // ProcessorId
    public const string DynamicClimateTrigger = "DYNAMIC_CLIMATE"; // ProcessorId
    public const string DynamicDelayTrigger = "DYNAMIC_DELAY"; // ProcessorId
    public const string BacklightTrigger = "BACKLIGHT"; // ProcessorId


    /// <summary>
    /// The timeout is turned into whole minutes in ProcessTriggerAction before it reaches the
    /// feature.
    /// </summary>
    public const string FireFeatureTrigger = "FIRE_FEATURE_TRIGGER"; // FireFeatureId, Directive Index, Timeout(seconds)
    public const string WaterFeatureTrigger = "WATER_FEATURE_TRIGGER"; // WaterFeatureId, Directive Index, Timeout(seconds)
    public const string AirFlowSystemTrigger = "AIR_FLOW_SYSTEM_TRIGGER"; // AirFlowSystemId, Directive Index, Timeout(seconds)


    /// <summary>
    /// These cases do not wait themselves: they read the id from the second parameter and act at
    /// once, turning the feature off or locking the entry system; the first parameter is not read.
    /// </summary>
    public const string FireFeatureDelayTrigger = "FIREFEATURE_DELAY"; // AreaId, FireFeatureId, Delay Time(seconds)
    public const string AirFlowSystemDelayTrigger = "AIRFLOWSYSTEM_DELAY";
    public const string EntrySystemDelayTrigger = "ENTRYSYSTEM_DELAY"; // AreaId, EntryId, Delay Time(seconds)
    public const string WaterFeatureDelayTrigger = "WATERFEATURE_DELAY"; // AreaId, WaterFeatureId, Delay Time(seconds

    // Trigger Handling and Options
    public const string RevertAfterTrigger = "REVERT_AFTER"; // Time(seconds), Actions to revert
    public const string RevertAfterCancelTrigger = "REVERT_AFTER_CANCEL"; // Stored id, cancel action
    public const string RevertAfterSecondsOption = "revertAfterSeconds"; // ref to revert after timer provided to trigger actions
    /// <summary>
    /// Key in ScheduleObject.Options; its value tags every revert record made while that event
    /// runs, and TriggerRevert later parses those ids as Unix seconds when it ages records out.
    /// </summary>
    public const string RevertAfterIdOption = "revertAfterId"; // id for storing info to revert after actions
    /// <summary>
    /// Key in ActionsObject.Options, read by the audio and video source handlers; bool.Parse
    /// accepts only true or false in any case, and other text throws and abandons that action.
    /// </summary>
    public const string DisallowFromOffOption = "disallowFromOff"; // ignores request if zone/display is off
    /// <summary>
    /// Pending revert records, each holding an id and an action that restores one zone or display.
    /// HandleRevertAfter appends to it and TriggerRevert empties it; it lives only in this
    /// instance's memory.
    /// </summary>
    private List<RevertAfterStoreObject> _revertAfterStoreObjects = [];


    /// <summary>
    /// Stores the program and creates the logger and HttpClient; nothing is fetched until an action
    /// needs it.
    /// </summary>
    public TriggerHandler(SystemProgram program)
    {
        _logger = Serilog.Log.ForContext<TriggerHandler>();
        _program = program;
        _client = new HttpClient();
    }


    /// <summary>
    /// Public entry point for one schedule event. overrideEnabled lets a caller run a disabled
    /// event, as the custom lighting preset paths do. An exception from any action, such as a parse
    /// error on a parameter, reaches the catch below and skips the event's remaining actions. A
    /// handler's own return ends only that one action.
    /// </summary>
    public async Task TriggerScheduleEvent(ScheduleObject trigger, bool overrideEnabled = false)
    {
        try
        {
            if (!trigger.Enabled && !overrideEnabled) //if trigger not enabled and not overridden
            {
                _logger.Warning("Trigger not enabled AND override not enabled, ignoring...");
                return;
            }

            // Starts empty; a failed TryGetValue may overwrite it with null, and HandleRevertAfter
            // treats null and empty alike by recording nothing.
            var revertAfterId = string.Empty;
            if (trigger.Options != null && trigger.Options.TryGetValue(RevertAfterIdOption, out revertAfterId))
            {
                _logger.Information("Detected Revert After Id: {Id}", revertAfterId);
            }

            _logger.Debug("Triggering Schedule Event {Name}", trigger.Id);
            // Each action is awaited before the next starts, which is what lets DELAY and
            // DYNAMIC_DELAY space out the actions that follow them.
            foreach (var action in trigger.Actions)
            {
                _logger.Debug("Triggering Schedule Event {Action}", action.Type);
                await ProcessTriggerAction(action, trigger, revertAfterId); // Trigger Type
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger schedule event");
        }
    }

    /// <summary>
    /// Routes one action by its upper-cased type. The trigger is passed through so the dynamic
    /// cases can pick settings from its id and the audio level case can hand that id to the fade
    /// handler. Unknown types reach the default and do nothing.
    /// </summary>
    private async Task ProcessTriggerAction(ActionsObject action, ScheduleObject trigger, string revertAfterId)
    {
        switch (action.Type.ToUpper())
        {
            case SleepTimerExpireTrigger:
                await TriggerSleepTimeExpired(action);

                break;

            case CustomSleepTimerExpireTrigger:
                await TriggerCustomSleepTimerExpire(action);

                break;


            case AudioSourceTrigger:
                await TriggerAudioSource(action, revertAfterId);

                break;

            case AudioLevelTrigger:
                await TriggerAudioLevel(action, trigger.Id, revertAfterId);

                break;

            case AudioMuteTrigger:
                await TriggerAudioMute(action, revertAfterId);

                break;

            case AudioSnapshotTrigger:
                await TriggerAudioSnapshot(action);

                break;

            case VideoSourceTrigger:
                TriggerVideoSource(action, revertAfterId);
                break;

            case VideoBrightnessTrigger:
            {
                // int.Parse runs outside any handler's try, so a non-numeric level throws out to
                // TriggerScheduleEvent and stops the event's later actions.
                var displayId = action.Parameters[0];
                var level = int.Parse(action.Parameters[1]);

                TriggerVideoBrightness(displayId, level, VideoBrightnessTrigger);
            }
                break;

            // Up and down pass 0 because TriggerVideoBrightness reads the level only for the
            // absolute brightness type.
            case VideoBrightnessUpTrigger:
            {
                var displayId = action.Parameters[0];

                TriggerVideoBrightness(displayId, 0, VideoBrightnessUpTrigger);
            }
                break;

            case VideoBrightnessDownTrigger:
            {
                var displayId = action.Parameters[0];

                TriggerVideoBrightness(displayId, 0, VideoBrightnessDownTrigger);
            }
                break;

            // Each wall case packs its remaining parameters into the values array in the order
            // TriggerVideoWallAction indexes them.
            case VideoWallPowerTrigger:
            {
                var wallId = action.Parameters[0];
                var values = new[] { action.Parameters[1] };

                TriggerVideoWallAction(wallId, values, VideoWallPowerTrigger);
            }
                break;
            // Power off needs no values, so an empty array is passed.
            case VideoWallPowerOffTrigger:
            {
                var wallId = action.Parameters[0];
                var values = Array.Empty<string>();

                TriggerVideoWallAction(wallId, values, VideoWallPowerOffTrigger);
            }
                break;


            case VideoWallPresetTrigger:
            {
                var wallId = action.Parameters[0];
                var values = new[] { action.Parameters[1] };

                TriggerVideoWallAction(wallId, values, VideoWallPresetTrigger);
            }
                break;

            // Layer id then source id, matching values[0] and values[1] in TriggerVideoWallAction.
            case VideoWallChangeLayerSourceTrigger:
            {
                var wallId = action.Parameters[0];
                var layerId = action.Parameters[1];
                var layerSourceId = action.Parameters[2];

                TriggerVideoWallAction(wallId, [layerId, layerSourceId], VideoWallChangeLayerSourceTrigger);
            }

                break;

            // Declared without braces, so takeWallId is scoped to the whole switch block, as are
            // stopAreaId, stopPreset and the source-control and doorbell variables; a second
            // variable with one of those names in another case would not compile.
            case VideoWallPresetTakeTrigger:
                var takeWallId = action.Parameters[0];

                TriggerVideoWallAction(takeWallId, [], VideoWallPresetTakeTrigger);

                break;
            
            case VideoWallBrightnessTrigger:
            {
                var wallId = action.Parameters[0];
                TriggerVideoWallAction(wallId, [action.Parameters[1]], VideoWallBrightnessTrigger);
                
                break;
            }

            // values[1] stays null unless a third parameter is given; TriggerLightingPresetNumber
            // reads it only for preset 9999, where it holds a schedule event id. Example: [area,
            // "9999", eventId] runs that event, while [area, "2"] recalls preset 2.
            case LightingPresetTrigger:
            {
                var zoneId = action.Parameters[0];
                var values = new[] { action.Parameters[1], null };
                if(action.Parameters.Count == 3)
                    values[1] = action.Parameters[2];

                await TriggerLightingPresetNumber(zoneId, values);
            }
                break;

            // All three parameters are required; a presetType of schedule makes presetId a
            // schedule event id.
            case LightingPresetByIdTrigger:
            {
                string zoneId = action.Parameters[0];
                string presetType = action.Parameters[1];
                string presetId = action.Parameters[2];

                await TriggerLightingPresetId(zoneId, presetType, presetId);
            }
                break;

            // Clears the numbered preset on the area through ResetAreaPreset; the second parameter
            // must parse as an integer.
            case LightingPresetStopTrigger:
                var stopAreaId = action.Parameters[0];
                var stopPreset = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.TryGetValue(stopAreaId, out var stopArea))
                {
                    _logger.Warning("Zone {Zone} not found in the program, ignoring", stopAreaId);
                    return;
                }

                stopArea.ResetAreaPreset(stopPreset);

                _logger.Debug("[Scheduled Event] Lighting Preset {preset} successfully recalled for area {area}",
                    stopPreset, stopAreaId);
                break;

            // The optional third parameter is the ramp, and 0 is used without it. This type and
            // LIGHTING_AREA_PERCENT both end in SetAreaLevelPercent, so the level is taken as a
            // percent.
            case LightingLevelTrigger:
            {
                string zoneId = action.Parameters[0];
                int level = Convert.ToInt32(action.Parameters[1]);
                int ramp;
                if (action.Parameters.Count > 2)
                    ramp = Convert.ToInt32(action.Parameters[2]);
                else
                    ramp = 0;

                // LightsAndShades is keyed by area id and serves the lighting and shading area
                // cases alike.
                if (!Program.LightsAndShades.TryGetValue(zoneId, out var lightingArea))
                {
                    _logger.Warning("Zone {Zone} not found in the program, ignoring", zoneId);
                    return;
                }

                lightingArea.SetAreaLevelPercent(level, ramp);

                _logger.Debug("[Scheduled Event] Lighting Level {Level} Ramp Time {Ramp} successfully recalled for area {Area}",
                    level, ramp, zoneId);
                break;
            }


            case LightingAreaPercentTrigger:
            {
                var zoneId = action.Parameters[0];
                // Same flow as LIGHTING_LEVEL apart from the log text; for example [area, "60",
                // "3"] sets 60 percent with ramp 3.
                var percent = Convert.ToInt32(action.Parameters[1]);
                var ramp = 0;
                if (action.Parameters.Count > 2)
                    ramp = Convert.ToInt32(action.Parameters[2]);

                if (!Program.LightsAndShades.TryGetValue(zoneId, out var lightingArea))
                {
                    _logger.Warning("Zone {Zone} not found in the program, ignoring", zoneId);
                    return;
                }

                lightingArea.SetAreaLevelPercent(percent, ramp);

                _logger.Debug("[Scheduled Event] Lighting Level {Level} RampTime {Ramp} successfully recalled for area {Area}",
                    percent, ramp, zoneId);
            }
                break;

            // Unlike the percent cases, the value goes to SetAreaLevelActual and no ramp parameter
            // is read.
            case LightingAreaLevelTrigger:
            {
                string zoneId = action.Parameters[0];
                int level = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.TryGetValue(zoneId, out var lightingArea))
                {
                    _logger.Warning("Zone {Zone} not found in the program, ignoring", zoneId);
                    return;
                }

                lightingArea.SetAreaLevelActual(level);

                _logger.Debug("[Scheduled Event] Lighting Level {Level} successfully recalled for area {Area}",
                    level, zoneId);
                break;
            }

            // Hue and saturation are both required and are converted before the area lookup, so a
            // bad number throws even when the area is unknown.
            case LightingAreaHueTrigger:
            {
                var zone = action.Parameters[0];
                var hue = Convert.ToInt32(action.Parameters[1]);
                var sat = Convert.ToInt32(action.Parameters[2]);

                if (!Program.LightsAndShades.TryGetValue(zone, out var lightingArea))
                {
                    _logger.Warning("Zone {Zone} not found in the program, ignoring", zone);
                    return;
                }

                lightingArea.SetAreaHueSaturation(hue, sat);
            }
                break;

            // The kelvin value is passed as an integer to the whole area.
            case LightingAreaKelvinTrigger:
            {
                var zone = action.Parameters[0];
                var kelvin = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.TryGetValue(zone, out var lightingArea))
                {
                    _logger.Warning("Zone {Zone} not found in the program, ignoring", zone);
                    return;
                }

                lightingArea.SetAreaKelvin(kelvin);
            }
                break;

            // Loads are found by scanning every area's Loads for the id. If two areas held the
            // same load id, the first area in enumeration order would be used.
            case LightingLoadLevelTrigger:
            {
                var loadId = action.Parameters[0];
                var level = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.Values.Any(x => x.Loads.ContainsKey(loadId)))
                {
                    _logger.Warning("Load {LoadId} not found in the program, ignoring", loadId);
                    return;
                }

                // A third parameter hands the whole action to HandleLightLevelFade, which receives
                // the raw action, and ends this case.
                if (action.Parameters.Count() > 2)
                {
                    _logger.Debug("Detected a Fade time, Moving to fader control");
                    await _program.HandleLightLevelFade(action);

                    return;
                }

                var ramp = 0;
                if (action.Parameters.Count == 3)
                    ramp = Convert.ToInt32(action.Parameters[2]);

                // Not null here, because the Any check above already found an area that owns the
                // load.
                var lightingArea = Program.LightsAndShades.Values.FirstOrDefault(x => x.Loads.ContainsKey(loadId));
                lightingArea.SetLoadLevelPercent(loadId, level, ramp);
            }
                break;

            // Same flow as LIGHTING_LOAD_LEVEL, ending in SetLoadLevelPercent on the owning area.
            case LightingLoadPercentTrigger:
            {
                var loadId = action.Parameters[0];
                var percent = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.Values.Any(x => x.Loads.ContainsKey(loadId)))
                {
                    _logger.Warning("Load {LoadId} not found in the program, ignoring", loadId);
                    return;
                }

                if (action.Parameters.Count() > 2)
                {
                    _logger.Debug("Detected a Fade time, Moving to fader control");
                    await _program.HandleLightLevelFade(action);
                    return;
                }

                var ramp = 0;
                if (action.Parameters.Count == 3)
                    ramp = Convert.ToInt32(action.Parameters[2]);

                var lightingArea = Program.LightsAndShades.Values.FirstOrDefault(x => x.Loads.ContainsKey(loadId));
                lightingArea.SetLoadLevelPercent(loadId, percent, ramp);
            }
                break;

            // Same flow, but SetLoadLevelActual takes a raw level rather than a percent.
            case LightingLoadActualTrigger:
            {
                var loadId = action.Parameters[0];
                var level = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.Values.Any(x => x.Loads.ContainsKey(loadId)))
                {
                    _logger.Warning("Load {LoadId} not found in the program, ignoring", loadId);
                    return;
                }

                if (action.Parameters.Count() > 2)
                {
                    _logger.Debug("Detected a Fade time, Moving to fader control");
                    await _program.HandleLightLevelFade(action);
                    return;
                }

                var ramp = 0;
                if (action.Parameters.Count == 3)
                    ramp = Convert.ToInt32(action.Parameters[2]);

                var lightingArea = Program.LightsAndShades.Values.FirstOrDefault(x => x.Loads.ContainsKey(loadId));
                lightingArea.SetLoadLevelActual(loadId, level, ramp);
            }
                break;

            // Colour actions have no fade path; hue and saturation go straight to the owning area
            // with the load id.
            case LightingLoadHueTrigger:
            {
                var loadId = action.Parameters[0];
                var hue = Convert.ToInt32(action.Parameters[1]);
                var sat = Convert.ToInt32(action.Parameters[2]);


                if (!Program.LightsAndShades.Values.Any(x => x.Loads.ContainsKey(loadId)))
                {
                    _logger.Warning("Load {LoadId} not found in the program, ignoring", loadId);
                    return;
                }

                var lightingArea = Program.LightsAndShades.Values.FirstOrDefault(x => x.Loads.ContainsKey(loadId));
                lightingArea.SetLoadHueSaturation(loadId, hue, sat);
            }
                break;

            // Kelvin goes to the owning area with the load id, with no fade or ramp.
            case LightingLoadKelvinTrigger:
            {
                var loadId = action.Parameters[0];
                var kelvin = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.Values.Any(x => x.Loads.ContainsKey(loadId)))
                {
                    _logger.Warning("Load {LoadId} not found in the program, ignoring", loadId);
                    return;
                }

                var lightingArea = Program.LightsAndShades.Values.FirstOrDefault(x => x.Loads.ContainsKey(loadId));
                lightingArea.SetLoadKelvin(loadId, kelvin);
            }
                break;

            // SHADING_POSITION, SHADING_AREA_LEVEL and SHADING_AREA_PERCENT all end in
            // SetAreaPosition with the parsed integer, so they differ only in their log text.
            case ShadingPositionTrigger:
            {
                var areaId = action.Parameters[0];
                var position = Convert.ToInt32(action.Parameters[1]);
                if (!Program.LightsAndShades.TryGetValue(areaId, out var shading))
                {
                    _logger.Warning("Zone {ZoneId} not found in the program, ignoring", areaId);
                    return;
                }

                shading.SetAreaPosition(position);

                _logger.Debug("[Scheduled Event] Shading Position {Position} successfully recalled for area {Area}", position, areaId);
            }
                break;

            case ShadingAreaLevelTrigger:
            {
                var areaId = action.Parameters[0];
                var position = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.TryGetValue(areaId, out var shading))
                {
                    _logger.Warning("Zone {ZoneId} not found in the program, ignoring", areaId);
                    return;
                }

                shading.SetAreaPosition(position);

                _logger.Debug("[Scheduled Event] Shading Position {Level} successfully recalled for area {Area}", position, areaId);
            }
                break;

            case ShadingAreaPercentTrigger:
            {
                var areaId = action.Parameters[0];
                var percent = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.TryGetValue(areaId, out var shading))
                {
                    _logger.Warning("Zone {ZoneId} not found in the program, ignoring", areaId);
                    return;
                }

                shading.SetAreaPosition(percent);

                _logger.Debug("[Scheduled Event] Shading Position {Level} successfully recalled for area {Area}", percent, areaId);
            }
                break;

            // Unlike LIGHTING_PRESET, this call passes PresetType.Shades explicitly.
            case ShadingPresetTrigger:
            {
                var areaId = action.Parameters[0];
                var presetIndex = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.TryGetValue(areaId, out var shading))
                {
                    _logger.Warning("Zone {ZoneId} not found in the program, ignoring", areaId);
                    return;
                }

                shading.SetAreaPreset(presetIndex, PresetType.Shades);

                _logger.Debug("[Scheduled Event] Shading Preset {preset} successfully recalled for area {area}",
                    presetIndex, areaId);
            }
                break;

            // Shading loads are set on the load object itself rather than through the area. The
            // ramp is read only when there are exactly three parameters, so a fourth parameter
            // leaves it at 0.
            case ShadingLoadLevelTrigger:
            {
                var loadId = action.Parameters[0];
                var level = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.Values.Any(x => x.Loads.ContainsKey(loadId)))
                {
                    _logger.Warning("Load {LoadId} not found in the program, ignoring", loadId);
                    return;
                }

                var ramp = 0;
                if (action.Parameters.Count == 3)
                    ramp = Convert.ToInt32(action.Parameters[2]);

                var shading = Program.LightsAndShades.Values.FirstOrDefault(x => x.Loads.ContainsKey(loadId));
                // The indexer cannot miss, since the area was chosen because its Loads contains
                // this id.
                var load = shading.Loads[loadId];

                load.SetLevelPercent(level, ramp);
            }
                break;

            case ShadingLoadPercentTrigger:
            {
                var loadId = action.Parameters[0];
                var percent = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.Values.Any(x => x.Loads.ContainsKey(loadId)))
                {
                    _logger.Warning("Load {LoadId} not found in the program, ignoring", loadId);
                    return;
                }

                var ramp = 0;
                if (action.Parameters.Count == 3)
                    ramp = Convert.ToInt32(action.Parameters[2]);

                var shading = Program.LightsAndShades.Values.FirstOrDefault(x => x.Loads.ContainsKey(loadId));
                var load = shading.Loads[loadId];

                load.SetLevelPercent(percent, ramp);
            }
                break;

            // Uses SetLevel instead of SetLevelPercent, so the value is a raw level.
            case ShadingLoadActualTrigger:
            {
                var loadId = action.Parameters[0];
                var level = Convert.ToInt32(action.Parameters[1]);

                if (!Program.LightsAndShades.Values.Any(x => x.Loads.ContainsKey(loadId)))
                {
                    _logger.Warning("Load {LoadId} not found in the program, ignoring", loadId);
                    return;
                }

                var ramp = 0;
                if (action.Parameters.Count == 3)
                    ramp = Convert.ToInt32(action.Parameters[2]);

                var shading = Program.LightsAndShades.Values.FirstOrDefault(x => x.Loads.ContainsKey(loadId));
                var load = shading.Loads[loadId];

                load.SetLevel(level, ramp);
            }
                break;

            // The command is lower-cased first, so Open, OPEN and open act the same. Any other
            // word logs a warning, and the debug line after the inner switch still runs.
            case ShadingOcsTrigger:
            {
                var area = action.Parameters[0];
                var command = action.Parameters[1].ToLower();

                if (!Program.LightsAndShades.TryGetValue(area, out var shading))
                {
                    _logger.Warning("Zone {ZoneId} not found in the program, ignoring", area);
                    return;
                }

                switch (command)
                {
                    case "close":
                        shading.SetAreaPositionClose();

                        break;

                    case "stop":
                        shading.SetAreaPositionStop();

                        break;

                    case "open":
                        shading.SetAreaPositionOpen();

                        break;

                    default:
                        _logger.Warning("[Schedule Event] Shading ocs scheduled event for area {ZoneId} requesting shade command that doesn't exist, please use open, close, or stop", area);

                        break;
                }

                _logger.Debug("[Scheduled Event] Shading OCS {Command} successfully recalled for area {area}", command, area);
            }
                break;

            // Each climate case sends a ClimateZoneDto with one value set from the second
            // parameter, converted to int; the zone id must be a key of ClimateZones.
            case ClimateModeTrigger:
            {
                var zone = action.Parameters[0];

                if (!Program.ClimateZones.TryGetValue(zone, out var climateZoneControl))
                {
                    _logger.Warning("Zone {ZoneId} not found in the program, ignoring", zone);
                    return;
                }

                await climateZoneControl.Update(new ClimateZoneDto
                {
                    Mode = Convert.ToInt32(action.Parameters[1])
                });
            }
                break;

            case ClimateCoolSetpointTrigger:
            {
                var zone = action.Parameters[0];

                if (!Program.ClimateZones.TryGetValue(zone, out var climateZoneControl))
                {
                    _logger.Warning("Zone {ZoneId} not found in the program, ignoring", zone);
                    return;
                }

                await climateZoneControl.Update(new ClimateZoneDto
                {
                    CoolSetPoint = Convert.ToInt32(action.Parameters[1])
                });
            }
                break;

            case ClimateHeatSetpointTrigger:
            {
                var zone = action.Parameters[0];

                if (!Program.ClimateZones.TryGetValue(zone, out var climateZoneControl))
                {
                    _logger.Warning("Zone {ZoneId} not found in the program, ignoring", zone);
                    return;
                }

                await climateZoneControl.Update(new ClimateZoneDto
                {
                    HeatSetPoint = Convert.ToInt32(action.Parameters[1])
                });
            }
                break;

            case ClimateAutoSetpointTrigger:
            {
                var zone = action.Parameters[0];

                if (!Program.ClimateZones.TryGetValue(zone, out var climateZoneControl))
                {
                    _logger.Warning("Zone {ZoneId} not found in the program, ignoring", zone);
                    return;
                }

                await climateZoneControl.Update(new ClimateZoneDto
                {
                    AutoSetPoint = Convert.ToInt32(action.Parameters[1])
                });
            }
                break;

            // The value is in milliseconds. TimeSpan.FromMilliseconds(-1) is the infinite timeout,
            // so -1 waits forever, and any other negative value makes Task.Delay throw.
            case DelayTrigger:

                await Task.Delay(TimeSpan.FromMilliseconds(Convert.ToInt32(action.Parameters[0])));

                break;
            
            // Takes the first audio show whose name holds doorbell in any case; when none matches,
            // the null-conditional yields a completed task and nothing plays.
            case DoorbellTrigger:

                var doorbellShow = _program.AudioShows.Values.FirstOrDefault(x =>
                    x.Name.IndexOf("doorbell", StringComparison.OrdinalIgnoreCase) >= 0);

                await (doorbellShow?.Play() ?? Task.CompletedTask);
                break;
            
            // Same lookup with the phrase first entry, also ignoring case.
            case FirstLookTrigger:

                var firstLookShow = _program.AudioShows.Values.FirstOrDefault(x =>
                    x.Name.Contains("first entry", StringComparison.OrdinalIgnoreCase));

                await (firstLookShow?.Play() ?? Task.CompletedTask);
                break;

            // The IO type must match DIGITAL, ANALOG or SERIAL exactly in upper case; any other
            // value passes through the inner switch and sends nothing. Parameters[2] is the index
            // and Parameters[3] the value.
            case SourceControlTrigger:

                var sourceId = action.Parameters[0];
                var ioType = action.Parameters[1];

                if (!Program.Sources.TryGetValue(sourceId, out var source))
                {
                    _logger.Warning("Source {SourceId} not found in the program, ignoring", sourceId);
                    return;
                }

                switch (ioType)
                {
                    case "DIGITAL":
                        source.SendDigital(Convert.ToInt32(action.Parameters[2]), Convert.ToBoolean(action.Parameters[3]));

                        break;

                    case "ANALOG":
                        // Parsed as uint and narrowed to ushort for the 0 to 65535 range; in an
                        // unchecked context 65536 would arrive as 0.
                        source.SendAnalog(Convert.ToInt32(action.Parameters[2]), (ushort)Convert.ToUInt32(action.Parameters[3]));

                        break;

                    case "SERIAL":
                        source.SendSerial(Convert.ToInt32(action.Parameters[2]), action.Parameters[3]);

                        break;
                }

                break;

            // After the processor check, each dynamic case fetches the full settings dictionary
            // afresh, picks one entry from the schedule id, and acts only when that entry's
            // enabled flag is set.
            case DynamicSheersTrigger:
            {
                //call main service endpoint for settings
                
                var processorId = action.Parameters[0];

                // Each dynamic and backlight case compares the processor id and ignores actions
                // meant for another processor.
                if (processorId != Program.ProcessorId)
                {
                    _logger.Debug("Ignoring dynamic sheers because its not for this processor");
                    return;
                }
                // A failed fetch returns an empty dictionary, so the key lookup that follows
                // throws KeyNotFoundException unless the id matched none of the substrings.
                var dynamicSettings = await GetMainDynamicSettings();
                var dynSettings = GetDynSettingsViaKeyName(trigger, dynamicSettings);
                if (!dynSettings.SheersEnabled)
                {
                    _logger.Debug("Ignoring dynamic sheers because its not enabled");
                    return;
                }

                _logger.Debug("Dynamic sheers triggered with position {Position}",dynSettings.SheersPosition);
                
                
                foreach (var area in Program.LightsAndShades.Values)
                {
                    // Selects shading loads with a Metadata value equal to sheer; ContainsValue
                    // compares whole values, so text that only contains sheer does not count.
                    var loads = area.Loads.Where(load => load.Value.LoadType == Shading && load.Value.Metadata.ContainsValue("sheer"));

                    foreach (var load in loads)
                    {
                        // Each load is moved on the thread pool without awaiting. The action
                        // therefore finishes before the shades move, the loads move concurrently,
                        // and an exception from SetLevel is not seen here.
                        _ = Task.Run(() =>
                        {
                            load.Value.SetLevel(dynSettings.SheersPosition, 0);
                        });
                    }
                }

                break;
            }
            case DynamicDrapesTrigger:
            {
                //call main service endpoint for settings
                var processorId = action.Parameters[0];
                if (processorId != Program.ProcessorId) return;
               
                
                var dynamicSettings = await GetMainDynamicSettings();
                var dynSettings = GetDynSettingsViaKeyName(trigger, dynamicSettings);
                if (!dynSettings.DrapesEnabled)
                {
                    _logger.Debug("Ignoring dynamic drapes because its not enabled");
                    return;
                }

                _logger.Debug("Dynamic drapes triggered with position {Position}",dynSettings.DrapesPosition);
                
                
                foreach (var area in Program.LightsAndShades.Values)
                {
                    // Same selection with the value drape, applying DrapesPosition with ramp 0.
                    var loads = area.Loads.Where(load => load.Value.LoadType == Shading && load.Value.Metadata.ContainsValue("drape"));

                    foreach (var load in loads)
                    {
                        _ = Task.Run(() =>
                        {
                            load.Value.SetLevel(dynSettings.DrapesPosition, 0);
                        });
                    }
                }

                break;
            }
            case DynamicLightsTrigger:
            {
                //call main service endpoint for settings
                
                var processorId = action.Parameters[0];
                if (processorId != Program.ProcessorId) return;
                
                var dynamicSettings = await GetMainDynamicSettings();
                var dynSettings = GetDynSettingsViaKeyName(trigger, dynamicSettings);
                // Skips without a log. Otherwise every Lighting load in every area gets
                // LightsLevel, one load at a time on this thread.
                if (!dynSettings.LightsEnabled) return;
                
                foreach (var area in Program.LightsAndShades.Values)
                {
                    var loads = area.Loads.Where(load => load.Value.LoadType == Lighting);

                    foreach (var load in loads)
                    {
                        load.Value.SetLevel(dynSettings.LightsLevel);
                    }
                }

                break;
            }

            case DynamicClimateTrigger:
            {
                //call main service endpoint for settings
                
                var processorId = action.Parameters[0];
                if (processorId != Program.ProcessorId) return;
                
                var dynamicSettings = await GetMainDynamicSettings();
                var dynSettings = GetDynSettingsViaKeyName(trigger, dynamicSettings);
                if (!dynSettings.ClimateEnabled)
                {
                    _logger.Debug("Dynamic climate ignored");
                    return;
                }
                _logger.Debug("Dynamic climate triggered with set point {Setpoint}",dynSettings.AutoSetpoint);
                // Every climate zone receives all three setpoints in one update, awaited zone by
                // zone.
                foreach (var zone in Program.ClimateZones.Values)
                {
                    await zone.Update(new ClimateZoneDto { CoolSetPoint = dynSettings.CoolSetpoint,HeatSetPoint = dynSettings.HeatSetpoint,AutoSetPoint = dynSettings.AutoSetpoint});
                }

                break;
            }
            case DynamicDelayTrigger:
            {
                //call main service endpoint for settings
                
                var processorId = action.Parameters[0]; 
                if (processorId != Program.ProcessorId) return;
                
                var dynamicSettings = await GetMainDynamicSettings();
                var dynSettings = GetDynSettingsViaKeyName(trigger, dynamicSettings);
                
                // Delays of 0 or above 300 seconds are ignored; 45 waits 45 seconds, holding back
                // the event's later actions.
                if(dynSettings.EntryDelay == 0 || dynSettings.EntryDelay>300) return;

                await Task.Delay(TimeSpan.FromSeconds(dynSettings.EntryDelay));

                break;
            }
            
            case BacklightTrigger:
            {
                
                //call main service endpoint for settings
                
                var processorId = action.Parameters[0];
                if (processorId != Program.ProcessorId) return;
                
                var dynamicSettings = await GetMainDynamicSettings();
                var dynSettings = GetDynSettingsViaKeyName(trigger, dynamicSettings);
                if (!dynSettings.BackLightEnabled)
                {
                    _logger.Debug("Dynamic backlight ignored");
                    return;
                }
                _logger.Debug("Dynamic backlight triggered with level {Level}",dynSettings.BackLightLevel);
                // Sends the backlight command with the level as text to every device in
                // Program.Devices, awaiting each one.
                foreach(var device in Program.Devices)
                {
                    await device.Value.SetCommand("backlight", $"{dynSettings.BackLightLevel}");
                }

                break;
            }

            case FireFeatureTrigger:
            {
                var id = action.Parameters[0];
                var directive = Convert.ToInt32(action.Parameters[1]);
                var timeout = Convert.ToInt32(action.Parameters[2]);

                if (!Program.FireFeatures.TryGetValue(id, out var fireFeature))
                {
                    _logger.Warning("FireFeature {Id} not found in the program, ignoring", id);
                    return;
                }

                // The timeout is in seconds and the auto-off in minutes: a part minute counts as a
                // whole one, and 0 means no auto-off. TriggerWithoutSave is used for scheduled runs.
                await fireFeature.TriggerWithoutSave(directive, (timeout + 59) / 60);
                break;
            }
            case WaterFeatureTrigger:
            {
                var id = action.Parameters[0];
                var directive = Convert.ToInt32(action.Parameters[1]);
                var timeout = Convert.ToInt32(action.Parameters[2]);

                if (!Program.WaterFeatures.TryGetValue(id, out var waterFeature))
                {
                    _logger.Warning("WaterFeature {Id} not found in the program, ignoring", id);
                    return;
                }

                // Same conversion as the fire case: 30 seconds gives (30 + 59) / 60 = 1 minute,
                // and 150 gives 209 / 60 = 3.
                await waterFeature.TriggerWithoutSave(directive, (timeout + 59) / 60);
                break;
            }
            case AirFlowSystemTrigger:
            {
                var id = action.Parameters[0];
                var directive = Convert.ToInt32(action.Parameters[1]);
                var timeout = Convert.ToInt32(action.Parameters[2]);

                if (!Program.AirFlowSystems.TryGetValue(id, out var airFlowSystem))
                {
                    _logger.Warning("AirFlowSystem {Id} not found in the program, ignoring", id);
                    return;
                }

                // For example 600 seconds gives 659 / 60 = 10 minutes.
                await airFlowSystem.TriggerWithoutSave(directive, (timeout + 59) / 60);
                break;
            }
            case FireFeatureDelayTrigger:
            {
                var id = action.Parameters[1];

                if (!Program.FireFeatures.TryGetValue(id, out var fireFeature))
                {
                    _logger.Warning("FireFeature {Id} not found in the program, ignoring", id);
                    return;
                }

                // Switches the fire feature off at once; no timer is involved here.
                await fireFeature.Off();
                break;
            }
            case AirFlowSystemDelayTrigger:
            {
                var id = action.Parameters[1];

                if (!Program.AirFlowSystems.TryGetValue(id, out var airFlowSystem))
                {
                    _logger.Warning("AirFlowSystem {Id} not found in the program, ignoring", id);
                    return;
                }

                // Switches the air flow system off at once.
                await airFlowSystem.Off();
                break;
            }
            case WaterFeatureDelayTrigger:
            {
                var id = action.Parameters[1];

                if (!Program.WaterFeatures.TryGetValue(id, out var waterFeature))
                {
                    _logger.Warning("WaterFeature {Id} not found in the program, ignoring", id);
                    return;
                }

                // Switches the water feature off at once.
                await waterFeature.Off();
                break;
            }
            case EntrySystemDelayTrigger:
            {
                var id = action.Parameters[1];

                if (!Program.EntrySystems.TryGetValue(id, out var entrySystem))
                {
                    _logger.Warning("EntrySystem {Id} not found in the program, ignoring", id);
                    return;
                }

                // Locks the entry system named by the second parameter.
                await entrySystem.Lock();
                break;
            }
            case RevertAfterTrigger:
                // The first parameter is the revert id whose stored actions are replayed.
                await TriggerRevert(action);
                break;
            // Unknown types are ignored without a log.
            default:
                return;
        }
    }

    /// <summary>
    /// Utility method to handle the revert action of a trigger with an ID, only perform if passed
    /// </summary>
    /// <param name="revertAfterId"></param>
    /// <param name="revertAfterObject"></param>
    private bool HandleRevertAfter(string revertAfterId, RevertAfterStoreObject revertAfterObject)
    {
        // Records nothing when no revert id is active. Otherwise the record is appended without
        // looking for an earlier record of the same zone or display.
        if (string.IsNullOrEmpty(revertAfterId))
            return false;

        // Callers add the record before they change the device, so it holds the state from just
        // before this action.
        _revertAfterStoreObjects.Add(revertAfterObject);
        _logger.Debug("Revert After {Id} enabled, storing {@RevertObject}", revertAfterId, revertAfterObject);
        return true;
    }

    private async Task TriggerCustomSleepTimerExpire(ActionsObject action)
    {
        try
        {
            // Parameters are the processor id and then the group id. The device stored under the
            // group id gets sleep_trigger, and then the group source is set to the empty Guid
            // twice: first through Program.SetGroupSource with two extra flags, then through the
            // SystemProgram.
            var programId = action.Parameters[0];
            var groupId = action.Parameters[1];
            
            _logger.Debug("Triggering Custom Sleep Timer Expired for {ProgramId}:{GroupId}", programId, groupId);
            
            // Compared with _program.ProcessorId, whereas the dynamic cases compare with
            // Program.ProcessorId.
            if (programId != _program.ProcessorId)
            {
                _logger.Warning("Program Id {ProgramId} does not match {ProcessorId}", programId, _program.ProcessorId);
                return;
            }
            
            // A missing key leaves device null, which the next check catches.
            Program.Devices.TryGetValue(groupId, out var device);
            if (device == null)
            {
                _logger.Warning("No sleep trigger device found for areaId {AreaId}, ignoring", action.Parameters[0]);
                return;
            }
            
            // Each await here can throw; the catch below logs it, so a sleep-timer failure does
            // not stop the event's later actions.
            await device.SetCommand("sleep_trigger", "true");

            await Program.SetGroupSource(groupId, Guid.Empty.ToString(), true, false);

            await _program.SetGroupSource(groupId, Guid.Empty.ToString());

        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger sleep timer");
        }
    }
    
    private async Task TriggerSleepTimeExpired(ActionsObject action)
    {
        try
        {
            // Parameters are the processor id and then the group id, as in the custom sleep timer.
            var programId = action.Parameters[0];
            var groupId = action.Parameters[1];
            
            _logger.Debug("Triggering Sleep Timer Expired for {ProgramId}:{GroupId}", programId, groupId);
            
            if (programId != _program.ProcessorId)
            {
                _logger.Warning("Program Id {ProgramId} does not match {ProcessorId}", programId, _program.ProcessorId);
                return;
            }
            
            var group = Program.GetGroupInfo(groupId);
            if (group == null)
            {
                _logger.Warning("Group {GroupId} not found", groupId);
                return;
            }

            // The empty Guid as the source id turns the group's source off, the same value the
            // audio source handler treats as off.
            await _program.SetGroupSource(groupId, Guid.Empty.ToString());

        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger Sleep Timer Expired");
        }
    }
    
    private async Task TriggerAudioSnapshot(ActionsObject action)
    {
        try
        {
            // The zone lookup only gates the action; the snapshot itself is found by id and gets
            // the snapshot id and preset number.
            var zoneId = action.Parameters[0];
            var snapshotId = action.Parameters[1];
            var presetNumber = Convert.ToInt32(action.Parameters[2]);

            if (!Program.Zones.TryGetValue(zoneId, out var zone))
            {
                _logger.Warning("Zone {ZoneId} not found in the program, ignoring", zoneId);
                return;
            }

            var preset = Program.GetSnapshot(snapshotId);
            if (preset == null)
            {
                _logger.Warning("Snapshot {SnapshotId} not found in the program, ignoring", snapshotId);
                return;
            }

            // The returned status is only logged; a failed status does not stop the event.
            var cmdStatus = await preset.SetPreset(snapshotId, presetNumber);

            _logger.Debug(
                "[Scheduled Event] Audio Snapshot {SnapshotId} preset {PresetNumber} successfully applied to zone {ZoneId} with status {Status}",
                snapshotId, presetNumber, zoneId, cmdStatus);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger audio snapshot");
        }
    }
    
    private async Task TriggerRevert(ActionsObject action)
    {
        try
        {
            // Replays every record stored under this id in insertion order, then removes them. It
            // then drops any record whose id, read as Unix seconds, is more than 300 seconds old.
            var revertId = action.Parameters[0];
            
            //find all items in list that match with id
            var revertActions = _revertAfterStoreObjects.Where(r => r.Id == revertId).ToList();
            _logger.Debug("Found {Count} revert actions for id {Id}",revertActions.Count, revertId);
            //loop through actions and process them.
            foreach (var revertActionObject in revertActions)
            {
                // Replays go through ProcessTriggerAction with an empty revert id, so restoring
                // the old state records no new revert; the empty ScheduleObject gives the replayed
                // action no trigger id.
                await ProcessTriggerAction(revertActionObject.Action, new ScheduleObject(), string.Empty);
            }
            
            //clean out those revert objects based on id
            var itemsCleaned = _revertAfterStoreObjects.RemoveAll(r => r.Id == revertId);
            _logger.Debug("Removed {Count} items from revertAfterStore matching id {Id}", itemsCleaned, revertId);
            //also clean out anything older than 5 minutes
            var oldTimestampLimit = new DateTimeOffset(DateTime.Now); //get current time
            oldTimestampLimit = oldTimestampLimit.AddSeconds(-300);                 //go back 5 minutes
            // Example: at 1,700,000,000 Unix seconds the limit is 1,699,999,700, and records with
            // smaller ids are removed. long.Parse throws on a non-numeric id, and the catch below
            // logs it after the replay and the id-based removal have finished.
            var unixTime = oldTimestampLimit.ToUnixTimeSeconds();
         
            //find anything before 5 minutes
            var itemsOlderThan = _revertAfterStoreObjects.RemoveAll(r => long.Parse(r.Id) < unixTime);
            _logger.Debug("Found {Count} with timestamps older than 5 minutes, cleaning them up", itemsOlderThan);

        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger revert");
        }
    }
    
    private async Task TriggerAudioSource(ActionsObject action, string revertAfterId)
    {
        try
        {
            // The first parameter is a zone id or, failing that, a group id whose ZoneIds are
            // expanded. A zone match wins when both exist, and an id matching neither returns
            // silently.
            var zoneIds = new List<string>();

            if (!Program.Zones.TryGetValue(action.Parameters[0], out var zn))
            {
                if (!Program.Groups.TryGetValue(action.Parameters[0], out var grp))
                    return;

                zoneIds.AddRange(grp.ZoneIds);
            }
            else
            {
                zoneIds.Add(zn.Id);
            }


            var disallowFromOff = false;
            if (action.Options != null)
            {
                if (action.Options.TryGetValue(DisallowFromOffOption, out var disallowFromOffString))
                {
                    _logger.Debug("{DisallowFromOff} option found setting to {Value}", DisallowFromOffOption, disallowFromOffString);
                    // Parsed once before the loop, so a bad value abandons every zone of the
                    // action.
                    disallowFromOff = bool.Parse(disallowFromOffString);
                }
            }

            foreach (var zoneId in zoneIds)
            {
                // A group may list zones that are no longer in Zones; those are logged and
                // skipped.
                if (!Program.Zones.TryGetValue(zoneId, out var zone))
                {
                    _logger.Warning("Zone {ZoneId} not found, but set in group", zoneId);
                    continue;
                }
                
                // Read before any change, so the disallowFromOff check and the revert record both
                // see the route the zone had.
                var currentZoneSource = await zone.GetARoute();
                
                // A route equal to the empty Guid means the zone is off. With disallowFromOff set,
                // that zone is skipped and the zones later in the group list are still processed.
                if(currentZoneSource == Guid.Empty.ToString() & disallowFromOff)
                {
                    _logger.Debug("Zone {ZoneId} Action Option {DisallowFromOff} enabled and getARoute returned off, so ignoring set request", zoneId, DisallowFromOffOption);
                    continue;
                }
                
                // The revert action is an AUDIO_SOURCE action with the old route, so replaying it
                // restores the zone, or turns it off when the old route was the empty Guid.
                HandleRevertAfter(revertAfterId, new RevertAfterStoreObject
                {
                    Id = revertAfterId,
                    Action = new ActionsObject{Type = AudioSourceTrigger,Parameters = [zone.Id, currentZoneSource]}
                });
                
                // The all-zero Guid text means off and is applied without checking
                // AvailableSources; this branch sends no hub message or Kafka publish.
                if (action.Parameters[1] == "00000000-0000-0000-0000-000000000000")
                {
                    await zone.SetRoute(Guid.Empty.ToString());
                }
                else
                {
                    // Any other source must be among the zone's AvailableSources, matched by exact
                    // id.
                    var src = zone.AvailableSources.FirstOrDefault(x => x.Id == action.Parameters[1]);

                    // An unknown source id leaves the route unchanged and sends no hub notification
                    // or Kafka publish for that zone.
                    if (src == null)
                        continue;
                    await zone.SetRoute(src.Id);

                    // After routing, ZoneAudio hub clients get RouterChanged with the zone id, 0
                    // and the source id, and an AudioZoneInfo carrying this processor's id is
                    // published to the audio request topic.
                    RunInHubContext<ZoneAudio>(async context =>
                    {
                        await context.Clients.All.SendAsync("RouterChanged", zone.Id, 0, action.Parameters[1]);
                    });

                    await KafkaProducerService.PublishAsync(Topics.AudioRequest,
                        new AudioZoneInfo
                        {
                            Id = zone.Id,
                            CurrentSourceId = action.Parameters[1],
                            ProcessorId = _program.ProcessorId
                        });
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger audio source");
        }
    }

    private async Task TriggerAudioMute(ActionsObject action, string revertAfterId)
    {
        try
        {
            // A colon marks a mixer input written as mixerId:inputIndex, so mx:3 means input 3 of
            // mixer mx. Otherwise the parameter must be a zone id, and one that matches neither
            // does nothing. Only the zone path records a revert.
            if (action.Parameters[0].Contains(":"))
            {
                var mxr = GetMixer(action.Parameters[0].Split(":")[0]);
                await mxr.SetInputMute(Convert.ToInt32(action.Parameters[0].Split(":")[1]),
                    Convert.ToBoolean(action.Parameters[1]));

                RunInHubContext<MixerControl>(async context =>
                {
                    // The hub message carries the requested state and the state read back from the
                    // mixer after the change.
                    await context.Clients.All.SendAsync("MixerInputMuteChanges", mxr.Id,
                        action.Parameters[0].Split(":")[1], action.Parameters[1],
                        await mxr.GetInputMute(Convert.ToInt32(action.Parameters[0].Split(":")[1])));
                });
            }
            else if (Program.Zones.ContainsKey(action.Parameters[0]))
            {
                var zn = Program.Zones[action.Parameters[0]];
                // Captured before the change so the revert record restores it.
                var currentZoneMuteState = await zn.GetMuteState();
                HandleRevertAfter(revertAfterId, new RevertAfterStoreObject
                {
                    Id = revertAfterId,
                    Action = new ActionsObject{Type = AudioMuteTrigger,Parameters = [zn.Id,currentZoneMuteState.ToString()]}
                });
                await zn.SetMuteState(Convert.ToBoolean(action.Parameters[1]));
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger audio mute");
        }
    }

    
    private async Task TriggerAudioLevel(ActionsObject action, string triggerId, string revertAfterId)
    {
        try
        {
            // Same mixer-or-zone split as mute. Mixer gains are set with a fixed third argument of
            // 10 and notify MixerControl clients, and no revert is recorded for them.
            if (action.Parameters[0].Contains(':'))
            {
                var mxr = GetMixer(action.Parameters[0].Split(":")[0]);
                await mxr.SetInputGainPercent(Convert.ToInt32(action.Parameters[0].Split(":")[1]),
                    Convert.ToInt32(action.Parameters[1]), 10);

                RunInHubContext<MixerControl>(context =>
                {
                    // This callback blocks on Result and Wait instead of awaiting, so the gain
                    // read and the send complete inside the callback.
                    context.Clients.All.SendAsync("MixerInputGainChanged", mxr.Id,
                        action.Parameters[0].Split(":")[1], action.Parameters[1],
                        mxr.GetGainInputPercent(Convert.ToInt32(action.Parameters[0].Split(":")[1])).Result).Wait();
                });

                return;
            }


            // Unknown zone ids end here silently, with no log.
            if (!Program.Zones.TryGetValue(action.Parameters[0], out var zn)) return;
           
            
            var currentZoneLevel = await zn.GetVolumePercent();
            HandleRevertAfter(revertAfterId, new RevertAfterStoreObject
            {
                Id = revertAfterId,
                Action = new ActionsObject{Type = AudioLevelTrigger,Parameters = [zn.Id,currentZoneLevel.ToString()]}
            });
            
            // A third parameter above zero hands the action and the schedule id to
            // HandleZoneVolumeFade. For example [zone, 40, 5] fades, while [zone, 40, 0] or [zone,
            // 40] sets 40 at once; the revert is recorded in both cases.
            if (action.Parameters.Count > 2 && Convert.ToInt32(action.Parameters[2]) > 0)
            {
                _logger.Debug("Detected a Fade time, Moving to fader control");


                await _program.HandleZoneVolumeFade(triggerId, action);

                return;
            }

            await zn.SetVolumePercent(Convert.ToInt32(action.Parameters[1]));
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger audio level");
        }
    }


    private void TriggerVideoBrightness(string displayId, int level, string triggerName)
    {
        try
        {
            // Unknown display ids and unknown trigger names do nothing; the level is read only for
            // the absolute brightness type.
            if (!Program.Displays.TryGetValue(displayId, out var display)) return;

            switch (triggerName)
            {
                case VideoBrightnessTrigger:
                    display.DisplayBrightnessLevel(level);
                    break;
                
                case VideoBrightnessUpTrigger:
                    display.DisplayBrightnessUp();
                    break;
                
                case VideoBrightnessDownTrigger:
                    display.DisplayBrightnessDown();
                    break;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e,"Exception in TriggerVideoBrightness");
        }
    }

    private void TriggerVideoSource(ActionsObject action, string revertAfterId)
    {
        try
        {
            // Mirrors TriggerAudioSource for displays but is synchronous: GetRoute and SetRoute
            // are not awaited. The second parameter goes to SetRoute without being checked against
            // a source list, and no notification is sent.
            var displayIds = new List<string>();

            if (!Program.Displays.TryGetValue(action.Parameters[0], out var disp))
            {
                if (!Program.Groups.TryGetValue(action.Parameters[0], out var grp))
                    return;

                displayIds.AddRange(grp.DisplayIds);
            }
            else
            {
                displayIds.Add(disp.Id);
            }
            
            var disallowFromOff = false;
            if (action.Options != null)
            {
                if (action.Options.TryGetValue(DisallowFromOffOption, out var disallowFromOffString))
                {
                    _logger.Debug("{DisallowFromOff} option found setting to {Value}", DisallowFromOffOption, disallowFromOffString);
                    // Parsed once before the loop, so a bad value abandons every display of the
                    // action.
                    disallowFromOff = bool.Parse(disallowFromOffString);
                }
            }


            foreach (var displayId in displayIds)
            {
                if (!Program.Displays.TryGetValue(displayId, out var display))
                {
                    _logger.Warning("Display {DisplayId} not found, but set in group", displayId);
                    continue;
                }
                var currentDisplayRoute = display.GetRoute();
                // As with audio, an off display with disallowFromOff set is skipped; the remaining
                // displays in the group are still processed.
                if(currentDisplayRoute == Guid.Empty.ToString() & disallowFromOff)
                {
                    _logger.Debug("Display {DisplayId} Action Option {DisallowFromOff} enabled and getroute returned off, so ignoring set request", displayId, DisallowFromOffOption);
                    continue;
                }

                // The revert record uses the id just looked up in Displays, paired with the route
                // read above.
                HandleRevertAfter(revertAfterId, new RevertAfterStoreObject
                {
                    Id = revertAfterId,
                    Action = new ActionsObject{Type = VideoSourceTrigger,Parameters = [displayId,currentDisplayRoute]}
                });

                display.SetRoute(action.Parameters[1]);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger video source");
        }
    }

    private void TriggerVideoWallAction(string wallId, string[] values, string videoWallTrigger)
    {
        try
        {
            // Unknown wall ids return silently; parse errors in values are logged by the catch
            // below.
            if (!Program.VideoWalls.TryGetValue(wallId, out var wall)) return;

            switch (videoWallTrigger)
            {
                case VideoWallPowerTrigger:

                    // Power expects true or false text, preset and brightness an integer, layer
                    // change a layer id and a source id, and off and take nothing.
                    var state = Convert.ToBoolean(values[0]);

                    wall.VideoWallPower(state);
                    break;

                case VideoWallPowerOffTrigger:

                    wall.VideoWallOff();
                    break;

                case VideoWallPresetTrigger:

                    var preset = Convert.ToInt32(values[0]);

                    wall.ChangePreset(preset);
                    break;

                case VideoWallChangeLayerSourceTrigger:

                    wall.ChangeLayer(values[0], values[1]);
                    break;

                case VideoWallPresetTakeTrigger:
                    wall.TakePreset();

                    break;
                case VideoWallBrightnessTrigger:
                    var brightness = Convert.ToInt32(values[0]);
                    wall.SetBrightness(brightness);
                    break;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger video wall");
        }
    }

    private async Task TriggerLightingPresetNumber(string zoneId, string[] parameters)
    {
        try
        {
            // parameters[0] is the preset number; 9999 runs the schedule event named by
            // parameters[1] instead of a preset. The area must exist even for 9999, though only
            // the normal path uses it.
            int preset = Convert.ToInt32(parameters[0]);
            
            if (!Program.LightsAndShades.TryGetValue(zoneId, out var zone))
            {
                _logger.Warning("Zone {Zone} not found in the program, ignoring", zoneId);
                return;
            }

           

            if (preset == 9999)
            {
                var scheduledEventId = parameters[1];
                    

                if (string.IsNullOrEmpty(scheduledEventId))
                {
                    _logger.Error("Custom Lighting Preset requires a scheduled event id as parameter 3");
                    return;
                }
                
                var evt = await GetScheduleEventById(scheduledEventId);

                if (evt == null)
                {
                    _logger.Warning("Custom Lighting Preset {Preset} not found in the scheduler", zoneId);
                    return;
                }

                _logger.Debug("Running Custom Lighting Preset {Preset}", zoneId);
                // Runs with the override set, so even a disabled event runs, and its actions,
                // including nested preset actions, finish before this returns.
                await TriggerScheduleEvent(evt, true);
            }
            else
            {
                // When CheckForOverridePreset returns true for this area and preset, the area
                // preset is not set; the success log is written either way.
                if (!CheckForOverridePreset(zoneId, preset.ToString()))
                {
                    zone.SetAreaPreset(preset);
                }
                _logger.Debug("[Scheduled Event] Lighting Preset {preset} successfully recalled for area {area}", preset, zoneId);
            }
            

            
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to trigger light preset number");
        }
    }
    
    private async Task TriggerLightingPresetId(string zoneId, string presetType, string presetId)
    {
        try
        {
           
            if (!Program.LightsAndShades.TryGetValue(zoneId, out var zone))
            {
                _logger.Warning("Zone {Zone} not found in the program, ignoring", zoneId);
                return;
            }

            // A presetType of schedule, in any case, runs the schedule event whose id is presetId.
            // Any other type looks presetId up in the area's Presets and runs it, unless
            // CheckForOverridePreset, called here with the processor id, returns true.
            if (presetType.ToLower() == "schedule")
            {
                var scheduledEventId = presetId;
                    

                if (string.IsNullOrEmpty(scheduledEventId))
                {
                    _logger.Error("Custom Lighting Preset requires a scheduled event id as parameter 3");
                    return;
                }
                
                var evt = await GetScheduleEventById(scheduledEventId);

                if (evt == null)
                {
                    _logger.Warning("Custom Lighting Preset {Preset} not found in the scheduler", zoneId);
                    return;
                }

                _logger.Debug("Running Custom Lighting Preset {Preset}", zoneId);
                // Like the numbered path, the event runs even when disabled, and only after its
                // actions finish does this method return.
                await TriggerScheduleEvent(evt, true);
            }
            else
            {
                if (!CheckForOverridePreset(Program.ProcessorId, presetId))
                {
                    // A preset id missing from the area's Presets logs a warning and skips the
                    // success log.
                    if (!zone.Presets.TryGetValue(presetId, out var preset))
                    {
                        _logger.Warning("Preset {Preset} not found in the zone {Zone}, ignoring", presetId, zoneId);
                        return;
                    }

                    preset.Run();
                }
                _logger.Debug("[Scheduled Event] Lighting Preset By Id {preset} successfully recalled for area {area}", presetId, zoneId);
            }
            

            
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error in TriggerLightingPreset");
        }
    }
    
    
    
    /// <summary>
    /// Set values based on the trigger id also containing either 'ON' or 'OFF' within it
    /// </summary>
    /// <param name="trigger"></param>
    /// <param name="dictionary"></param>
    private DynamicScheduleSettings GetDynSettingsViaKeyName(ScheduleObject trigger, Dictionary<string,DynamicScheduleSettings> dictionary)
    {
        // The checks are ordered and case-sensitive: an id containing on uses the on entry even if
        // it also contains off, so frontdoor_off picks on. An id with none of the three substrings
        // gets a new default settings object.
        var key = string.Empty;
        
        if (trigger.Id.Contains("on"))
        {
            key = "on";

        }
        else if (trigger.Id.Contains("off"))
        {
            key = "off";
        }
        else if(trigger.Id.Contains("firstlook"))
        {
            key = "firstlook";
        }else
        {
            return new DynamicScheduleSettings();
        }

        // Throws KeyNotFoundException when the chosen key is absent, as when the fetch failed and
        // returned an empty dictionary.
        return dictionary[key];
        
      
    }
    
    private async Task<Dictionary<string, DynamicScheduleSettings>> GetMainDynamicSettings()
    {
        try
        {
            // Sends a GET to {MainServiceUrl}/api/dynamicsettings and reads the body as a
            // dictionary from key to settings.
            var req = new HttpRequestMessage(HttpMethod.Get, $"{MainServiceUrl}/api/dynamicsettings");
            var res = await _client.SendAsync(req);
            // A non-success status throws here and, like network or JSON errors, is turned into an
            // empty dictionary by the catch below.
            res.EnsureSuccessStatusCode();
            var dynamicSettings = JsonConvert.DeserializeObject<Dictionary<string, DynamicScheduleSettings>>(await res.Content.ReadAsStringAsync());
            _logger.Debug("Receive Dynamic Settings from Main Service {@DynamicSettings}",dynamicSettings);
            return dynamicSettings;
        }
        catch(Exception e)
        {
            _logger.Error(e,"Unable to get dyanmic settings returning new object");
            return new Dictionary<string, DynamicScheduleSettings>();
        }

        
    }
}
