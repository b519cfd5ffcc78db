/*
 * Checks that the program's AreaState raises its change events only when a flag really changes and
 * that a fresh AreaState reads the saved flags back. It also checks that a doorbell press raises
 * ButtonPressed and publishes a ring message carrying the do-not-disturb state at the moment of
 * the press.
 */
using Nova.Services.MessageQueueHelpers.Models;
using Nova.Services.MessageQueueHelpers.Services;
using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models.Doorbell;
using Renravio.Core.Sub.Program;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// The do-not-disturb and cleaning flags of the AreaState the program creates, saved through the
/// program's persistence (a fresh data folder per run), and the doorbell ring that carries the
/// do-not-disturb state.
/// </summary>
[Collection("program")]
public class AreaStateTests
{
    [Fact]
    public void FlagsRaiseOnlyOnChangeAndARestartRestoresThem()
    {
        var state = ProgramHelpers.Program.AreaState;
        var raised = new List<string>();
        state.DndStateChanged += (_, on) => raised.Add($"dnd {on}");
        state.CleaningStateChanged += (_, on) => raised.Add($"cleaning {on}");

        // Each flag is set to true twice, and only the first setting raises an event, so exactly
        // two entries are expected.
        state.InDndState = true;
        state.InDndState = true;
        state.InCleaningState = true;
        state.InCleaningState = true;
        Assert.Equal(["dnd True", "cleaning True"], raised);

        // A second AreaState built with null reads both flags back from persistence, as a restart
        // would.
        var restarted = new AreaState(null);
        Assert.True(restarted.InDndState);
        Assert.True(restarted.InCleaningState);

        // Both flags are cleared again so the shared program is left with them off, and a new
        // instance then reads do-not-disturb as false.
        state.InDndState = false;
        state.InCleaningState = false;
        Assert.False(new AreaState(null).InDndState);
    }

    [Fact]
    public async Task ADoorbellPressIsToldAndPublishedWithTheDndState()
    {
        var doorbell = (Doorbell)ProgramHelpers.Program.Doorbells["c0000000-0000-4000-8000-000000000005"];
        var pressed = 0;
        doorbell.ButtonPressed += (_, _) => pressed++;
        // Do-not-disturb is turned on only around the press and cleared afterwards, so the
        // published ring must carry true.
        ProgramHelpers.Program.AreaState.InDndState = true;

        await doorbell.HandleDoorbellPress();
        ProgramHelpers.Program.AreaState.InDndState = false;

        Assert.Equal(1, pressed);
        // The broker keeps every message published during the run, so the last one on the
        // doorbell-ring topic belongs to this press.
        var ring = KafkaProducerService.Published.Last(m => m.Topic == Topics.DoorbellRing).Message;
        Assert.Equivalent(new DoorbellRingMessage
        {
            DoorbellId = doorbell.Id,
            EntrySystemId = "c0000000-0000-4000-8000-000000000004",
            DndState = true
        }, ring);
    }
}
