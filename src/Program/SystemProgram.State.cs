using Renravio.Core.Sub.Interfaces;

namespace Renravio.Core.Sub.Program;

public partial class SystemProgram
{
    /// <summary>Where the program's state survives a restart; null keeps nothing.</summary>
    public IStatePersistence Persistence { get; set; }

    /// <summary>The area's do-not-disturb and cleaning flags, restored from <see cref="Persistence"/>.</summary>
    public AreaState AreaState { get; private set; }

    private void BuildAreaState()
    {
        // The controller hands the plug-in no program options; AreaState does not read them.
        AreaState = new AreaState(null);
    }
}
