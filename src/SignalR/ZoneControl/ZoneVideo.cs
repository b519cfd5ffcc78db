using Microsoft.AspNetCore.SignalR;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Displays;
using Renravio.Core.Sub.Models.Relays;
using Renravio.Core.Sub.Models.Sources;
using Renravio.Core.Sub.Program;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.SignalR.ZoneControl
{
    /// <summary>
    /// This SignalR hub exposes display, video wall and relay commands to clients. Most methods
    /// pass their work to the service through ExecuteCommand, together with the method name, the
    /// error type and the target id. Errors come back as a CwsResponse instead of being thrown.
    /// </summary>
    public class ZoneVideo : GenericControlHub<IZoneVideoService>
    {
        private readonly ILogger log;

        public ZoneVideo(IZoneVideoService zoneVideoService)
        : base(zoneVideoService)
        {
            // The logger carries this hub's type as its context. It is handed to the base class so
            // that the logs written by ExecuteCommand are tagged in the same way.
            log = Serilog.Log.ForContext<ZoneVideo>();
            SetLog(log);
        }

        /// <summary>
        /// This label groups this hub's calls in the metrics. Changing it splits the series already
        /// recorded under "zone_video".
        /// </summary>
        protected override string GetMetricLabel() => "zone_video";

        /// <summary>
        /// Sets route to the source id for each of the given displays.
        /// </summary>
        /// <param name="displays">List of DisplayIds</param>
        /// <param name="sourceid">SourceId</param>
        public async Task<Dictionary<string, CwsResponse>> SetRouteDict(IEnumerable<string> displays, string sourceid)
        {
            // Every display id starts its SetRoute call at once, so routes are sent in parallel
            // and finish in no fixed order. ToDictionary throws ArgumentException on a duplicate
            // id, and it does so while the list is still being built, so calls already started for
            // earlier ids keep running with no result returned. An empty list gives an empty
            // dictionary.
            var tasks = displays.ToDictionary(display => display, display => SetRoute(display, sourceid));
            // Waiting for all tasks before reading Result means Result never blocks. A failure for
            // one display comes back as an error response from that display's own task and does
            // not stop the others.
            await Task.WhenAll(tasks.Values);
            // The output keys match the input ids, one to one, so the caller can see success or
            // error for each display on its own.
            return tasks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Result);
        }

        /// <summary>
        /// Sets route to source for given display Id.
        /// </summary>
        /// <param name="displayid">DisplayId</param>
        /// <param name="sourceid">SourceId</param>
        public Task<CwsResponse> SetRoute(string displayid, string sourceid)
        {
            // The display id is passed as the target id for error messages. The source id does not
            // appear in the error text.
            return this.ExecuteCommand(
                async (service) => await service.SetRoute(displayid, sourceid),
                nameof(SetRoute),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// Reboot the requested display.
        /// </summary>
        /// <param name="displayId"></param>
        public Task<CwsResponse> RebootDisplay(string displayId)
        {
            return this.ExecuteCommand(
                async (service) => await service.RebootDisplay(displayId),
                nameof(RebootDisplay),
                ErrorMessageType.Video,
                displayId
            );
        }

        public Task<CwsResponse> VideoWallPowerOff(string wallId)
        {
            return this.ExecuteCommand(
                async (service) => await service.VideoWallPowerOff(wallId),
                nameof(VideoWallPowerOff),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Set the power state of the wall given
        /// </summary>
        /// <param name="wallId"></param>
        /// <param name="state"></param>
        public Task<CwsResponse> VideoWallPower(string wallId, bool state)
        {
            return this.ExecuteCommand(
                async (service) => await service.VideoWallPower(wallId, state),
                nameof(VideoWallPower),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Reboot the wall given
        /// </summary>
        /// <param name="wallId"></param>
        public Task<CwsResponse> RebootVideoWall(string wallId)
        {
            return this.ExecuteCommand(
                async (service) => await service.RebootVideoWall(wallId),
                nameof(RebootVideoWall),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Get current preset from the wall given
        /// </summary>
        /// <param name="wallId"></param>
        public Task<CwsResponse> GetVideoWallPreset(string wallId)
        {
            // This is logged at Verbose level before the call, so it only shows when verbose
            // logging is on.
            log.Verbose("Getting WallPreset for Wall {WallId}", wallId);

            return this.ExecuteCommand(
                async (service) => await service.GetVideoWallPreset(wallId),
                nameof(GetVideoWallPreset),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Get current preview preset from the wall given
        /// </summary>
        /// <param name="wallId"></param>
        public Task<CwsResponse> GetVideoWallPreviewPreset(string wallId)
        {
            return this.ExecuteCommand(
                async (service) => await service.GetVideoWallPreviewPreset(wallId),
                nameof(GetVideoWallPreviewPreset),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Gets the layer setup for a given layer id on a particular wall
        /// </summary>
        /// <param name="wallid"></param>
        /// <param name="layerId"></param>
        public Task<CwsResponse> GetVideoWallLayer(string wallid, string layerId)
        {
            // Only the wall id goes into the error context, not the layer ids.
            return this.ExecuteCommand(
                async (service) => await service.GetVideoWallLayer(wallid, layerId),
                nameof(GetVideoWallLayer),
                ErrorMessageType.VideoWall,
                wallid
            );
        }

        /// <summary>
        /// Gets the layer setup for the given layer ids on a particular wall
        /// </summary>
        /// <param name="wallid"></param>
        /// <param name="layerids"></param>
        public Task<CwsResponse> GetVideoWallLayerDict(string wallid, IEnumerable<string> layerids)
        {
            return this.ExecuteCommand(
                async (service) => await service.GetVideoWallLayerDict(wallid, layerids),
                nameof(GetVideoWallLayerDict),
                ErrorMessageType.VideoWall,
                wallid
            );
        }


        /// <summary>
        /// Gets the preview layer setup for a given layer id on a particular wall
        /// </summary>
        /// <param name="wallid"></param>
        /// <param name="layerId"></param>
        public Task<CwsResponse> GetVideoWallPreviewLayer(string wallid, string layerId)
        {
            return this.ExecuteCommand(
                async (service) => await service.GetVideoWallPreviewLayer(wallid, layerId),
                nameof(GetVideoWallPreviewLayer),
                ErrorMessageType.VideoWall,
                wallid
            );
        }

        /// <summary>
        /// Gets the preview layer setup for the given layer ids on a particular wall
        /// </summary>
        /// <param name="wallid"></param>
        /// <param name="layerids"></param>
        public Task<CwsResponse> GetVideoWallPreviewLayerDict(string wallid, IEnumerable<string> layerids)
        {
            return this.ExecuteCommand(
                async (service) => await service.GetVideoWallPreviewLayerDict(wallid, layerids),
                nameof(GetVideoWallPreviewLayerDict),
                ErrorMessageType.VideoWall,
                wallid
            );
        }

        /// <summary>
        /// Set the source and display for the specfied layer of the specified wall
        /// </summary>
        /// <param name="wallId"></param>
        /// <param name="displayid"></param>
        /// <param name="sourceid"></param>
        public Task<CwsResponse> SetVideoWallLayer(string wallId, string displayid, string sourceid)
        {
            // Errors from this command name the wall, not the display or the source.
            return this.ExecuteCommand(
                async (service) => await service.SetVideoWallLayer(wallId, displayid, sourceid),
                nameof(SetVideoWallLayer),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Set the source and display for the specfied program layer of the specified wall
        /// </summary>
        /// <param name="wallId"></param>
        /// <param name="displayid"></param>
        /// <param name="sourceid"></param>
        public Task<CwsResponse> SetVideoWallProgramLayer(string wallId, string displayid, string sourceid)
        {
            return this.ExecuteCommand(
                async (service) => await service.SetVideoWallProgramLayer(wallId, displayid, sourceid),
                nameof(SetVideoWallProgramLayer),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Take the layer from preview to program
        /// </summary>
        /// <param name="wallId"></param>
        public Task<CwsResponse> TakeVideoWallLayer(string wallId)
        {
            // This moves the preview layer to program. It only has an effect once a preview layer
            // has been set.
            return this.ExecuteCommand(
                async (service) => await service.TakeVideoWallLayer(wallId),
                nameof(TakeVideoWallLayer),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Take the preset from preview to program
        /// </summary>
        /// <param name="wallId"></param>
        public Task<CwsResponse> TakeVideoWallPresets(string wallId)
        {
            return this.ExecuteCommand(
                async (service) => await service.TakeVideoWallPresets(wallId),
                nameof(TakeVideoWallPresets),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Set the specified wall to the specified preset for PREVIEW
        /// </summary>
        /// <param name="wallId"></param>
        /// <param name="presetNumber"></param>
        public Task<CwsResponse> SetVideoWallPreset(string wallId, int presetNumber)
        {
            // The preset number is passed to the service unchecked. Setting the preview does not
            // change the program output until TakeVideoWallPresets is called.
            return this.ExecuteCommand(
                async (service) => await service.SetVideoWallPreset(wallId, presetNumber),
                nameof(SetVideoWallPreset),
                ErrorMessageType.VideoWall,
                wallId
            );
        }

        /// <summary>
        /// Set the specified wall to the specified preset for PROGRAM
        /// </summary>
        /// <param name="wallId"></param>
        /// <param name="presetNumber"></param>
        public Task<CwsResponse> SetVideoWallProgramPreset(string wallId, int presetNumber)
        {
            return this.ExecuteCommand(
                async (service) => await service.SetVideoWallProgramPreset(wallId, presetNumber),
                nameof(SetVideoWallProgramPreset),
                ErrorMessageType.VideoWall,
                wallId
            );
        }


        /// <summary>
        /// Get the current input SourceId of the display input.
        /// </summary>
        /// <param name="displayid"></param>
        public Task<CwsResponse> GetRoute(string displayid)
        {
            return this.ExecuteCommand(
                async (service) => await service.GetRoute(displayid),
                nameof(GetRoute),
                ErrorMessageType.Video,
                displayid
            );
        }

        public async Task<Dictionary<string, CwsResponse>> GetRouteDict(IEnumerable<string> displays)
        {
            // This uses the same fan-out as SetRouteDict. Displays are queried in parallel, a
            // duplicate id throws while the dictionary is being built, and each key maps to that
            // display's own response.
            var tasks = displays.ToDictionary(display => display, display => GetRoute(display));
            await Task.WhenAll(tasks.Values);
            return tasks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Result);
        }

        /// <summary>
        /// Set absolute volume level of the given display.
        /// </summary>
        /// <param name="displayid"></param>
        /// <param name="level"></param>
        public Task<CwsResponse> SetVolume(string displayid, int level)
        {
            // The level is passed to the service unchecked. Any range limit is applied by the
            // service, not here.
            return this.ExecuteCommand(
                async (service) => await service.SetVolume(displayid, level),
                nameof(SetVolume),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// Get the actual volume level of the given display.
        /// </summary>
        /// <param name="displayid"></param>
        public Task<CwsResponse> GetVolume(string displayid)
        {
            return this.ExecuteCommand(
                async (service) => await service.GetVolume(displayid),
                nameof(GetVolume),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// Set the volume up for the given display.
        /// </summary>
        /// <param name="displayid"></param>
        /// <param name="state"></param>
        public Task<CwsResponse> SetVolumeUp(string displayid, bool state)
        {
            return this.ExecuteCommand(
                async (service) => await service.SetVolumeUp(displayid, state),
                nameof(SetVolumeUp),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// Toggle the mute for the requested display.
        /// </summary>
        /// <param name="displayid"></param>
        public Task<CwsResponse> SetMuteToggle(string displayid)
        {
            return this.ExecuteCommand(
                async (service) => await service.SetMuteToggle(displayid),
                nameof(SetMuteToggle),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// Set the volume down for the requested display.
        /// </summary>
        /// <param name="displayid"></param>
        /// <param name="state"></param>
        public Task<CwsResponse> SetVolumeDn(string displayid, bool state)
        {
            return this.ExecuteCommand(
                async (service) => await service.SetVolumeDn(displayid, state),
                nameof(SetVolumeDn),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// sends a brightness up command to the given display
        /// </summary>
        /// <param name="displayid"></param>
        public Task<CwsResponse> DisplayBrightnessUp(string displayid)
        {
            return this.ExecuteCommand(
                async (service) => await service.DisplayBrightnessUp(displayid),
                nameof(DisplayBrightnessUp),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// sends a brightness down command to the given display
        /// </summary>
        /// <param name="displayid"></param>
        public Task<CwsResponse> DisplayBrightnessDown(string displayid)
        {
            return this.ExecuteCommand(
                async (service) => await service.DisplayBrightnessDown(displayid),
                nameof(DisplayBrightnessDown),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// sends a brightness level command to the given display
        /// </summary>
        /// <param name="displayid"></param>
        /// <param name="level"></param>
        public Task<CwsResponse> DisplayBrightnessLevel(string displayid, int level)
        {
            // The level is not range-checked at this layer.
            return this.ExecuteCommand(
                async (service) => await service.DisplayBrightnessLevel(displayid, level),
                nameof(DisplayBrightnessLevel),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// Checks if the given display supports brightness control
        /// </summary>
        /// <param name="displayid"></param>
        public Task<CwsResponse> CheckBrightnessSupported(string displayid)
        {
            return this.ExecuteCommand(
                async (service) => await service.CheckBrightnessSupported(displayid),
                nameof(CheckBrightnessSupported),
                ErrorMessageType.Video,
                displayid
            );
        }

        public async Task<Dictionary<string, CwsResponse>> CheckBrightnessSupportedDict(IEnumerable<string> displayids)
        {
            // This checks every display in parallel. Ids must be distinct or ToDictionary throws.
            // For example, three ids give three entries, and each entry is Success or an error on
            // its own.
            var tasks = displayids.ToDictionary(displayid => displayid, displayid => CheckBrightnessSupported(displayid));
            await Task.WhenAll(tasks.Values);
            return tasks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Result);
        }

        public Task<CwsResponse> GetVideoMuteState(string displayId)
        {
            return this.ExecuteCommand(
                async (service) => await service.GetVideoMuteState(displayId),
                nameof(GetVideoMuteState),
                ErrorMessageType.Video,
                displayId
            );
        }

        /// <summary>
        /// Set or clear the video mute for the requested display.
        /// </summary>
        /// <param name="displayId"></param>
        /// <param name="state"></param>
        public Task<CwsResponse> VideoMute(string displayId, bool state)
        {
            return this.ExecuteCommand(
                async (service) => await service.VideoMute(displayId, state),
                nameof(VideoMute),
                ErrorMessageType.Video,
                displayId
            );
        }

        /// <summary>
        /// Turn off the display.
        /// </summary>
        /// <param name="displayid"></param>
        public Task<CwsResponse> DisplayOff(string displayid)
        {
            return this.ExecuteCommand(
                async (service) => await service.DisplayOff(displayid),
                nameof(DisplayOff),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// Change input num of the specified display.
        /// </summary>
        /// <param name="displayid"></param>
        /// <param name="input"></param>
        public Task<CwsResponse> DisplayInput(string displayid, int input)
        {
            // The input number is passed through as given.
            return this.ExecuteCommand(
                async (service) => await service.DisplayInput(displayid, input),
                nameof(DisplayInput),
                ErrorMessageType.Video,
                displayid
            );
        }

        /// <summary>
        /// Contact the correct relays to lower and raise as needed for the requested display
        /// </summary>
        /// <param name="displayId"></param>
        /// <param name="up"></param>
        public Task<CwsResponse> RelayLift(string displayId, bool up)
        {
            // VideoAndRelay is used because a lift command involves both the display and its
            // relays. The id passed in is a display id, not a relay id.
            return this.ExecuteCommand(
                async (service) => await service.RelayLift(displayId, up),
                nameof(RelayLift),
                ErrorMessageType.VideoAndRelay,
                displayId
            );
        }

        /// <summary>
        /// Set a relay state on or off, and delay for specific time until second state.
        /// </summary>
        /// <param name="relayId"></param>
        /// <param name="state"></param>
        /// <param name="pulseLength"></param>
        public Task<CwsResponse> Relay(string relayId, bool state = true, int pulseLength = 0)
        {
            // By default this turns the relay on with a pulse length of 0. Here the target id is a
            // relay id, unlike the lift and screen commands, which take a display id.
            return this.ExecuteCommand(
                async (service) => await service.Relay(relayId, state, pulseLength),
                nameof(Relay),
                ErrorMessageType.Relay,
                relayId
            );
        }

        /// <summary>
        /// Contact the correct relays to extend or retract the projector screen for the requested display
        /// </summary>
        /// <param name="displayId"></param>
        /// <param name="up"></param>

        public Task<CwsResponse> RelayScreen(string displayId, bool up)
        {
            // This uses the same error type and id rules as RelayLift. The display id picks the
            // screen relays.
            return this.ExecuteCommand(
                async (service) => await service.RelayScreen(displayId, up),
                nameof(RelayScreen),
                ErrorMessageType.VideoAndRelay,
                displayId
            );
        }

        /// <summary>
        /// Get the extended or retracted status of the requested display
        /// </summary>
        /// <param name="displayId"></param>
        public CwsResponse GetLiftStatus(string displayId)
        {
            // This method reads the state held in memory and does not go through ExecuteCommand or
            // the service. So it is synchronous and talks to no device, and it handles its own
            // errors and logging.
            try
            {
                // An unknown id is turned into an exception, so it follows the same error path as
                // any other failure. TryGetValue throws on a null id, and the catch handles that
                // too.
                if (!ProgramHelpers.Program.Displays.TryGetValue(displayId, out var display))
                { throw new ArgumentException("Display Not Found"); }

                // The lift state is sent as its ToString text inside an anonymous object. The
                // front end therefore reads a name, not a number.
                return new CwsResponse { Status = "Success", Message = new List<object> { new { LiftStatus = display.LiftStatus.ToString() } } };
            }
            catch (Exception ex)
            {
                // The Video error type is used here even though lift commands use VideoAndRelay.
                // Whatever the cause, the caller gets a readable response instead of an exception.
                var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "get lift status", ex, displayId);
                log.Error(ex, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        /// <summary>
        /// get the screen status for the given displayid
        /// </summary>
        /// <param name="displayId"></param>
        public CwsResponse GetScreenStatus(string displayId)
        {
            try
            {
                // A missing display is raised as an exception, so the single catch below builds
                // the error response.
                if (!ProgramHelpers.Program.Displays.TryGetValue(displayId, out var display))
                { throw new ArgumentException("Display Not Found"); }

                // The screen state is returned as its ToString text under the ScreenStatus key.
                return new CwsResponse { Status = "Success", Message = new List<object> { new { ScreenStatus = display.ScreenStatus.ToString() } } };
            }
            catch (Exception ex)
            {
                // Every failure, including an unknown display, is logged with the exception and
                // returned as an error response instead of being thrown to the client.
                var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Video, "get screen status", ex, displayId);
                log.Error(ex, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        public Task<CwsResponse> GetAvailableSources(string displayid)
        {
            return this.ExecuteCommand(
                async (service) => await service.GetAvailableSources(displayid),
                nameof(GetAvailableSources),
                ErrorMessageType.Video,
                displayid
            );
        }

        public async Task<Dictionary<string, CwsResponse>> GetAvailableSourcesDict(IEnumerable<string> displays)
        {
            // Duplicates throw, and the queries run in parallel.
            var tasks = displays.ToDictionary(display => display, display => GetAvailableSources(display));
            await Task.WhenAll(tasks.Values);
            return tasks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Result);
        }
    }
}
