/*
 * Drives the ZoneAudio and AudioShow hubs over SignalR connections from the shared program fixture
 * and checks the CwsResponse each call returns, reading its Message items as JSON through At.
 * Tests that expect broadcasts open a second connection and record what the hub sends to it.
 * Leader, Follower and FadeZone are each used by two tests, and xUnit fixes no order within a
 * class, so those tests first put the zone into a known route or level. Work that goes on after a
 * call, such as button ramps, fades and shows, is awaited with Until rather than trusted to be
 * done.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using RenravioInterfaces;

using static Renravio.Core.Sub.Tests.ProgramFixture;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// The ZoneAudio and AudioShow hubs, called as a client calls them, over the zones of test-site.json
/// (each test has its own zone).
/// </summary>
[Collection("program")]
public class ZoneAudioTests(ProgramFixture program)
{
    private const string VolumeZone = "a1000000-0000-4000-8000-000000000001";
    private const string ButtonsZone = "a1000000-0000-4000-8000-000000000002";
    private const string SettingsZone = "a1000000-0000-4000-8000-000000000003";
    private const string Leader = "a1000000-0000-4000-8000-000000000004";
    private const string Follower = "a1000000-0000-4000-8000-000000000005";
    private const string SnapshotZone = "a1000000-0000-4000-8000-000000000006";
    private const string FadeZone = "a1000000-0000-4000-8000-000000000007";
    private const string UnknownZone = "a1000000-0000-4000-8000-000000000099";
    private const string Stereo = "5c000000-0000-4000-8000-000000000001";
    private const string Mono = "5c000000-0000-4000-8000-000000000002";
    private const string LeaderOnly = "5c000000-0000-4000-8000-000000000003";
    private const string Snapshot = "b1000000-0000-4000-8000-000000000001";
    private const string Doorbell = "c1000000-0000-4000-8000-000000000001";
    /// <summary>
    /// Read back as the route of a zone after it is turned off, and passed as a route to turn one
    /// off.
    /// </summary>
    private const string Off = "00000000-0000-0000-0000-000000000000";

    /// <summary>
    /// InvokeCoreAsync takes the hub arguments as one array, so every call site passes any number
    /// of them in order.
    /// </summary>
    private static async Task<CwsResponse> Call(HubConnection hub, string method, params object[] args)
    {
        return await hub.InvokeCoreAsync<CwsResponse>(method, args);
    }

    /// <summary>
    /// Both helpers read the first Message item. GetProperty throws when the answer is an error
    /// without that property, which fails the test at that call.
    /// </summary>
    private static async Task<int> Volume(HubConnection hub, string zone) =>
        At(await Call(hub, "GetVolume", zone), 0).GetProperty("volumePercent").GetInt32();

    private static async Task<string> Route(HubConnection hub, string zone) =>
        At(await Call(hub, "GetAudioRoute", zone), 0).GetProperty("route").GetString()!;

    [Fact]
    public async Task VolumeAndMuteAreSetReadAndSentToOtherClients()
    {
        await using var hub = await program.Connect("ZoneAudio");
        await using var other = await program.Connect("ZoneAudio");
        // TrySetResult keeps only the first broadcast of each kind, and later ones are ignored
        // without faulting the handler.
        var volumeChanged = new TaskCompletionSource<(string, int, double)>();
        var muteChanged = new TaskCompletionSource<(string, bool)>();
        other.On<string, int, double>("VolumeChanged", (z, p, db) => volumeChanged.TrySetResult((z, p, db)));
        other.On<string, bool>("MuteChanged", (z, m) => muteChanged.TrySetResult((z, m)));

        // The two points this test pins for the percent-to-dB mapping are 50 percent broadcast as
        // -40 dB and -20 dB read back as 75 percent.
        var set = await Call(hub, "SetVolumePercent", VolumeZone, 50, 0);
        Assert.Equal("Success", set.Status);
        Assert.Equal(50, At(set, 1).GetProperty("volumePercent").GetInt32());
        // WaitAsync bounds the wait, so a missing broadcast fails the test after five seconds
        // instead of hanging it.
        Assert.Equal((VolumeZone, 50, -40.0), await volumeChanged.Task.WaitAsync(TimeSpan.FromSeconds(5)));

        var db = await Call(hub, "SetVolumeDb", VolumeZone, -20, 0);
        Assert.Equal(75, At(db, 1).GetProperty("volumePercent").GetInt32());
        // GetVolume answers several items: the percent at item 0, the dB at item 1 and volumeMax
        // at item 2.
        var get = await Call(hub, "GetVolume", VolumeZone);
        Assert.Equal(-20.0, At(get, 1).GetProperty("volumeDb").GetDouble());
        Assert.Equal(94, At(get, 2).GetProperty("volumeMax").GetInt32());
        // The Dict variants take an array of zone ids and answer one CwsResponse per zone, keyed
        // by the id.
        var volumes = await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetVolumeDict", new[] { VolumeZone });
        Assert.Equal(75, At(volumes[VolumeZone], 0).GetProperty("volumePercent").GetInt32());

        Assert.Equal("Success", (await Call(hub, "SetMute", VolumeZone, true)).Status);
        Assert.Equal((VolumeZone, true), await muteChanged.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.True(At(await Call(hub, "GetMute", VolumeZone), 0).GetProperty("muteState").GetBoolean());
        var mutes = await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetMuteDict", new[] { VolumeZone });
        Assert.True(At(mutes[VolumeZone], 0).GetProperty("muteState").GetBoolean());
        await Call(hub, "SetMute", VolumeZone, false);
    }

    [Fact]
    public async Task ALevelAboveTheMaxIsHeldAtTheMaxAndAnUnknownZoneIsAnError()
    {
        await using var hub = await program.Connect("ZoneAudio");

        // VolumeZone's max is 80. Asking for 95 answers Error with maxVolume 80, yet the level
        // still moves, to 80, as the next line asserts.
        var above = await Call(hub, "SetVolumePercent", VolumeZone, 95, 0);
        Assert.Equal("Error", above.Status);
        Assert.Equal(80, At(above, 0).GetProperty("maxVolume").GetInt32());
        Assert.Equal(80, await Volume(hub, VolumeZone));

        Assert.Equal("Error", (await Call(hub, "SetVolumePercent", UnknownZone, 10, 0)).Status);
        var mute = await Call(hub, "GetMute", UnknownZone);
        Assert.Equal("Error", mute.Status);
        Assert.Equal("Room not found", At(mute, 0).GetProperty("message").GetString());
        // An id that is not a GUID at all is an error, as well as a GUID that matches no zone.
        Assert.Equal("Error", (await Call(hub, "GetVolume", "not-a-guid")).Status);
    }

    [Fact]
    public async Task VolumeButtonsStepWhilePressedAndStopAtTheMax()
    {
        await using var hub = await program.Connect("ZoneAudio");

        // Holding volume-up ramps the level until it reaches 40. The level must still be 40 after
        // a further 300 ms of holding, so the ramp stops there.
        Assert.Equal("Success", (await Call(hub, "SetVolumeUp", ButtonsZone, true)).Status);
        await Until(async () => await Volume(hub, ButtonsZone) == 40);
        await Task.Delay(300);
        Assert.Equal(40, await Volume(hub, ButtonsZone));
        await Call(hub, "SetVolumeUp", ButtonsZone, false);

        // Holding volume-down lowers the level. After release it must not move again, which the
        // second read after 300 ms checks.
        await Call(hub, "SetVolumeDn", ButtonsZone, true);
        await Until(async () => await Volume(hub, ButtonsZone) <= 37);
        await Call(hub, "SetVolumeDn", ButtonsZone, false);
        var released = await Volume(hub, ButtonsZone);
        await Task.Delay(300);
        Assert.Equal(released, await Volume(hub, ButtonsZone));
    }

    [Fact]
    public async Task ZoneSettingsAreSetReadAndSentToOtherClients()
    {
        await using var hub = await program.Connect("ZoneAudio");
        await using var other = await program.Connect("ZoneAudio");
        var changes = new List<string>();
        // The handler runs on the connection's callback thread, so the list is locked on every
        // access, here and in the Until below.
        other.On<string, JsonElement>("ZoneSettingsChanged", (z, s) => { lock (changes) changes.Add(z); });

        var settings = new ZoneSettings { StartupLevelPercent = 20, StartupRampSeconds = 1, MaxVolumePercent = 70, Bass = 3, Treble = 2 };
        Assert.Equal("Success", (await Call(hub, "SetZoneSettings", SettingsZone, settings)).Status);
        var read = At(await Call(hub, "GetZoneSettings", SettingsZone), 0);
        Assert.Equal(70, read.GetProperty("maxVolumePercent").GetInt32());
        Assert.Equal(3, read.GetProperty("bass").GetInt32());

        // SetStartupVolume sets the level to 40 and the ramp to 3. The SetMaxVolume to 60 after it
        // must leave that ramp at 3, as the read below checks.
        var startup = await Call(hub, "SetStartupVolume", SettingsZone, 40, 3);
        Assert.Equal(40, At(startup, 0).GetProperty("settings").GetProperty("startupLevelPercent").GetInt32());
        Assert.Equal("Success", (await Call(hub, "SetMaxVolume", SettingsZone, 60)).Status);
        read = At(await Call(hub, "GetZoneSettings", SettingsZone), 0);
        Assert.Equal(60, read.GetProperty("maxVolumePercent").GetInt32());
        Assert.Equal(3, read.GetProperty("startupRampSeconds").GetInt32());
        // SetZoneSettings, SetStartupVolume and SetMaxVolume each changed the settings, so the
        // other client must see three broadcasts.
        await Until(() => { lock (changes) return Task.FromResult(changes.Count == 3); });
    }

    [Fact]
    public async Task ASourceIsRoutedToTheZoneAndItsFollowersAndTurnedOff()
    {
        await using var hub = await program.Connect("ZoneAudio");
        await using var other = await program.Connect("ZoneAudio");
        var routerChanges = new List<(string Zone, string Output, string Route)>();
        other.On<string, JsonElement, string>("RouterChanged", (z, o, r) => { lock (routerChanges) routerChanges.Add((z, o.ToString(), r)); });

        // Leader offers three sources and Follower offers two. RoutingRules shows that LeaderOnly
        // is not one of Follower's two.
        var sources = await Call(hub, "GetAvailableSources", Leader);
        Assert.Equal(new[] { Stereo, Mono, LeaderOnly }, sources.Message!.Select(m => ((JsonElement)m).GetString()));
        var sourcesDict = await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetAvailableSourcesDict", new[] { Follower });
        Assert.Equal(2, sourcesDict[Follower].Message!.Count);

        // Routing the leader also routes its follower. Both broadcasts carry Leader as the zone,
        // one for each of the outputs 11 and 12.
        Assert.Equal("Success", (await Call(hub, "SetAudioRoute", Leader, Stereo)).Status);
        var routes = await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetAudioRouteDict", new[] { Leader, Follower });
        Assert.Equal(Stereo, At(routes[Leader], 0).GetProperty("route").GetString());
        Assert.Equal(Stereo, At(routes[Follower], 0).GetProperty("route").GetString());
        await Until(() => { lock (routerChanges) return Task.FromResult(routerChanges.Count == 2); });
        Assert.Equal(new[] { (Leader, "11", Stereo), (Leader, "12", Stereo) }, routerChanges);

        // Turning the leader off sends one more broadcast, for output 11 only. The follower is
        // then set off directly by passing the Off id as a route.
        Assert.Equal("Success", (await Call(hub, "SetAudioRouteOff", Leader)).Status);
        Assert.Equal(Off, await Route(hub, Leader));
        await Until(() => { lock (routerChanges) return Task.FromResult(routerChanges.Count == 3); });
        Assert.Equal((Leader, "11", Off), routerChanges[2]);
        Assert.Equal("Success", (await Call(hub, "SetAudioRoute", Follower, Off)).Status);
        Assert.Equal(Off, await Route(hub, Follower));
    }

    [Fact]
    public async Task RoutingRules()
    {
        await using var hub = await program.Connect("ZoneAudio");

        // A zone turned on from off goes to its startup level.
        await Call(hub, "SetAudioRouteOff", Leader);
        // The route-off just above makes the next route a turn-on, even if the other routing test
        // left Leader routed. The 70 set while off is then replaced by 25 once Mono is routed, and
        // the follower takes Mono too.
        await Call(hub, "SetVolumePercent", Leader, 70, 0);
        await Call(hub, "SetAudioRoute", Leader, Mono);
        Assert.Equal(25, await Volume(hub, Leader));
        Assert.Equal(Mono, await Route(hub, Follower));

        // A follower keeps its route when the source isn't available to it.
        await Call(hub, "SetAudioRoute", Leader, LeaderOnly);
        Assert.Equal(LeaderOnly, await Route(hub, Leader));
        Assert.Equal(Mono, await Route(hub, Follower));

        // A source the follower does not offer is refused with its own message, distinct from the
        // unknown-zone message checked next.
        var unavailable = await Call(hub, "SetAudioRoute", Follower, LeaderOnly);
        Assert.Equal("Error", unavailable.Status);
        Assert.Equal("Available Source not found", At(unavailable, 0).GetProperty("message").GetString());
        Assert.Equal("Room not found", At(await Call(hub, "SetAudioRoute", UnknownZone, Mono), 0).GetProperty("message").GetString());
        Assert.Equal("Error", (await Call(hub, "GetAudioRoute", UnknownZone)).Status);
    }

    [Fact]
    public async Task ASavedSnapshotPresetIsRecalled()
    {
        await using var hub = await program.Connect("ZoneAudio");
        // The preset is saved at Stereo and 30 percent. The recall must undo the later changes to
        // Mono, 70 and mute: it answers Stereo at item 1 and leaves the zone at 30 and unmuted.
        await Call(hub, "SetAudioRoute", SnapshotZone, Stereo);
        await Call(hub, "SetVolumePercent", SnapshotZone, 30, 0);
        Assert.Equal("Success", (await Call(hub, "SavePreset", SnapshotZone, Snapshot, 1)).Status);

        await Call(hub, "SetAudioRoute", SnapshotZone, Mono);
        await Call(hub, "SetVolumePercent", SnapshotZone, 70, 0);
        await Call(hub, "SetMute", SnapshotZone, true);
        var recall = await Call(hub, "TriggerPreset", SnapshotZone, Snapshot, 1);
        Assert.Equal("Success", recall.Status);
        Assert.Equal(Stereo, At(recall, 1).GetProperty("route").GetString());
        Assert.Equal(30, await Volume(hub, SnapshotZone));
        Assert.False(At(await Call(hub, "GetMute", SnapshotZone), 0).GetProperty("muteState").GetBoolean());

        // Preset number 9 fails, and so does a preset id that matches no preset.
        Assert.Equal("Error", (await Call(hub, "TriggerPreset", SnapshotZone, Snapshot, 9)).Status);
        Assert.Equal("Error", (await Call(hub, "TriggerPreset", SnapshotZone, UnknownZone, 1)).Status);
    }

    [Fact]
    public async Task AFadeMovesTheVolumeToItsTargetAndIsListedWhileItRuns()
    {
        await using var hub = await program.Connect("ZoneAudio");
        // The fade is started on the program itself, not through a hub. Its parameters are the
        // zone, the target 40 and a third value of 2.
        await ProgramHelpers.Program.HandleZoneVolumeFade("fade-test", new ActionsObject { Type = "AUDIO_LEVEL", Parameters = [FadeZone, "40", "2"] });

        // This is asserted at once, while the fade is expected to be still running and so still
        // listed under its zone id.
        Assert.Contains((await Call(hub, "GetAudioFades")).Message!, f => ((JsonElement)f).GetProperty("key").GetString() == FadeZone);

        await Until(async () => !At(await Call(hub, "GetAudioFadeStatus", FadeZone), 0).GetProperty("exists").GetBoolean());
        Assert.Equal(40, await Volume(hub, FadeZone));
        // Once the fade is gone, the active-fades gauge reads zero.
        Assert.Equal(0, await program.Metric("sub_program_audio_active_fades"));
    }

    [Fact]
    public async Task ACancelledFadeStopsWhereItIs()
    {
        await using var hub = await program.Connect("ZoneAudio");
        // Starting at 0 means that any later read above 0 shows the fade has begun moving toward
        // 100.
        await Call(hub, "SetVolumePercent", FadeZone, 0, 0);
        await ProgramHelpers.Program.HandleZoneVolumeFade("cancel-test", new ActionsObject { Parameters = [FadeZone, "100", "20"] });
        await Until(async () => await Volume(hub, FadeZone) > 0);

        // The level read right after cancelling must hold for the next 300 ms and stay below the
        // target of 100.
        Assert.Equal("Success", (await Call(hub, "CancelAudioFade", FadeZone)).Status);
        var stopped = await Volume(hub, FadeZone);
        await Task.Delay(300);
        Assert.Equal(stopped, await Volume(hub, FadeZone));
        Assert.True(stopped < 100);
        // A second cancel finds no fade and fails, and the fade lookup then answers Zone not
        // found.
        Assert.Equal("Error", (await Call(hub, "CancelAudioFade", FadeZone)).Status);
        Assert.Equal("Zone not found", At(await Call(hub, "GetAudioFade", FadeZone), 0).GetProperty("message").GetString());
    }

    [Fact]
    public async Task AnAudioShowPlaysAFileOfItsListAndIsCancelled()
    {
        await using var hub = await program.Connect("AudioShow");

        // GetShow answers the show under zone, with a status and parameters whose first entry
        // lists the files the show may play.
        var shows = At(await Call(hub, "GetShows"), 0).GetProperty("shows").EnumerateArray().ToList();
        Assert.Contains(shows, s => s.GetProperty("name").GetString() == "Test doorbell chime");
        var show = At(await Call(hub, "GetShow", Doorbell), 0).GetProperty("zone");
        Assert.False(show.GetProperty("status").GetProperty("running").GetBoolean());
        Assert.Equal(new[] { "doorbell.wav", "long.wav" }, show.GetProperty("parameters")[0].GetProperty("allowedOptions")
            .EnumerateArray().Select(o => o.GetProperty("value").GetString()));

        // Running a listed file reports it with an Audio/ prefix and time remaining. The show then
        // stops running on its own, which Until waits for.
        Assert.Equal("Success", (await Call(hub, "RunShow", Doorbell, new[] { "doorbell.wav" })).Status);
        var status = At(await Call(hub, "GetShow", Doorbell), 0).GetProperty("zone").GetProperty("status");
        Assert.True(status.GetProperty("running").GetBoolean());
        Assert.Equal("Audio/doorbell.wav", status.GetProperty("activeFile").GetString());
        Assert.True(status.GetProperty("remaining").GetSingle() > 0);
        await Until(async () => !At(await Call(hub, "GetShow", Doorbell), 0).GetProperty("zone").GetProperty("status").GetProperty("running").GetBoolean());

        // The cancel is sent right after long.wav starts, while that show is running. Afterwards
        // running is false and remaining is 0.
        await Call(hub, "RunShow", Doorbell, new[] { "long.wav" });
        Assert.Equal("Success", (await Call(hub, "CancelShow", Doorbell)).Status);
        status = At(await Call(hub, "GetShow", Doorbell), 0).GetProperty("zone").GetProperty("status");
        Assert.False(status.GetProperty("running").GetBoolean());
        Assert.Equal(0, status.GetProperty("remaining").GetSingle());

        // A file that is not among the allowed options is refused.
        Assert.Equal("Error", (await Call(hub, "RunShow", Doorbell, new[] { "missing.wav" })).Status);
        Assert.Equal("Error", (await Call(hub, "GetShow", UnknownZone)).Status);
    }
}
