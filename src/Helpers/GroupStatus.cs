/*
 * Carries a group's current, audio and video source ids plus per-zone and per-display source maps,
 * with lower camel case property names as written.
 */
using System.Text.Json.Serialization;

namespace Renravio.Core.Sub.Helpers;

/// <summary>
/// GroupStatus sent to HomeUI
/// </summary>
public class GroupStatus
{
	public string? currentSourceId { get; set; }
	public string? activeAudioSource { get; set; }
	public string? activeVideoSource { get; set; }
	public Dictionary<string, string>? zoneCurrentSources { get; set; }
	public Dictionary<string, string>? displayCurrentSources { get; set; }
}
