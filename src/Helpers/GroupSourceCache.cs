using System.Collections.Concurrent;

namespace Renravio.Core.Sub.Helpers;

/// <summary>
/// Thread-safe cache for tracking current sources per zone/display within a group.
/// Uses ConcurrentDictionary to avoid explicit locking, and provides atomic operations
/// for change detection and broadcasting.
/// </summary>
public class GroupSourceCache
{
	// Key: zone ID or display ID, Value: current source ID
	public ConcurrentDictionary<string, string> AudioZoneSources { get; set; } = new();
	/// <summary>
	/// Keyed by display ID, unlike the audio map, which is keyed by zone ID.
	/// </summary>
	public ConcurrentDictionary<string, string> VideoZoneSources { get; set; } = new();

	// Track the last broadcasted state signature to detect meaningful changes
	public string? LastBroadcastSignature { get; set; }

	// Lock object for atomic broadcast operations (signature check + broadcast)
	public object BroadcastLock { get; } = new();
}
