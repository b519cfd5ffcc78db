using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Models.Sources;

namespace Renravio.Core.Sub.Program;

/// <summary>
/// The sources part: the sources of the main source config and the stream endpoints of those that
/// have a route. The program asks for the main source config with UpdateMainSources; its owner
/// answers with UpdateMainSourceConfig.
/// </summary>
public partial class SystemProgram
{
    public event EventHandler UpdateMainSources;

    public Dictionary<string, Source> Sources { get; } = new();
    public Dictionary<string, SourceEndpoint> SourceEndpoints { get; } = new();

    private void BuildSources() => UpdateMainSources?.Invoke(this, EventArgs.Empty);

    /// <summary>Rebuilds the sources and their endpoints from the main source config.</summary>
    public void UpdateMainSourceConfig(SourceMainConfig config)
    {
        Sources.Clear();
        SourceEndpoints.Clear();
        BuildPart(config?.Sources, s => s.Id, s =>
        {
            if (s.Route != null)
                SourceEndpoints[s.Id] = new SourceEndpoint(s);
            return new Source(s);
        }, Sources, _initialization.ReportSourceFailure, _initialization.MarkSourceSystemCompleted);
    }

    /// <summary>The source with this id, or null.</summary>
    public Source GetSource(string sourceId) => Sources.GetValueOrDefault(sourceId);

    public SourceEndpoint GetSourceEndpoint(string sourceId) =>
        SourceEndpoints.TryGetValue(sourceId, out var endpoint)
            ? endpoint
            : throw new KeyNotFoundException($"Source {sourceId} has no endpoint");
}
