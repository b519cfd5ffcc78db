/*
 * Drives the ZoneVideo and ZoneAudioVideo hubs over SignalR and checks their answers, reading
 * named values from the JSON items of each CwsResponse as text. Relay and video-wall state is also
 * read straight from the running program's Relays and VideoWalls, to see what a hub call did. A
 * video wall keeps a program and a preview side for presets and layers. The Set calls change the
 * preview, the Program calls change the program, and Take copies the preview over. Timed
 * behaviour, such as relay pulses and held volume buttons, is checked with Until or short delays.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Renravio.Core.Sub.Helpers;

using static Renravio.Core.Sub.Tests.ProgramFixture;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// The ZoneVideo and ZoneAudioVideo hubs, called as a client calls them, over the displays, video
/// wall and relays of test-site.json.
/// </summary>
[Collection("program")]
public class ZoneVideoTests(ProgramFixture program)
{
    private const string Tv = "99000000-0000-4000-8000-000000000001";
    private const string Projector = "99000000-0000-4000-8000-000000000002";
    private const string Panel = "99000000-0000-4000-8000-000000000003";
    private const string NoDisplayLayer = "99000000-0000-4000-8000-000000000004";
    private const string Unknown = "99000000-0000-4000-8000-000000000099";
    private const string Wall = "99000000-0000-4000-8000-000000000011";
    private const string LiftUp = "99000000-0000-4000-8000-000000000021";
    private const string ScreenUp = "99000000-0000-4000-8000-000000000023";
    private const string ScreenDown = "99000000-0000-4000-8000-000000000024";
    private const string Spare = "99000000-0000-4000-8000-000000000025";
    private const string AvZone = "99000000-0000-4000-8000-000000009001";
    private const string AvFollower = "99000000-0000-4000-8000-000000009002";
    private const string Stereo = "5c000000-0000-4000-8000-000000000001";
    private const string VideoOnly = "99000000-0000-4000-8000-000000000101";
    private const string Mono = "99000000-0000-4000-8000-000000000102";
    private const string Off = "00000000-0000-0000-0000-000000000000";

    /// <summary>
    /// Finds the single property matching name in any letter case; Single throws if none or several
    /// match. JsonElement.ToString gives the text the assertions compare, such as True or 60.
    /// </summary>
    private static string Value(CwsResponse response, string name, int index = 0) => At(response, index)
        .EnumerateObject().Single(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value.ToString();

    private static Task<CwsResponse> Call(HubConnection hub, string method, params object[] args) =>
        hub.InvokeCoreAsync<CwsResponse>(method, args);

    /// <summary>
    /// A lone array argument must be cast to object at the call site. Otherwise C# passes it as the
    /// params array itself, and its ids become separate hub arguments.
    /// </summary>
    private static Task<Dictionary<string, CwsResponse>> Dict(HubConnection hub, string method, params object[] args) =>
        hub.InvokeCoreAsync<Dictionary<string, CwsResponse>>(method, args);

    /// <summary>
    /// Reads the relay straight from the program rather than through a hub, so a pulse can be
    /// watched as it closes and opens.
    /// </summary>
    private static bool Closed(string relay) => ProgramHelpers.Program.Relays[relay].IsClosed;

    [Fact]
    public async Task ASourceIsRoutedToADisplayAndReadBack()
    {
        await using var hub = await program.Connect("ZoneVideo");

        var sources = await Call(hub, "GetAvailableSources", Tv);
        // Tv offers Stereo and VideoOnly. Projector offers one source, and the end of this test
        // shows it is not VideoOnly.
        Assert.Equal(new[] { Stereo, VideoOnly }, sources.Message!.Select(m => m!.ToString()));
        var set = await Call(hub, "SetRoute", Tv, VideoOnly);
        Assert.Equal(VideoOnly, Value(set, "currentSource"));
        Assert.Equal(VideoOnly, Value(await Call(hub, "GetRoute", Tv), "input_source"));

        // SetRouteDict routes every listed display to the one source and answers once per display.
        var many = await Dict(hub, "SetRouteDict", new[] { Tv, Projector }, Stereo);
        Assert.All(many.Values, r => Assert.Equal("Success", r.Status));
        var routes = await Dict(hub, "GetRouteDict", (object)new[] { Tv, Projector });
        Assert.Equal(Stereo, Value(routes[Projector], "input_source"));
        // An unknown id gets its own Error entry, while the known ids still get their answers.
        var offered = await Dict(hub, "GetAvailableSourcesDict", (object)new[] { Projector, Unknown });
        Assert.Single(offered[Projector].Message!);
        Assert.Equal("Error", offered[Unknown].Status);

        // A source the display doesn't offer leaves its route as it was.
        Assert.Equal("Error", (await Call(hub, "SetRoute", Projector, VideoOnly)).Status);
        Assert.Equal(Stereo, Value(await Call(hub, "GetRoute", Projector), "input_source"));
        Assert.Equal("Error", (await Call(hub, "GetRoute", Unknown)).Status);
    }

    [Fact]
    public async Task ADisplayIsControlled()
    {
        await using var hub = await program.Connect("ZoneVideo");
        await Call(hub, "SetRoute", Tv, Stereo);

        // Turning the display off answers PowerState True and leaves its route reading Off.
        Assert.Equal("True", Value(await Call(hub, "DisplayOff", Tv), "PowerState"));
        Assert.Equal(Off, Value(await Call(hub, "GetRoute", Tv), "input_source"));
        // Input number 2 on Tv reads back as the VideoOnly source.
        await Call(hub, "DisplayInput", Tv, 2);
        Assert.Equal(VideoOnly, Value(await Call(hub, "GetRoute", Tv), "input_source"));

        await Call(hub, "VideoMute", Tv, true);
        Assert.Equal("True", Value(await Call(hub, "GetVideoMuteState", Tv), "VideoMute"));
        Assert.Equal("Success", (await Call(hub, "RebootDisplay", Tv)).Status);

        // 120 is held at 100. The steps after it start from 40: holding up for 250 ms must land
        // between 41 and 50, and 150 ms of down must then end below that.
        Assert.Equal("100", Value(await Call(hub, "SetVolume", Tv, 120), "VolumeSet"));
        await Call(hub, "SetVolume", Tv, 40);
        await Call(hub, "SetVolumeUp", Tv, true);
        await Task.Delay(250);
        await Call(hub, "SetVolumeUp", Tv, false);
        var raised = int.Parse(Value(await Call(hub, "GetVolume", Tv), "volume"));
        Assert.InRange(raised, 41, 50);
        await Call(hub, "SetVolumeDn", Tv, true);
        await Task.Delay(150);
        await Call(hub, "SetVolumeDn", Tv, false);
        Assert.True(int.Parse(Value(await Call(hub, "GetVolume", Tv), "volume")) < raised);
        // The toggle answers the new mute state, so two calls give True and then False.
        Assert.Equal("True", Value(await Call(hub, "SetMuteToggle", Tv), "MuteOn"));
        Assert.Equal("False", Value(await Call(hub, "SetMuteToggle", Tv), "MuteOn"));

        // Brightness steps by 10 each way from 60. Projector reports no brightness support, so its
        // brightness-up is an Error.
        Assert.Equal("60", Value(await Call(hub, "DisplayBrightnessLevel", Tv, 60), "BrightnessPercent"));
        Assert.Equal("70", Value(await Call(hub, "DisplayBrightnessUp", Tv), "BrightnessUp"));
        Assert.Equal("60", Value(await Call(hub, "DisplayBrightnessDown", Tv), "BrightnessDn"));
        var supported = await Dict(hub, "CheckBrightnessSupportedDict", (object)new[] { Tv, Projector });
        Assert.Equal("True", Value(supported[Tv], "BrightnessSupported"));
        Assert.Equal("False", Value(await Call(hub, "CheckBrightnessSupported", Projector), "BrightnessSupported"));
        Assert.Equal("Error", (await Call(hub, "DisplayBrightnessUp", Projector)).Status);
    }

    [Fact]
    public async Task LiftsScreensAndRelaysArePulsedOrHeld()
    {
        await using var hub = await program.Connect("ZoneVideo");

        // The lift relays pulse for their PulseTime.
        Assert.Equal("True", Value(await Call(hub, "RelayLift", Projector, true), "PowerUp"));
        Assert.True(Closed(LiftUp));
        await Until(() => !Closed(LiftUp));
        Assert.Equal("Up", Value(await hub.InvokeAsync<CwsResponse>("GetLiftStatus", Projector), "LiftStatus"));

        // The screen relays are held: one closed, the other direction's opened.
        await Call(hub, "RelayScreen", Projector, true);
        // Screen up and then down leaves only the down relay closed, and the status reads Down.
        await Call(hub, "RelayScreen", Projector, false);
        Assert.True(Closed(ScreenDown));
        Assert.False(Closed(ScreenUp));
        Assert.Equal("Down", Value(await hub.InvokeAsync<CwsResponse>("GetScreenStatus", Projector), "ScreenStatus"));
        // Tv has no lift relays, and an unknown display has no lift status.
        Assert.Equal("Error", (await Call(hub, "RelayLift", Tv, true)).Status);
        Assert.Equal("Error", (await hub.InvokeAsync<CwsResponse>("GetLiftStatus", Unknown)).Status);

        // With 0 as the last argument the relay follows the flag, closed then open. With 100 it
        // closes even though the flag is false, then opens again by itself.
        await Call(hub, "Relay", Spare, true, 0);
        Assert.True(Closed(Spare));
        await Call(hub, "Relay", Spare, false, 0);
        Assert.False(Closed(Spare));
        await Call(hub, "Relay", Spare, false, 100);
        Assert.True(Closed(Spare));
        await Until(() => !Closed(Spare));
        Assert.Equal("Error", (await Call(hub, "Relay", Unknown, true, 0)).Status);
    }

    [Fact]
    public async Task AVideoWallIsPoweredAndRebooted()
    {
        await using var hub = await program.Connect("ZoneVideo");

        // The hub answers the action it took. VideoWalls shows Power true after it and false after
        // VideoWallPowerOff.
        Assert.Equal("power", Value(await Call(hub, "VideoWallPower", Wall, true), "action"));
        Assert.True(ProgramHelpers.Program.VideoWalls[Wall].Power);
        Assert.Equal("Success", (await Call(hub, "VideoWallPowerOff", Wall)).Status);
        Assert.False(ProgramHelpers.Program.VideoWalls[Wall].Power);
        Assert.Equal("reboot", Value(await Call(hub, "RebootVideoWall", Wall), "action"));
        Assert.Equal("Error", (await Call(hub, "VideoWallPower", Unknown, true)).Status);
    }

    [Fact]
    public async Task WallPresetsGoToThePreviewUntilTaken()
    {
        await using var hub = await program.Connect("ZoneVideo");
        // Fixes the program preset at 1, so the preview change below can be told apart from it.
        await Call(hub, "SetVideoWallProgramPreset", Wall, 1);

        // SetVideoWallPreset answers 3, but only the preview takes it. The program stays at 1
        // until TakeVideoWallPresets.
        Assert.Equal("3", Value(await Call(hub, "SetVideoWallPreset", Wall, 3), "active_preset"));
        Assert.Equal("1", Value(await Call(hub, "GetVideoWallPreset", Wall), "active_preset"));
        Assert.Equal("3", Value(await Call(hub, "GetVideoWallPreviewPreset", Wall), "active_preset"));
        await Call(hub, "TakeVideoWallPresets", Wall);
        Assert.Equal("3", Value(await Call(hub, "GetVideoWallPreset", Wall), "active_preset"));

        // Setting the program directly to 5 leaves the preview at 3.
        await Call(hub, "SetVideoWallProgramPreset", Wall, 5);
        Assert.Equal("5", Value(await Call(hub, "GetVideoWallPreset", Wall), "active_preset"));
        Assert.Equal("3", Value(await Call(hub, "GetVideoWallPreviewPreset", Wall), "active_preset"));
        Assert.Equal("Error", (await Call(hub, "GetVideoWallPreset", Unknown)).Status);
    }

    [Fact]
    public async Task WallLayersGoToThePreviewUntilTaken()
    {
        await using var hub = await program.Connect("ZoneVideo");
        // Puts Tv's program layer at Off, so the program side reads Off while the preview changes
        // below.
        await Call(hub, "SetVideoWallProgramLayer", Wall, Tv, Off);

        // Tv's preview layer goes to Stereo while its program layer stays Off until
        // TakeVideoWallLayer.
        await Call(hub, "SetVideoWallLayer", Wall, Tv, Stereo);
        Assert.Equal(Stereo, Value(await Call(hub, "GetVideoWallPreviewLayer", Wall, Tv), "active_source"));
        Assert.Equal(Off, Value(await Call(hub, "GetVideoWallLayer", Wall, Tv), "active_source"));
        await Call(hub, "TakeVideoWallLayer", Wall);
        // Panel's program layer is set directly. The dict read then answers program sources keyed
        // by display id under active_source.
        await Call(hub, "SetVideoWallProgramLayer", Wall, Panel, VideoOnly);
        var onWall = At(await Call(hub, "GetVideoWallLayerDict", Wall, new[] { Tv, Panel, NoDisplayLayer }), 0)
            .GetProperty("active_source");
        Assert.Equal(Stereo, onWall.GetProperty(Tv).GetString());
        Assert.Equal(VideoOnly, onWall.GetProperty(Panel).GetString());
        // A layer that names no display reads as no source.
        Assert.Equal(Off, onWall.GetProperty(NoDisplayLayer).GetString());
        // Setting Panel's program layer left its preview layer reading Off.
        var preview = await Call(hub, "GetVideoWallPreviewLayerDict", Wall, new[] { Panel });
        Assert.Equal(Off, At(preview, 0).GetProperty("active_source").GetProperty(Panel).GetString());

        // Projector is not a layer of this wall, so the layer set fails.
        Assert.Equal("Error", (await Call(hub, "SetVideoWallLayer", Wall, Projector, Stereo)).Status);
        Assert.Equal("Error", (await Call(hub, "GetVideoWallLayer", Unknown, Tv)).Status);
    }

    [Fact]
    public async Task TheAudioVideoHubDrivesAZoneAndADisplayTogether()
    {
        await using var hub = await program.Connect("ZoneAudioVideo");

        // One call routes Stereo to both the audio zone and the display. GetRoute answers the
        // display route at item 0 and the audio route at item 1.
        var both = await Call(hub, "SetRoute", AvZone, Tv, Stereo);
        Assert.Equal("Success", both.Status);
        var route = await Call(hub, "GetRoute", AvZone, Tv);
        Assert.Equal(Stereo, Value(route, "route"));
        Assert.Equal(Stereo, Value(route, "audioRoute", 1));
        var sources = await Call(hub, "GetAvailableSources", AvZone, Tv);
        // The sources cover the zone and the display together: Stereo, VideoOnly and Mono.
        Assert.Equal(new[] { Stereo, VideoOnly, Mono }, sources.Message!.Select(m => m!.ToString()));
        // One zone list and one display list give an answer with two entries.
        var dict = await Dict(hub, "GetAvailableSourcesDict", new[] { AvZone }, new[] { Projector });
        Assert.Equal(2, dict.Count);

        // The audio route goes by the source's input to the zone and its followers, and off again.
        Assert.Equal("Error", (await Call(hub, "SetAudioRoute", AvZone, VideoOnly)).Status);
        await Call(hub, "SetAudioRoute", AvZone, Mono);
        var routes = await Dict(hub, "GetAudioRouteDict", (object)new[] { AvZone, AvFollower });
        Assert.Equal(Mono, Value(routes[AvZone], "audioRoute"));
        Assert.Equal(Mono, Value(routes[AvFollower], "audioRoute"));
        Assert.Equal("Success", (await Call(hub, "SetAudioRoute", AvZone, Off)).Status);
        Assert.Equal(Off, Value(await Call(hub, "GetAudioRoute", AvFollower), "audioRoute"));
        // Only two of the three sources count as audio sources for this zone.
        Assert.Equal(2, (await Dict(hub, "GetAvailableAudioSourcesDict", (object)new[] { AvZone })).Values.Single().Message!.Count);

        await Call(hub, "SetVolumePercent", AvZone, 30, 0);
        // The dB answer is item 2, and -40 dB reads back as 50 percent, the same pairing the
        // ZoneAudio hub gives.
        Assert.Equal("-40", Value((await Call(hub, "SetVolumeDb", AvZone, -40, 0)), "db", 2));
        Assert.Equal("50", Value((await Dict(hub, "GetVolumeDict", (object)new[] { AvZone }))[AvZone], "percent"));
        await Call(hub, "SetMute", AvZone, true);
        // GetMute reports the mute state under a property named route.
        Assert.Equal("True", Value(await Call(hub, "GetMute", AvZone), "route"));
        Assert.Equal("Error", (await Call(hub, "TriggerPreset", AvZone, Unknown, 1)).Status);

        // Projector accepts Stereo but refuses VideoOnly, as its single offered source implies.
        await Call(hub, "SetVideoRoute", Projector, Stereo);
        Assert.Equal(Stereo, Value(await Call(hub, "GetVideoRoute", Projector), "route"));
        Assert.Equal("Error", (await Call(hub, "SetVideoRoute", Projector, VideoOnly)).Status);
        // Releasing a display volume button answers volumeUp False. The display calls after it
        // only have to succeed through this hub.
        Assert.Equal("False", Value(await Call(hub, "SetDisplayVolumeUp", Projector, false), "volumeUp"));
        Assert.Equal("Success", (await Call(hub, "SetDisplayVolumeDn", Projector, false)).Status);
        Assert.Equal("Success", (await Call(hub, "SetDisplayMuteToggle", Projector)).Status);
        Assert.Equal("Success", (await Call(hub, "RelayLift", Projector, false)).Status);
        Assert.Equal("Success", (await Call(hub, "RelayScreen", Projector, true)).Status);
        // Turning the display off through this hub clears its video route to Off.
        Assert.Equal("Success", (await Call(hub, "DisplayOff", Projector)).Status);
        Assert.Equal(Off, Value(await Call(hub, "GetVideoRoute", Projector), "route"));
        Assert.Equal("Error", (await Call(hub, "DisplayOff", Unknown)).Status);
    }
}
