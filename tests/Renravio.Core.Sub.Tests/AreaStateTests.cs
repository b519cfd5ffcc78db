using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Program;

namespace Renravio.Core.Sub.Tests;

/// <summary>
/// The do-not-disturb and cleaning flags of the AreaState the program creates, saved through the
/// program's persistence (a fresh data folder per run).
/// </summary>
[Collection("program")]
public class AreaStateTests(ProgramFixture program)
{
    [Fact]
    public void FlagsRaiseOnlyOnChangeAndARestartRestoresThem()
    {
        var state = ProgramHelpers.Program.AreaState;
        var raised = new List<string>();
        state.DndStateChanged += (_, on) => raised.Add($"dnd {on}");
        state.CleaningStateChanged += (_, on) => raised.Add($"cleaning {on}");

        state.InDndState = true;
        state.InDndState = true;
        state.InCleaningState = true;
        state.InCleaningState = true;
        Assert.Equal(["dnd True", "cleaning True"], raised);

        var restarted = new AreaState(null);
        Assert.True(restarted.InDndState);
        Assert.True(restarted.InCleaningState);

        state.InDndState = false;
        state.InCleaningState = false;
        Assert.False(new AreaState(null).InDndState);
    }
}
