/*
 * Describes one room, group or multi-TV by id and name, with arrays of ids for its displays, zones
 * and other linked devices, and single ids for lights, shades and climate.
 */
namespace Renravio.Core.Sub.Helpers;

/// <summary>
/// Information about room, group or multitv
/// </summary>
public class GroupInfo
{
	public string? Id { get; set; }
	public string[]? DisplayIds { get; set; }
	public string[]? ZoneIds { get; set; }
	public string? LightId { get; set; }
	public string? ShadeId { get; set; }
	public string? ClimateId { get; set; }
	public string? Name { get; set; }

	/// <summary>
	/// The possible GroupType values; GroupType itself is a free string and this class does not
	/// check it against them.
	/// </summary>
	private const string GroupTypeRoom = "room";
	private const string GroupTypeGroup = "group";
	private const string GroupTypeMultiTv = "multiTv";

	public string? GroupType { get; set; }
	public bool IsUserEditable { get; set; }
	public string[]? FireFeatureIds { get; set; }
	public string[]? WaterFeatureIds { get; set; }
	public string[]? AirFlowSystemIds { get; set; }
	public string[]? EntryIds { get; set; }
}
