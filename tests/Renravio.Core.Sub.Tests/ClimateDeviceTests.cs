/*
 * Drives the ClimateControl and DeviceControl hubs of the shared running program over SignalR and
 * checks each reply's Status and Message. Climate zones are listed, read and partly updated.
 * Devices are listed, renamed and read. Fire, water and air-flow features keep their level and
 * their auto-off delay, the gate moves and locks for its configured seconds, and a doorbell names
 * its entry system. One test builds a FireFeature directly on a fake clock, so its auto-off
 * countdown is checked without real waiting. Unknown ids give an Error reply, except for the
 * doorbell lookup, which gives Failure.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Time.Testing;
using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Helpers;
using RenravioInterfaces;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// Tests in one xUnit collection share the ProgramFixture and do not run in parallel with each
/// other, so these tests see one another's leftover state.
/// </summary>
[Collection("program")]
public class ClimateDeviceTests(ProgramFixture program)
{
    /// <summary>
    /// These are ids the program's loaded configuration knows. Unknown matches no zone or device
    /// and is used to reach the error replies.
    /// </summary>
    private const string LivingRoom = "6f1d2c3e-0a4b-4c5d-8e9f-101112131415";
    private const string Bedroom = "7a2e3d4f-1b5c-4d6e-9f0a-161718192021";
    private const string Unknown = "11111111-1111-4111-8111-111111111111";
    private const string Fire = "c0000000-0000-4000-8000-000000000001";
    private const string Gate = "c0000000-0000-4000-8000-000000000004";
    private const string Doorbell = "c0000000-0000-4000-8000-000000000005";

    /// <summary>
    /// Text returns message item i as a string. Int parses item 0, so it only suits replies whose
    /// first item is a number.
    /// </summary>
    private static string Text(CwsResponse r, int i = 0) => r.Message![i].ToString()!;
    private static int Int(CwsResponse r) => int.Parse(Text(r));

    /// <summary>
    /// InvokeCoreAsync takes the arguments as one array, which lets callers pass the method name
    /// and its arguments through params. The reply must be Success before its first item is parsed.
    /// </summary>
    private static async Task<int> Read(HubConnection hub, string method, params object[] args)
    {
        var r = await hub.InvokeCoreAsync<CwsResponse>(method, args);
        Assert.Equal("Success", r.Status);
        return Int(r);
    }

    /// <summary>
    /// Polls every 100 ms for up to 6 s. It then asserts once more, so a timeout fails and shows
    /// the last value read.
    /// </summary>
    private static async Task WaitFor(HubConnection hub, string method, string id, int expected)
    {
        var until = DateTime.UtcNow.AddSeconds(6);
        while (await Read(hub, method, id) != expected && DateTime.UtcNow < until)
            await Task.Delay(100);
        Assert.Equal(expected, await Read(hub, method, id));
    }

    [Fact]
    public async Task ClimateZonesAreListedAndRead()
    {
        await using var hub = await program.Connect("ClimateControl");

        // The configuration holds two climate zones.
        var all = await hub.InvokeAsync<CwsResponse>("GetClimateZones");
        Assert.Equal("Success", all.Status);
        Assert.Equal(2, all.Message!.Count);

        var one = await hub.InvokeAsync<CwsResponse>("GetClimateZone", Bedroom);
        // The zone comes back as JSON text with camel-cased names, so a substring checks its name.
        Assert.Contains("\"name\":\"Bedroom\"", Text(one));

        var unknown = await hub.InvokeAsync<CwsResponse>("GetClimateZone", Unknown);
        Assert.Equal("Error", unknown.Status);
        Assert.Contains("not found", Text(unknown));
    }

    [Fact]
    public async Task AClimateUpdateChangesOnlyTheFieldsItSetsAndAnUnknownZoneIsAnError()
    {
        await using var hub = await program.Connect("ClimateControl");

        // The second update carries only HeatSetPoint. The anonymous object leaves the other
        // fields out, so they arrive null and are not changed.
        await hub.InvokeAsync<CwsResponse>("UpdateClimateZone", new { Id = LivingRoom, Mode = 2, CoolSetPoint = 24, HeatSetPoint = 17 });
        var zone = await hub.InvokeAsync<CwsResponse>("UpdateClimateZone", new { Id = LivingRoom, HeatSetPoint = 19 });

        Assert.Equal("Success", zone.Status);
        // Mode 2 and CoolSetPoint 24 remain from the first call while HeatSetPoint moves from 17
        // to 19. The substring also fixes the order of the serialized fields.
        Assert.Contains("\"mode\":2,\"coolSetPoint\":24,\"heatSetPoint\":19", Text(zone));
        var unknown = await hub.InvokeAsync<CwsResponse>("UpdateClimateZone", new { Id = Unknown, Mode = 1 });
        Assert.Equal("Error", unknown.Status);
    }

    [Fact]
    public async Task DevicesAreListedReadAndUpdated()
    {
        await using var hub = await program.Connect("DeviceControl");

        var all = await hub.InvokeAsync<CwsResponse>("GetDevices");
        // The configuration yields five devices, and the gate is among them.
        Assert.Equal(5, all.Message!.Count);
        Assert.Contains(all.Message, d => d.ToString()!.Contains(Gate));

        // Only Name is sent, so Metadata arrives null and stays as it was.
        var update = await hub.InvokeAsync<CwsResponse>("UpdateDevice", new { Id = Fire, Name = "Big Fire Pit" });
        Assert.Equal("Success", update.Status);
        var device = await hub.InvokeAsync<CwsResponse>("GetDevice", Fire);
        // The device read back shows its new name followed by its type.
        Assert.Contains("\"name\":\"Big Fire Pit\",\"type\":\"FireFeature\"", Text(device));

        var unknown = await hub.InvokeAsync<CwsResponse>("GetDevice", Unknown);
        Assert.Equal("Error", unknown.Status);
        Assert.Contains("not found", Text(unknown));
        Assert.Equal("Error", (await hub.InvokeAsync<CwsResponse>("UpdateDevice", new { Id = Unknown, Name = "x" })).Status);
    }

    /// <summary>
    /// Each row gives a feature kind, which is built into the hub method names (for example
    /// SetFireFeatureState and FireFeatureOn), together with one configured device of that kind.
    /// </summary>
    [Theory]
    [InlineData("FireFeature", Fire)]
    [InlineData("WaterFeature", "c0000000-0000-4000-8000-000000000002")]
    [InlineData("AirFlowSystem", "c0000000-0000-4000-8000-000000000003")]
    public async Task AFeatureTurnsOnAndOffAndKeepsItsLevel(string feature, string id)
    {
        await using var hub = await program.Connect("DeviceControl");

        // Level 3 is set, Off reads back 0, and On brings back 3, so the feature remembers its
        // last level while it is off.
        Assert.Equal("Success", (await hub.InvokeAsync<CwsResponse>($"Set{feature}State", id, 3)).Status);
        Assert.Equal(3, await Read(hub, $"Get{feature}State", id));
        await hub.InvokeAsync<CwsResponse>($"{feature}Off", id);
        Assert.Equal(0, await Read(hub, $"Get{feature}State", id));
        await hub.InvokeAsync<CwsResponse>($"{feature}On", id);
        Assert.Equal(3, await Read(hub, $"Get{feature}State", id));
        await hub.InvokeAsync<CwsResponse>($"{feature}Off", id);

        // An unknown id is an Error for every feature kind.
        var unknown = await hub.InvokeAsync<CwsResponse>($"{feature}On", Unknown);
        Assert.Equal("Error", unknown.Status);
    }

    [Theory]
    [InlineData("FireFeature", Fire)]
    [InlineData("WaterFeature", "c0000000-0000-4000-8000-000000000002")]
    [InlineData("AirFlowSystem", "c0000000-0000-4000-8000-000000000003")]
    public async Task AFeatureKeepsItsAutoOffDelay(string feature, string id)
    {
        await using var hub = await program.Connect("DeviceControl");

        await hub.InvokeAsync<CwsResponse>($"{feature}On", id);
        // With the feature on, setting a 30-minute delay sets both the remaining time and the
        // total.
        await hub.InvokeAsync<CwsResponse>($"Update{feature}DelayTimeMinutes", id, 30);
        Assert.Equal(30, await Read(hub, $"Get{feature}DelayTimeMinutes", id));
        Assert.Equal(30, await Read(hub, $"Get{feature}TotalDelayTimeMinutes", id));

        // Off clears the remaining time to 0 but keeps the total of 30.
        await hub.InvokeAsync<CwsResponse>($"{feature}Off", id);
        Assert.Equal(0, await Read(hub, $"Get{feature}DelayTimeMinutes", id));
        Assert.Equal(30, await Read(hub, $"Get{feature}TotalDelayTimeMinutes", id));
    }

    [Fact]
    public async Task AFeatureTurnsItselfOffWhenItsDelayRunsOut()
    {
        // The FakeTimeProvider lets minutes pass only when Advance is called, so the countdown
        // runs without real waiting.
        var clock = new FakeTimeProvider();
        var feature = new FireFeature { Clock = clock };
        var states = new List<int>();
        var remaining = new List<int>();
        var totals = new List<int>();
        feature.StateChanged += (_, v) => states.Add(v);
        feature.DelayTimeMinutesChanged += (_, v) => remaining.Add(v);
        feature.DelayTimeTotalMinutesChanged += (_, v) => totals.Add(v);

        // The delay is set before On, giving 2 minutes remaining and 2 in total.
        await feature.UpdateDelayTimeRemainingMinutes(2);
        await feature.On();
        // After one minute the feature is still at level 1 with 1 minute left, and the second
        // minute turns it off.
        clock.Advance(TimeSpan.FromMinutes(1));
        Assert.Equal(1, await feature.GetState());
        Assert.Equal(1, await feature.GetDelayTimeRemainingMinutes());
        clock.Advance(TimeSpan.FromMinutes(1));

        Assert.Equal(0, await feature.GetState());
        // The event lists record each change in order. The state went to 1 and then to 0, the
        // remaining time went 2, 1, 0, and the total was raised once, when it was set to 2.
        Assert.Equal([1, 0], states);
        Assert.Equal([2, 1, 0], remaining);
        Assert.Equal([2], totals);
    }

    [Fact]
    public async Task AGateMovesForItsConfiguredSecondsAndStops()
    {
        await using var hub = await program.Connect("DeviceControl");
        const string state = "GetEntrySystemMovementState";

        // The gate's travel time is 3 s. Open reports Opening at once, with a total of 3 and a
        // remaining time between 1 and 3. When the time runs out, the state is Open with 0
        // remaining.
        await hub.InvokeAsync<CwsResponse>("EntrySystemMoveOpen", Gate);
        Assert.Equal((int)DoorMovementState.Opening, await Read(hub, state, Gate));
        Assert.Equal(3, await Read(hub, "GetEntrySystemMovementTotalTimeSeconds", Gate));
        Assert.InRange(await Read(hub, "GetEntrySystemMovementRemainingTimeSeconds", Gate), 1, 3);
        await WaitFor(hub, state, Gate, (int)DoorMovementState.Open);
        Assert.Equal(0, await Read(hub, "GetEntrySystemMovementRemainingTimeSeconds", Gate));

        // Stop during Closing leaves the gate Stopped, and a fresh Close then runs it to Closed.
        await hub.InvokeAsync<CwsResponse>("EntrySystemMoveClose", Gate);
        Assert.Equal((int)DoorMovementState.Closing, await Read(hub, state, Gate));
        await hub.InvokeAsync<CwsResponse>("EntrySystemMoveStop", Gate);
        Assert.Equal((int)DoorMovementState.Stopped, await Read(hub, state, Gate));
        await hub.InvokeAsync<CwsResponse>("EntrySystemMoveClose", Gate);
        await WaitFor(hub, state, Gate, (int)DoorMovementState.Closed);

        Assert.Equal("Error", (await hub.InvokeAsync<CwsResponse>("EntrySystemMoveOpen", Unknown)).Status);
    }

    [Fact]
    public async Task AGateLocksUnlocksAndABuzzUnlocksForItsSeconds()
    {
        await using var hub = await program.Connect("DeviceControl");
        const string state = "GetEntrySystemLockState";

        // Unlock and Lock change the lock state at once.
        await hub.InvokeAsync<CwsResponse>("EntrySystemUnlock", Gate);
        Assert.Equal((int)LockState.Unlocked, await Read(hub, state, Gate));
        await hub.InvokeAsync<CwsResponse>("EntrySystemLock", Gate);
        Assert.Equal((int)LockState.Locked, await Read(hub, state, Gate));

        // A 3 s buzz unlocks at once and reports a total of 3. When the time runs out, the gate
        // locks again with 0 remaining.
        Assert.Equal("Success", (await hub.InvokeAsync<CwsResponse>("EntrySystemBuzz", Gate, 3)).Status);
        Assert.Equal((int)LockState.Unlocked, await Read(hub, state, Gate));
        Assert.Equal(3, await Read(hub, "GetEntrySystemLockBuzzTimeTotalSeconds", Gate));
        Assert.InRange(await Read(hub, "GetEntrySystemLockBuzzTimeRemainingSeconds", Gate), 1, 3);
        await WaitFor(hub, state, Gate, (int)LockState.Locked);
        Assert.Equal(0, await Read(hub, "GetEntrySystemLockBuzzTimeRemainingSeconds", Gate));

        // No seconds given: the configured buzz time.
        await hub.InvokeAsync<CwsResponse>("EntrySystemBuzz", Gate, 0);
        // With 0 seconds given, the total reads 1, the gate's configured buzz time, and the lock
        // closes again after it.
        Assert.Equal(1, await Read(hub, "GetEntrySystemLockBuzzTimeTotalSeconds", Gate));
        await WaitFor(hub, state, Gate, (int)LockState.Locked);

        Assert.Equal("Error", (await hub.InvokeAsync<CwsResponse>("EntrySystemBuzz", Unknown, 1)).Status);
    }

    [Fact]
    public async Task ADoorbellNamesItsEntrySystem()
    {
        await using var hub = await program.Connect("DeviceControl");

        // The doorbell's entry system comes back as the first message item, here the gate's id.
        var entry = await hub.InvokeAsync<CwsResponse>("GetEntrySystemForDoorbell", Doorbell);
        Assert.Equal("Success", entry.Status);
        Assert.Equal(Gate, Text(entry));
        // An unknown doorbell gives Failure, not the Error that the other unknown-id calls give.
        Assert.Equal("Failure", (await hub.InvokeAsync<CwsResponse>("GetEntrySystemForDoorbell", Unknown)).Status);
    }
}
