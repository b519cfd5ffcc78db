/*
 * Describes one relay: its number, network endpoint, control settings and metadata. None of the
 * properties has an attribute, so each reads from the JSON key of the same name.
 */
using System.Collections.Generic;


namespace Renravio.Core.Sub.ConfigFile;

public class RelaySettings
{
    public string Id { get; set; }
    public int Number { get; set; }
    public string IpAddress { get; set; }
    public int Port { get; set; }
    public string ControlType { get; set; }
    public string ControlCommand { get; set; }
    public string ControlMaster { get; set; }
    public Dictionary<string, string> Metadata { get; set; }
}
