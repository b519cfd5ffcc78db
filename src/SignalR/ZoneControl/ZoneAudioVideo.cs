/*
 * Exposes SignalR calls that drive displays and audio zones held in ProgramHelpers.Program: video
 * routing, display volume, mute, power and relays, plus zone volume, mute, presets and audio
 * routing. Each call looks up a display or zone by id, forwards the request to that object, and
 * packs the result into a CwsResponse whose Message is a list of small anonymous objects or plain
 * ids. Most calls catch failures and return them as an Error response carrying the exception
 * message and stack trace, so the client receives data rather than a thrown hub error. Private
 * Logic methods do the per-id work, so single-id calls, the Dict calls over many ids and the
 * joined audio-plus-video calls share one path. The zone volume, mute and audio route setters also
 * notify the other connected clients through SignalR events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Renravio.Core.Sub.Helpers;
using RenravioInterfaces;
using Serilog;

namespace Renravio.Core.Sub.SignalR.ZoneControl
{
    /// <summary>
    /// Hub class whose public methods are the calls clients invoke by name. Displays and zones are
    /// not stored here; every call reads them fresh from ProgramHelpers.Program.
    /// </summary>
    public class ZoneAudioVideo : HubWithMetrics
    {
        /// <summary>
        /// Overrides the base hook to supply one fixed label string for this hub.
        /// </summary>
        protected override string GetMetricLabel()
        {
            return "zone_audiovideo";
        }

        /// <summary>
        /// Serilog logger bound to this type, so every entry written below carries ZoneAudioVideo
        /// as its source context.
        /// </summary>
        readonly ILogger log = Log.ForContext<ZoneAudioVideo>();
        #region VideoRoutes

        /// <summary>
        /// Set display route for a particular zone
        /// </summary>
        /// <param name="displayid"></param>
        /// <param name="sourceid"></param>
        /// <returns></returns>
        public CwsResponse SetVideoRoute(string displayid, string sourceid)
        {
            try
            {
                log.Debug("Setting Route for Display " + displayid + ", For Source " + sourceid);

                // There is no ContainsKey guard before this indexer, unlike GetVideoRouteLogic. An
                // unknown id reaches the catch only through whatever the indexer raises.
                var display = ProgramHelpers.Program.Displays[displayid];

                // Collection initializer entries run in order, so SetRoute executes before
                // GetRoute is read. The Route entry therefore shows the display's route after the
                // change. For example, setting display d1 to source s2 yields [{Status: result of
                // SetRoute}, {Route: what GetRoute now returns}].
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { Status = display.SetRoute(sourceid) },
                        new { Route = display.GetRoute() }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to set video route " + displayid + ", " + sourceid);
                // The exception is logged, then returned as data. The client gets Status Error
                // with the exception's Message and StackTrace as two list entries, and the hub
                // call itself completes without throwing. The same shape recurs in the catches
                // below.
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Get display route for a particular zone
        /// </summary>
        /// <param name="displayid"></param>
        /// <returns></returns>
        public CwsResponse GetVideoRoute(string displayid)
        {
            // Delegates to GetVideoRouteLogic, which GetRoute also reaches through this method, so
            // the single and joined calls report the same shape.
            return GetVideoRouteLogic(displayid);
        }

        /// <summary>
        /// Passes state straight to the display's volume-up trigger and returns its result under
        /// VolumeUp. This method adds no ramping or repetition of its own.
        /// </summary>
        public CwsResponse SetDisplayVolumeUp(string displayid, bool state)
        {
            try
            {
                var display = ProgramHelpers.Program.Displays[displayid];

                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { VolumeUp = display.DisplayVolumeUpTrigger(state) }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to volume up " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Takes no state argument. The toggling is left to DisplayVolumeMuteTrigger, whose return
        /// value is reported under Mute.
        /// </summary>
        public CwsResponse SetDisplayMuteToggle(string displayid)
        {
            try
            {
                var display = ProgramHelpers.Program.Displays[displayid];

                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { Mute = display.DisplayVolumeMuteTrigger() }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to set mute " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Same flow as SetDisplayVolumeUp, using the down trigger and reporting the result under
        /// VolumeDn.
        /// </summary>
        public CwsResponse SetDisplayVolumeDn(string displayid, bool state)
        {
            try
            {
                var display = ProgramHelpers.Program.Displays[displayid];

                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { VolumeDn = display.DisplayVolumeDnTrigger(state) }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to volume down " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// The result of display.DisplayOff is reported under the key Route, the same name used by
        /// the routing replies.
        /// </summary>
        public CwsResponse DisplayOff(string displayid)
        {
            try
            {
                log.Debug("Turning Display " + displayid + " Off");

                var display = ProgramHelpers.Program.Displays[displayid];

                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { Route = display.DisplayOff() }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to turn display off " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Forwards the up flag to LiftRelayControl and reports its result under Route. There is no
        /// ContainsKey guard before the indexer.
        /// </summary>
        public CwsResponse RelayLift(string displayid, bool up)
        {
            try
            {
                log.Debug("Turning Display " + displayid + " Off");

                var display = ProgramHelpers.Program.Displays[displayid];

                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { Route = display.LiftRelayControl(up) }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to turn display off " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Same pattern as RelayLift, but drives ScreenRelayControl with the up flag.
        /// </summary>
        public CwsResponse RelayScreen(string displayid, bool up)
        {
            try
            {
                log.Debug("Turning Display " + displayid + " Off");

                var display = ProgramHelpers.Program.Displays[displayid];

                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { Route = display.ScreenRelayControl(up) }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to turn display off " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Get video route for a particular display
        /// </summary>
        /// <param name="displayid"></param>
        /// <returns></returns>
        private CwsResponse GetVideoRouteLogic(string displayid)
        {
            try
            {
                log.Debug("Getting Route for Display " + displayid);
                // The explicit guard turns an unknown id into an InvalidOperationException that
                // names the id, so the Error response carries a readable message. The catch below
                // converts it like any other failure.
                if (!ProgramHelpers.Program.Displays.ContainsKey(displayid))
                    throw new InvalidOperationException("Displays does not contain " + displayid);

                var display = ProgramHelpers.Program.Displays[displayid];
                // Only the current route is read and nothing is changed, so this path serves both
                // GetVideoRoute and the joined GetRoute.
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { Route = display.GetRoute() }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to get video route " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Get a list of possible video sources for a display
        /// </summary>
        /// <param name="displayid"></param>
        /// <returns></returns>
        public CwsResponse GetAvailableVideoSources(string displayid)
        {
            // Delegates to the shared logic, which GetAvailableVideoSourcesDict and, through this
            // method, GetAvailableSources also use.
            return GetAvailableVideoSourcesLogic(displayid);
        }

        /// <summary>
        /// Builds one response per display id, in the order given. The per-id logic catches its own
        /// errors, so what reaches the catch here is mainly a repeated id, which makes
        /// Dictionary.Add throw ArgumentException. That exception is written to the console and
        /// rethrown, and the partly built dictionary is dropped.
        /// </summary>
        public Dictionary<string, CwsResponse> GetAvailableVideoSourcesDict(IEnumerable<string> zones)
        {
            var returnDictionary = new Dictionary<string, CwsResponse>();
            try
            {
                foreach (var zone in zones)
                    returnDictionary.Add(zone, GetAvailableVideoSourcesLogic(zone));
                return returnDictionary;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Get a list of possible video sources for a display
        /// </summary>
        /// <param name="displayid"></param>
        /// <returns></returns>
        private CwsResponse GetAvailableVideoSourcesLogic(string displayid)
        {
            try
            {
                log.Debug("Getting Available Video Sources for zone " + displayid);
                // No ContainsKey guard here either. An unknown display id ends in the catch
                // through the indexer.
                var display = ProgramHelpers.Program.Displays[displayid];
                var sources = display.AvailableSources;
                // The whole source collection is serialized to JSON only for the debug log; the
                // reply carries just the ids.
                log.Debug("Found Available Video Sources " + JsonConvert.SerializeObject(sources) + " for zone " +
                          displayid);
                // Projects each source to its Id and boxes it as object so it fits Message.
                // Sources with Ids a and b give Message [a, b]. An empty source list gives an
                // empty Message with Status Success.
                var retMessage = sources.Select(config => config.Id).Cast<object>().ToList();
                return new CwsResponse
                {
                    Status = "Success",
                    Message = retMessage
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to Get Available sources for display " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Sets a zone's volume as a percentage, passing level and ramp unchanged to the zone.
        /// </summary>
        public async Task<CwsResponse> SetVolumePercent(string zoneId, int level, int ramp)
        {
            try
            {
                // An unknown zone returns Status Failure, not Error, together with the list of
                // known zone ids so the client can pick a valid one. The getters below use Error
                // for the same case.
                if (!ProgramHelpers.Program.Zones.ContainsKey(zoneId))
                {
                    var message = new List<object> { new { Error = "Room not found" }, new { Rooms = ProgramHelpers.Program.Zones.Keys.ToList() } };
                    log.Error("Unable to find room with ID " + zoneId);
                    return new CwsResponse { Status = "Failure", Message = message };
                }

                var zone = ProgramHelpers.Program.Zones[zoneId];
                var status = await zone.SetVolumePercent(level, ramp);

                // Other clients receive VolumeChanged with the zone id and freshly read percent
                // and dB values. Clients.Others leaves out the caller, which gets the values in
                // its reply instead.
                await Clients.Others.SendAsync("VolumeChanged", zoneId, await zone.GetVolumePercent(),
                    await zone.GetVolumeDb());

                // Percent and dB are read again here rather than reusing the broadcast values, so
                // the reply reflects the zone at this later moment.
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { Status = status },
                        new { Percent = await zone.GetVolumePercent() },
                        new { Db = await zone.GetVolumeDb() }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, $"Unable to update zone volume {zoneId}, {level}, {ramp}");
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Same flow as SetVolumePercent, with the level given in dB. Both setters send the same
        /// VolumeChanged event carrying percent and dB, so listeners need not know which setter
        /// ran.
        /// </summary>
        public async Task<CwsResponse> SetVolumeDb(string zoneId, int level, int ramp)
        {
            try
            {
                if (!ProgramHelpers.Program.Zones.ContainsKey(zoneId))
                {
                    var message = new List<object> { new { Error = "Room not found" }, new { Rooms = ProgramHelpers.Program.Zones.Keys.ToList() } };
                    log.Error("Unable to find room with ID " + zoneId);
                    return new CwsResponse { Status = "Failure", Message = message };
                }

                var zone = ProgramHelpers.Program.Zones[zoneId];
                var status = await zone.SetVolumeDb(level, ramp);

                await Clients.Others.SendAsync("VolumeChanged", zoneId, await zone.GetVolumePercent(),
                    await zone.GetVolumeDb());

                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>
                    {
                        new { Status = status },
                        new { Percent = await zone.GetVolumePercent() },
                        new { Db = await zone.GetVolumeDb() }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, $"Unable to update zone volume {zoneId}, {level}, {ramp}");
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        /// <summary>
        /// Thin public wrapper so the single-zone call and GetVolumeDict share GetVolumeLogic.
        /// </summary>
        public async Task<CwsResponse> GetVolume(string zoneid) => await GetVolumeLogic(zoneid);

        /// <summary>
        /// Awaits each zone in turn, not in parallel, so the total time is the sum of the per-zone
        /// reads. Unknown zones yield Error entries, but a repeated id makes Dictionary.Add throw,
        /// and nothing here catches that.
        /// </summary>
        public async Task<Dictionary<string, CwsResponse>> GetVolumeDict(IEnumerable<string> zones)
        {
            var dict = new Dictionary<string, CwsResponse>();
            foreach (var zone in zones)
                dict.Add(zone, await GetVolumeLogic(zone));

            return dict;
        }

        private async Task<CwsResponse> GetVolumeLogic(string zoneid)
        {
            // status starts at Error so the not-found return below reports Error. It switches to
            // Success only once the zone is found.
            var status = "Error";
            List<object> message;
            try
            {
                if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
                {
                    message = new List<object> { new { Error = "Room not found" }, new { Rooms = ProgramHelpers.Program.Zones.Keys.ToList() } };
                    log.Error("Unable to find room with ID " + zoneid);
                    return new CwsResponse { Status = status, Message = message };
                }

                var zone = ProgramHelpers.Program.Zones[zoneid];

                status = "Success";
                // Two separate awaited reads, percent first and then dB, each placed in its own
                // list entry.
                message = new List<object> { new { Percent = await zone.GetVolumePercent() }, new { Db = await zone.GetVolumeDb() } };

                return new CwsResponse { Status = status, Message = message };
            }
            catch (Exception e)
            {
                status = "Error";
                message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    };
                log.Error(e, "Error with zone Get Volume " + zoneid);
                return new CwsResponse { Status = status, Message = message };
            }
        }

        /// <summary>
        /// Sets the zone's mute state, then notifies other clients of the mute state read back from
        /// the zone.
        /// </summary>
        public async Task<CwsResponse> SetMute(string zoneid, bool state)
        {
            var status = "Error";
            List<object> message;
            try
            {
                if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
                {
                    message = new List<object> { new { Error = "Room not found" }, new { Rooms = ProgramHelpers.Program.Zones.Keys.ToList() } };
                    log.Error("Unable to find room with ID " + zoneid);
                    return new CwsResponse { Status = status, Message = message };
                }

                var zone = ProgramHelpers.Program.Zones[zoneid];
                var cmdStatus = await zone.SetMuteState(state);

                // The MuteChanged event carries the state from GetMuteState, not the requested
                // state, so listeners see what the zone reports.
                await Clients.Others.SendAsync("MuteChanged", zoneid, await zone.GetMuteState());

                status = "Success";

                // The reply carries only the command status; unlike the volume setters, it does
                // not include the resulting state.
                return new CwsResponse { Status = status, Message = new List<object> { new { Status = cmdStatus } } };
            }
            catch (Exception e)
            {
                status = "Error";
                message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    };
                log.Error(e, $"Error with zone Set Mute {zoneid}, {state}");
                return new CwsResponse { Status = status, Message = message };
            }
        }

        public async Task<CwsResponse> GetMute(string zoneid) => await GetMuteLogic(zoneid);

        /// <summary>
        /// Same sequential pattern as GetVolumeDict, calling GetMuteLogic per zone. A repeated zone
        /// id throws from Dictionary.Add.
        /// </summary>
        public async Task<Dictionary<string, CwsResponse>> GetMuteDict(IEnumerable<string> zones)
        {
            var dict = new Dictionary<string, CwsResponse>();
            foreach (var zone in zones)
                dict.Add(zone, await GetMuteLogic(zone));

            return dict;
        }

        /// <summary>
        /// The zone id is only checked and later used to read the audio route. The preset itself
        /// comes from ProgramHelpers.Program.GetSnapshot(presetid), and both presetid and number go
        /// unchanged to SetPreset. No event is sent to other clients.
        /// </summary>
        public async Task<CwsResponse> TriggerPreset(string zoneid, string presetid, int number)
        {
            var status = "Error";
            List<object> message;
            try
            {
                if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
                {
                    message = new List<object> { new { Error = "Room not found" }, new { Rooms = ProgramHelpers.Program.Zones.Keys.ToList() } };
                    log.Error("Unable to find room with ID " + zoneid);
                    return new CwsResponse { Status = status, Message = message };
                }

                var zone = ProgramHelpers.Program.Zones[zoneid];
                var preset = ProgramHelpers.Program.GetSnapshot(presetid);
                var cmdStatus = await preset.SetPreset(presetid, number);

                status = "Success";
                // The Route entry is read only after SetPreset has completed, so it shows the
                // zone's audio route after the preset ran.
                return new CwsResponse { Status = status, Message = new List<object> { new { Status = cmdStatus }, new { Route = await zone.GetARoute() } } };
            }
            catch (Exception e)
            {
                status = "Error";
                message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    };
                log.Error(e, "Error with zone Audio set preset " + zoneid + " " + presetid);
                return new CwsResponse { Status = status, Message = message };
            }
        }

        /// <summary>
        /// Shared by GetMute and GetMuteDict. Returns the same Room not found reply as the other
        /// zone getters when the id is unknown.
        /// </summary>
        private async Task<CwsResponse> GetMuteLogic(string zoneid)
        {
            string status = "Error";
            List<object> message;
            try
            {
                if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
                {
                    message = new List<object> { new { Error = "Room not found" }, new { Rooms = ProgramHelpers.Program.Zones.Keys.ToList() } };
                    log.Error("Unable to find room with ID " + zoneid);
                    return new CwsResponse { Status = status, Message = message };
                }

                var zone = ProgramHelpers.Program.Zones[zoneid];

                status = "Success";
                // The mute state is reported under the key Route, and clients of GetMute and
                // GetMuteDict read it by that name.
                message = new List<object> { new { Route = await zone.GetMuteState() } };

                return new CwsResponse { Status = status, Message = message };
            }
            catch (Exception e)
            {
                status = "Error";
                message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    };
                log.Error(e, "Error with zone Get Mute " + zoneid);
                return new CwsResponse { Status = status, Message = message };
            }
        }

        /// <summary>
        /// Set audio routes
        /// </summary>
        /// <param name="zoneid"></param>
        /// <param name="sourceid"></param>
        /// <returns></returns>
        public async Task<CwsResponse> SetAudioRoute(string zoneid, string sourceid)
        {
            string status = "Error";
            List<object> message;
            try
            {
                // This exact all-zero id string is handed to SetAudioRouteOff before any zone
                // lookup; that method performs its own zone check.
                if (sourceid == "00000000-0000-0000-0000-000000000000")
                    return await SetAudioRouteOff(zoneid);

                if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
                {
                    message = new List<object> { new { Error = "Room not found" }, new { Rooms = ProgramHelpers.Program.Zones.Keys.ToList() } };
                    log.Error("Unable to find room with ID " + zoneid);
                    return new CwsResponse { Status = status, Message = message };
                }

                var zone = ProgramHelpers.Program.Zones[zoneid];

                status = "Success";
                // Only sources listed for this zone are accepted. An unknown source returns an error
                // with the available list so the client can choose again.
                var source = zone.AvailableSources.FirstOrDefault(src => src.Id == sourceid);
                // source is null when the id is not among this zone's sources. The Available entry
                // then lists the full source objects, not only their ids.
                if (source == null)
                {
                    message = new List<object> { new { Error = "Available Source not found" }, new { Available = zone.AvailableSources.ToList() } };
                    log.Error("Unable to find available source with ID " + sourceid);
                    return new CwsResponse { Status = "Error", Message = message };
                }

                // The route uses the matched source's Input and Stereo values, and the followers
                // are then set from the source id. Both commands complete before any client is
                // notified.
                var cmdStatus = await zone.SetARoute(source.Input, source.Stereo);
                var followerStatus = await zone.SetFollowers(sourceid);

                // Stereo is nullable, and only an explicit true takes the per-router branch. A
                // stereo source in a zone with two routers sends two RouterChanged events, one per
                // router Output, each with a fresh GetARoute read. Null or false sends one event,
                // for the first router only.
                if (source.Stereo.HasValue && source.Stereo.Value)
                {
                    foreach (var router in zone.AudioRouter.Values)
                        await Clients.Others.SendAsync("RouterChanged", zoneid, router.Output, await zone.GetARoute());
                }
                else
                {
                    // With no router at all, the method returns here, after the route and
                    // followers have already been set, and no event is sent.
                    var router = zone.AudioRouter.Values.FirstOrDefault();
                    if (router == null)
                    {
                        message = new List<object> { new { Error = "No available Routers" } };
                        log.Error("Unable to find available router in zone " + zoneid);
                        return new CwsResponse { Status = status, Message = message };
                    }
                    await Clients.Others.SendAsync("RouterChanged", zoneid, router.Output, await zone.GetARoute());
                }

                // The reply pairs the route and follower command results in one entry, then adds a
                // final route read.
                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object>
                    {
                        new {Status = cmdStatus, Followers = followerStatus},
                        new {Route = await zone.GetARoute() }
                    }
                };
            }
            catch (Exception e)
            {
                status = "Error";
                message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    };
                log.Error(e, "Error with zone Audio Route " + zoneid + ", " + sourceid);
                return new CwsResponse { Status = status, Message = message };
            }
        }

        /// <summary>
        /// Reachable directly or through SetAudioRoute. It applies SetARoute(0, false) and
        /// SetFollowers(0, false) to the zone, and the follower result is not kept in the reply.
        /// </summary>
        public async Task<CwsResponse> SetAudioRouteOff(string zoneid)
        {
            string status = "Error";
            List<object> message;
            try
            {
                if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
                {
                    message = new List<object> { new { Error = "Room not found" }, new { Rooms = ProgramHelpers.Program.Zones.Keys.ToList() } };
                    log.Error("Unable to find room with ID " + zoneid);
                    return new CwsResponse { Status = status, Message = message };
                }

                var zone = ProgramHelpers.Program.Zones[zoneid];

                var cmdStatus = await zone.SetARoute(0, false);
                await zone.SetFollowers(0, false);

                // Takes the first router from the collection, the same result FirstOrDefault would
                // give. Only that router's Output is announced.
                IAudioRouter first = null;
                foreach (var router in zone.AudioRouter.Values)
                {
                    first = router;
                    break;
                }

                // The event carries the same all-zero id string that SetAudioRoute diverts on, not
                // a GetARoute read. With no routers, the route commands still run but no
                // RouterChanged event goes out.
                if (first != null)
                    await Clients.Others.SendAsync("RouterChanged", zoneid, first.Output, "00000000-0000-0000-0000-000000000000");

                status = "Success";
                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object>
                    {
                        new {Status = cmdStatus},
                        new {Route = await zone.GetARoute() }
                    }
                };
            }
            catch (Exception e)
            {
                status = "Error";
                message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    };
                log.Error(e, "Error with zone Audio Route Off " + zoneid);
                return new CwsResponse { Status = status, Message = message };
            }
        }
        /// <summary>
        /// Possible sources a zone can have
        /// </summary>
        /// <param name="zoneid"></param>
        /// <returns></returns>
        public CwsResponse GetAvailableAudioSources(string zoneid)
        {
            return GetAvailableAudioSourcesLogic(zoneid);
        }

        /// <summary>
        /// ToDictionary calls the logic once per zone, in order. A repeated zone id makes it throw
        /// ArgumentException, and there is no catch here to turn that into an Error response.
        /// </summary>
        public Dictionary<string, CwsResponse> GetAvailableAudioSourcesDict(IEnumerable<string> zones)
        {
            return zones.ToDictionary(zone => zone, GetAvailableAudioSourcesLogic);
        }

        private CwsResponse GetAvailableAudioSourcesLogic(string zoneid)
        {
            try
            {
                // No ContainsKey guard, unlike the other zone methods. A lookup failure is handled
                // only by the catch, which returns an Error response.
                var sources = ProgramHelpers.Program.Zones[zoneid].AvailableSources;
                // Returns source ids only. SetAudioRoute's not-found reply instead lists whole
                // source objects.
                var retMessage = sources.Select(config => config.Id).Cast<object>().ToList();
                return new CwsResponse
                {
                    Status = "Success",
                    Message = retMessage
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to Get Available sources for zone " + zoneid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };
            }
        }

        public async Task<CwsResponse> GetAudioRoute(string zoneid) => await GetAudioRouteLogic(zoneid);

        /// <summary>
        /// Same sequential, duplicate-sensitive pattern as GetVolumeDict, calling
        /// GetAudioRouteLogic per zone.
        /// </summary>
        public async Task<Dictionary<string, CwsResponse>> GetAudioRouteDict(IEnumerable<string> zones)
        {
            var dict = new Dictionary<string, CwsResponse>();

            foreach (var zone in zones)
                dict.Add(zone, await GetAudioRouteLogic(zone));

            return dict;
        }

        private async Task<CwsResponse> GetAudioRouteLogic(string zoneid)
        {
            string status = "Error";
            List<object> message;
            try
            {
                if (!ProgramHelpers.Program.Zones.ContainsKey(zoneid))
                {
                    message = new List<object> { new { Error = "Room not found" }, new { Rooms = ProgramHelpers.Program.Zones.Keys.ToList() } };
                    log.Error("Unable to find room with ID " + zoneid);
                    return new CwsResponse { Status = status, Message = message };
                }

                var zone = ProgramHelpers.Program.Zones[zoneid];

                status = "Success";
                // The route is reported under AudioRoute, a different key from the Route used by
                // the setters and by the video getters.
                message = new List<object> { new { AudioRoute = await zone.GetARoute() } };

                return new CwsResponse { Status = status, Message = message };
            }
            catch (Exception e)
            {
                status = "Error";
                message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    };
                log.Error(e, "Error with zone Get Audio Route " + zoneid);
                return new CwsResponse { Status = status, Message = message };
            }
        }
        #endregion


        #region JoinedRoutes

        /// <summary>
        /// An empty id skips that half and leaves its list empty. The sub-calls' Status values are
        /// not consulted; only their Message lists are merged.
        /// </summary>
        public async Task<CwsResponse> GetRoute(string zoneId, string displayId)
        {
            try
            {
                var audioRoute = new List<object>();
                if (zoneId != string.Empty)
                {
                    var audioRouteCw = await GetAudioRoute(zoneId);
                    audioRoute = audioRouteCw.Message;
                }

                var videoRoute = new List<object>();
                if (displayId != string.Empty)
                {
                    var videoRouteCw = GetVideoRoute(displayId);
                    videoRoute = videoRouteCw.Message;
                }

                var resultMessage = new List<object>();
                // Video entries come first, then audio. Zone z1 with display d1 gives [{Route:
                // video route}, {AudioRoute: audio route}].
                resultMessage.AddRange(videoRoute);
                resultMessage.AddRange(audioRoute);

                return new CwsResponse { Status = "Success", Message = resultMessage };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to get route for display {DisplayId} and zone {ZoneId}", displayId, zoneId);
                var status = "Error";
                var message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    };

                return new CwsResponse { Status = status, Message = message };
            }
        }

        /// <summary>
        /// Merges the source ids offered by a display and by a zone into one list without repeats.
        /// An empty id skips that side.
        /// </summary>
        public CwsResponse GetAvailableSources(string zoneid, string displayId)
        {
            try
            {
                List<object> audSources = new List<object>();
                if(zoneid != string.Empty)
                {
                    var audioSourceCw = GetAvailableAudioSources(zoneid);
                    audSources = audioSourceCw.Message;
                }

                List<object> vidSources = new List<object>();
                if(displayId != string.Empty)
                {
                    var videoSourceCw = GetAvailableVideoSources(displayId);
                    vidSources = videoSourceCw.Message;
                }
                
                //create the list to return to client
                List<object> returnList = new List<object>();
                // Video ids go in first, so a source offered by both keeps its video position.
                returnList.AddRange(vidSources);
    
                // Audio entries are iterated as string and matched through ToString against
                // entries already present. Video [s1, s2] with audio [s2, s3] gives [s1, s2, s3].
                // If the audio call returned an Error response, its entries are not strings, the
                // cast throws InvalidCastException, and the catch reports Error.
                foreach(string audioSourceId in audSources)
                {
                    //Look for existing audio source already exists on the returnList.  Video should always be first.
                    if(!returnList.Exists(p => p.ToString() == audioSourceId))
                        returnList.Add(audioSourceId);
                }

                return new CwsResponse { 
                    Status = "Success",
                    Message = returnList
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to Get Available sources for zone {ZoneId} and display {DisplayId}", zoneid, displayId);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    }
                };

            }
        }

        /// <summary>
        /// Video responses keyed by display id and audio responses keyed by zone id land in one
        /// dictionary. If a display id equals a zone id, or either list repeats an id, an
        /// ArgumentException escapes, because nothing here catches it.
        /// </summary>
        public Dictionary<string, CwsResponse> GetAvailableSourcesDict(IEnumerable<string> zones, IEnumerable<string> displays)
        {
            var video = GetAvailableVideoSourcesDict(displays);
            var audio = GetAvailableAudioSourcesDict(zones);

            var dict = new Dictionary<string, CwsResponse>();
            foreach (var v in video)
                dict.Add(v.Key, v.Value);

            foreach (var a in audio)
                dict.Add(a.Key, a.Value);

            return dict;
        }

        /// <summary>
        /// Applies one source to a display, a zone, or both; an empty id skips that half. Video
        /// runs first, then audio, and the reply concatenates their Message lists in that order
        /// with Status Success. The sub-responses' own Status values are not checked.
        /// </summary>
        public async Task<CwsResponse> SetRoute(string zoneid, string displayid, string sourceid)
        {
            try
            {
                var message = new List<object>();

                if (displayid != string.Empty)
                {
                    var displayResponse = SetVideoRoute(displayid, sourceid);
                    message.AddRange(displayResponse.Message);
                }

                if (zoneid != string.Empty)
                {
                    // SetAudioRoute sends the all-zero source id to SetAudioRouteOff, so that id
                    // takes the off path for the zone while SetVideoRoute receives it unchanged.
                    var audioResponse = await SetAudioRoute(zoneid, sourceid);
                    message.AddRange(audioResponse.Message);
                }

                return new CwsResponse { Status = "Success", Message = message };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to set route " + zoneid + ", " + displayid + ", " + sourceid);
                var status = "Error";
                var message = new List<object>
                    {
                        new {Message = e.Message},
                        new {StackTrace = e.StackTrace}
                    };

                return new CwsResponse { Status = status, Message = message };
            }
        }


        #endregion


    }
}
