using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Program.VideoComponents;

namespace Renravio.Core.Sub.Program;

/// <summary>
/// The video part: the displays of the zones (each zone config's Video entries), the video walls
/// and the relays of the relay chassis (Chassis, its Cards, their Relays).
/// </summary>
public partial class SystemProgram
{
    public Dictionary<string, Display> Displays { get; } = new();
    public Dictionary<string, VideoWall> VideoWalls { get; } = new();
    public Dictionary<string, Relay> Relays { get; } = new();

    private void BuildVideo(VirtualRgpConfigModel config)
    {
        var relays = config.Chassis.SelectMany(c => c.Cards ?? new()).SelectMany(c => c.Relays ?? new());
        BuildPart(relays, r => r.Id, r => new Relay(r), Relays,
            _initialization.ReportRelayFailure, _initialization.MarkRelaySystemCompleted);
        var displays = config.Zones.SelectMany(z => z.Video ?? new());
        BuildPart(displays, d => d.Id, d => new Display(d), Displays,
            _initialization.ReportVideoZoneFailure, _initialization.MarkVideoSystemCompleted);
        BuildPart(config.VideoWalls, w => w.Id, w => new VideoWall(w), VideoWalls,
            _initialization.ReportVideoWallFailure, _initialization.MarkVideoWallSystemCompleted);
    }

    /// <summary>
    /// Routes a source the display offers to it, or turns it off with the empty GUID; throws for an
    /// unknown display or a source it doesn't offer.
    /// </summary>
    public object SetDisplaySource(string displayId, string sourceId) => FindDisplay(displayId).SetRoute(sourceId);

    /// <summary>The display's source id, the empty GUID when it is off; throws for an unknown display.</summary>
    public object GetDisplaySource(string displayId) => FindDisplay(displayId).GetRoute();

    private Display FindDisplay(string displayId) => Displays.GetValueOrDefault(displayId)
        ?? throw new KeyNotFoundException($"Display {displayId} not found");
}
