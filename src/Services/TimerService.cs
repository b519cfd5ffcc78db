/*
 * Starts, clears and queries per-group sleep timers by delegating to ProgramHelpers.Program. Each
 * call is wrapped so that exceptions are logged and returned as a failed ServiceResult carrying a
 * CwsResponse, instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Renravio.Core.Sub.Models;
using Serilog;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models.Groups;
using Innovative.SolarCalculator;

namespace Renravio.Core.Sub.Services // Sub-specific namespace
{
    public class TimerService : ITimerService
    {
        /// <summary>
        /// ForContext tags every log event from this class with its source type, so filtering by
        /// TimerService isolates timer errors.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<TimerService>();


        // --- Sub-specific Implementation ---
        // Manages timers based on system-specific objects (Groups) and errors directly.

        public async Task<ServiceResult<object>> SetSleepTimer(GroupId groupId, int timeoutMinutes)
        {
            try
            {
                string JobId = "";
                // Zero means clear the timer. Any other value, including a negative one, goes to
                // AddUdsSleepTimer unchecked.
                if (timeoutMinutes == 0)
                {
                    ProgramHelpers.Program.DeleteUdsSleepTimer(groupId);
                }
                else
                {
                    ProgramHelpers.Program.AddUdsSleepTimer(groupId, timeoutMinutes, false);
                }

                // On success, the payload is an anonymous object with a JobId property.
                var data = new { JobId = JobId };
                return ServiceResult<object>.Success(data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SetSleepTimer Exception for group {GroupId} with timeout {Timeout}", groupId, timeoutMinutes);
                // The error payload pairs the exception message with its stack trace, so callers
                // get both in Message.
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { error = ex.Message }, new { parent = ex.StackTrace } }
                };
                return ServiceResult<object>.Failure(errorResponse);
            }
        }
        public ServiceResult<object> GetSleepTimer(GroupId groupId)
        {
            try
            {
                // The group's remaining time is passed back unchanged, as seconds in a float.
                float remainingSeconds = ProgramHelpers.Program.GetUdsSleepTimerInfo(groupId);
                var data = new { TimeRemainingSeconds = remainingSeconds };
                return ServiceResult<object>.Success(data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetSleepTimer Exception for group {GroupId}", groupId);
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { error = ex.Message }, new { parent = ex.StackTrace } }
                };
                // Lookup failures use the same error payload shape as SetSleepTimer.
                return ServiceResult<object>.Failure(errorResponse);
            }
        }
    }
}
