/*
 * Defines the object graph that Newtonsoft.Json fills from the site's JSON configuration. The root
 * model holds one list per subsystem, along with the zone, audio and video types nested under it.
 * A zone owns its audio controls, available sources and video outputs. Each video output carries a
 * display control, which in turn carries the command strings sent to the display. Properties map
 * to JSON keys through JsonProperty attributes where present and by their own names otherwise. A
 * missing key leaves references null and numbers zero, except for the root's lists, which start
 * empty.
 */
using System.Collections.Generic;

using Renravio.Core.Sub.ConfigFile;
using Newtonsoft.Json;

namespace Renravio.Core.Sub.ConfigFile;

/// <summary>
/// The site configuration: the root of the JSON file the program is built from.
/// </summary>
public class VirtualRgpConfigModel
{
    /// <summary>
    /// Each list starts empty, so a file that omits the key still yields an empty list rather than
    /// null.
    /// </summary>
    public List<ClimateConfig> ClimateZones { get; set; } = new();
    public List<FireFeature> FireFeatures { get; set; } = new();
    public List<WaterFeature> WaterFeatures { get; set; } = new();
    public List<AirFlowSystem> AirFlowSystems { get; set; } = new();
    public List<EntrySystem> EntrySystems { get; set; } = new();
    public List<Doorbell> Doorbells { get; set; } = new();
    public List<ZoneConfig> Zones { get; set; } = new();
    /// <summary>
    /// Lighting and shade areas share the ShadeAreaJson shape and are told apart only by the list
    /// that holds them.
    /// </summary>
    public List<ShadeAreaJson> LightingAreas { get; set; } = new();
    public List<ShadeAreaJson> ShadeAreas { get; set; } = new();
    public string ProcessorId { get; set; }
    /// <summary>
    /// Latitude and Longitude are doubles, so they read as 0 when absent. TimeZone is kept as the
    /// raw string from the file.
    /// </summary>
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string TimeZone { get; set; }
    public List<MixerInputMap> MixerMaps { get; set; } = new();
    public List<MicConfig> Microphones { get; set; } = new();
    public List<VideoWallConfig> VideoWalls { get; set; } = new();
    /// <summary>The relay chassis: each card's relays, keyed by relay id in Program.Relays.</summary>
    public List<ChassisSettings> Chassis { get; set; } = new();
    public List<SourceConfig> Sources { get; set; } = new();
    public List<Helpers.GroupInfo> Groups { get; set; } = new();
}

public class ZoneConfig
{
    [JsonProperty("AudioControls")]
    public List<AudioControl> AudioControls { get; set; }
    [JsonProperty("AvailableAudioSources")]
    public List<AudioZoneSourceConfig> AvailableAudioSources { get; set; }
    [JsonProperty("Id")]
    public string Id { get; set; }
    [JsonProperty("Name")]
    public string Name { get; set; }
    [JsonProperty("Video")]
    public List<VideoControl> Video { get; set; }
    [JsonProperty("MainVolumeName")]
    public string MainVolumeName { get; set; }
    /// <summary>
    /// The C# property Follows reads the JSON key "Followers". VideoControl maps these two names
    /// the opposite way.
    /// </summary>
    [JsonProperty("Followers")]
    public List<string> Follows { get; set; }
    /// <summary>
    /// This property has no attribute, so its key is its own name. Newtonsoft.Json parses the
    /// object's string keys into int: for example {"1":"Tuner"} gives key 1. A non-numeric key
    /// makes deserialization fail.
    /// </summary>
    public Dictionary<int, string> CascadeZoneInputMapping { get; set; }
    [JsonProperty("Options")]
    public Dictionary<string, string> Options { get; set; }
    [JsonProperty("Metadata")]
    public Dictionary<string, string> Metadata { get; set; }
}

public class AudioControl
{
    [JsonProperty("Name")]
    public string Name { get; set; }
    [JsonProperty("Id")]
    public string Id { get; set; }
    [JsonProperty("Type")]
    public string Type { get; set; }
    /// <summary>
    /// Output is an integer and reads as 0 when the key is missing.
    /// </summary>
    [JsonProperty("Output")]
    public int Output { get; set; }
    [JsonProperty("Metadata")]
    public Dictionary<string, string> Metadata { get; set; }
    [JsonProperty("Options")]
    public Dictionary<string, string> Options { get; set; }
}

public class VideoControl
{
    [JsonProperty("DisplayControl")]
    public DisplayControl DisplayControl { get; set; }
    /// <summary>
    /// The C# property Followers reads the JSON key "Follows".
    /// </summary>
    [JsonProperty("Follows")]
    public List<string> Followers { get; set; }
    [JsonProperty("AudioFollowers")]
    public List<string> AudioFollowers { get; set; }
    [JsonProperty("EndPointIp")]
    public string EndPointIp { get; set; }
    /// <summary>
    /// EndPointPort and EndPointDriver have no attributes and read under their own names. The port
    /// is 0 when absent.
    /// </summary>
    public int EndPointPort { get; set; }
    public string EndPointDriver { get; set; }
    [JsonProperty("LiftControls")]
    public LiftControls LiftControls { get; set; }
    [JsonProperty("Name")]
    public string Name { get; set; }
    [JsonProperty("Username")]
    public string Username { get; set; }
    [JsonProperty("Password")]
    public string Password { get; set; }
    [JsonProperty("Id")]
    public string Id { get; set; }
    /// <summary>
    /// AvailableSources is read from the key "AvailableSourceId", which must hold an array of
    /// source objects, not a single id.
    /// </summary>
    [JsonProperty("AvailableSourceId")]
    public List<ZoneSourceConfig> AvailableSources { get; set; }
    public Dictionary<string, string> CascadeDisplayInputMapping { get; set; }
    [JsonProperty("PowerOnDelay")]
    public int? PowerOnDelay { get; set; }
    [JsonProperty("PowerOnMultiple")]
    public int? PowerOnMultiple { get; set; }
    [JsonProperty("PowerOffMultiple")]
    public int? PowerOffMultiple { get; set; }
    [JsonProperty("InputDelay")]
    public int? InputDelay { get; set; }
    [JsonProperty("Options")]
    public Dictionary<string, string> Options { get; set; }
    [JsonProperty("Metadata")]
    public Dictionary<string, string> Metadata { get; set; }
}

public class DisplayControl
{
    [JsonProperty("ControlCommands")]
    public ControlCommands ControlCommands { get; set; }
    [JsonProperty("ControlType")]
    public string ControlType { get; set; }
    [JsonProperty("IpId")]
    public string IpId { get; set; }
    /// <summary>
    /// Port is a string here, while RelaySettings stores its port as an int.
    /// </summary>
    [JsonProperty("Port")]
    public string Port { get; set; }
    [JsonProperty("IpAddress")]
    public string IpAddress { get; set; }
    /// <summary>
    /// Delimeter, PollCommand and IsOnlyBytes rely on their property names as keys. IsOnlyBytes is
    /// false when absent.
    /// </summary>
    public string Delimeter { get; set; }
    public string PollCommand { get; set; }
    public bool IsOnlyBytes { get; set; }
}

public class ControlCommands
{
    /// <summary>
    /// Each command is a raw string, null when the file gives no entry for it.
    /// </summary>
    [JsonProperty("InputHdmi1")]
    public string InputHdmi1 { get; set; }
    [JsonProperty("InputHdmi2")]
    public string InputHdmi2 { get; set; }
    [JsonProperty("InputHdmi3")]
    public string InputHdmi3 { get; set; }
    [JsonProperty("InputHdmi4")]
    public string InputHdmi4 { get; set; }
    [JsonProperty("PowerOff")]
    public string PowerOff { get; set; }
    [JsonProperty("PowerOn")]
    public string PowerOn { get; set; }
    [JsonProperty("VideoMuteOn")]
    public string VideoMuteOn { get; set; }
    [JsonProperty("VideoMuteOff")]
    public string VideoMuteOff { get; set; }
    /// <summary>
    /// Mute, VolumeUp and VolumeDown have no attributes and read under their own names.
    /// </summary>
    public string Mute { get; set; }
    public string VolumeUp { get; set; }
    public string VolumeDown { get; set; }
    [JsonProperty("BrightnessUp")]
    public string BrightnessUp { get; set; }
    [JsonProperty("BrightnessDown")]
    public string BrightnessDown { get; set; }
    [JsonProperty("BrightnessLevel")]
    public string BrightnessLevel { get; set; }
}
