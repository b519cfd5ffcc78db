using Renravio.Core.Sub.Interfaces;
using Serilog;

namespace Renravio.Core.Sub.Database;

/// <summary>
/// Keeps each state string in its own JSON file, &lt;folder&gt;/&lt;domain&gt;/&lt;itemId&gt;.json. Writes run one
/// after another in the background, in the order they were asked for; a read waits for them.
/// </summary>
public class FileStatePersistence : IStatePersistence
{
    private readonly ILogger _log = Log.ForContext<FileStatePersistence>();
    private readonly string _folder;
    private readonly object _lock = new();
    private Task _writes = Task.CompletedTask;

    public FileStatePersistence(string folder)
    {
        _folder = folder;
    }

    private string PathOf(string domain, string itemId) => Path.Combine(_folder, domain, itemId + ".json");

    public async Task<string> GetAsync(string domain, string itemId)
    {
        Task writes;
        lock (_lock) writes = _writes;
        await writes;
        var path = PathOf(domain, itemId);
        return File.Exists(path) ? await File.ReadAllTextAsync(path) : null;
    }

    public void SetFireAndForget(string domain, string itemId, string value)
    {
        var path = PathOf(domain, itemId);
        lock (_lock) _writes = _writes.ContinueWith(_ => Write(path, value)).Unwrap();
    }

    private async Task Write(string path, string value)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await File.WriteAllTextAsync(path, value);
        }
        catch (Exception e)
        {
            _log.Error(e, "Unable to save {Path}", path);
        }
    }
}
