/*
 * Exercises the LightsControl and ShadesControl hubs of the shared program through SignalR,
 * reading each reply as raw JSON so its status and message items can be checked by name. The tests
 * set areas and loads by percent, raw value, colour and effect. They also recall, run, learn and
 * reset presets, park loads and move shades. Further checks cover clamping, ramps, error replies,
 * a load that fails to build, and the client metadata logged with a call. Area, Load and Preset
 * build ids from a two-character prefix, so each test works on its own areas of the shared
 * configuration.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using Renravio.Core.Sub.Helpers;
using Serilog.Events;

using static Renravio.Core.Sub.Tests.ProgramFixture;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// The LightsControl and ShadesControl hubs against the lighting and shade areas of test-site.json
/// (area "xx000000-...-000000000000", its load n "...00000000000n", its preset n "...0000000000bn").
/// </summary>
[Collection("program")]
public class LightingTests(ProgramFixture program)
{
    /// <summary>
    /// For example, Load("a1", 2) gives "a1000000-0000-4000-8000-000000000002" and Preset("a3", 1)
    /// gives "a3000000-0000-4000-8000-0000000000b1". Only a single-digit n keeps the last group at
    /// twelve characters.
    /// </summary>
    private static string Area(string x) => $"{x}000000-0000-4000-8000-000000000000";
    private static string Load(string x, int n) => $"{x}000000-0000-4000-8000-00000000000{n}";
    private static string Preset(string x, int n) => $"{x}000000-0000-4000-8000-0000000000b{n}";

    private static async Task<JObject> Call(HubConnection hub, string method, params object[] args)
    {
        // The reply is taken as a JsonElement and reparsed with Newtonsoft, so status and message
        // can be read by name whatever their value types are.
        var reply = JObject.Parse((await hub.InvokeCoreAsync<JsonElement>(method, args)).GetRawText());
        return reply;
    }

    private static async Task Ok(HubConnection hub, string method, params object[] args)
    {
        var reply = await Call(hub, method, args);
        // The failure message includes the whole reply, so a failed call shows what the hub
        // answered.
        Assert.True((string)reply["status"]! == "Success", $"{method}: {reply}");
    }

    /// <summary>Message item i of a Success reply (its "value" where it has one).</summary>
    private static async Task<JToken> Get(HubConnection hub, string method, object arg, int i = 0)
    {
        var reply = await Call(hub, method, arg);
        Assert.True((string)reply["status"]! == "Success", $"{method}: {reply}");
        var item = reply["message"]![i]!;
        // An item holding a value field is unwrapped to that field. Any other item, such as a
        // shade load's object with level and state, is returned whole.
        return item is JObject o && o.ContainsKey("value") ? o["value"]! : item;
    }

    /// <summary>
    /// A light load's item 0 is its percent and item 1 its raw value. For example, 50% reads raw
    /// 128 on a load whose maximum is 255.
    /// </summary>
    private static async Task<int> Percent(HubConnection lights, string loadId) => (int)await Get(lights, "GetLoadValue", loadId);

    /// <summary>
    /// A shade load's value is one object holding level as a percent and state as a raw value.
    /// </summary>
    private static async Task<int> ShadeLevel(HubConnection shades, string loadId) => (int)(await Get(shades, "GetLoadValue", loadId))["level"]!;

    [Fact]
    public async Task SetLightingAreaLevelOrColourAndItsLoadsFollow()
    {
        await using var lights = await program.Connect("LightsControl");
        var area = Area("a1");

        // Area commands reach every load of the area. SetAreaLevel 13107 is 20% of 65535, and
        // ChangeAreaLevelByPercent 15 adds to that 20, giving 35.
        await Ok(lights, "SetAreaPercent", area, 60);
        Assert.Equal(60, await Percent(lights, Load("a1", 1)));
        await Ok(lights, "SetAreaLevel", area, 13107);
        Assert.Equal(20, await Percent(lights, Load("a1", 2)));
        await Ok(lights, "ChangeAreaLevelByPercent", area, 15, 0);
        Assert.Equal(35, await Percent(lights, Load("a1", 1)));

        // A kelvin value switches the load to CCT mode. Hue and saturation read back as items 0
        // and 1.
        await Ok(lights, "SetAreaKelvin", area, 2700);
        Assert.Equal(2700, (int)await Get(lights, "GetLoadKelvin", Load("a1", 2)));
        Assert.Equal("CCT", (string)await Get(lights, "GetMode", Load("a1", 2)));
        await Ok(lights, "SetAreaHueSaturation", area, 120, 50);
        Assert.Equal(120, (int)await Get(lights, "GetLoadHueSaturation", Load("a1", 1)));
        Assert.Equal(50, (int)await Get(lights, "GetLoadHueSaturation", Load("a1", 1), 1));
        // RGB 0,0,255 reads back as hue 240 and saturation 100 and puts the load in COLOR mode. An
        // effect number switches it to EFFECT.
        await Ok(lights, "SetAreaRbg", area, 0, 0, 255);
        Assert.Equal(240, (int)await Get(lights, "GetLoadHueSaturation", Load("a1", 2)));
        Assert.Equal(100, (int)await Get(lights, "GetLoadHueSaturation", Load("a1", 2), 1));
        Assert.Equal("COLOR", (string)await Get(lights, "GetMode", Load("a1", 2)));
        await Ok(lights, "SetAreaEffect", area, 3);
        Assert.Equal("EFFECT", (string)await Get(lights, "GetMode", Load("a1", 1)));
    }

    [Fact]
    public async Task RecallANumberedLightingPresetAndReadTheActiveOne()
    {
        await using var lights = await program.Connect("LightsControl");
        var area = Area("a2");

        // Preset 1 of area a2 sets the loads to 80 and 40 and becomes the active preset.
        // SetAreaPresetPr then recalls preset 2, which puts load 1 at 20.
        await Ok(lights, "SetAreaPreset", area, 1);
        Assert.Equal(80, await Percent(lights, Load("a2", 1)));
        Assert.Equal(40, await Percent(lights, Load("a2", 2)));
        Assert.Equal(1, (int)await Get(lights, "GetAreaPreset", area));
        await Ok(lights, "SetAreaPresetPr", area, 2, true);
        Assert.Equal(2, (int)await Get(lights, "GetAreaPreset", area));
        Assert.Equal(20, await Percent(lights, Load("a2", 1)));

        // Preset 3 is an override preset: skipped, and still a success.
        await Ok(lights, "SetAreaPreset", area, 3);
        // The active preset stays 2 and load 1 stays at 20, whether preset 3 is recalled by number
        // or run by its id.
        Assert.Equal(2, (int)await Get(lights, "GetAreaPreset", area));
        Assert.Equal(20, await Percent(lights, Load("a2", 1)));
        await Ok(lights, "RunPreset", Preset("a2", 3));
        Assert.Equal(20, await Percent(lights, Load("a2", 1)));
    }

    [Fact]
    public async Task RunLearnAndResetALightingPresetById()
    {
        await using var lights = await program.Connect("LightsControl");
        string p1 = Preset("a3", 1), l1 = Load("a3", 1), l2 = Load("a3", 2);

        // The presets come back as p1 and then p2, and the second carries number 2.
        var presets = (JArray)await Get(lights, "GetAreaPresets", Area("a3"));
        Assert.Equal(new[] { p1, Preset("a3", 2) }, presets.Select(p => (string)p["id"]!));
        Assert.Equal(2, (int)presets[1]["number"]!);

        // Running p1 puts load 2 at 50 and marks p1 active while p2 stays inactive. Moving the
        // loads away from p1's levels makes p1 inactive again.
        await Ok(lights, "RunPreset", p1);
        Assert.Equal(50, await Percent(lights, l2));
        Assert.True((bool)await Get(lights, "GetPresetState", p1));
        Assert.False((bool)await Get(lights, "GetPresetState", Preset("a3", 2)));

        await Ok(lights, "SetLoadPercent", l1, 90);
        await Ok(lights, "SetLoadPercent", l2, 10);
        Assert.False((bool)await Get(lights, "GetPresetState", p1));
        // Learning stores the present levels, 90 and 10, as p1's, so p1 reads active again.
        await Ok(lights, "LearnPreset", p1);
        Assert.True((bool)await Get(lights, "GetPresetState", p1));

        // Run after Learn restores the learnt levels; Reset puts back the configured ones.
        await Ok(lights, "SetAreaPercent", Area("a3"), 0);
        // Preset state follows the load levels: with both loads at 0, preset 2 reads active
        // without being run.
        Assert.True((bool)await Get(lights, "GetPresetState", Preset("a3", 2)));
        await Ok(lights, "RunPreset", p1);
        Assert.Equal(90, await Percent(lights, l1));
        Assert.Equal(10, await Percent(lights, l2));
        // After a reset, p1 is inactive at levels 90 and 10, and running it gives the configured
        // 50 again.
        await Ok(lights, "ResetPreset", p1);
        Assert.False((bool)await Get(lights, "GetPresetState", p1));
        await Ok(lights, "RunPreset", p1);
        Assert.Equal(50, await Percent(lights, l1));
    }

    [Fact]
    public async Task SetOneLightingLoad()
    {
        await using var lights = await program.Connect("LightsControl");
        var load = Load("a4", 1); // MaxLevel 255

        // 50% of 255 is 127.5, which reads back as raw 128. Raw 51 is 20%.
        await Ok(lights, "SetLoadPercent", load, 50);
        Assert.Equal(128, (int)await Get(lights, "GetLoadValue", load, 1));
        await Ok(lights, "SetLoadValue", load, 51);
        Assert.Equal(20, await Percent(lights, load));
        // A 1 s ramp to 100 has not finished at the first read. Until waits for it to reach 100,
        // which is raw 255.
        await Ok(lights, "SetLoadPercentRamp", load, 100, 1);
        Assert.True(await Percent(lights, load) < 100);
        await Until(async () => await Percent(lights, load) == 100);
        Assert.Equal(255, (int)await Get(lights, "GetLoadValue", load, 1));

        // Kelvin, hue and saturation, and effect each read back as they were set on a single load.
        await Ok(lights, "SetLoadKelvin", load, 4000);
        Assert.Equal(4000, (int)await Get(lights, "GetLoadKelvin", load));
        await Ok(lights, "SetLoadHueSaturation", load, 200, 80);
        Assert.Equal(200, (int)await Get(lights, "GetLoadHueSaturation", load));
        Assert.Equal(80, (int)await Get(lights, "GetLoadHueSaturation", load, 1));
        await Ok(lights, "SetLoadEffect", load, 2);
        Assert.Equal("EFFECT", (string)await Get(lights, "GetMode", load));
    }

    [Fact]
    public async Task ReadLightingAreaAndLoadState()
    {
        await using var lights = await program.Connect("LightsControl");
        var load = Load("a4", 2);

        // Load 2 of a4, which is given no colour, kelvin or effect here, reads MONO.
        Assert.Equal("MONO", (string)await Get(lights, "GetMode", load));
        await Ok(lights, "SetLoadPercent", load, 30);
        // Item 0 of GetAreaLoads is true here, and item 1 lists the loads in id order with their
        // levels. Area a7, whose one load failed to build, reports false instead.
        Assert.True((bool)await Get(lights, "GetAreaLoads", Area("a4")));
        var loads = (JArray)await Get(lights, "GetAreaLoads", Area("a4"), 1);
        Assert.Equal(new[] { Load("a4", 1), load }, loads.Select(l => (string)l["id"]!));
        Assert.Equal(30, (int)loads[1]["level"]!);
    }

    [Fact]
    public async Task AParkedLoadIsPassedByAreaChangesUntilUnparked()
    {
        await using var lights = await program.Connect("LightsControl");
        string area = Area("a5"), l1 = Load("a5", 1), l2 = Load("a5", 2);

        // Parking returns the ids left parked in the area, here only l1. Unparking later returns
        // an empty list.
        Assert.Equal(new[] { l1 }, ((JArray)await Get(lights, "ParkLoad", l1)).Select(x => (string)x!));
        Assert.True((bool)await Get(lights, "GetLoadParkState", l1));
        Assert.False((bool)await Get(lights, "GetLoadParkState", l2));
        Assert.Equal(new[] { l1 }, ((JArray)await Get(lights, "GetParkedLoads", area)).Select(x => (string)x!));

        // Setting the area percent, recalling a preset and changing by percent all pass over the
        // parked l1, which stays at 0, while l2 ends at 75. A direct SetLoadPercent still reaches
        // a parked load.
        await Ok(lights, "SetAreaPercent", area, 40);
        await Ok(lights, "SetAreaPreset", area, 1);
        await Ok(lights, "ChangeAreaLevelByPercent", area, 5, 0);
        Assert.Equal(0, await Percent(lights, l1));
        Assert.Equal(75, await Percent(lights, l2));
        await Ok(lights, "SetLoadPercent", l1, 10);
        Assert.Equal(10, await Percent(lights, l1));

        Assert.Empty((JArray)await Get(lights, "UnParkLoad", l1));
        Assert.False((bool)await Get(lights, "GetLoadParkState", l1));
        // Once unparked, l1 follows the area's 40 again.
        await Ok(lights, "SetAreaPercent", area, 40);
        Assert.Equal(40, await Percent(lights, l1));
    }

    [Fact]
    public async Task PositionAShadeArea()
    {
        await using var shades = await program.Connect("ShadesControl");

        // For shades, SetAreaLevel 75 reads back as level 75, a percent, where for lights
        // SetAreaLevel takes a raw value such as 13107 for 20%.
        await Ok(shades, "SetAreaPercent", Area("c1"), 30);
        Assert.Equal(30, await ShadeLevel(shades, Load("c1", 1)));
        await Ok(shades, "SetAreaLevel", Area("c1"), 75);
        Assert.Equal(75, await ShadeLevel(shades, Load("c1", 2)));
    }

    [Fact]
    public async Task OpenCloseAndStopAShadeAreaAndAShadeLoad()
    {
        await using var shades = await program.Connect("ShadesControl");
        string area = Area("c2"), l1 = Load("c2", 1), l2 = Load("c2", 2); // travel time 1 s

        // Shade area commands answer with an object whose success field is checked. Open starts a
        // move, so the level is below 100 at once and reaches 100 only later.
        Assert.True((bool)(await Get(shades, "SetAreaOpen", area))["success"]!);
        Assert.True(await ShadeLevel(shades, l1) < 100);
        await Until(async () => await ShadeLevel(shades, l1) == 100 && await ShadeLevel(shades, l2) == 100);
        await Ok(shades, "SetAreaClose", area);
        // After 300 ms of a 1 s close, the shade is mid-travel. Stop holds it between 1 and 99,
        // and the level does not change over the next 300 ms.
        await Task.Delay(300);
        Assert.True((bool)(await Get(shades, "SetAreaStop", area))["success"]!);
        var stopped = await ShadeLevel(shades, l1);
        Assert.InRange(stopped, 1, 99);
        await Task.Delay(300);
        Assert.Equal(stopped, await ShadeLevel(shades, l1));

        // A single load closes, opens and stops the same way as an area.
        await Ok(shades, "SetLoadClose", l2);
        await Until(async () => await ShadeLevel(shades, l2) == 0);
        await Ok(shades, "SetLoadOpen", l2);
        await Task.Delay(300);
        await Ok(shades, "SetLoadStop", l2);
        stopped = await ShadeLevel(shades, l2);
        Assert.InRange(stopped, 1, 99);
        await Task.Delay(300);
        Assert.Equal(stopped, await ShadeLevel(shades, l2));
    }

    [Fact]
    public async Task SetAShadeLoadsPosition()
    {
        await using var shades = await program.Connect("ShadesControl");
        var load = Load("c1", 1);

        await Ok(shades, "SetLoadPercent", load, 40);
        var value = await Get(shades, "GetLoadValue", load);
        Assert.Equal(40, (int)value["level"]!);
        // 26214 is 40% of 65535. Raw 6554 reads back as level 10.
        Assert.Equal(26214, (int)value["state"]!);
        await Ok(shades, "SetLoadValue", load, 6554);
        Assert.Equal(10, await ShadeLevel(shades, load));
    }

    [Fact]
    public async Task ShadePresetsRecallRunLearnAndReset()
    {
        await using var shades = await program.Connect("ShadesControl");
        string area = Area("c3"), p1 = Preset("c3", 1), l2 = Load("c3", 2);

        // Preset 1 puts l2 at 50. For shades, GetAreaPreset and GetPresetState answer with objects
        // holding preset and isActive.
        await Ok(shades, "SetAreaPreset", area, 1);
        Assert.Equal(50, await ShadeLevel(shades, l2));
        Assert.Equal(1, (int)(await Get(shades, "GetAreaPreset", area))["preset"]!);
        await Ok(shades, "SetAreaPresetPr", area, 2, false);
        Assert.Equal(2, (int)(await Get(shades, "GetAreaPreset", area))["preset"]!);
        Assert.False((bool)(await Get(shades, "GetPresetState", p1))["isActive"]!);

        await Ok(shades, "RunPreset", p1);
        Assert.True((bool)(await Get(shades, "GetPresetState", p1))["isActive"]!);
        // p1 learns l2 at 80. After preset 2 is recalled, running p1 brings back 80, and a reset
        // leaves p1 inactive.
        await Ok(shades, "SetLoadPercent", l2, 80);
        await Ok(shades, "LearnPreset", p1);
        await Ok(shades, "SetAreaPreset", area, 2);
        await Ok(shades, "RunPreset", p1);
        Assert.Equal(80, await ShadeLevel(shades, l2));
        await Ok(shades, "ResetPreset", p1);
        Assert.False((bool)(await Get(shades, "GetPresetState", p1))["isActive"]!);
    }

    [Fact]
    public async Task ReadShadeAreaAndLoadState()
    {
        await using var shades = await program.Connect("ShadesControl");
        var load = Load("c1", 2);

        await Ok(shades, "SetLoadPercent", load, 55);
        // A shade area's loads come inside an object with success and loads, listed in id order.
        var area = await Get(shades, "GetAreaLoads", Area("c1"));
        Assert.True((bool)area["success"]!);
        Assert.Equal(new[] { Load("c1", 1), load }, area["loads"]!.Select(l => (string)l["id"]!));
        Assert.Equal(55, (int)area["loads"]![1]!["level"]!);
    }

    [Fact]
    public async Task LevelsRampAndChangeWithinTheirBounds()
    {
        await using var lights = await program.Connect("LightsControl");
        string area = Area("a6"), l1 = Load("a6", 1), l2 = Load("a6", 2);

        // A percent outside 0 to 100 is clamped: 150 gives 100 and -20 gives 0.
        await Ok(lights, "SetAreaPercent", area, 150);
        Assert.Equal(100, await Percent(lights, l1));
        await Ok(lights, "SetAreaPercent", area, -20);
        Assert.Equal(0, await Percent(lights, l1));
        await Ok(lights, "SetLoadPercent", l2, 20);
        // The change adds to each load's own level and clamps the result. With +30, l1 goes from 0
        // to 30 and l2 from 20 to 50. With +60, they reach 90 and 100 (110 clamped), and -250
        // takes l2 to 0.
        await Ok(lights, "ChangeAreaLevelByPercent", area, 30, 0);
        Assert.Equal(30, await Percent(lights, l1));
        Assert.Equal(50, await Percent(lights, l2));
        await Ok(lights, "ChangeAreaLevelByPercent", area, 60, 0);
        Assert.Equal(90, await Percent(lights, l1));
        Assert.Equal(100, await Percent(lights, l2));
        await Ok(lights, "ChangeAreaLevelByPercent", area, -250, 0);
        Assert.Equal(0, await Percent(lights, l2));

        await Ok(lights, "SetLoadValue", l1, 70000);
        // A raw value above this load's maximum of 65535 is clamped to it.
        Assert.Equal(65535, (int)await Get(lights, "GetLoadValue", l1, 1));

        // A new level ends a running ramp.
        await Ok(lights, "SetLoadPercentRamp", l1, 100, 2);
        // After 200 ms of a 2 s ramp, a direct 10% ends the ramp. The level is still 10 after
        // another 300 ms, so the ramp wrote nothing after it ended.
        await Task.Delay(200);
        await Ok(lights, "SetLoadPercent", l1, 10);
        await Task.Delay(300);
        Assert.Equal(10, await Percent(lights, l1));
    }

    [Fact]
    public async Task UnknownAreaLoadOrPresetIdsGiveTheErrorResponse()
    {
        await using var lights = await program.Connect("LightsControl");
        await using var shades = await program.Connect("ShadesControl");
        var unknown = "0e000000-0000-4000-8000-000000000000";

        // Each call names an id the configuration lacks, or preset 9, which area a2 lacks, and
        // each must answer Error.
        foreach (var (hub, method, args) in new (HubConnection, string, object[])[]
                 {
                     (lights, "SetAreaPercent", [unknown, 10]), (lights, "SetAreaPreset", [Area("a2"), 9]),
                     (lights, "RunPreset", [unknown]), (shades, "SetAreaOpen", [unknown]),
                 })
        {
            var reply = await Call(hub, method, args);
            Assert.True((string)reply["status"]! == "Error", $"{method}: {reply}");
        }
    }

    [Fact]
    public async Task ALoadThatCannotBeBuiltIsReportedAndLeftOutOfItsArea()
    {
        await using var lights = await program.Connect("LightsControl");

        // The load with id not-a-guid is recorded with the reason it failed. Area a7 then reports
        // false and keeps its one good load, and the lights completion metric reads 0 while the
        // shades one reads 1.
        Assert.Contains("not a GUID", ProgramHelpers.LightsLoadsFailureReasons["not-a-guid"]);
        Assert.False((bool)await Get(lights, "GetAreaLoads", Area("a7")));
        Assert.Single((JArray)await Get(lights, "GetAreaLoads", Area("a7"), 1));
        Assert.Equal(0, await program.Metric("sub_program_lights_complete"));
        Assert.Equal(1, await program.Metric("sub_program_shades_complete"));
    }

    [Fact]
    public async Task ClientMetadataIsOnTheLogEventsOfTheCall()
    {
        await using var lights = await program.Connect("LightsControl");
        var unknown = "0f000000-0000-4000-8000-000000000000";

        // Sends 17 entries, with key k03 holding a 300-character value. The logged metadata keeps
        // 16 entries and cuts that value to 256 characters.
        var first = Enumerable.Range(0, 17).ToDictionary(i => $"k{i:00}", i => i == 3 ? new string('x', 300) : $"v{i}");
        await lights.InvokeAsync("ReportMetadata", first);
        // A second report carrying only k00 is merged in, replacing k00's value and keeping the
        // other entries.
        await lights.InvokeAsync("ReportMetadata", new Dictionary<string, string> { ["k00"] = "merged" });
        // A call with an unknown area is logged as an error, and the metadata travels on that log
        // event as its ClientMeta property.
        await Call(lights, "SetAreaPercent", unknown, 10);

        LogEvent logged;
        // The read is taken under the list's lock so it stays apart from events the program adds.
        lock (program.LogEvents)
            logged = program.LogEvents.Single(e => e.Level == LogEventLevel.Error && e.RenderMessage().Contains(unknown));
        var meta = ((DictionaryValue)logged.Properties["ClientMeta"]).Elements
            .ToDictionary(kv => (string)kv.Key.Value!, kv => (string)((ScalarValue)kv.Value).Value!);
        Assert.Equal(16, meta.Count);
        Assert.Equal(256, meta["k03"].Length);
        Assert.Equal("merged", meta["k00"]);
    }
}
