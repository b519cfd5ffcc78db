// Stand-in for the message-queue helpers (Nova.Services.MessageQueueHelpers) and the message types
// of the controller SDK (RenravioInterfaces.Messages): a broker that keeps what was published, in
// order, and logs it. Nothing leaves the program.
using System.Collections.Concurrent;
using Serilog;

namespace Nova.Services.MessageQueueHelpers.Models
{
    public static class Topics
    {
        public const string AudioRequest = "audio-request";
        public const string DoorbellRing = "doorbell-ring";
    }
}

namespace Nova.Services.MessageQueueHelpers.Services
{
    public static class KafkaProducerService
    {
        /// <summary>Every message published, with its topic, oldest first.</summary>
        public static ConcurrentQueue<(string Topic, object Message)> Published { get; } = new();

        public static Task PublishAsync(string topic, object message)
        {
            Published.Enqueue((topic, message));
            Log.ForContext(typeof(KafkaProducerService)).Information("Published to {Topic}: {@Message}", topic, message);
            return Task.CompletedTask;
        }
    }
}

namespace RenravioInterfaces.Messages
{
    /// <summary>An audio zone's current source, as told to the other services.</summary>
    public class AudioZoneInfo
    {
        public string Id { get; set; }
        public string CurrentSourceId { get; set; }
        public string ProcessorId { get; set; }
    }
}
