/*
 * Exposes per-zone audio operations over a shared program object reached through
 * ProgramHelpers.Program, which holds the Zones lookup, the ActiveFades collection and the
 * snapshot lookup. The operations cover volume in percent and dB, startup and maximum volume
 * settings, mute, presets, source routing and audio fades. Most operations find their zone, call
 * the zone's own async methods, and then read the resulting state back, so the reply shows what
 * the zone reports rather than echoing the request. Every single-zone outcome is wrapped in a
 * ServiceResult: Success carries an anonymous object or list, and Failure carries a CwsResponse.
 * The Dict methods run a single-zone method over many zone ids and turn each result into a
 * CwsResponse keyed by zone.
 */
using Microsoft.Extensions.Logging;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Sources;
using Renravio.Core.Sub.Models.Zones;
using RenravioInterfaces;

namespace Renravio.Core.Sub.Services;

/// <summary>
/// Holds no zone state of its own; its only field is the logger, so every call works against the
/// shared program object.
/// </summary>
public class ZoneAudioService : IZoneAudioService
{

    private readonly ILogger<ZoneAudioService> _logger;

    public ZoneAudioService(ILogger<ZoneAudioService> logger)
    {
        // A null logger fails construction with ArgumentNullException, so _logger is non-null in
        // every method below.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<ServiceResult<object>> SetVolumePercent(ZoneId zoneId, int level, int ramp)
    {
        try
        {
            // The lookup is not guarded here; if it throws for an unknown id, the catch block
            // below produces the generic audio error response.
            var zone = ProgramHelpers.Program.Zones[zoneId];
            // Example: with MaxVolume 80, a level of 90 sets the zone to 80 with the requested
            // ramp and returns Failure whose message is one object holding MaxVolume 80. A level
            // of exactly 80 is not above the limit and takes the normal path. The caller learns
            // the cap even though the volume still moved.
            if (level > zone.MaxVolume)
            {
                await zone.SetVolumePercent(zone.MaxVolume, ramp);
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { zone.MaxVolume } }
                };

                return ServiceResult<object>.Failure(errorResponse);
            }
            // The set call's status is kept, and percent and dB are read back only after it
            // completes, in that order, so the reply carries the levels the zone reports.
            var status = await zone.SetVolumePercent(level, ramp);
            var volumePercent = await zone.GetVolumePercent();
            var volumeDb = await zone.GetVolumeDb();
            var responseData = new List<object> {
                new { status },
                new { VolumePercent = volumePercent },
                new { VolumeDb = volumeDb }
            };

            var broadcastData = new {
                zoneId,
                volumePercent,
                volumeDb
            };

            // Reply is a list of three single-property objects: status, VolumePercent and
            // VolumeDb.
            return ServiceResult<object>.Success(responseData);
        }
        catch (Exception e)
        {
            // CreateErrorMessage builds both the log text and the front-end response from the
            // error type, the method name, the exception and the zone id; the same pattern ends
            // nearly every method in this class.
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetVolumePercent),
                e,
                zoneid: zoneId
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
    /// <summary>
    /// Unlike SetVolumePercent, this method makes no comparison against MaxVolume, so the requested
    /// dB level goes to the zone unchanged.
    /// </summary>
    public async Task<ServiceResult<object>> SetVolumeDb(ZoneId zoneId, int level, int ramp)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneId];
            var status = await zone.SetVolumeDb(level, ramp);
            var volumePercent = await zone.GetVolumePercent();
            var volumeDb = await zone.GetVolumeDb();
            // Same three-entry shape as the percent reply, so callers can read either response the
            // same way.
            var data = new List<object> {
                new { status },
                new { VolumePercent = volumePercent },
                new { VolumeDb = volumeDb }

            };

            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetVolumeDb),
                e,
                zoneid: zoneId
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }


    /// <summary>
    /// Reads the zone's five stored setting properties into a ZoneSettings object; no zone method
    /// is awaited here.
    /// </summary>
    public async Task<ServiceResult<object>> GetZoneSettings(ZoneId zoneId)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneId];
            var settings = new ZoneSettings
            {
                StartupLevelPercent = zone.StartupVolumeLevel,
                StartupRampSeconds = zone.StartupRampTime,
                MaxVolumePercent = zone.MaxVolume,
                Bass = zone.Bass,
                Treble = zone.Treble,
            };

            return ServiceResult<object>.Success(settings);
        }
        catch (Exception e){
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(GetZoneSettings),
                e,
                zoneid: zoneId
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// All five settings are assigned to the zone before UpdateZoneSettings is called, so that call
    /// sees the complete new set at once.
    /// </summary>
    public async Task<ServiceResult<object>> SetZoneSettings(ZoneId zoneId, ZoneSettings settings)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneId];
            zone.StartupVolumeLevel = settings.StartupLevelPercent;
            zone.StartupRampTime = settings.StartupRampSeconds;
            zone.MaxVolume = settings.MaxVolumePercent;
            zone.Bass = settings.Bass;
            zone.Treble = settings.Treble;
            // If UpdateZoneSettings throws, the five properties already assigned above remain on
            // the zone object; the catch block only builds the error reply.
            await zone.UpdateZoneSettings();
            // Echoes the settings object as received, not values read back from the zone after the
            // update.
            var data = new { zoneId, settings };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e){
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetZoneSettings),
                e,
                zoneid: zoneId
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Changes only the startup level and ramp; max volume, bass and treble are copied unchanged
    /// into the reply.
    /// </summary>
    public async Task<ServiceResult<object>> SetStartupVolume(ZoneId zoneId, int level, int ramp)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneId];
            zone.StartupVolumeLevel = level;
            zone.StartupRampTime = ramp;
            // The snapshot is taken after the two assignments, so the reply shows the new startup
            // values together with the zone's current other three settings.
            var settings = new ZoneSettings
            {
                StartupLevelPercent = zone.StartupVolumeLevel,
                StartupRampSeconds = zone.StartupRampTime,
                MaxVolumePercent = zone.MaxVolume,
                Bass = zone.Bass,
                Treble = zone.Treble,
            };
            // The reply is built before this call and the zone is not re-read afterwards.
            await zone.UpdateZoneSettings();
            var data = new { zoneId, settings };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e){
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetStartupVolume),
                e,
                zoneid: zoneId
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Stores the level as given, with no range check here; this is the cap that later
    /// SetVolumePercent calls compare against.
    /// </summary>
    public async Task<ServiceResult<object>> SetMaxVolume(ZoneId zoneId, int level)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneId];
            zone.MaxVolume = level;
            var settings = new ZoneSettings
            {
                StartupLevelPercent = zone.StartupVolumeLevel,
                StartupRampSeconds = zone.StartupRampTime,
                MaxVolumePercent = zone.MaxVolume,
                Bass = zone.Bass,
                Treble = zone.Treble,
            };
            await zone.UpdateZoneSettings();
            var data = new { zoneId, settings };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e){
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetMaxVolume),
                e,
                zoneid: zoneId
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Reads the percent once and reuses it for GetZoneVolumeMaxScaled, so the scaled-max entry
    /// comes from the same reading as volumePercent.
    /// </summary>
    public async Task<ServiceResult<object>> GetVolume(ZoneId zoneid)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneid];
            int percent = await zone.GetVolumePercent();
            // Entries are awaited in list order: percent first, then dB, then the scaled maximum.
            var message = new List<object>
            { 
                new { volumePercent = percent },
                new { volumeDb = await zone.GetVolumeDb()},
                new { volumeMax = await zone.GetZoneVolumeMaxScaled(percent)},
            };

            return ServiceResult<object>.Success(message);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(GetVolume),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Calls GetVolume for each id and keys the result by the zone id used as a string. Failed
    /// zones keep their error CwsResponse, and successful ones are wrapped in a Success response.
    /// </summary>
    public async Task<Dictionary<string, CwsResponse>> GetVolumeDict(IEnumerable<ZoneId> zones)
    {
        var dict = new Dictionary<string, CwsResponse>();
        // Zones are processed one at a time, each await finishing before the next starts. A
        // duplicate id makes Dictionary.Add throw ArgumentException, which this method does not
        // catch.
        foreach (var zone in zones)
        {
            var result = await GetVolume(zone);
            if (!result.IsSuccess)
            {
                // ErrorResponse is taken as non-null on failure; each Failure path in GetVolume
                // passes a response.
                dict.Add(zone, result.ErrorResponse!);
            }
            else
            {
                dict.Add(zone, new CwsResponse
                {
                    Status = "Success",
                    Message = result.Data as List<object> ?? new List<object>()
                });
            }
        }
        return dict;
    }

    /// <summary>
    /// Sends the mute command, then reads the mute state back, so the reply pairs the command
    /// status with the state the zone reports afterwards.
    /// </summary>
    public async Task<ServiceResult<object>> SetMute(ZoneId zoneid, bool state)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneid];
            var cmdStatus = await zone.SetMuteState(state);
            var muteState = await zone.GetMuteState();
            var data = new { zoneid, cmdStatus, MuteState = muteState};
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetMute),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    public async Task<ServiceResult<object>> GetMute(ZoneId zoneid)
    {
        try
        {
            // Checks the id before indexing, so an unknown zone answers "Room not found" with
            // every known zone key instead of falling into the catch block.
            if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
            {
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { message = "Room not found" }, new { zones = ProgramHelpers.Program.Zones.Keys.ToList() } }
                };

                // Logged with a structured template, with the zone id as a named property.
                _logger.LogError("Unable to find room with ID {Zoneid}", zoneid);
                return ServiceResult<object>.Failure(errorResponse);
            }
            var zone = ProgramHelpers.Program.Zones[zoneid];
            // Success data is a single muteState object; GetMuteDict wraps it in a one-element
            // list.
            var data = new {muteState = await zone.GetMuteState()};
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(GetMute),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Runs GetMute over each id one at a time and shapes the results the same way as
    /// GetVolumeDict; duplicate ids make Add throw here too.
    /// </summary>
    public async Task<Dictionary<string, CwsResponse>> GetMuteDict(IEnumerable<ZoneId> zones)
    {
        var dict = new Dictionary<string, CwsResponse>();
        foreach (var zone in zones)
        {
            var result = await GetMute(zone);
            if (!result.IsSuccess)
            {
                dict.Add(zone, result.ErrorResponse!);
            }
            else
            {
                dict.Add(zone, new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object> { result.Data! }
                });
            }
        }
        return dict;
    }
    /// <summary>
    /// Recalls a numbered preset through the snapshot found by presetid, then reads the zone's
    /// route so the reply shows the routing after the recall.
    /// </summary>
    public async Task<ServiceResult<object>> TriggerPreset(ZoneId zoneid, string presetid, int number)
    {
        try
        {
            // The zone lookup runs before the preset call, so if it throws, no preset is
            // triggered.
            var zone = ProgramHelpers.Program.Zones[zoneid];
            var preset = ProgramHelpers.Program.GetSnapshot(presetid);
            var cmdStatus = await preset.SetPreset(presetid, number);
            var data = new List<object> {
                new { cmdStatus },
                new { route = await zone.GetARoute()}
            };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(TriggerPreset),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
    
    /// <summary>
    /// Same steps, order and reply shape as TriggerPreset, but calls SavePreset on the snapshot
    /// instead of SetPreset.
    /// </summary>
    public async Task<ServiceResult<object>> SavePreset(ZoneId zoneid, string presetid, int number)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneid];
            var preset = ProgramHelpers.Program.GetSnapshot(presetid);
            var cmdStatus = await preset.SavePreset(presetid, number);
            var data = new List<object>{
                new { cmdStatus },
                new { route = await zone.GetARoute()}
            };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SavePreset),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    public async Task<ServiceResult<object>> SetAudioRoute(ZoneId zoneid, SourceId sourceid)
    {
        try
        {
            // The empty Guid string means no source: the call is handed to SetAudioRouteOff before
            // any zone check here, and that method does its own check.
            if (sourceid == Guid.Empty.ToString())
            {
                return await SetAudioRouteOff(zoneid);
            }
            if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
            {
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { message = "Room not found" }, new { zones = ProgramHelpers.Program.Zones.Keys.ToList() } }
                };

                _logger.LogError("Unable to find room with ID {Zoneid}", zoneid);
                return ServiceResult<object>.Failure(errorResponse);
            }
            var zone = ProgramHelpers.Program.Zones[zoneid];
            // Only sources listed in this zone's AvailableSources can be routed; any other id
            // yields "Available Source not found" along with the zone's source list.
            var source = zone.AvailableSources.FirstOrDefault(src => src.Id == sourceid);
            if (source == null)
            {
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { message = "Available Source not found" }, new { availableSources = zone.AvailableSources.ToList() } }
                };

                _logger.LogError("Unable to find available source with ID {Sourceid}", sourceid);
                return ServiceResult<object>.Failure(errorResponse);
            }
            // The route is set on the zone first, then the followers get the same source id, then
            // the route is read back. Both statuses are returned separately in the reply.
            var cmdStatus = await zone.SetRoute(source.Id);
            var followerStatus = await zone.SetFollowers(source.Id);
            var route = await zone.GetARoute();
            // The second entry gives the first router's output as text (null when the zone has no
            // routers), the route read back, and IsStereo, which is true only when source.Stereo
            // equals true.
            var data = new List<object> { new { zoneid, source, cmdStatus, followerStatus, route },
                new { RouterOutput = zone.AudioRouter.Values.FirstOrDefault()?.Output.ToString(), RouteState = route, IsStereo = source.Stereo == true } };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetAudioRoute),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Clears a zone's route by setting it to the empty Guid string, the same value SetAudioRoute
    /// treats as off.
    /// </summary>
    public async Task<ServiceResult<object>> SetAudioRouteOff(ZoneId zoneid)
    {
        try
        {
            if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
            {
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { message = "Room not found" }, new { zones = ProgramHelpers.Program.Zones.Keys.ToList() } }
                };

                _logger.LogError($"Unable to find room with ID {zoneid}");
                return ServiceResult<object>.Failure(errorResponse);
            }
            var zone = ProgramHelpers.Program.Zones[zoneid];

            var cmdStatus = await zone.SetRoute(Guid.Empty.ToString());
            // Keeps the first router from AudioRouter.Values, or null if there is none; the loop
            // stops after one element.
            IAudioRouter? first = null;
            foreach (var router in zone.AudioRouter.Values)
            {
                first = router;
                break;
            }
            var route = await zone.GetARoute();
            var data = new List<object> { new { zoneid, first, cmdStatus, route },
                new { RouterOutput = first?.Output.ToString(), RouteState = route, IsStereo = false } };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetAudioRouteOff),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    // Generic test endpoint to get the current list of Active Audio Fades on the device
    public async Task<ServiceResult<object>> GetAudioFades()
    {
        try
        {
            // Returns every active fade as a list of objects; with no fades the list is empty. The
            // error path below passes no zone id because this call is not tied to a zone.
            var message = ProgramHelpers.Program.ActiveFades.Cast<object>().ToList();
            return ServiceResult<object>.Success(message);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(GetAudioFades),
                e
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    // Generic endpoint to check if there is currently an active audio fade on a specific zone
    public async Task<ServiceResult<object>> GetAudioFadeStatus(ZoneId id)
    {
        try
        {
            // Only the key's presence is checked, and both outcomes are Success, so a zone with no
            // fade is not an error.
            if (ProgramHelpers.Program.ActiveFades.ContainsKey(id))
            {
                var data = new { exists = true };
                return ServiceResult<object>.Success(data);
            }
            else
            {
                var fallbackData = new { exists = false };
                return ServiceResult<object>.Success(fallbackData);
            }
                
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(GetAudioFadeStatus),
                e
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    // Generic endpoint to return information about an active audio fade on a specific zone
    public async Task<ServiceResult<object>> GetAudioFade(ZoneId id)
    {
        try
        {
            // A zone with no active fade answers "Zone not found" with the keys of all active
            // fades; this path writes no log entry.
            if (!ProgramHelpers.Program.ActiveFades.ContainsKey(id))
            {
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { message = "Zone not found" }, new { activeFades = ProgramHelpers.Program.ActiveFades.Keys.ToList() } }
                };

                return ServiceResult<object>.Failure(errorResponse);
            }
            // The fade entry for the zone is returned as the data.
            var data = ProgramHelpers.Program.ActiveFades[id];
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(GetAudioFade),
                e
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    // generic endpoint to cancel an active audio fade on a zone
    public async Task<ServiceResult<object>> CancelAudioFade(ZoneId zoneid)
    {
        try
        {
            // The boolean from CancelActiveFade decides the result. False gives Failure with an
            // empty message list and no log entry; true gives Success with null data.
            var success = await ProgramHelpers.Program.CancelActiveFade(zoneid);
            if (!success)
            {
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { }
                };

                return ServiceResult<object>.Failure(errorResponse);
            }
            return ServiceResult<object>.Success(null);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(CancelAudioFade),
                e
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Synchronous: whatever VolumeDnTrigger returns is placed under Task in the reply as is, and
    /// the method returns as soon as that call returns.
    /// </summary>
    public ServiceResult<object> SetVolumeDn(ZoneId zoneid, bool state)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneid];
            var data = new {Task = zone.VolumeDnTrigger(state)};
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetVolumeDn),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
    /// <summary>
    /// Mirrors SetVolumeDn, calling VolumeUpTrigger instead; the trigger's return value is likewise
    /// passed through without waiting.
    /// </summary>
    public ServiceResult<object> SetVolumeUp(ZoneId zoneid, bool state)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneid];
            var data = new {Task = zone.VolumeUpTrigger(state)};
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(SetVolumeUp),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
    /// <summary>
    /// Returns only the Id of each available source, not the source objects; a zone with no sources
    /// gives an empty list.
    /// </summary>
    public ServiceResult<object> GetAvailableSources(ZoneId zoneid)
    {
        try
        {
            var zone = ProgramHelpers.Program.Zones[zoneid];
            var availableSources = zone.AvailableSources;
            var message = availableSources.Select(config => config.Id).Cast<object>().ToList();
            return ServiceResult<object>.Success(message);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(GetAvailableSources),
                e,
                zoneid: zoneid
            );
            _logger.LogError(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Calls GetAvailableSources for each id. Unlike the other Dict methods, it is synchronous and
    /// keyed by ZoneId itself. Duplicate ids make ToDictionary throw, and that exception is not
    /// caught here.
    /// </summary>
    public Dictionary<ZoneId, CwsResponse> GetAvailableSourcesDict(IEnumerable<ZoneId> zones)
    {
        return zones.ToDictionary(
        zone => zone,
        zoneId =>
        {
            var result = GetAvailableSources(zoneId);
            if (!result.IsSuccess)
            {
                return result.ErrorResponse!;
            }
            else
            {
                return new CwsResponse
                {
                    Status = "Success",
                    Message = result.Data as List<object> ?? new List<object>()
                };
            }
        }
        );
    }

    public async Task<ServiceResult<object>> GetAudioRoute(ZoneId zoneid)
    {
        try
        {
            // Checks the zone before reading, so an unknown id gets the "Room not found" reply
            // with all known zone keys.
            if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
            {
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { message = "Room not found" }, new { zones = ProgramHelpers.Program.Zones.Keys.ToList() } }
                };

                _logger.LogError($"Unable to find room with ID {zoneid}");
                return ServiceResult<object>.Failure(errorResponse);
            }
            var zone = ProgramHelpers.Program.Zones[zoneid];
            var route = await zone.GetARoute();
            // Reply is a list holding one object with the route.
            var data = new List<object> { new { route }};              
            return ServiceResult<object>.Success(data);
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.Audio,
                nameof(GetAudioRoute),
                ex,
                zoneid: zoneid
            );
            _logger.LogError(ex, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Runs GetAudioRoute over each id one at a time, with the same string keys, error pass-through
    /// and duplicate-id behaviour as GetVolumeDict.
    /// </summary>
    public async Task<Dictionary<string, CwsResponse>> GetAudioRouteDict(IEnumerable<ZoneId> zones)
    {
        var dict = new Dictionary<string, CwsResponse>();
        foreach (var zone in zones)
        {
            var result = await GetAudioRoute(zone);
            if (!result.IsSuccess)
            {
                dict.Add(zone, result.ErrorResponse!);
            }
            else
            {
                dict.Add(zone, new CwsResponse
                {
                    Status = "Success",
                    Message = result.Data as List<object> ?? new List<object>()
                });
            }
        }
        return dict;
    }
}
