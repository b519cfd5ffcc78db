/*
 * Handles sleep timers for groups. SetSleepTimer runs the service call through the inherited
 * ExecuteCommand and, on success, broadcasts the change to all connected clients through the
 * injected hub context. GetSleepTimer only reads the timer and sends nothing.
 */
using Microsoft.AspNetCore.SignalR;

using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Groups;

namespace Renravio.Core.Sub.SignalR.Timers;

public class TimerControl : GenericControlHub<ITimerService>
{
    readonly Serilog.ILogger log;
    private readonly IHubContext<TimerControl> _context;

    public TimerControl(ITimerService timerService, IHubContext<TimerControl> context) : base(timerService)
    {
        log = Serilog.Log.ForContext<TimerControl>();
        _context = context;

        SetLog(log);
    }

    protected override string GetMetricLabel() => "timers";

    public async Task<CwsResponse> SetSleepTimer(string groupId, int timeoutMinutes)
    {
        var result = await ExecuteCommand(
            serviceMethod: async service => await service.SetSleepTimer(groupId, timeoutMinutes),
            methodName: nameof(SetSleepTimer),
            errorMessageType: ErrorMessageType.Groups,
            groupId: groupId
        );

        // Only a "Success" status triggers the broadcast. For example, SetSleepTimer("g1", 30)
        // sends "sleepTimerChanged" with "g1" and "30", the minutes as a string. Any other status
        // returns the result with no message sent.
        if (result.Status == "Success")
        {
            await _context.Clients.All.SendAsync("sleepTimerChanged", groupId, timeoutMinutes.ToString());
        }

        return result;
    }

    public async Task<CwsResponse> GetSleepTimer(string groupId)
    {
        return await ExecuteCommand(
        serviceMethod: service => Task.FromResult(service.GetSleepTimer(groupId)),
        methodName: nameof(GetSleepTimer),
        errorMessageType: ErrorMessageType.Groups,
        groupId: groupId
    );
    }
}
