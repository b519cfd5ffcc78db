/*
 * Checks sleep timers through the TimerControl hub and, because each timer is stored as a
 * scheduled event, through ScheduledEvents as well. A test finds the timer's event by the group id
 * among its action parameters and triggers it at once, instead of waiting minutes for it to run
 * out. The group counts as turned off when the zone's audio route reads the all-zero id. The tests
 * that arm a timer set it back to zero or delete it at the end.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Renravio.Core.Sub.Helpers;
using RenravioInterfaces;

using static Renravio.Core.Sub.Tests.ProgramFixture;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// The TimerControl hub, called as a client calls it, over the "Sleep Group" of test-site.json: a
/// sleep timer is a one-shot scheduled event that turns the group off.
/// </summary>
[Collection("program")]
public class SleepTimerTests(ProgramFixture program)
{
    private const string Group = "12000000-0000-4000-8000-000000000021";
    private const string CustomGroup = "12000000-0000-4000-8000-000000000022";
    private const string Zone = "12000000-0000-4000-8000-000000000011";
    private const string Source = "12000000-0000-4000-8000-000000000001";
    private const string Off = "00000000-0000-0000-0000-000000000000";
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Reads the seconds left on the group's timer from the hub's response.
    /// </summary>
    private static async Task<double> Remaining(HubConnection timers) =>
        At(await timers.InvokeAsync<CwsResponse>("GetSleepTimer", Group)).GetProperty("timeRemainingSeconds").GetDouble();

    /// <summary>
    /// Keeps only the events that carry the group id in any action parameter. That is how a timer's
    /// event is told apart from other events.
    /// </summary>
    private static async Task<List<ScheduleObject>> SleepEvents(HubConnection scheduler, string group) =>
        (await scheduler.InvokeAsync<CwsResponse>("GetAllScheduleEvent")).Message!
        .Select(e => ((JsonElement)e).Deserialize<ScheduleObject>(Web)!)
        .Where(e => e.Actions.Any(a => a.Parameters.Contains(group))).ToList();

    [Fact]
    public async Task ASleepTimerRunsOutByTurningTheGroupOff()
    {
        var timers = await program.Connect("TimerControl");
        var scheduler = await program.Connect("ScheduledEvents");
        var audio = await program.Connect("ZoneAudio");
        var told = new TaskCompletionSource<string>();
        timers.On<string, string>("sleepTimerChanged", (group, minutes) => told.TrySetResult($"{group} {minutes}"));
        // Routes a source first, so the off that the timer causes is an observable change.
        await audio.InvokeAsync<CwsResponse>("SetAudioRoute", Zone, Source);

        Assert.Equal("Success", (await timers.InvokeAsync<CwsResponse>("SetSleepTimer", Group, 5)).Status);
        Assert.Equal($"{Group} 5", await told.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        // Five minutes arm at most 300 s; the lower bound of 295 allows for time spent since the
        // call.
        Assert.InRange(await Remaining(timers), 295, 300);

        var sleep = Assert.Single(await SleepEvents(scheduler, Group));
        await scheduler.InvokeAsync<CwsResponse>("TriggerScheduleEvent", sleep.Id);
        Assert.Equal(Off, At(await audio.InvokeAsync<CwsResponse>("GetAudioRoute", Zone)).GetProperty("route").GetString());
        await timers.InvokeAsync<CwsResponse>("SetSleepTimer", Group, 0);
    }

    [Fact]
    public async Task ReArmingReplacesTheTimerAndZeroCancelsIt()
    {
        var timers = await program.Connect("TimerControl");
        var scheduler = await program.Connect("ScheduledEvents");

        await timers.InvokeAsync<CwsResponse>("SetSleepTimer", Group, 5);
        // Re-arming at 2 minutes leaves 115 to 120 seconds and exactly one event, so the first
        // timer was replaced rather than added to.
        await timers.InvokeAsync<CwsResponse>("SetSleepTimer", Group, 2);
        Assert.InRange(await Remaining(timers), 115, 120);
        Assert.Single(await SleepEvents(scheduler, Group));

        Assert.Equal("Success", (await timers.InvokeAsync<CwsResponse>("SetSleepTimer", Group, 0)).Status);
        Assert.Equal(0, await Remaining(timers));
        Assert.Empty(await SleepEvents(scheduler, Group));
        // Setting zero again, with no timer armed, still reports Success.
        Assert.Equal("Success", (await timers.InvokeAsync<CwsResponse>("SetSleepTimer", Group, 0)).Status);
    }

    [Fact]
    public async Task ACustomSleepTimerRunsOutThroughTheGroupsDevice()
    {
        var scheduler = await program.Connect("ScheduledEvents");
        var audio = await program.Connect("ZoneAudio");
        await audio.InvokeAsync<CwsResponse>("SetAudioRoute", Zone, Source);

        // Arms the custom group's timer directly on the program instead of through the hub, then
        // triggers its event the same way.
        ProgramHelpers.Program.AddUdsSleepTimer(CustomGroup, 5, true);
        var sleep = Assert.Single(await SleepEvents(scheduler, CustomGroup));
        await scheduler.InvokeAsync<CwsResponse>("TriggerScheduleEvent", sleep.Id);

        Assert.Equal(Off, At(await audio.InvokeAsync<CwsResponse>("GetAudioRoute", Zone)).GetProperty("route").GetString());
        ProgramHelpers.Program.DeleteUdsSleepTimer(CustomGroup);
    }
}
