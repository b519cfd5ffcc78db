/*
 * Drives the ScheduledEvents hub over a SignalR connection from the shared program fixture and
 * checks the state each kind of event action leaves on the running program, which P reads
 * directly. Events are built with Event and A, then mostly stored and fired at once through Run,
 * which asserts the add before triggering. The tests in the program collection share one running
 * site, so later tests see entities that earlier ones changed. Every id built by Id carries the
 * 11000000 prefix. The shared climate zone and the c0/c1 devices are only set by the actions that
 * name them. Checks that depend on due times, fades or the settings listener wait on a condition
 * through Until instead of asserting at once.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Nova.Services.MessageQueueHelpers.Models;
using Nova.Services.MessageQueueHelpers.Services;
using Renravio.Core.Sub.Helpers;
using RenravioInterfaces;
using RenravioInterfaces.Messages;

using static Renravio.Core.Sub.Tests.ProgramFixture;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// The ScheduledEvents hub and the actions of its events, over the "11..." entities of
/// test-site.json (and a few shared ones only read or set by their own actions).
/// </summary>
[Collection("program")]
public class ScheduledEventsTests(ProgramFixture program)
{
    /// <summary>
    /// Builds a full GUID string from its twelve-digit tail, e.g. Id("0000000000a1") gives
    /// "11000000-0000-4000-8000-0000000000a1".
    /// </summary>
    private static string Id(string tail) => "11000000-0000-4000-8000-" + tail;
    private static readonly string Processor = Id("000000000001"), Zone = Id("0000000000a1"), Zone2 = Id("0000000000a2");
    private static readonly string Source1 = Id("0000000005c1"), Source2 = Id("0000000005c2");
    private static readonly string Area = Id("0000000001a0"), Load1 = Id("0000000001a1"), Load2 = Id("0000000001a2");
    private static readonly string Shades = Id("0000000002a0"), Sheer = Id("0000000002a1"), Drape = Id("0000000002a2");
    private static readonly string Mixer = Id("0000000000e2"), Display = Id("0000000000d1"), Display2 = Id("0000000000d2"), Wall = Id("0000000000f1");
    private static readonly string Group = Id("0000000006a1"), Controlled = Id("0000000005c9");
    private const string Bedroom = "7a2e3d4f-1b5c-4d6e-9f0a-161718192021";
    private const string Fire = "c0000000-0000-4000-8000-000000000001", Water = "c0000000-0000-4000-8000-000000000002";
    private const string Air = "c0000000-0000-4000-8000-000000000003", Gate = "c0000000-0000-4000-8000-000000000004";
    private const string Doorbell = "c1000000-0000-4000-8000-000000000001", FirstLook = "c1000000-0000-4000-8000-000000000002";
    /// <summary>
    /// The route that the assertions below expect from a zone or display once it has been turned
    /// off.
    /// </summary>
    private const string Off = "00000000-0000-0000-0000-000000000000";
    /// <summary>
    /// Web defaults read property names case-insensitively and camelCase them. This lets the
    /// camelCase JSON the hub returns bind to ScheduleObject's properties.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    private static Program.SystemProgram P => ProgramHelpers.Program;
    /// <summary>
    /// Scans every area for the first one whose Loads holds the id, then reads that load's percent.
    /// First throws if no area has the load, so a wrong id fails the test here rather than at the
    /// assertion.
    /// </summary>
    private static int Percent(string load) => P.LightsAndShades.Values.First(a => a.Loads.ContainsKey(load)).Loads[load].GetLoadPercent();
    /// <summary>
    /// Every parameter is passed as a string, including numbers. For example, A("DELAY", "100")
    /// gives Type "DELAY" and Parameters ["100"].
    /// </summary>
    private static ActionsObject A(string type, params string[] parameters) => new() { Type = type, Parameters = parameters.ToList() };
    /// <summary>
    /// Name is set to the id so notifications and listings can be matched by either. Cron and
    /// StartAt are left unset; tests assign them before adding when an event must run on its own.
    /// </summary>
    private static ScheduleObject Event(string id, params ActionsObject[] actions) => new() { Id = id, Name = id, Enabled = true, Actions = actions.ToList() };
    /// <summary>
    /// The response's Message items arrive untyped, as JsonElement values. Each one is deserialized
    /// back into a ScheduleObject with the Web options.
    /// </summary>
    private static async Task<List<ScheduleObject>> All(HubConnection hub) =>
        (await hub.InvokeAsync<CwsResponse>("GetAllScheduleEvent")).Message!.Select(e => ((JsonElement)e).Deserialize<ScheduleObject>(Web)!).ToList();

    /// <summary>Adds the event and triggers it now, as a client does.</summary>
    private static async Task<CwsResponse> Run(HubConnection hub, ScheduleObject e)
    {
        // Asserting the add here means a rejected event fails at this line, instead of surfacing
        // later as a "not found" error from the trigger.
        Assert.Equal("Success", (await hub.InvokeAsync<CwsResponse>("AddScheduleEvent", e)).Status);
        // The trigger's response is returned unchecked so callers can assert on Status or ignore
        // it.
        return await hub.InvokeAsync<CwsResponse>("TriggerScheduleEvent", e.Id);
    }

    private static Task<CwsResponse> Run(HubConnection hub, string id, params ActionsObject[] actions) => Run(hub, Event(id, actions));

    [Fact]
    public async Task ScheduledEventsAreAddedListedUpdatedAndRemovedAndTheOtherClientsAreTold()
    {
        // A second connection on the same hub only listens, so the notifications it collects show
        // that changes reach clients other than the caller.
        await using var hub = await program.Connect("ScheduledEvents");
        await using var other = await program.Connect("ScheduledEvents");
        // The handlers run on the connection's own threads while the test reads the list, so every
        // access takes a lock on it.
        var told = new List<string>();
        foreach (var message in new[] { "AddNewSchedule", "UpdateSchedule", "DeleteSchedule" })
            other.On<ScheduleObject>(message, e => { lock (told) told.Add($"{message} {e.Name}"); });

        // No Id is set here; the hub assigns one, and the next lines read it back from the add
        // response.
        var e = new ScheduleObject { Name = "11 manage", Cron = "0 7 * * *" };
        var added = await hub.InvokeAsync<CwsResponse>("AddScheduleEvent", e);
        e.Id = At(added).GetProperty("scheduleEvent").GetProperty("id").GetString();
        Assert.Contains(await All(hub), x => x.Id == e.Id && x.Cron == "0 7 * * *");
        e.Name = "11 renamed";
        // Cron is cleared before StartAt is set, because an event carrying both is refused, as the
        // "11-both" case below shows.
        e.Cron = null;
        e.StartAt = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds();
        Assert.Equal("Success", (await hub.InvokeAsync<CwsResponse>("UpdateScheduleEvent", e)).Status);
        Assert.Contains(await All(hub), x => x.Id == e.Id && x.Name == "11 renamed" && x.Cron == null);
        Assert.Equal("Success", (await hub.InvokeAsync<CwsResponse>("RemoveScheduleEvent", e)).Status);
        Assert.DoesNotContain(await All(hub), x => x.Id == e.Id);
        // Once the event is removed, a second remove and an update both report Error. So update
        // does not re-create a missing event.
        Assert.Equal("Error", (await hub.InvokeAsync<CwsResponse>("RemoveScheduleEvent", e)).Status);
        Assert.Equal("Error", (await hub.InvokeAsync<CwsResponse>("UpdateScheduleEvent", e)).Status);

        // StartAt is 1 alongside a Cron, which both Add and Update must reject with the same error
        // text and without storing the event.
        var both = new ScheduleObject { Id = "11-both", Cron = "0 7 * * *", StartAt = 1 };
        foreach (var method in new[] { "AddScheduleEvent", "UpdateScheduleEvent" })
            Assert.Equal("Cron and StartAt cannot be used together",
                At(await hub.InvokeAsync<CwsResponse>(method, both)).GetProperty("error").GetString());
        Assert.DoesNotContain(await All(hub), x => x.Id == "11-both");
        // Only the three successful changes notify; the refused "11-both" calls and the failed
        // remove and update send nothing. So the count settles at exactly three, in call order.
        await Until(() => { lock (told) return told.Count == 3; });
        Assert.Equal(new[] { "AddNewSchedule 11 manage", "UpdateSchedule 11 renamed", "DeleteSchedule 11 renamed" }, told);
    }

    [Fact]
    public async Task AnEventRunsItsActionsInOrderNowOrWhenDueAndADisabledOneOnlyWhenOverridden()
    {
        await using var hub = await program.Connect("ScheduledEvents");
        Assert.Equal("Scheduled Event not found",
            At(await hub.InvokeAsync<CwsResponse>("TriggerScheduleEvent", "11-missing")).GetProperty("error").GetString());

        // The last action's type is lowercase, and a 100 ms DELAY sits between the two sets.
        var now = Event("11-now", A("LIGHTING_LOAD_PERCENT", Load1, "30"), A("DELAY", "100"), A("lighting_load_percent", Load1, "70"));
        // Disabled, yet still triggered explicitly; the expected 70 at the next assertion shows
        // that a trigger overrides Enabled.
        now.Enabled = false;
        Assert.Equal("Success", (await Run(hub, now)).Status);
        // The check runs as soon as the trigger returns. So 70 shows the trigger waits through the
        // delay, runs the actions in order, and matches action types regardless of case.
        Assert.Equal(70, Percent(Load1));

        // Unix seconds two seconds ahead. Truncating to whole seconds makes the due time fall
        // somewhere between one and two seconds from now.
        var at = DateTimeOffset.UtcNow.AddSeconds(2).ToUnixTimeSeconds();
        var due = Event("11-due", A("LIGHTING_LOAD_PERCENT", Load2, "45"));
        var disabled = Event("11-disabled", A("LIGHTING_LOAD_PERCENT", Load1, "5"));
        (due.StartAt, disabled.StartAt, disabled.Enabled) = (at, at, false);
        var cron = Event("11-cron", A("AUDIO_SOURCE", Zone, Source2));
        // A six-field cron whose first field is seconds, so it fires every second.
        cron.Cron = "* * * * * *";
        foreach (var e in new[] { due, disabled, cron })
            await hub.InvokeAsync<CwsResponse>("AddScheduleEvent", e);
        // Counts the published AudioZoneInfo messages carrying Source2; each run of the cron event
        // adds one.
        int Fired() => KafkaProducerService.Published.Count(m => m.Message is AudioZoneInfo { CurrentSourceId: var s } && s == Source2);
        var before = Fired();
        // Waits until the due event has set Load2 and the cron has fired at least twice since it
        // was added.
        await Until(() => Percent(Load2) == 45 && Fired() >= before + 2);
        await hub.InvokeAsync<CwsResponse>("RemoveScheduleEvent", cron);
        var fired = Fired();
        // After the removal, 1.5 s with no new Source2 message shows that removing the event also
        // stops its cron.
        await Task.Delay(1500);
        Assert.Equal(fired, Fired());
        Assert.Equal(70, Percent(Load1));
    }

    [Fact]
    public async Task AstronomicalTimesAreThoseOfTheSiteOnTheDate()
    {
        await using var hub = await program.Connect("ScheduledEvents");
        Assert.True(await hub.InvokeAsync<bool>("GetAstronomicalStatus"));
        // Compares only the date part, because the Now variant carries today's local date.
        Assert.Equal(DateTime.Now.Date, (await hub.InvokeAsync<AstronomicalClockDto>("GetAstronomicalInfoNow")).Date.Date);

        // On 20 March 2024 the site's zone is Europe/London, and the sunrise and sunset checks
        // allow four minutes either way.
        var day = await hub.InvokeAsync<AstronomicalClockDto>("GetAstronomicalInfo", new DateTime(2024, 3, 20));
        Assert.Equal("Europe/London", day.TimeZone);
        Assert.Equal(new DateTime(2024, 3, 20, 6, 2, 0), day.Sunrise, TimeSpan.FromMinutes(4));
        Assert.Equal(new DateTime(2024, 3, 20, 18, 14, 0), day.Sunset, TimeSpan.FromMinutes(4));
    }

    [Fact]
    public async Task LightingAndShadeActionsSetTheirAreasAndLoads()
    {
        await using var hub = await program.Connect("ScheduledEvents");
        // Preset 1 on the area and on the shades gives the four loads 80, 40, 50 and 50.
        await Run(hub, "11-scene", A("LIGHTING_PRESET", Area, "1"), A("SHADING_PRESET", Shades, "1"));
        Assert.Equal((80, 40, 50, 50), (Percent(Load1), Percent(Load2), Percent(Sheer), Percent(Drape)));

        // Stored disabled and never triggered on its own. Its actions only run through the preset
        // action below that names it.
        var custom = Event("11-custom", A("LIGHTING_LOAD_ACTUAL", Load1, "6554"), A("LIGHTING_AREA_KELVIN", Area, "3000"));
        custom.Enabled = false;
        await hub.InvokeAsync<CwsResponse>("AddScheduleEvent", custom);
        // The preset with number 9999 names "11-custom" as its third parameter. The Kelvin of 3000
        // asserted below can only come from that event's action.
        await Run(hub, "11-lights", A("LIGHTING_AREA_PERCENT", Area, "25"), A("LIGHTING_PRESET", Area, "9999", "11-custom"),
            A("LIGHTING_PRESET", Area, "2"), A("LIGHTING_LOAD_HUE_SATURATION", Load2, "120", "50"),
            A("SHADING_LOAD_PERCENT", Sheer, "20"), A("SHADING_OCS", Shades, "open"));
        var area = P.LightsAndShades[Area];
        // The tuple is the state after all six actions have run in order.
        Assert.Equal((10, 25, 3000, 120), (Percent(Load1), Percent(Load2), area.Loads[Load1].GetKelvin(), area.Loads[Load2].GetHueSaturation()[0]));
        // SHADING_OCS "open" drives both shade loads to 100, overriding the 20 that Sheer was
        // given one action earlier.
        Assert.Equal((100, 100), (Percent(Sheer), Percent(Drape)));

        await Run(hub, "11-fade", A("LIGHTING_PRESET_BY_ID", Area, "standard", Id("0000000001b1")),
            A("LIGHTING_LOAD_PERCENT", Load2, "100", "1"), A("SHADING_POSITION", Shades, "10"));
        Assert.Equal(80, Percent(Load1));
        Assert.InRange(Percent(Load2), 40, 99);
        await Until(() => Percent(Load2) == 100);
        // SHADING_POSITION on the shade area sets both of its loads to the same 10.
        Assert.Equal((10, 10), (Percent(Sheer), Percent(Drape)));
    }

    [Fact]
    public async Task AudioActionsRouteLevelMuteAndFadeZonesAndAnOffZoneCanBeLeftOff()
    {
        await using var hub = await program.Connect("ScheduledEvents");
        await using var audio = await program.Connect("ZoneAudio");
        var routed = new TaskCompletionSource<(string, int, string)>();
        // Keeps only the first router change for Zone; later changes are ignored by TrySetResult.
        audio.On<string, int, string>("RouterChanged", (z, o, s) => { if (z == Zone) routed.TrySetResult((z, o, s)); });
        var zone = P.Zones[Zone];

        await Run(hub, "11-audio", A("AUDIO_SOURCE", Zone, Source1), A("AUDIO_LEVEL", Zone, "50"), A("AUDIO_MUTE", Zone, "true"));
        Assert.Equal((Source1, 50, true), (await zone.GetARoute(), await zone.GetVolumePercent(), await zone.GetMuteState()));
        // The router change reports output 0 together with the routed source.
        Assert.Equal((Zone, 0, Source1), await routed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        // Besides local state, routing publishes an AudioRequest naming the zone, the source and
        // the zone's processor.
        Assert.Contains(KafkaProducerService.Published, m => m.Topic == Topics.AudioRequest
            && m.Message is AudioZoneInfo i && i.Id == Zone && i.CurrentSourceId == Source1 && i.ProcessorId == Processor);

        // A third parameter starts a fade toward 90 instead of setting the level; the ZoneAudio
        // hub can then see and cancel that fade.
        await Run(hub, "11-audio-fade", A("AUDIO_LEVEL", Zone, "90", "20"));
        Assert.True(At(await audio.InvokeAsync<CwsResponse>("GetAudioFadeStatus", Zone)).GetProperty("exists").GetBoolean());
        Assert.Equal(90, At(await audio.InvokeAsync<CwsResponse>("GetAudioFade", Zone)).GetProperty("targetLevel").GetInt32());
        // The active-fade metric is 1 while this fade runs and drops to 0 once it is cancelled, so
        // no other fade may be active at this point.
        Assert.Equal(1, await program.Metric("sub_program_audio_active_fades"));
        Assert.Equal("Success", (await audio.InvokeAsync<CwsResponse>("CancelAudioFade", Zone)).Status);
        Assert.Equal(0, await program.Metric("sub_program_audio_active_fades"));

        await using var mixers = await program.Connect("MixerControl");
        var gain = new TaskCompletionSource<object[]>();
        var mute = new TaskCompletionSource<object[]>();
        mixers.On<string, string, string, int>("MixerInputGainChanged", (m, i, v, p) => gain.TrySetResult([m, i, v, p]));
        mixers.On<string, string, string, bool>("MixerInputMuteChanges", (m, i, v, r) => mute.TrySetResult([m, i, v, r]));
        // A "mixer:input" target sends the level and mute to input 2 of the mixer rather than to a
        // zone.
        await Run(hub, "11-mixer", A("AUDIO_LEVEL", $"{Mixer}:2", "60"), A("AUDIO_MUTE", $"{Mixer}:2", "true"));
        var sent = await gain.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(new object[] { Mixer, "2", "60" }, sent[..3]);
        // The fourth gain value is only required to fall between 60 and 100.
        Assert.InRange((int)sent[3], 60, 100);
        Assert.Equal(new object[] { Mixer, "2", "true", true }, await mute.Task.WaitAsync(TimeSpan.FromSeconds(5)));

        var fromOff = Event("11-from-off", A("AUDIO_SOURCE", Group, Source2));
        // With disallowFromOff, members that are off stay off and the others take the source. Zone
        // is turned off just before, and Zone2 is routed.
        fromOff.Actions[0].Options = new() { ["disallowFromOff"] = "true" };
        await Run(hub, "11-audio-off", A("AUDIO_SOURCE", Zone, Off), A("AUDIO_SOURCE", Zone2, Source1));
        await Run(hub, fromOff);
        Assert.Equal((Off, Source2), (await zone.GetARoute(), await P.Zones[Zone2].GetARoute()));
    }

    [Fact]
    public async Task VideoActionsRouteAndBrightenDisplaysAndDriveAVideoWallAndGroupsTakeSources()
    {
        await using var hub = await program.Connect("ScheduledEvents");
        // Both the zone and the display are turned off first. Without the option, a group source
        // then reaches members that are off.
        await Run(hub, "11-group", A("AUDIO_SOURCE", Zone, Off), A("VIDEO_SOURCE", Display, Off),
            A("AUDIO_SOURCE", Group, Source1), A("VIDEO_SOURCE", Group, Source1));
        Assert.Equal((Source1, Source1), (await P.Zones[Zone].GetARoute(), P.Displays[Display].GetRoute()));
        var fromOff = Event("11-video-from-off", A("VIDEO_SOURCE", Group, Source2));
        fromOff.Actions[0].Options = new() { ["disallowFromOff"] = "true" };
        await Run(hub, "11-video-off", A("VIDEO_SOURCE", Display, Off));
        await Run(hub, fromOff);
        // With disallowFromOff, the display that was turned off stays off while Display2 takes
        // Source2.
        Assert.Equal((Off, Source2), (P.Displays[Display].GetRoute(), P.Displays[Display2].GetRoute()));
        await Run(hub, "11-video", A("VIDEO_SOURCE", Display, Source2), A("VIDEO_BRIGHTNESS", Display, "40"),
            A("VIDEO_BRIGHTNESS_UP", Display), A("VIDEO_BRIGHTNESS_UP", Display), A("VIDEO_BRIGHTNESS_DOWN", Display),
            A("VIDEO_WALL_POWER", Wall, "true"), A("VIDEO_WALL_PRESET", Wall, "3"), A("VIDEO_WALL_PRESET_TAKE", Wall),
            A("VIDEO_WALL_CHANGE_LAYER_SOURCE", Wall, Display, Source1), A("VIDEO_WALL_BRIGHTNESS", Wall, "70"));
        var (display, wall) = (P.Displays[Display], P.VideoWalls[Wall]);
        Assert.Equal((Source2, 2, 60), (display.GetRoute(), display.Input, display.DisplayBrightnessUp()));
        // After VIDEO_WALL_PRESET_TAKE, preset 3 is both the preview preset and the live preset.
        Assert.Equal((true, 3, 3, 70), (wall.Power, wall.GetPreviewPreset(), wall.GetPreset(), wall.Brightness));
        Assert.Equal(Source1, wall.WallState.PreviewLayerInfo["1"]);
        await Run(hub, "11-wall-off", A("VIDEO_WALL_OFF", Wall));
        Assert.False(wall.Power);
    }

    [Fact]
    public async Task ClimateDeviceSourceAndShowActionsAndADelay()
    {
        await using var hub = await program.Connect("ScheduledEvents");
        await Run(hub, "11-climate", A("CLIMATE_MODE", Bedroom, "1"), A("CLIMATE_COOL_SETPOINT", Bedroom, "23"),
            A("CLIMATE_HEAT_SETPOINT", Bedroom, "18"), A("CLIMATE_AUTO_SETPOINT", Bedroom, "21"));
        var climate = P.ClimateZones[Bedroom];
        Assert.Equal((1, 23, 18, 21), (climate.Mode, climate.CoolSetPoint, climate.HeatSetPoint, climate.AutoSetPoint));

        // The stopwatch spans the whole trigger, so the 300 ms DELAY action must be included in
        // its time.
        var watch = Stopwatch.StartNew();
        await Run(hub, "11-features", A("FIRE_FEATURE_TRIGGER", Fire, "2", "90"), A("WATER_FEATURE_TRIGGER", Water, "1", "60"),
            A("AIR_FLOW_SYSTEM_TRIGGER", Air, "3", "0"), A("DELAY", "300"), A("DOORBELL"), A("FIRSTLOOK"),
            A("SOURCE_CONTROL", Controlled, "DIGITAL", "3", "true"), A("SOURCE_CONTROL", Controlled, "ANALOG", "3", "65535"),
            A("SOURCE_CONTROL", Controlled, "SERIAL", "3", "play"));
        Assert.True(watch.ElapsedMilliseconds >= 300);
        // The remaining minutes follow the second trigger parameter as these cases show: 90 gives
        // 2, 60 gives 1 and 0 gives 0.
        Assert.Equal((2, 2), (await P.FireFeatures[Fire].GetState(), await P.FireFeatures[Fire].GetDelayTimeRemainingMinutes()));
        Assert.Equal((1, 1), (await P.WaterFeatures[Water].GetState(), await P.WaterFeatures[Water].GetDelayTimeRemainingMinutes()));
        Assert.Equal((3, 0), (await P.AirFlowSystems[Air].GetState(), await P.AirFlowSystems[Air].GetDelayTimeRemainingMinutes()));
        Assert.True(await P.AudioShows[Doorbell].GetPlayStatus() && await P.AudioShows[FirstLook].GetPlayStatus());
        var source = P.Sources[Controlled];
        // The three SOURCE_CONTROL actions set join 3 of each signal type on the controllable
        // source.
        Assert.Equal((true, (ushort)65535, "play"), (source.GetDigital(3), source.GetAnalog(3), source.GetSerial(3)));

        // Each *_DELAY action takes the area, the device and "5", and leaves every feature at
        // state 0 and the gate locked.
        await Run(hub, "11-features-off", A("FIREFEATURE_DELAY", Area, Fire, "5"), A("WATERFEATURE_DELAY", Area, Water, "5"),
            A("AIRFLOWSYSTEM_DELAY", Area, Air, "5"), A("ENTRYSYSTEM_DELAY", Area, Gate, "5"));
        Assert.Equal(0, await P.FireFeatures[Fire].GetState() + await P.WaterFeatures[Water].GetState() + await P.AirFlowSystems[Air].GetState());
        Assert.Equal(LockState.Locked, await P.EntrySystems[Gate].GetLockState());
    }

    [Fact]
    public async Task DynamicActionsApplyTheMainServicesSettingsOfTheEventsKey()
    {
        // Points the program at a local listener that answers with these settings under the "off"
        // key, before the hub is connected.
        ProgramHelpers.MainServiceUrl = ServeSettings("""
            {"off": {"SheersEnabled": true, "SheersPosition": 0, "DrapesEnabled": true, "DrapesPosition": 0,
                     "LightsEnabled": true, "LightsLevel": 0, "ClimateEnabled": true, "CoolSetpoint": 26,
                     "HeatSetpoint": 16, "AutoSetpoint": 22, "EntryDelay": 1, "BackLightEnabled": true, "BackLightLevel": 10}}
            """);
        await using var hub = await program.Connect("ScheduledEvents");
        // Names a processor other than this program's. After 200 ms, Sheer still at 60 shows the
        // action was not applied.
        await Run(hub, "11-dynamic-other-off", A("SHADING_LOAD_PERCENT", Sheer, "60"), A("DYNAMIC_SHEERS", "another-processor"));
        await Task.Delay(200);
        Assert.Equal(60, Percent(Sheer));

        var watch = Stopwatch.StartNew();
        await Run(hub, "11-dynamic-off", A("SHADING_LOAD_PERCENT", Drape, "60"), A("LIGHTING_LOAD_PERCENT", Load1, "60"),
            A("DYNAMIC_DELAY", Processor), A("DYNAMIC_SHEERS", Processor), A("DYNAMIC_DRAPES", Processor),
            A("DYNAMIC_LIGHTS", Processor), A("DYNAMIC_CLIMATE", Processor), A("BACKLIGHT", Processor));
        // The only source of a wait this long is DYNAMIC_DELAY, which matches the EntryDelay of 1
        // in the served settings.
        Assert.True(watch.ElapsedMilliseconds >= 1000);
        // Sheers and drapes are waited on; 0 comes from their Position 0 in the served settings.
        await Until(() => Percent(Sheer) + Percent(Drape) == 0);
        Assert.Equal(0, Percent(Load1));
        var climate = P.ClimateZones[Bedroom];
        // The setpoints are those of the served settings, replacing the earlier 23, 18 and 21.
        Assert.Equal((26, 16, 22), (climate.CoolSetPoint, climate.HeatSetPoint, climate.AutoSetPoint));
    }

    [Fact]
    public async Task RevertAfterRestoresWhatTheEventsActionsChanged()
    {
        await using var hub = await program.Connect("ScheduledEvents");
        var zone = P.Zones[Zone];
        // Sets a known prior state for everything "11-change" will alter.
        await Run(hub, "11-before", A("AUDIO_SOURCE", Zone, Source1), A("AUDIO_LEVEL", Zone, "30"), A("AUDIO_MUTE", Zone, "false"),
            A("VIDEO_SOURCE", Display, Source1));

        // Current Unix seconds as a string give this run its own revert id.
        var revertId = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        var change = Event("11-change", A("AUDIO_SOURCE", Zone, Source2), A("AUDIO_LEVEL", Zone, "70"), A("AUDIO_MUTE", Zone, "true"),
            A("VIDEO_SOURCE", Display, Source2));
        // The revertAfterId option ties the changes to this id. The later REVERT_AFTER with the
        // same id restores the values asserted before the change.
        change.Options = new() { ["revertAfterId"] = revertId };
        await Run(hub, change);
        Assert.Equal((Source2, 70, true, Source2), (await zone.GetARoute(), await zone.GetVolumePercent(), await zone.GetMuteState(), P.Displays[Display].GetRoute()));

        await Run(hub, "11-revert", A("REVERT_AFTER", revertId));
        Assert.Equal((Source1, 30, false, Source1), (await zone.GetARoute(), await zone.GetVolumePercent(), await zone.GetMuteState(), P.Displays[Display].GetRoute()));
    }

    [Fact]
    public async Task AnUnknownActionIsIgnoredAndABadOneEndsOnlyItsEvent()
    {
        await using var hub = await program.Connect("ScheduledEvents");
        // The unknown action is skipped and the next one still runs, so Load2 reaches 33.
        await Run(hub, "11-unknown", A("NO_SUCH_ACTION", "x"), A("LIGHTING_LOAD_PERCENT", Load2, "33"));
        Assert.Equal(33, Percent(Load2));

        // The unparsable level ends the event before Load2 can reach 44. The trigger still reports
        // Success.
        Assert.Equal("Success", (await Run(hub, "11-bad", A("LIGHTING_LEVEL", Area, "not a number"), A("LIGHTING_LOAD_PERCENT", Load2, "44"))).Status);
        Assert.Equal(33, Percent(Load2));
        // A later call on the same hub still succeeds, so the failed action leaves the hub usable.
        Assert.Equal("Success", (await hub.InvokeAsync<CwsResponse>("GetAllScheduleEvent")).Status);
    }

    /// <summary>Answers GET /api/dynamicsettings with the JSON, as the main service does; gives its address.</summary>
    private static string ServeSettings(string json)
    {
        // HttpListener prefixes must end in "/", so the address is built with the trailing slash.
        var url = $"http://127.0.0.1:{FreePort()}/";
        var http = new HttpListener();
        http.Prefixes.Add(url);
        http.Start();
        // A background loop serves requests one at a time for as long as the listener is
        // listening.
        _ = Task.Run(async () =>
        {
            while (http.IsListening)
            {
                var context = await http.GetContextAsync();
                // Only the dynamic settings path gets 200; any other path gets 404 but still
                // receives the same JSON body.
                context.Response.StatusCode = context.Request.Url!.AbsolutePath == "/api/dynamicsettings" ? 200 : 404;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(json));
                context.Response.Close();
            }
        });
        // The trailing slash that the prefix needed is dropped from the returned address.
        return url.TrimEnd('/');
    }
}
