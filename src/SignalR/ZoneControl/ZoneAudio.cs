/*
 * Exposes zone audio operations as SignalR hub methods. Each method casts the zone id string to
 * ZoneId, passes a service call through the inherited ExecuteCommand to an IZoneAudioService, and
 * returns the resulting CwsResponse to the caller. When a setter succeeds, it notifies every other
 * connected client with VolumeChanged, MuteChanged, ZoneSettingsChanged or RouterChanged, using
 * values read from the response's Message list. The Dict methods run one getter over many zones at
 * once and return the responses keyed by zone id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using RenravioInterfaces;
using Renravio.Core.Sub.Models.Zones;

using Renravio.Core.Sub.Helpers;
using Serilog; // Ensure Serilog is included
using System;

namespace Renravio.Core.Sub.SignalR.ZoneControl
{
    /// <summary>
    /// Every public method here is callable from clients, and none of them broadcasts unless the
    /// response Status equals "Success" exactly, because the comparison is ordinal and
    /// case-sensitive.
    /// </summary>
    public class ZoneAudio : GenericControlHub<IZoneAudioService>
    {
        private readonly ILogger log;
        public ZoneAudio(IZoneAudioService zoneAudioService)
            : base(zoneAudioService)
        {
            // The logger is tagged with the ZoneAudio source context and handed to the base hub
            // through SetLog, so base-class logging for these commands carries this class as its
            // context.
            log = Log.ForContext<ZoneAudio>();
            SetLog(log);           
        }

        /// <summary>
        /// Supplies the label the base hub uses for this hub's metrics.
        /// </summary>
        protected override string GetMetricLabel()
        {
            return "zone_audio";
        }


        public async Task<CwsResponse> SetVolumePercent(string zoneId, int level, int ramp)
        {
            var result = await ExecuteCommand(
                service => service.SetVolumePercent((ZoneId)zoneId, level, ramp),
                nameof(SetVolumePercent), ErrorMessageType.Audio, zoneId);

            // If successful, broadcast to other clients
            if (result.Status == "Success" && result.Message.Count > 0)
            {
                // Message items are untyped, so reflection picks the first item with a
                // VolumePercent property and, separately, the first with a VolumeDb property. Both
                // searches may land on the same object if it carries both properties.
                var volumePercentObj = result.Message.FirstOrDefault(m => m.GetType().GetProperty("VolumePercent") != null);
                var volumeDbObj = result.Message.FirstOrDefault(m => m.GetType().GetProperty("VolumeDb") != null);

                // A broadcast goes out only when both values were found, so other clients never
                // receive a half-filled VolumeChanged.
                if (volumePercentObj != null && volumeDbObj != null)
                {
                    // The dynamic casts to int and double are bound at run time and throw if the
                    // property values cannot be converted to those types.
                    dynamic volumePercentData = volumePercentObj;
                    dynamic volumeDbData = volumeDbObj;
                    // Clients.Others reaches all connections except the caller, which already has
                    // the result as this method's return value.
                    await Clients.Others.SendAsync(
                        "VolumeChanged",
                        zoneId,
                        (int)volumePercentData.VolumePercent,
                        (double)volumeDbData.VolumeDb);
                }
            }

            return result;
        }
        /// <summary>
        /// Takes the same path as SetVolumePercent, differing only in the service call, and
        /// broadcasts the same VolumeChanged payload of percent and dB taken from the response.
        /// </summary>
        public async Task<CwsResponse> SetVolumeDb(string zoneId, int level, int ramp)
        {
            var result = await ExecuteCommand(
                service => service.SetVolumeDb((ZoneId)zoneId, level, ramp),
                nameof(SetVolumeDb), ErrorMessageType.Audio, zoneId);

            // If successful, broadcast to other clients
            if (result.Status == "Success" && result.Message.Count > 0)
            {
                var volumePercentObj = result.Message.FirstOrDefault(m => m.GetType().GetProperty("VolumePercent") != null);
                var volumeDbObj = result.Message.FirstOrDefault(m => m.GetType().GetProperty("VolumeDb") != null);

                if (volumePercentObj != null && volumeDbObj != null)
                {
                    dynamic volumePercentData = volumePercentObj;
                    dynamic volumeDbData = volumeDbObj;
                    await Clients.Others.SendAsync(
                        "VolumeChanged",
                        zoneId,
                        (int)volumePercentData.VolumePercent,
                        (double)volumeDbData.VolumeDb);
                }
            }

            return result;
        }

        public async Task<CwsResponse> GetZoneSettings(string zoneId)
        {
            return await ExecuteCommand(
                service => service.GetZoneSettings((ZoneId)zoneId),
                nameof(GetZoneSettings), ErrorMessageType.Audio, zoneId);
        }

        public async Task<CwsResponse> SetZoneSettings(string zoneId, ZoneSettings settings)
        {
            var result = await ExecuteCommand(
                service => service.SetZoneSettings((ZoneId)zoneId, settings),
                nameof(SetZoneSettings), ErrorMessageType.Audio, zoneId);

            // Unlike the other setters, this one does not look at Message. It broadcasts the
            // settings object exactly as the caller sent it, not what the service returned.
            if (result.Status == "Success")
            {
                await Clients.Others.SendAsync("ZoneSettingsChanged", zoneId, settings);
            }

            return result;
        }


        public async Task<CwsResponse> SetStartupVolume(string zoneId, int level, int ramp)
        {
            var result = await ExecuteCommand(
                service => service.SetStartupVolume((ZoneId)zoneId, level, ramp),
                nameof(SetStartupVolume), ErrorMessageType.Audio, zoneId);

            if (result.Status == "Success" && result.Message.Count > 0)
            {
                // Only the first Message item is forwarded as the ZoneSettingsChanged payload,
                // whatever its shape.
                var data = result.Message[0];
                await Clients.Others.SendAsync("ZoneSettingsChanged", zoneId, data);
            }

            return result;
        }


        public async Task<CwsResponse> SetMaxVolume(string zoneId, int level)
        {
            var result = await ExecuteCommand(
                service => service.SetMaxVolume((ZoneId)zoneId, level),
                nameof(SetMaxVolume), ErrorMessageType.Audio, zoneId);

            if (result.Status == "Success" && result.Message.Count > 0)
            {
                // Same rule as SetStartupVolume: the first response item becomes the
                // ZoneSettingsChanged payload for other clients.
                var data = result.Message[0];
                await Clients.Others.SendAsync("ZoneSettingsChanged", zoneId, data);
            }

            return result;
        }


        public async Task<CwsResponse> GetVolume(string zoneid)
        {
            return await ExecuteCommand(
                service => service.GetVolume((ZoneId)zoneid),
                nameof(GetVolume), ErrorMessageType.Audio, zoneid);
        }

        /// <summary>
        /// Every GetVolume call is started before any is awaited, so the zones are queried
        /// concurrently against this same hub instance. An empty sequence yields an empty
        /// dictionary, and a repeated zone id makes ToDictionary throw ArgumentException before
        /// anything is awaited.
        /// </summary>
        public async Task<Dictionary<string, CwsResponse>> GetVolumeDict(IEnumerable<string> zones)
        {
            var tasks = zones.ToDictionary(
                zone => zone,
                zone => GetVolume(zone)
            );

            // If any call faults, awaiting WhenAll rethrows and no dictionary is returned.
            await Task.WhenAll(tasks.Values);

            // Reading Result here does not block, because WhenAll has already finished every task.
            return tasks.ToDictionary(
                kvp => kvp.Key,
                kvp => kvp.Value.Result
            );
        }


        public async Task<CwsResponse> SetMute(string zoneid, bool state)
        {
            var result = await ExecuteCommand(
                service => service.SetMute((ZoneId)zoneid, state),
                nameof(SetMute), ErrorMessageType.Audio, zoneid);

            if (result.Status == "Success" && result.Message.Count > 0)
            {
                // MuteState is read dynamically from the first Message item, so the assignment to
                // bool throws at run time if that item lacks the property or holds a non-bool
                // value.
                dynamic muteData = result.Message[0];
                bool muteState = muteData.MuteState;
                await Clients.Others.SendAsync("MuteChanged", zoneid, muteState);
            }

            return result;
        }
        public async Task<CwsResponse> GetMute(string zoneid)
        {
            return await ExecuteCommand(
                service => service.GetMute((ZoneId)zoneid),
                nameof(GetMute), ErrorMessageType.Audio, zoneid);
        }

        /// <summary>
        /// Uses the same concurrent pattern as GetVolumeDict: duplicate zone ids throw, empty input
        /// returns an empty dictionary, and one faulted call fails the whole result.
        /// </summary>
        public async Task<Dictionary<string, CwsResponse>> GetMuteDict(IEnumerable<string> zones)
        {
            var tasks = zones.ToDictionary(
                zone => zone,
                zone => GetMute(zone)
            );

            await Task.WhenAll(tasks.Values);

            return tasks.ToDictionary(
                kvp => kvp.Key,
                kvp => kvp.Value.Result
            );
        }

        public async Task<CwsResponse> TriggerPreset(string zoneid, string presetid, int number)
        {
            return await ExecuteCommand(
                service => service.TriggerPreset((ZoneId)zoneid, presetid, number),
                nameof(TriggerPreset), ErrorMessageType.Audio, zoneid);
        }
        public async Task<CwsResponse> SavePreset(string zoneid, string presetid, int number)
        {
            return await ExecuteCommand(
                service => service.SavePreset((ZoneId)zoneid, presetid, number),
                nameof(SavePreset), ErrorMessageType.Audio, zoneid);
        }

        public async Task<CwsResponse> SetAudioRoute(string zoneid, string sourceid)
        {
            var result = await ExecuteCommand(
                service => service.SetAudioRoute((ZoneId)zoneid, (Models.Sources.SourceId)sourceid),
                nameof(SetAudioRoute), ErrorMessageType.Audio, zoneid);
            // The route details are in the second Message item, so at least two items are required
            // before index 1 is read.
            if (result.Status == "Success" && result.Message.Count > 1)
            {
                dynamic routeData = result.Message[1];
                string routerOutput = routeData.RouterOutput;
                string routeState = routeData.RouteState;
                bool isStereo = routeData.IsStereo;

                // Ping other subordinate clients so they can proactively synchronize their UI
                var zone = Helpers.ProgramHelpers.Program.Zones[zoneid];
                // For a stereo route, one RouterChanged is sent for each router in the zone's
                // AudioRouter map, each naming that router's Output with the same routeState. A
                // stereo zone with two routers therefore produces two messages. A mono route sends
                // a single message using the RouterOutput the response reported.
                if (isStereo)
                {
                    foreach (var router in zone.AudioRouter.Values)
                    {
                        await Clients.Others.SendAsync("RouterChanged", zoneid, router.Output, routeState);
                    }
                }
                else
                {
                    await Clients.Others.SendAsync("RouterChanged", zoneid, routerOutput, routeState);
                }
            }
            return result;
        }

        public async Task<CwsResponse> SetAudioRouteOff(string zoneid)
        {
            var result = await ExecuteCommand(
                service => service.SetAudioRouteOff((ZoneId)zoneid),
                nameof(SetAudioRouteOff), ErrorMessageType.Audio, zoneid);
            // Again, the second Message item carries the route details, so two items are needed.
            if (result.Status == "Success" && result.Message.Count > 1)
            {
                dynamic routeData = result.Message[1];
                string routerOutput = routeData.RouterOutput;

                // Without a router output there is nothing for other clients to update, so the
                // broadcast is skipped.
                if (!string.IsNullOrEmpty(routerOutput))
                {
                    await Clients.Others.SendAsync("RouterChanged", zoneid, routerOutput, "00000000-0000-0000-0000-000000000000");
                }
            }
            return result;
        }

        public async Task<CwsResponse> GetAudioFades()
        {
            // This call has no zone, so an empty string is passed where the other methods pass the
            // zone id.
            return await ExecuteCommand(
                service => service.GetAudioFades(),
                nameof(GetAudioFades), ErrorMessageType.Audio, "");
        }
        public async Task<CwsResponse> GetAudioFadeStatus(string id)
        {
            return await ExecuteCommand(
                service => service.GetAudioFadeStatus((ZoneId)id),
                nameof(GetAudioFadeStatus), ErrorMessageType.Audio, id);
        }
        public async Task<CwsResponse> GetAudioFade(string id)
        {
            return await ExecuteCommand(
                service => service.GetAudioFade((ZoneId)id),
                nameof(GetAudioFade), ErrorMessageType.Audio, id);
        }
        public async Task<CwsResponse> CancelAudioFade(string zoneid)
        {
            return await ExecuteCommand(
                service => service.CancelAudioFade((ZoneId)zoneid),
                nameof(CancelAudioFade), ErrorMessageType.Audio, zoneid);
        }
        public async Task<CwsResponse> SetVolumeDn(string zoneid, bool state)
        {
            // The service returns this value directly rather than as a task, so Task.FromResult
            // wraps it in an already completed task and the work runs synchronously inside the
            // delegate.
            return await ExecuteCommand(
                service => Task.FromResult(service.SetVolumeDn((ZoneId)zoneid, state)),
                nameof(SetVolumeDn), ErrorMessageType.Audio, zoneid);
        }
        public async Task<CwsResponse> SetVolumeUp(string zoneid, bool state)
        {
            // Wrapped in Task.FromResult in the same way as SetVolumeDn.
            return await ExecuteCommand(
                service => Task.FromResult(service.SetVolumeUp((ZoneId)zoneid, state)),
                nameof(SetVolumeUp), ErrorMessageType.Audio, zoneid);
        }
        public async Task<CwsResponse> GetAvailableSources(string zoneid)
        {
            // GetAvailableSources also returns directly, so it is wrapped in a completed task as
            // well.
            return await ExecuteCommand(
                service => Task.FromResult(service.GetAvailableSources((ZoneId)zoneid)),
                nameof(GetAvailableSources), ErrorMessageType.Audio, zoneid);
        }

        /// <summary>
        /// Follows the fan-out pattern of the other Dict methods. Because GetAvailableSources runs
        /// synchronously inside its delegate, the calls may not actually overlap.
        /// </summary>
        public async Task<Dictionary<string, CwsResponse>> GetAvailableSourcesDict(IEnumerable<string> zones)
        {
            var tasks = zones.ToDictionary(
                zone => zone,
                zone => GetAvailableSources(zone) // Capture the async call
            );

            // Await all tasks in parallel
            await Task.WhenAll(tasks.Values);

            // Return a dictionary of results
            return tasks.ToDictionary(
                kvp => kvp.Key,          // Key remains the zone
                kvp => kvp.Value.Result  // Extract the result of each task
            );
        }
        public async Task<CwsResponse> GetAudioRoute(string zoneid)
        {
            return await ExecuteCommand(
                service => service.GetAudioRoute((ZoneId)zoneid),
                nameof(GetAudioRoute), ErrorMessageType.Audio, zoneid);
        }

        /// <summary>
        /// Applies the same concurrent fan-out to GetAudioRoute. A repeated zone id throws, and any
        /// faulted lookup fails the whole dictionary.
        /// </summary>
        public async Task<Dictionary<string, CwsResponse>> GetAudioRouteDict(IEnumerable<string> zones)
        {
            var tasks = zones.ToDictionary(
                zone => zone,
                zone => GetAudioRoute(zone) // Capture the async call
            );

            // Await all tasks in parallel
            await Task.WhenAll(tasks.Values);

            // Return a dictionary of results
            return tasks.ToDictionary(
                kvp => kvp.Key,          // Key remains the zone
                kvp => kvp.Value.Result  // Extract the result of each task
            );
        }
    }
}
