using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Groups;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    /// <summary>
    /// Provides methods for setting and checking the status of a group's sleep timer.
    /// </summary>
    public interface ITimerService
    {
        /// <summary>
        /// Unlike the query, setting the timer is asynchronous; timeoutMinutes is the sleep delay
        /// in minutes.
        /// </summary>
        public Task<ServiceResult<object>> SetSleepTimer(GroupId groupId, int timeoutMinutes);
        /// <summary>
        /// Reads the current timer state synchronously.
        /// </summary>
        public ServiceResult<object> GetSleepTimer(GroupId groupId);

    }
}
