using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Program.Lights_Shades;
using RenravioInterfaces;

namespace Renravio.Core.Sub.Program;

public partial class SystemProgram
{
    /// <summary>
    /// The lighting and the shade areas of the lighting/shade processor, keyed by area id.
    /// </summary>
    public Dictionary<string, LightsShade> LightsAndShades { get; } = new();

    /// <summary>
    /// Builds the lighting areas, then the shade areas. A load that can't be built is reported and
    /// left out of its area, and the part is then not marked completed either.
    /// </summary>
    private void BuildLightsAndShades(VirtualRgpConfigModel config)
    {
        var lighting = new Dictionary<string, LightsShade>();
        BuildPart(config.LightingAreas, a => a.Id, a => new LightsShade(a, LoadType.Lighting, _initialization.ReportLightingLoadFailure),
            lighting, _initialization.ReportLightingZoneFailure,
            ok => _initialization.MarkLightingSystemCompleted(ok && lighting.Values.All(a => a.AreaStatus)));
        var shades = new Dictionary<string, LightsShade>();
        BuildPart(config.ShadeAreas, a => a.Id, a => new LightsShade(a, LoadType.Shading, _initialization.ReportShadesLoadFailure),
            shades, _initialization.ReportShadesZoneFailure,
            ok => _initialization.MarkShadesSystemCompleted(ok && shades.Values.All(a => a.AreaStatus)));
        foreach (var (id, area) in lighting.Concat(shades))
            LightsAndShades[id] = area;
    }
}
