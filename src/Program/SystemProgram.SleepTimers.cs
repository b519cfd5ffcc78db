using Renravio.Core.Sub.Helpers;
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
    private static string SleepTimerEventId(string groupId) => "sleeptimer-" + groupId;

    public void AddUdsSleepTimer(string groupId, int timeoutMinutes, bool custom)
    {
        Scheduler.AddSheduleEvent(new ScheduleObject
        {
            Id = SleepTimerEventId(groupId),
            Name = "Sleep timer " + groupId,
            Enabled = true,
            StartAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + timeoutMinutes * 60L,
            Actions =
            [
                new ActionsObject
                {
                    Type = custom ? TriggerHandler.CustomSleepTimerExpireTrigger : TriggerHandler.SleepTimerExpireTrigger,
                    Parameters = [ProcessorId, groupId]
                }
            ]
        }).GetAwaiter().GetResult();
        _log.Information("Sleep timer of group {GroupId} set to {Minutes} minutes", groupId, timeoutMinutes);
    }

    public void DeleteUdsSleepTimer(string groupId)
    {
        var timer = ProgramHelpers.GetScheduleEventById(SleepTimerEventId(groupId)).GetAwaiter().GetResult();
        if (timer == null)
            return;
        Scheduler.RemoveScheduleEvent(timer).GetAwaiter().GetResult();
        _log.Information("Sleep timer of group {GroupId} cancelled", groupId);
    }

    /// <summary>The seconds left on the group's sleep timer; 0 when none is armed or it has run out.</summary>
    public float GetUdsSleepTimerInfo(string groupId)
    {
        var timer = ProgramHelpers.GetScheduleEventById(SleepTimerEventId(groupId)).GetAwaiter().GetResult();
        return timer == null ? 0 : Math.Max(0, timer.StartAt - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    }
}
