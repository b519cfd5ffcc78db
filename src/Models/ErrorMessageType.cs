/*
 * Lists eighteen areas, with VideoAndRelay its own member beside Video and Relay. Video, as member
 * 0, is the default.
 */
namespace Renravio.Core.Sub.Models
{
    public enum ErrorMessageType
    {
        Video,
        Relay,
        VideoAndRelay,
        VideoWall,
        Audio,
        AudioShow,
        AudioControls,
        SourceControl,
        SourceInfo,
        Shades,
        Lights,
        Groups,
        Devices,
        Climate,
        FireFeatures,
        EntrySystems,
        AirFlowSystems,
        WaterFeatures
    }
}
