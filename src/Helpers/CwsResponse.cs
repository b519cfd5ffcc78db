/*
 * Holds a JSON reply's status text and message list; a missing key leaves its property null.
 */
using Newtonsoft.Json;

namespace Renravio.Core.Sub.Helpers;

public class CwsResponse
{
	[JsonProperty("status")]
	public string? Status { get; set; }

	[JsonProperty("message")]
	public List<object>? Message { get; set; }
}
