/*
 * Carries a sleep-timer request for a group; the nullable isCustomSleep may be left unset.
 */
using RenravioInterfaces.Scheduler;

namespace Renravio.Core.Sub.Models
{
    public class SleepTimerDto : ISleepTimerDto
    {
        public string GroupId { get; set; }
        public int SleepInMinutes { get; set; }
        public bool? isCustomSleep { get; set; }
    }
}
