/*
 * Drives the MixerControl, MicController and RoomCombine hubs over SignalR client connections
 * opened through the shared ProgramFixture, and checks each reply's Status and the JSON in its
 * message entries. Most tests open a second connection with handlers for the hub's broadcast
 * events. Each handler completes a TaskCompletionSource, which the test awaits with a five-second
 * limit after making the matching call on the first connection. Call, Ok and Error wrap
 * InvokeCoreAsync so that each check fits on one line. Every test runs against the one program
 * that the fixture starts for the "program" collection.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;

using static Renravio.Core.Sub.Tests.ProgramFixture;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// The MixerControl, MicController and RoomCombine hubs, called as a client calls them, over the
/// "Test Boardroom" zone of test-site.json (a mixer of 4 inputs x 2 outputs, two microphones, a room
/// combine of 2 walls).
/// </summary>
[Collection("program")]
public class MixerTests(ProgramFixture program)
{
    /// <summary>
    /// Ids of the zone's devices as test-site.json gives them; Unknown is an id that the Error
    /// checks below expect every hub to reject.
    /// </summary>
    private const string Boardroom = "88000000-0000-4000-8000-000000000101";
    private const string Mixer = "88000000-0000-4000-8000-000000000103";
    private const string PhantomPower2 = "88000000-0000-4000-8000-000000000105";
    private const string LineLevel1 = "88000000-0000-4000-8000-000000000106";
    private const string Combine = "88000000-0000-4000-8000-000000000108";
    private const string Mic1 = "88000000-0000-4000-8000-000000000111";
    private const string Mic2 = "88000000-0000-4000-8000-000000000112";
    private const string BrokenMic = "88000000-0000-4000-8000-000000000113";
    private const string Unknown = "88000000-0000-4000-8000-000000000199";
    /// <summary>
    /// Source id that SourceSelect is given and that the zone's audio route is expected to report
    /// afterwards.
    /// </summary>
    private const string Mono = "5c000000-0000-4000-8000-000000000002";
    /// <summary>
    /// Limits each await on a broadcast event, so a missing event fails the test instead of hanging
    /// it.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Returns the raw reply for tests that check Status themselves or read more than the first
    /// message entry.
    /// </summary>
    private static Task<CwsResponse> Call(HubConnection hub, string method, params object[] args) =>
        hub.InvokeCoreAsync<CwsResponse>(method, args);

    private static async Task<JsonElement> Ok(HubConnection hub, string method, params object[] args)
    {
        // On failure, the assertion message carries the serialized reply message, so the hub's
        // error text shows up in the test output.
        var reply = await Call(hub, method, args);
        Assert.True(reply.Status == "Success", $"{method}: {JsonSerializer.Serialize(reply.Message)}");
        // Gives the first message entry, or a default JsonElement when the message is empty;
        // callers that ignore the result can therefore accept replies with no entries, but a null
        // Message throws here.
        return reply.Message!.Count > 0 ? At(reply) : default;
    }

    /// <summary>
    /// Checks only the Status; the error message is not inspected.
    /// </summary>
    private static async Task Error(HubConnection hub, string method, params object[] args) =>
        Assert.Equal("Error", (await Call(hub, method, args)).Status);

    [Fact]
    public async Task MixerStatusHasTheFullMatrixAndTheMapItsInputs()
    {
        await using var hub = await program.Connect("MixerControl");
        // The status reply is positional: entry 0 holds the input count, 1 the output count, 2 the
        // input gains, 5 the output mutes and 6 the matrix.
        var status = await Call(hub, "GetMixerStatus", Mixer);
        Assert.Equal("Success", status.Status);
        Assert.Equal(4, At(status, 0).GetProperty("maximumInputs").GetInt32());
        Assert.Equal(2, At(status, 1).GetProperty("maximumOutputs").GetInt32());
        Assert.Equal(4, At(status, 2).GetProperty("inputGains").GetArrayLength());
        Assert.Equal(2, At(status, 5).GetProperty("outputMutes").GetArrayLength());
        // The matrix is keyed "Input 1" to "Input 4", and each key holds one gain per output, so 4
        // keys of 2 values each.
        var matrix = At(status, 6).GetProperty("outputInputGains");
        Assert.Equal(["Input 1", "Input 2", "Input 3", "Input 4"], matrix.EnumerateObject().Select(p => p.Name));
        Assert.All(matrix.EnumerateObject(), p => Assert.Equal(2, p.Value.GetArrayLength()));

        // The map lists 3 inputs although the mixer has 4, so SourceSelect on input 4 fails in a
        // later test.
        Assert.Equal(3, (await Ok(hub, "GetMixerMap", Mixer)).GetProperty("inputs").GetArrayLength());
        // Dict variants take an array of ids and return one reply per id, so the unknown id gets
        // its own Error entry and the good id still succeeds.
        var maps = await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetMixerMapDict", new[] { Mixer, Unknown });
        Assert.Equal("Success", maps[Mixer].Status);
        Assert.Equal("Error", maps[Unknown].Status);
        await Error(hub, "GetMixerStatus", Unknown);
        // The mixer-map completion metric is read from the /metrics text and expected to be
        // exactly 1.
        Assert.Equal(1, await program.Metric("sub_program_mixermap_completed"));
    }

    [Fact]
    public async Task MutesAndGainsAreSetReadInPercentAndDbAndSentToOtherClients()
    {
        await using var hub = await program.Connect("MixerControl");
        await using var other = await program.Connect("MixerControl");
        // TrySetResult keeps only the first event of each kind, and later broadcasts are ignored,
        // so every assertion below sees the first change made.
        var inputMute = new TaskCompletionSource<(string, int, bool)>();
        var outputMute = new TaskCompletionSource<(string, int, bool)>();
        var inputGain = new TaskCompletionSource<(string, int, int, int)>();
        var crosspointDb = new TaskCompletionSource<(string, int, int, int, double)>();
        other.On<string, int, bool>("MixerInputMuteChanges", (m, i, v) => inputMute.TrySetResult((m, i, v)));
        other.On<string, int, bool>("MixerOutputMuteChanges", (m, o, v) => outputMute.TrySetResult((m, o, v)));
        other.On<string, int, int, int>("MixerInputGainChanged", (m, i, v, g) => inputGain.TrySetResult((m, i, v, g)));
        other.On<string, int, int, int, double>("MixerCrosspointGainDbChanged", (m, o, i, v, g) => crosspointDb.TrySetResult((m, o, i, v, g)));

        // The set happens on hub, but the event is awaited on other, so the broadcast must reach a
        // client other than the caller.
        Assert.True((await Ok(hub, "SetMixerInputMute", Mixer, 2, true)).GetProperty("muteStatus").GetBoolean());
        Assert.Equal((Mixer, 2, true), await inputMute.Task.WaitAsync(Wait));
        await Ok(hub, "SetMixerOutputMute", Mixer, 2, true);
        Assert.Equal((Mixer, 2, true), await outputMute.Task.WaitAsync(Wait));
        Assert.True((await Ok(hub, "GetMixerInputMute", Mixer, 2)).GetProperty("muteStatus").GetBoolean());
        Assert.True((await Ok(hub, "GetMixerOutputMute", Mixer, 2)).GetProperty("muteStatus").GetBoolean());
        // Dict keys here take the form "mixer:channel"; input 1 was never muted in this test, so
        // it reads false.
        var mutes = await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetMixerInputMuteDict", new[] { $"{Mixer}:2", $"{Mixer}:1" });
        Assert.False(At(mutes[$"{Mixer}:1"]).GetProperty("muteStatus").GetBoolean());

        // Percent and dB are one level: 0 % is -80 dB, 100 % is 0 dB; values past either end are clamped.
        await Ok(hub, "SetMixerGainInputPercent", Mixer, 2, 50, 0);
        // 50 % maps to -80 + 50 × 0.8 = -40 dB, on the scale where 0 % is -80 dB and 100 % is 0
        // dB. The last call argument stays 0 here, while the ramp case below sets it.
        Assert.Equal((Mixer, 2, 50, 50), await inputGain.Task.WaitAsync(Wait));
        Assert.Equal(-40, (await Ok(hub, "GetMixerInputGain", Mixer, 2)).GetProperty("gainDb").GetDouble());
        await Ok(hub, "SetMixerGainOutputDb", Mixer, 2, -20, 0);
        // -20 dB gives (-20 + 80) / 0.8 = 75 %.
        Assert.Equal(75, (await Ok(hub, "GetMixerOutputGain", Mixer, 2)).GetProperty("gainPercent").GetInt32());
        await Ok(hub, "SetMixerGainOutputPercent", Mixer, 1, 150, 0);
        // 150 % is clamped to 100 %, which reads back as 0 dB.
        Assert.Equal(0, (await Ok(hub, "GetMixerOutputGain", Mixer, 1)).GetProperty("gainDb").GetDouble());
        await Ok(hub, "SetMixerCrosspointGainDb", Mixer, 2, 1, -8, 0);
        // The call passes 2 then 1, but the event carries them as 1 then 2, in the order of its
        // handler's o and i parameters; -8 dB also arrives as the double -8.0.
        Assert.Equal((Mixer, 1, 2, -8, -8.0), await crosspointDb.Task.WaitAsync(Wait));
        // -8 dB gives (-8 + 80) / 0.8 = 90 %.
        Assert.Equal(90, (await Ok(hub, "GetMixerCrosspointGain", Mixer, 2, 1)).GetProperty("gainPercent").GetInt32());
        var gains = await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetMixerInputGainDict", new[] { $"{Mixer}:2" });
        Assert.Equal(50, At(gains[$"{Mixer}:2"]).GetProperty("gainPercent").GetInt32());

        // A ramp moves the gain there on the clock.
        await Ok(hub, "SetMixerCrosspointGainPercent", Mixer, 3, 2, 0, 1);
        // Read straight after the call, the crosspoint gain has not yet dropped to 50 % or below,
        // which shows the target is reached over time rather than at once.
        Assert.True((await Ok(hub, "GetMixerCrosspointGain", Mixer, 3, 2)).GetProperty("gainPercent").GetInt32() > 50);
        // 1.3 s leaves a margin beyond the ramp argument of 1 before the gain is expected to sit
        // at 0.
        await Task.Delay(1300);
        Assert.Equal(0, (await Ok(hub, "GetMixerCrosspointGain", Mixer, 3, 2)).GetProperty("gainPercent").GetInt32());

        // Index 5 is past the mixer's 4 inputs.
        await Error(hub, "SetMixerInputMute", Mixer, 5, true);
        await Error(hub, "GetMixerInputGain", Unknown, 1);
    }

    [Fact]
    public async Task SourceSelectRoutesTheInputsZoneAndPatchInfoIsKeptAndSentToAll()
    {
        await using var hub = await program.Connect("MixerControl");
        var patch = new TaskCompletionSource<string>();
        hub.On<string>("NewPatchInfo", info => patch.TrySetResult(info));

        // Selecting a source on a mixer input is checked through the separate ZoneAudio hub, whose
        // route for the zone must then report that source.
        Assert.Equal(Mono, (await Ok(hub, "SourceSelect", Mixer, 3, Mono)).GetProperty("source").GetString());
        await using var zone = await program.Connect("ZoneAudio");
        Assert.Equal(Mono, At(await zone.InvokeAsync<CwsResponse>("GetAudioRoute", Boardroom)).GetProperty("route").GetString());
        await Error(hub, "SourceSelect", Mixer, 4, Mono); // the map has no input 4

        // Patch info is a plain string. It is broadcast back to the calling connection as well,
        // since the handler is on hub, and it stays readable afterwards through GetPatchInfo.
        await Ok(hub, "WritePatchInfo", "mic 1 -> out 2");
        Assert.Equal("mic 1 -> out 2", await patch.Task.WaitAsync(Wait));
        Assert.Equal("mic 1 -> out 2", await hub.InvokeAsync<string>("GetPatchInfo"));
    }

    [Fact]
    public async Task PhantomPowerAndLineLevelAreSetByMicOrHardwareIdAndSentToOtherClients()
    {
        await using var hub = await program.Connect("MicController");
        await using var other = await program.Connect("MicController");
        var phantom = new TaskCompletionSource<(string, int, bool)>();
        var line = new TaskCompletionSource<(string, int, bool)>();
        other.On<string, int, bool>("PhantomPowerChanged", (m, c, v) => phantom.TrySetResult((m, c, v)));
        other.On<string, int, bool>("LineLevelChanged", (m, c, v) => line.TrySetResult((m, c, v)));

        // Only two microphone ids are listed; BrokenMic is left out, as the next test checks.
        Assert.Equal([Mic1, Mic2], await hub.InvokeAsync<List<string>>("GetAllMicId"));
        // The set goes through a hardware id, while the broadcast names the owning microphone and
        // its channel, here Mic2 and channel 2.
        Assert.True((await Ok(hub, "SetPhantomPowerId", PhantomPower2, true)).GetProperty("value").GetBoolean());
        Assert.Equal((Mic2, 2, true), await phantom.Task.WaitAsync(Wait));
        Assert.True((await Ok(hub, "GetPhantomPowerMicId", Mic2)).GetProperty("value").GetBoolean());
        // One unknown id in the batch yields an Error entry only for that key.
        var powers = await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetPhantomPowerMicIdDict", new[] { Mic1, Unknown });
        Assert.False(At(powers[Mic1]).GetProperty("value").GetBoolean());
        Assert.Equal("Error", powers[Unknown].Status);
        await Ok(hub, "SetPhantomPowerMicId", Mic1, true);
        Assert.True(At((await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetPhantomPowerIdDict", new[] { PhantomPower2 }))[PhantomPower2]).GetProperty("value").GetBoolean());

        // Setting by line-level id broadcasts Mic1 and channel 1, and the value can then be read
        // back through the microphone id.
        await Ok(hub, "SetLineLevelLineId", LineLevel1, true);
        Assert.Equal((Mic1, 1, true), await line.Task.WaitAsync(Wait));
        Assert.True((await Ok(hub, "GetLineLevelMicId", Mic1)).GetProperty("value").GetBoolean());
        await Ok(hub, "SetLineLevelMicId", Mic2, true);
        Assert.True(At((await hub.InvokeAsync<Dictionary<string, CwsResponse>>("GetLineLevelMicIdDict", new[] { Mic2 }))[Mic2]).GetProperty("value").GetBoolean());
        await Ok(hub, "SetLineLevelMicId", Mic2, false);
        // This line-level id reads false once Mic2's line level has been switched off again.
        Assert.False((await Ok(hub, "GetLineLevelLineId", "88000000-0000-4000-8000-000000000107")).GetProperty("value").GetBoolean());

        await Error(hub, "SetPhantomPowerMicId", Unknown, true);
        await Error(hub, "GetLineLevelLineId", Unknown);
    }

    [Fact]
    public async Task AMicrophoneNamingNoPhantomPowerIsReportedAndLeftOut()
    {
        // Failure reasons are kept per microphone id, and the microphones completion metric reads
        // 0.
        Assert.Contains("No phantom power", ProgramHelpers.MicrophonesFailureReasons[BrokenMic]);
        Assert.Equal(0, await program.Metric("sub_program_microphones_complete"));
    }

    [Fact]
    public async Task WallsAreSetReadSyncedAndSentToOtherClients()
    {
        await using var hub = await program.Connect("RoomCombine");
        await using var other = await program.Connect("RoomCombine");
        var wall = new TaskCompletionSource<(string, int, bool)>();
        other.On<string, int, bool>("WallChanged", (c, w, s) => wall.TrySetResult((c, w, s)));

        // SetWall replies with the new state of that one wall under "walls".
        Assert.True((await Ok(hub, "SetWall", Combine, 1, true)).GetProperty("walls").GetBoolean());
        Assert.Equal((Combine, 1, true), await wall.Task.WaitAsync(Wait));
        Assert.True((await Ok(hub, "GetWallStatus", Combine, 1)).GetProperty("walls").GetBoolean());
        // SyncStatus returns every wall in one object keyed by the wall number as a string, so
        // wall 2 shows its unchanged false.
        var sync = await Call(hub, "SyncStatus", Combine);
        Assert.True(At(sync, 0).GetProperty("walls").GetProperty("1").GetBoolean());
        Assert.False(At(sync, 0).GetProperty("walls").GetProperty("2").GetBoolean());

        // Wall 3 is past the combine's 2 walls, and an id that is not a GUID is rejected as well.
        await Error(hub, "SetWall", Combine, 3, true);
        await Error(hub, "SyncStatus", Unknown);
        await Error(hub, "GetWallStatus", "not-a-guid", 1);
    }

    [Fact]
    public async Task WallConfigsAreSetReadClearedAndSentToClients()
    {
        await using var hub = await program.Connect("RoomCombine");
        await using var other = await program.Connect("RoomCombine");
        var config = new TaskCompletionSource<(string, int, string)>();
        var all = new TaskCompletionSource<JsonElement>();
        // WallConfigChanged is awaited on the calling connection, and WallConfigAllChanged on the
        // other one.
        hub.On<string, int, string>("WallConfigChanged", (c, w, s) => config.TrySetResult((c, w, s)));
        other.On<string, JsonElement>("WallConfigAllChanged", (c, s) => all.TrySetResult(s));

        Assert.Equal("A+B", (await Ok(hub, "SetWallConfig", Combine, 2, "A+B")).GetProperty("walls").GetString());
        Assert.Equal((Combine, 2, "A+B"), await config.Task.WaitAsync(Wait));
        // Only wall 1 is given, yet the broadcast still carries wall 2's earlier "A+B", so walls
        // left out of the call keep their configs.
        await Ok(hub, "SetAllWallConfig", Combine, new Dictionary<int, string> { [1] = "A" });
        var sent = await all.Task.WaitAsync(Wait);
        Assert.Equal(("A", "A+B"), (sent.GetProperty("1").GetString(), sent.GetProperty("2").GetString()));
        // The reply property really is spelled "wwallConfig", and reads must use that name.
        Assert.Equal("A", (await Ok(hub, "GetWallConfig", Combine, 1)).GetProperty("wwallConfig").GetString());

        // Clearing one wall returns an empty string for it and leaves wall 2 unchanged.
        Assert.Equal("", (await Ok(hub, "ClearWallConfig", Combine, 1)).GetProperty("walls").GetString());
        Assert.Equal("A+B", (await Ok(hub, "GetWallConfig", Combine, 2)).GetProperty("wwallConfig").GetString());
        // Clearing everything returns an object with both walls, each set to "".
        var cleared = (await Ok(hub, "ClearAllWallConfig", Combine)).GetProperty("wwallConfig");
        Assert.Equal(["", ""], cleared.EnumerateObject().Select(p => p.Value.GetString()));
    }
}
