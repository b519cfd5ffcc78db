/*
 * Enumerations used by configuration: control platforms, QSC control kinds, relay actions and
 * address roles. Members carry implicit values in declaration order starting at zero, so
 * reordering them changes any stored numbers.
 */
namespace Renravio.Core.Sub.ConfigFile
{
    public enum ControlTypes
    {
        QSC,
        SimplWindows
    }

    public enum QscControlTypes
    {
        Gain,
        Mixer,
        Router,
        RoomCombiner,
        Ppower,
        Toggle,
        SnapShot,
        CustomGain,
        CustomMute,
        CustomToggle,
        CustomTrigger,
        MediaPlayer,
        GainRouter,
        GainStartup,
        CircaCustomGain
    }

    public enum RelayControlTypes
    {
        Pulse,
        Hold,
        Release
    }

    public enum IpAddressesType
    {
        Main,
        Redundant,
        Sub
    }

}
