/*
 * Settable fields for a doorbell ID, an entry system ID, both plain strings, and a DndState flag.
 */
using Nova.Services.MessageQueueHelpers;

namespace Renravio.Core.Sub.Models.Doorbell;

public class DoorbellRingMessage
{
	public string DoorbellId { get; set; }
	public string EntrySystemId { get; set; }
    public bool DndState {  get; set; }
}
