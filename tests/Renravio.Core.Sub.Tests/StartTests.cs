/*
 * Checks program start-up through the shared program fixture. It covers what the Version hub
 * answers, the connected-clients gauge and how a climate zone that fails to build is reported. One
 * test builds SystemConfig directly without system information. Tests in the "program" collection
 * share one running program, so they read the state that start-up left.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Services;

namespace Renravio.Core.Sub.Tests;

[Collection("program")]
public class StartTests(ProgramFixture program)
{
    [Fact]
    public async Task VersionHubAnswersTheAssemblyVersionAndTheProgramState()
    {
        await using var hub = await program.Connect("Version");
        var expected = typeof(SystemConfig).Assembly.GetName().Version!.ToString();

        var version = await hub.InvokeAsync<CwsResponse>("GetVersion");
        Assert.Equal("Success", version.Status);
        Assert.Equal(expected, version.Message![0].ToString());
        Assert.Equal(expected, await hub.InvokeAsync<string>("GetVersionString"));

        var state = await hub.InvokeAsync<CwsResponse>("SyncState");
        var json = JObject.Parse(state.Message![0].ToString()!);
        // SyncState answers the program state as JSON text in Message[0]. This zone id must appear
        // under ClimateZones with the name Bedroom.
        Assert.Equal("Bedroom", json["ClimateZones"]!["7a2e3d4f-1b5c-4d6e-9f0a-161718192021"]!["Name"]!.ToString());
    }

    [Fact]
    public void AStartWithoutSystemInformationThrowsInsteadOfLeavingAHalfBuiltPlugIn()
    {
        // Serilog's static logger is shared by the whole process, so it is saved here and put back
        // in finally, whatever the constructor does to it.
        var log = Serilog.Log.Logger;
        try
        {
            Assert.Throws<NullReferenceException>(() => new SystemConfig(new ProgramFixture.TestEvents(), null!));
        }
        finally
        {
            Serilog.Log.Logger = log;
        }
    }

    [Fact]
    public async Task ConnectedClientsGaugeFollowsConnections()
    {
        const string gauge = "sub_program_signalr_connected_clients{hub_name=\"version\"}";
        // The gauge is read while this connection is open and again after it is disposed. Other
        // connections may be open, so only the drop of one is asserted, not an absolute count.
        var hub = await program.Connect("Version");
        var connected = await program.Metric(gauge);
        await hub.DisposeAsync();
        await Task.Delay(300);
        Assert.Equal(connected - 1, await program.Metric(gauge));
    }

    [Fact]
    public async Task AnEntryThatCannotBeBuiltIsReportedAndTheOthersAreBuilt()
    {
        var status = new SystemInitializationService(new SystemInitializationState(), NullLogger<SystemInitializationService>.Instance);

        // Both climate zones exist, yet one failed with a null-reference message and the other has
        // no failure recorded. Climate and start-up as a whole therefore stay uninitialized, and
        // the completed-zones gauge reads 0.
        Assert.Equal(2, ProgramHelpers.Program.ClimateZones.Count);
        Assert.False(status.IsSystemInitialized("climate"));
        Assert.False(status.AreAllSystemsInitialized());
        Assert.Contains("Object reference", status.GetSystemFailureReason("climate", "8b3f4e50-2c6d-4e7f-a01b-222324252627"));
        Assert.Equal("No failure reason available", status.GetSystemFailureReason("climate", "7a2e3d4f-1b5c-4d6e-9f0a-161718192021"));
        Assert.Equal(0, await program.Metric("sub_program_climate_zones_complete"));
    }
}
