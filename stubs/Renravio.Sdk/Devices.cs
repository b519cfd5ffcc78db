// Stand-in for the controller SDK's device types (RenravioInterfaces.Devices).
namespace RenravioInterfaces.Devices;

/// <summary>
/// A device's data; a field left null is not changed by an update.
/// </summary>
public class DeviceDto
{
    public string Id { get; set; }
    public string? Name { get; set; }
    public Dictionary<string, string>? Metadata { get; set; }
}

/// <summary>
/// A device of the site (feature, air-flow system, entry system), listed by GetDevices.
/// </summary>
public interface IDevice
{
    string Id { get; }
    string Name { get; set; }
    Dictionary<string, string> Metadata { get; set; }
    Task SetCommand(string command, string value);
}
