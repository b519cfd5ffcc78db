/*
 * Declares display and video-wall operations: routing, wall presets and layers, display volume,
 * brightness, video mute, power, input, lift and screen relays, and available sources. Every
 * member returns Task<ServiceResult> except the four that return a dictionary. Those four run
 * synchronously and key their CwsResponse values by DisplayId or, for available sources, by
 * string.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Displays;
using Renravio.Core.Sub.Models.Relays;
using Renravio.Core.Sub.Models.Sources;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface IZoneVideoService
    {
        /// <summary>
        /// Takes many displays but a single source, and returns without the Task wrapper that
        /// SetRoute uses.
        /// </summary>
        public Dictionary<DisplayId, CwsResponse> SetRouteDict(IEnumerable<DisplayId> displays,SourceId sourceid);
        public Task<ServiceResult> SetRoute(DisplayId displayid, SourceId sourceid);
        public Task<ServiceResult> RebootDisplay(DisplayId displayId);
        public Task<ServiceResult> VideoWallPowerOff(WallId wallId);
        public Task<ServiceResult> VideoWallPower(WallId wallId, bool state);
        public Task<ServiceResult> RebootVideoWall(WallId wallId);
        public Task<ServiceResult> GetVideoWallPreset(WallId wallId);
        public Task<ServiceResult> GetVideoWallPreviewPreset(WallId wallId);
        public Task<ServiceResult> GetVideoWallLayer(WallId wallid, string layerId);
        /// <summary>
        /// The layer batch queries return Task&lt;ServiceResult&gt; rather than a dictionary, and
        /// take their layer ids as strings.
        /// </summary>
        public Task<ServiceResult> GetVideoWallLayerDict(WallId wallid, IEnumerable<string> layerids);
        public Task<ServiceResult> GetVideoWallPreviewLayer(WallId wallid, string layerId);
        public Task<ServiceResult> GetVideoWallPreviewLayerDict(WallId wallid, IEnumerable<string> layerids);
        /// <summary>
        /// This and SetVideoWallProgramLayer take the same wall, display and source arguments. The
        /// preset setters below follow the same plain and Program split, using an int preset
        /// number.
        /// </summary>
        public Task<ServiceResult> SetVideoWallLayer(WallId wallId, DisplayId displayid, SourceId sourceid);
        public Task<ServiceResult> SetVideoWallProgramLayer(WallId wallId, DisplayId displayid, SourceId sourceid);
        public Task<ServiceResult> TakeVideoWallLayer(WallId wallId);
        public Task<ServiceResult> TakeVideoWallPresets(WallId wallId);
        public Task<ServiceResult> SetVideoWallPreset(WallId wallId, int presetNumber);
        public Task<ServiceResult> SetVideoWallProgramPreset(WallId wallId, int presetNumber);
        public Task<ServiceResult> GetRoute(DisplayId displayid);
        public Dictionary<DisplayId, CwsResponse> GetRouteDict(IEnumerable<DisplayId> displays);
        public Task<ServiceResult> SetVolume(DisplayId displayid, int level);
        public Task<ServiceResult> GetVolume(DisplayId displayid);
        /// <summary>
        /// Volume up and down take a bool state, while mute is only a toggle with no argument.
        /// </summary>
        public Task<ServiceResult> SetVolumeUp(DisplayId displayid, bool state);
        public Task<ServiceResult> SetMuteToggle(DisplayId displayid);
        public Task<ServiceResult> SetVolumeDn(DisplayId displayid, bool state);
        public Task<ServiceResult> DisplayBrightnessUp(DisplayId displayid);
        public Task<ServiceResult> DisplayBrightnessDown(DisplayId displayid);
        public Task<ServiceResult> DisplayBrightnessLevel(DisplayId displayid, int level);
        public Task<ServiceResult> CheckBrightnessSupported(DisplayId displayid);
        public Dictionary<DisplayId, CwsResponse> CheckBrightnessSupportedDict(IEnumerable<DisplayId> displayids);
        public Task<ServiceResult> GetVideoMuteState(DisplayId displayId);
        public Task<ServiceResult> VideoMute(DisplayId displayId, bool state);
        public Task<ServiceResult> DisplayOff(DisplayId displayid);
        /// <summary>
        /// The input is a plain int, not a SourceId as in SetRoute.
        /// </summary>
        public Task<ServiceResult> DisplayInput(DisplayId displayid, int input);

        //RELAYS
        public Task<ServiceResult> RelayLift(DisplayId displayId, bool up);
        /// <summary>
        /// With only a RelayId given, the defaults send state true and a pulse length of 0.
        /// </summary>
        public Task<ServiceResult> Relay(RelayId relayId, bool state = true, int pulseLength = 0);
        public Task<ServiceResult> RelayScreen(DisplayId displayId, bool up);

        //Available Sources
        public Task<ServiceResult> GetAvailableSources(DisplayId displayid);
        /// <summary>
        /// Keys results by string rather than by DisplayId.
        /// </summary>
        public Dictionary<string, CwsResponse> GetAvailableSourcesDict(IEnumerable<DisplayId> displays);
    }
}
