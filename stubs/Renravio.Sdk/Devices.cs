// Stand-in for the controller SDK's device types (RenravioInterfaces.Devices).
namespace RenravioInterfaces.Devices;

public class DeviceDto
{
    public string Id { get; set; }
}
