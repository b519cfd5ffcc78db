/*
 * Calls the SourceControl, SourceInfo and GroupsControl hubs as a client would, then checks each
 * response's Status and the values read back. Signal, TTL and reboot calls only succeed for a
 * controllable source, so the fixed source and an unknown id stand in for the refused cases. The
 * group tests create, rename and delete a separate NewGroup. The routing test drives the site's
 * existing group through an audio-only source, a source that also turns the display off, and the
 * all-zero id. Another client's notifications are counted to show which changes get broadcast.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;

using static Renravio.Core.Sub.Tests.ProgramFixture;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// The SourceControl, SourceInfo and GroupsControl hubs, called as a client calls them, over the
/// sources, zones and group of test-site.json.
/// </summary>
[Collection("program")]
public class SourceGroupTests(ProgramFixture program)
{
    private const string Controllable = "10000000-0000-4000-8000-000000000001";
    private const string Fixed = "10000000-0000-4000-8000-000000000002";
    private const string UnknownSource = "10000000-0000-4000-8000-000000000099";
    private const string Zone1 = "10000000-0000-4000-8000-000000000011";
    private const string Zone2 = "10000000-0000-4000-8000-000000000012";
    private const string Display = "10000000-0000-4000-8000-000000000041";
    private const string Group = "10000000-0000-4000-8000-000000000021";
    private const string NewGroup = "10000000-0000-4000-8000-000000000022";
    private const string UnknownGroup = "10000000-0000-4000-8000-000000000029";
    private const string Off = "00000000-0000-0000-0000-000000000000";

    /// <summary>
    /// Passes the arguments as one array in call order. This lets calls mix strings, numbers,
    /// booleans and objects without a separate typed overload.
    /// </summary>
    private static Task<CwsResponse> Call(HubConnection hub, string method, params object[] args) =>
        hub.InvokeCoreAsync<CwsResponse>(method, args);

    [Fact]
    public async Task SignalsAreSetAndReadBack()
    {
        await using var hub = await program.Connect("SourceControl");

        // SourceSync returns the digital, analog and serial signals as Message items 0, 1 and 2,
        // each keyed by join number.
        var sync = await Call(hub, "SourceSync", Controllable);
        Assert.True(At(sync, 0).GetProperty("digital").GetProperty("1").GetBoolean());
        Assert.Equal(100, At(sync, 1).GetProperty("analogs").GetProperty("1").GetInt32());
        Assert.Equal("ready", At(sync, 2).GetProperty("serials").GetProperty("1").GetString());

        // Join 2 of each signal type is set, then read back through its own getter.
        Assert.Equal("Success", (await Call(hub, "SetDigitalValue", Controllable, 2, true)).Status);
        Assert.Equal("Success", (await Call(hub, "SetAnalogValue", Controllable, 2, (ushort)65535)).Status);
        Assert.Equal("Success", (await Call(hub, "SetSerialValue", Controllable, 2, "play")).Status);
        Assert.True(At(await Call(hub, "GetDigitalValue", Controllable, 2), 0).GetProperty("digital").GetBoolean());
        Assert.Equal(65535, At(await Call(hub, "GetAnalogValue", Controllable, 2), 0).GetProperty("analog").GetInt32());
        Assert.Equal("play", At(await Call(hub, "GetSerialValue", Controllable, 2), 0).GetProperty("serial").GetString());
    }

    [Fact]
    public async Task OnlyAKnownControllableSourceTakesSignals()
    {
        await using var hub = await program.Connect("SourceControl");

        // The fixed source refuses a set. Its digital still reads false, so the get answers rather
        // than failing.
        Assert.Equal("Error", (await Call(hub, "SetDigitalValue", Fixed, 1, true)).Status);
        Assert.False(At(await Call(hub, "GetDigitalValue", Fixed, 1), 0).GetProperty("digital").GetBoolean());
        Assert.Equal("Error", (await Call(hub, "SourceSync", UnknownSource)).Status);
        // A source id that is not a GUID is refused with Error.
        Assert.Equal("Error", (await Call(hub, "SetAnalogValue", "not-a-guid", 1, (ushort)1)).Status);
    }

    [Fact]
    public async Task RebootIsRequestedAndTtlsAreSetAndRead()
    {
        await using var hub = await program.Connect("SourceControl");

        var reboot = await Call(hub, "RequestReboot", Controllable);
        Assert.Equal("Success", reboot.Status);
        var refused = await Call(hub, "RequestReboot", Fixed);
        Assert.Equal("Error", refused.Status);
        // The refusal's message explains that the source is not controllable.
        Assert.Contains("not controllable", At(refused, 0).GetProperty("message").GetString());

        // The controllable source's TTL starts at 16. It keeps 32 once set, while 256 is refused
        // and leaves the value unchanged.
        Assert.Equal(16, At(await Call(hub, "GetTtl", Controllable), 0).GetProperty("ttl").GetInt32());
        Assert.Equal("Success", (await Call(hub, "SetTtl", Controllable, 32)).Status);
        Assert.Equal(32, At(await Call(hub, "GetTtl", Controllable), 0).GetProperty("ttl").GetInt32());
        Assert.Equal("Error", (await Call(hub, "SetTtl", Controllable, 256)).Status);
        Assert.Equal("Error", (await Call(hub, "GetTtl", Fixed)).Status);

        // SetAllTtl overwrites the 32 set above; GetAllTtl returns one entry per source, keyed by
        // the source id.
        Assert.Equal("Success", (await Call(hub, "SetAllTtl", 8)).Status);
        var all = await Call(hub, "GetAllTtl");
        var entry = all.Message!.Cast<JsonElement>().Single(e => e.GetProperty("key").GetString() == Controllable);
        Assert.Equal(8, entry.GetProperty("ttl").GetInt32());
    }

    [Fact]
    public async Task SourceInfoAndControllability()
    {
        await using var hub = await program.Connect("SourceInfo");

        var info = At(await Call(hub, "GetSourceInfo", Controllable), 0).GetProperty("source");
        Assert.Equal("Controllable", info.GetProperty("name").GetString());
        // The raw variant returns a JSON string whose properties are PascalCase, unlike the
        // camelCase name in GetSourceInfo.
        var raw = JsonDocument.Parse(await hub.InvokeAsync<string>("GetSourceInfoRaw", Fixed)).RootElement;
        Assert.Equal(Fixed, raw.GetProperty("source").GetProperty("Id").GetString());

        Assert.True(At(await Call(hub, "CheckSourceControlable", Controllable), 0).GetProperty("controllable").GetBoolean());
        // The dictionary is keyed by the requested ids and holds an entry for each of them. The
        // unknown source is reported as not controllable rather than left out.
        var dict = await hub.InvokeAsync<Dictionary<string, CwsResponse>>("checkSourceControlableDict",
            new[] { Controllable, Fixed, UnknownSource });
        Assert.Equal(new[] { true, false, false },
            new[] { Controllable, Fixed, UnknownSource }.Select(s => At(dict[s], 0).GetProperty("controllable").GetBoolean()));
    }

    [Fact]
    public async Task GroupsAreListedAndRead()
    {
        await using var hub = await program.Connect("GroupsControl");

        var groups = await Call(hub, "GetGroups");
        Assert.Contains(groups.Message!.Cast<JsonElement>(), g => g.GetProperty("id").GetString() == Group);
        var group = At(await Call(hub, "GetGroup", Group), 0);
        Assert.Equal(new[] { Zone1, Zone2 }, group.GetProperty("zoneIds").EnumerateArray().Select(z => z.GetString()));
        // An unknown group gives an empty Message, not an Error status.
        Assert.Empty((await Call(hub, "GetGroup", UnknownGroup)).Message!);
    }

    [Fact]
    public async Task AGroupIsCreatedUpdatedAndDeletedAndClientsAreTold()
    {
        await using var hub = await program.Connect("GroupsControl");
        await using var other = await program.Connect("GroupsControl");
        var changed = new List<string>();
        var deleted = new TaskCompletionSource<string>();
        // Creates and updates notify the other client with the group; the refused duplicate create
        // and the final failed update add no names.
        other.On<GroupInfo>("GroupsChanged", g => { lock (changed) changed.Add(g.Name!); });
        other.On<string>("GroupDeleted", id => deleted.TrySetResult(id));

        var group = new GroupInfo { Id = NewGroup, Name = "New", ZoneIds = [Zone1], IsUserEditable = true };
        Assert.Equal("Success", (await Call(hub, "CreateGroup", group)).Status);
        // Creating the same id a second time is refused.
        Assert.Equal("Error", (await Call(hub, "CreateGroup", group)).Status);
        group.Name = "Renamed";
        group.ZoneIds = [Zone1, Zone2];
        Assert.Equal("Success", (await Call(hub, "UpdateGroup", group)).Status);
        Assert.Equal(2, At(await Call(hub, "GetGroup", NewGroup), 0).GetProperty("zoneIds").GetArrayLength());

        Assert.Equal("Success", (await Call(hub, "DeleteGroup", NewGroup)).Status);
        Assert.Equal(NewGroup, await deleted.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Empty((await Call(hub, "GetGroup", NewGroup)).Message!);
        Assert.Equal("Error", (await Call(hub, "DeleteGroup", NewGroup)).Status);
        // After deletion, an update cannot bring the group back.
        Assert.Equal("Error", (await Call(hub, "UpdateGroup", group)).Status);
        // Exactly two names, in order: the create and the rename.
        lock (changed) Assert.Equal(new[] { "New", "Renamed" }, changed);
    }

    [Fact]
    public async Task ASourceIsRoutedToTheGroupAndTheEmptyGuidTurnsItOff()
    {
        await using var hub = await program.Connect("GroupsControl");

        var available = await Call(hub, "GetAvailableSources", Group);
        // Message item 0 lists only the controllable source; item 1 lists both sources.
        Assert.Equal(new[] { Controllable }, At(available, 0).EnumerateArray().Select(s => s.GetString()));
        Assert.Equal(new[] { Controllable, Fixed }, At(available, 1).EnumerateArray().Select(s => s.GetString()));

        // With false, the controllable source reaches the group's current source, both zones and
        // the display.
        Assert.Equal("Success", (await Call(hub, "SetSource", Group, Controllable, false)).Status);
        var status = At(await Call(hub, "GetSource", Group), 0);
        Assert.Equal(Controllable, status.GetProperty("currentSourceId").GetString());
        Assert.Equal(Controllable, status.GetProperty("zoneCurrentSources").GetProperty(Zone2).GetString());
        Assert.Equal(Controllable, status.GetProperty("displayCurrentSources").GetProperty(Display).GetString());

        // An audio source goes to the zones that have it; the others keep theirs, and so does the
        // display unless it is to be turned off.
        await Call(hub, "SetSource", Group, Fixed, false);
        status = At(await Call(hub, "GetSource", Group), 0);
        Assert.Equal(Fixed, status.GetProperty("zoneCurrentSources").GetProperty(Zone1).GetString());
        Assert.Equal(Controllable, status.GetProperty("zoneCurrentSources").GetProperty(Zone2).GetString());
        Assert.Equal(Controllable, status.GetProperty("activeVideoSource").GetString());
        // With true, the display is turned off while the group's current source becomes Fixed.
        await Call(hub, "SetSource", Group, Fixed, true);
        status = At(await Call(hub, "GetSource", Group), 0);
        Assert.Equal(Off, status.GetProperty("displayCurrentSources").GetProperty(Display).GetString());
        Assert.Equal(Fixed, status.GetProperty("currentSourceId").GetString());

        // The all-zero id clears the current source, every zone's source and the active video
        // source.
        Assert.Equal("Success", (await Call(hub, "SetSource", Group, Off, false)).Status);
        status = At(await Call(hub, "GetSource", Group), 0);
        Assert.Equal(Off, status.GetProperty("currentSourceId").GetString());
        Assert.All(status.GetProperty("zoneCurrentSources").EnumerateObject(), z => Assert.Equal(Off, z.Value.GetString()));
        Assert.Equal(Off, status.GetProperty("activeVideoSource").GetString());

        // Both an unknown source and an unknown group are refused with Error.
        Assert.Equal("Error", (await Call(hub, "SetSource", Group, UnknownSource, false)).Status);
        Assert.Equal("Error", (await Call(hub, "SetSource", UnknownGroup, Controllable, false)).Status);
    }
}
