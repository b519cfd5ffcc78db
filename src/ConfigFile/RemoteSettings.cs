using System;
using System.Collections.Generic;


namespace Renravio.Core.Sub.ConfigFile;

/// <summary>
/// No attributes here, so Newtonsoft matches JSON keys to property names (case-insensitively by
/// default).
/// </summary>
public class RemoteSettings
{
    public string Id { get; set; }
    public string Type { get; set; }
    public List<RemoteFlexButton> FlexButtons { get; set; }
    public string AreaId { get; set; }
    public bool IsGroup { get; set; }
    public string IpAddress { get; set; }
    /// <summary>
    /// Port is an int here, unlike IpSettings and DisplayControl, where the port is held as a
    /// string.
    /// </summary>
    public int Port { get; set; }
    public Dictionary<string, string> Options { get; set; }
    public Dictionary<string, string> Metadata { get; set; }
    public List<RemoteStyleConfiguration> KeypadStyles { get; set; }
}
/// <summary>
/// ButtonIndex is 1-based, so code that indexes a zero-based list must subtract one.
/// </summary>
public class RemoteFlexButton  // WARNING: In Renravio these are called Buttons not to be confused with standard buttons
{
    public int ButtonIndex { get; set; }  // The button index (1-Based)
    public string FunctionType { get; set; } // The unformatted 5 letter command
    public string FunctionId { get; set; }  // The id of the relay or shade that is being acted upon
    public string FunctionData { get; set; }  // The formatted command (ZYLD, ZSFT)
    public Dictionary<string, string> Options { get; set; } // The options used for this command (will need to refer to driver for specifics)
}

/// <summary>
/// Properties are init-only, so a style cannot be changed once it is built; Newtonsoft can still
/// set them when deserializing.
/// </summary>
public class RemoteStyleConfiguration
{
    public int StyleId { get; init; }                  // The style ID for this button style (Up to 20 supported)
    public string Name { get; init; }                  // Optional: User friendly name for this style
    public string ActiveColor { get; init; }           // The active button color.
    public string InactiveColor { get; init; }         // The inactive button color.
    public bool IsBuzzerEnabled { get; init; }         // Whether to allow the remote to buzz when pressed.
    public int HoldTime { get; init; }                 // Optional: If this is greater than zero, the button will behave as a "hold button", turning ON for this many milliseconds when pressed and then returning to the inactive state.
    /// <summary>
    /// SpecialFunction is handled as a bit value, so the listed flags are distinct bits.
    /// </summary>
    public int SpecialFunction { get; init; }          // Optional: Specifies the special function:  0x01 = Stop Repeat on Release, 0x02 = Group Master
    public int InterlockGroup { get; init; }           // Optional: Specifies the interlock group that should be engaged when this button is pressed. (Ignored if SpecialFunction is not 0x10)
}
