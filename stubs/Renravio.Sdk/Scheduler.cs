// Stand-in for the controller SDK's scheduler types (RenravioInterfaces, RenravioInterfaces.Scheduler)
// and for the controller's scheduler service: it keeps the scheduled events and fires each one when
// it is due, once at its StartAt (unix seconds) or at every time its Cron rule names (5 fields, or 6
// with seconds first; computed with the Cronos package in the site's time zone).
using Cronos;

namespace RenravioInterfaces.Scheduler
{
    public interface ISleepTimerDto
    {
    }

    /// <summary>
    /// Keeps the scheduled events by id and hands each due one to the program.
    /// </summary>
    public class ScheduleService
    {
        private static readonly TimeSpan LongestWait = TimeSpan.FromHours(1);
        private readonly Func<ScheduleObject, Task> _due;
        private readonly TimeZoneInfo _timeZone;
        private readonly Dictionary<string, (ScheduleObject Event, CancellationTokenSource Timer)> _events = new();

        public ScheduleService(Func<ScheduleObject, Task> due, TimeZoneInfo timeZone)
        {
            _due = due;
            _timeZone = timeZone;
        }

        /// <summary>Stores the event (an event without an id gets one) and arms it.</summary>
        public Task<ScheduleObject> AddSheduleEvent(ScheduleObject obj)
        {
            if (string.IsNullOrEmpty(obj.Id))
                obj.Id = Guid.NewGuid().ToString();
            Store(obj);
            return Task.FromResult(obj);
        }

        /// <summary>Replaces the stored event of the same id and arms it again.</summary>
        public Task UpdateScheduleEvnet(ScheduleObject obj)
        {
            lock (_events)
                if (!_events.ContainsKey(obj.Id ?? ""))
                    throw new KeyNotFoundException($"Scheduled event {obj.Id} not found");
            Store(obj);
            return Task.CompletedTask;
        }

        public Task RemoveScheduleEvent(ScheduleObject obj)
        {
            lock (_events)
            {
                if (!_events.Remove(obj.Id ?? "", out var stored))
                    throw new KeyNotFoundException($"Scheduled event {obj.Id} not found");
                stored.Timer.Cancel();
            }
            return Task.CompletedTask;
        }

        public Task<List<ScheduleObject>> GetAllScheduleEvents()
        {
            lock (_events)
                return Task.FromResult(_events.Values.Select(e => e.Event).ToList());
        }

        private void Store(ScheduleObject obj)
        {
            var first = Next(obj, DateTimeOffset.UtcNow); // a bad Cron rule throws here, before anything is stored
            lock (_events)
            {
                if (_events.Remove(obj.Id, out var old))
                    old.Timer.Cancel();
                var timer = new CancellationTokenSource();
                _events[obj.Id] = (obj, timer);
                _ = Run(obj, first, timer.Token);
            }
        }

        /// <summary>The event's next time after the given one, or null when it has none.</summary>
        private DateTimeOffset? Next(ScheduleObject obj, DateTimeOffset after)
        {
            if (!string.IsNullOrWhiteSpace(obj.Cron))
            {
                var fields = obj.Cron.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
                return CronExpression.Parse(obj.Cron, fields == 6 ? CronFormat.IncludeSeconds : CronFormat.Standard)
                    .GetNextOccurrence(after, _timeZone);
            }
            var at = DateTimeOffset.FromUnixTimeSeconds(obj.StartAt);
            return obj.StartAt > 0 && at > after ? at : null;
        }

        private async Task Run(ScheduleObject obj, DateTimeOffset? due, CancellationToken token)
        {
            try
            {
                while (due is { } time)
                {
                    for (var wait = time - DateTimeOffset.UtcNow; wait > TimeSpan.Zero; wait = time - DateTimeOffset.UtcNow)
                        await Task.Delay(wait < LongestWait ? wait : LongestWait, token);
                    await _due(obj);
                    due = Next(obj, time);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Serilog.Log.ForContext<ScheduleService>().Error(e, "Scheduled event {Id} failed", obj.Id);
            }
        }
    }
}

namespace RenravioInterfaces
{
    /// <summary>
    /// One action of a scheduled event: its type and its parameters.
    /// </summary>
    public class ActionsObject
    {
        public string Type { get; set; }
        public List<string> Parameters { get; set; } = new();
        public Dictionary<string, string> Options { get; set; } = new();
    }

    /// <summary>
    /// A scheduled event: when it runs (StartAt in unix seconds, or a Cron rule), whether it is
    /// enabled, its options and its actions, run in order.
    /// </summary>
    public class ScheduleObject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public string Cron { get; set; }
        public long StartAt { get; set; }
        public Dictionary<string, string> Options { get; set; } = new();
        public List<ActionsObject> Actions { get; set; } = new();
    }
}
