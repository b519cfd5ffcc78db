/*
 * A SignalR hub that lets clients add, update, remove, list and manually trigger schedule events,
 * and ask for astronomical clock data. Add, update and remove call Program.Scheduler first, then
 * tell every other connected client through AddNewSchedule, UpdateSchedule or DeleteSchedule, so
 * the caller learns the outcome only from the returned CwsResponse. The astronomical methods build
 * a new AstronomicalClock from the ProgramHelpers location and time zone on each call, so the hub
 * keeps no state between calls apart from its logger.
 */
using Microsoft.AspNetCore.SignalR;
using Renravio.Core.Sub.Helpers;
using RenravioInterfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.SignalR.Scheduler
{
    using static Renravio.Core.Sub.Helpers.ProgramHelpers;
    public class ScheduledEvents : HubWithMetrics
    {
        /// <summary>
        /// Logger tagged with this class as its source context; it is written to only from the
        /// catch blocks below.
        /// </summary>
        private readonly ILogger log = Log.ForContext<ScheduledEvents>();
        /// <summary>
        /// Overrides the base hub's label hook, returning "scheduler".
        /// </summary>
        protected override string GetMetricLabel() => "scheduler";

        /// <summary>
        /// There is no try block here, so a failure in the scheduler or the broadcast reaches the
        /// caller as a hub error rather than as an Error response.
        /// </summary>
        public async Task<CwsResponse> AddScheduleEvent(ScheduleObject obj)
        {
            // Cron and StartAt are mutually exclusive, and a StartAt of zero or less counts as
            // unset: a non-empty Cron with StartAt 0 passes, while the same Cron with StartAt 5 is
            // rejected before the scheduler is touched.
            if (!string.IsNullOrEmpty(obj.Cron) && obj.StartAt > 0)
            {
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<dynamic>
                    {
                            new { Error = "Cron and StartAt cannot be used together" }
                    }
                };
            }
            // The event the scheduler returns, not the incoming obj, is both broadcast and
            // returned to the caller.
            var scheduleEvent = await Program.Scheduler.AddSheduleEvent(obj);
            // Others excludes the calling connection, which gets the result through the return
            // value instead.
            await Clients.Others.SendAsync("AddNewSchedule", scheduleEvent);
            return new CwsResponse
            {
                Status = "Success",
                Message = new List<dynamic>
                {
                    new { scheduleEvent }
                }
            };
        }

        public bool GetAstronomicalStatus()
        {
            // Uses local DateTime.Now, so the answer depends on the server clock at the moment of
            // the call.
            AstronomicalClock c = new AstronomicalClock(ProgramHelpers.Latitude, ProgramHelpers.Longitude, ProgramHelpers.TimeZone, DateTime.Now);
            return c.Enabled;
        }

        public AstronomicalClockDto GetAstronomicalInfoNow()
        {
            AstronomicalClock c = new AstronomicalClock(ProgramHelpers.Latitude, ProgramHelpers.Longitude, ProgramHelpers.TimeZone, DateTime.Now);
            return c.Dto();
        }

        /// <summary>
        /// The given date is passed through unchanged, with no conversion between time zones.
        /// </summary>
        public AstronomicalClockDto GetAstronomicalInfo(DateTime date)
        {
            AstronomicalClock c = new AstronomicalClock(ProgramHelpers.Latitude, ProgramHelpers.Longitude, ProgramHelpers.TimeZone, date);
            return c.Dto();
        }

        private async Task<CwsResponse> TriggerScheduleEventPriv(ScheduleObject obj)
        {
            // A manual trigger from this hub runs the event even when it is disabled.
            await Program.TriggerScheduleEvent(obj, true);
            return new()
            {
                Status = "Success",
                Message = new List<dynamic>()
                {
                    new {obj}
                }
            };
        }

        /// <summary>
        /// Looks up the event by id, then runs it through the private trigger.
        /// </summary>
        public async Task<CwsResponse> TriggerScheduleEvent(string id)
        {
            // Loads the full list and scans it in order, so the first event with a matching Id
            // wins.
            var allSch = await Program.Scheduler.GetAllScheduleEvents();
            var obj = allSch.FirstOrDefault(x => x.Id == id);
            // An unknown id produces an Error response, and nothing is triggered.
            if (obj == null) return new()
            {
                Status = "Error",
                Message = new List<dynamic>
                {
                    new { Error = "Scheduled Event not found" }
                }
            };
            // The private method's response is discarded, and an identical Success response is
            // built below.
            await TriggerScheduleEventPriv(obj);
            return new()
            {
                Status = "Success",
                Message = new List<dynamic>()
                {
                    new {obj}
                }
            };
        }
        public async Task<CwsResponse> RemoveScheduleEvent(ScheduleObject obj)
        {
            try
            {
                // The broadcast runs only if removal succeeds; if removal throws, the catch
                // returns an Error response and other clients are not told.
                await Program.Scheduler.RemoveScheduleEvent(obj);
                await Clients.Others.SendAsync("DeleteSchedule", obj);
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<dynamic>
                    {
                        new { obj }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to Remove {Name} from Schedule", obj.Name);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<dynamic>
                    {
                        new { Error = e.Message },
                        new { Trace = e.StackTrace }
                    }
                };
            }
        }

        public async Task<CwsResponse> GetAllScheduleEvent()
        {
            try
            {
                var msg = await Program.Scheduler.GetAllScheduleEvents();
                return new CwsResponse
                {
                    Status = "Success",
                    Message = msg.Cast<dynamic>().ToList()
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to get list of schedules");
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<dynamic>
                    {
                        new { Error = e.Message },
                        new { Trace = e.StackTrace }
                    }
                };
            }
        }
        public async Task<CwsResponse> UpdateScheduleEvent(ScheduleObject obj)
        {
            try
            {
                // The same exclusivity check as in AddScheduleEvent runs before the update, so a
                // rejected object is neither stored nor broadcast.
                if (!string.IsNullOrEmpty(obj.Cron) && obj.StartAt > 0)
                {
                    return new CwsResponse
                    {
                        Status = "Error",
                        Message = new List<dynamic>
                        {
                              new { Error = "Cron and StartAt cannot be used together" }
                        }
                    };
                }
                await Program.Scheduler.UpdateScheduleEvnet(obj);
                // The incoming obj is broadcast exactly as the caller sent it.
                await Clients.Others.SendAsync("UpdateSchedule", obj);
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<dynamic>
                    {
                        new { obj }
                    }
                };
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to get update schedule event");
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<dynamic>
                    {
                        new { Error = e.Message },
                        new { Trace = e.StackTrace }
                    }
                };
            }
        }
    }
}
