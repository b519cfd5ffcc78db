using Newtonsoft.Json;
using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Interfaces;
using Serilog;

namespace Renravio.Core.Sub.Program;

/// <summary>
/// The running site: every part built from the site configuration, keyed by id. Each part is
/// built entry by entry; an entry that can't be built is reported and left out, and the part is
/// marked completed only when every entry was built.
/// </summary>
public partial class SystemProgram
{
    private readonly ILogger _log = Log.ForContext<SystemProgram>();
    private readonly ISystemInitializationService _initialization;

    public SystemProgram(ISystemInitializationService initialization)
    {
        _initialization = initialization;
    }

    public void Build(VirtualRgpConfigModel config)
    {
        BuildPart(config.ClimateZones, c => c.Id, c => new ClimateZoneInfo(c), ClimateZones,
            _initialization.ReportClimateZoneFailure, _initialization.MarkClimateSystemCompleted);
        BuildDevices(config);
        BuildAudio(config);
        BuildLightsAndShades(config);
        BuildScheduler(config);
        BuildAreaState();
        BuildMixers(config);
        BuildVideo(config);
        BuildSources();
        BuildGroups(config);
    }

    /// <summary>
    /// Builds one part: each entry goes into the dictionary under its id, or is reported with the
    /// reason it failed.
    /// </summary>
    private void BuildPart<TConfig, T>(IEnumerable<TConfig> entries, Func<TConfig, string> id,
        Func<TConfig, T> create, IDictionary<string, T> into, Action<string, string> report, Action<bool> mark)
    {
        var success = true;
        foreach (var entry in entries ?? Enumerable.Empty<TConfig>())
        {
            var entryId = id(entry) ?? "";
            try
            {
                if (!Guid.TryParse(entryId, out _))
                    throw new ArgumentException($"Id '{entryId}' is not a GUID");
                into[entryId] = create(entry);
            }
            catch (Exception e)
            {
                _log.Error(e, "Unable to build {Type} {Id}", typeof(T).Name, entryId);
                report(entryId, e.Message);
                success = false;
            }
        }
        mark(success);
    }

    public Dictionary<string, ClimateZoneInfo> ClimateZones { get; } = new();
}
