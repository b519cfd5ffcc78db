// Stand-in for the controller SDK's climate types (RenravioInterfaces.Climate).
namespace RenravioInterfaces.Climate;

/// <summary>
/// A climate zone's mode and setpoints; a field left null is not changed by an update.
/// </summary>
public class ClimateZoneDto
{
    public string Id { get; set; }
    public int? Mode { get; set; }
    public int? CoolSetPoint { get; set; }
    public int? HeatSetPoint { get; set; }
    public int? AutoSetPoint { get; set; }
}
