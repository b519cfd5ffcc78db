using RenravioInterfaces;

namespace Renravio.Core.Sub.Program;

/// <summary>
/// Sleep timers: a group's timer is a one-shot scheduled event, due the given minutes from now,
/// whose action (SLEEPTIMEREXPIRE, or CUSTOMSLEEPTIMEREXPIRE for a custom one) carries this
/// processor's id and the group id and turns the group's source off through the TriggerHandler.
/// A group has one timer at most: arming it again replaces it.
/// </summary>
public partial class SystemProgram
{
    private readonly Dictionary<string, long> _sleepTimersDueAt = new();

    private static string SleepTimerEventId(string groupId) => "sleeptimer-" + groupId;

    public void AddUdsSleepTimer(string groupId, int timeoutMinutes, bool custom)
    {
        var dueAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + timeoutMinutes * 60L;
        Scheduler.AddSheduleEvent(new ScheduleObject
        {
            Id = SleepTimerEventId(groupId),
            Name = "Sleep timer " + groupId,
            Enabled = true,
            StartAt = dueAt,
            Actions =
            [
                new ActionsObject
                {
                    Type = custom ? TriggerHandler.CustomSleepTimerExpireTrigger : TriggerHandler.SleepTimerExpireTrigger,
                    Parameters = [ProcessorId, groupId]
                }
            ]
        }).GetAwaiter().GetResult();
        lock (_sleepTimersDueAt)
            _sleepTimersDueAt[groupId] = dueAt;
        _log.Information("Sleep timer of group {GroupId} set to {Minutes} minutes", groupId, timeoutMinutes);
    }

    public void DeleteUdsSleepTimer(string groupId)
    {
        lock (_sleepTimersDueAt)
            if (!_sleepTimersDueAt.Remove(groupId))
                return;
        Scheduler.RemoveScheduleEvent(new ScheduleObject { Id = SleepTimerEventId(groupId) }).GetAwaiter().GetResult();
        _log.Information("Sleep timer of group {GroupId} cancelled", groupId);
    }

    /// <summary>The seconds left on the group's sleep timer; 0 when none is armed or it has run out.</summary>
    public float GetUdsSleepTimerInfo(string groupId)
    {
        lock (_sleepTimersDueAt)
            return _sleepTimersDueAt.TryGetValue(groupId, out var dueAt)
                ? Math.Max(0, (dueAt * 1000 - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) / 1000f)
                : 0;
    }
}
