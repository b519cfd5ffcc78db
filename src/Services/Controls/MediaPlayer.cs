using System.Globalization;
using Renravio.Core.Sub.ConfigFile;

namespace Renravio.Core.Sub.Services.Controls;

/// <summary>
/// A DSP media player (an audio show). Its files are the control's Options: file path -> length in
/// seconds. No audio is produced: playing a file runs its length on the clock, and progress and
/// remaining time (seconds) are read from it.
/// </summary>
public class MediaPlayer
{
    private const double DefaultSeconds = 10;
    private readonly Dictionary<string, double> _files;
    private readonly object _lock = new();
    private string _file = "";
    private DateTime? _startedAt;

    public MediaPlayer(AudioControl config)
    {
        Id = config.Id;
        Name = config.Name;
        _files = (config.Options ?? new()).ToDictionary(o => o.Key,
            o => double.TryParse(o.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) ? seconds : DefaultSeconds);
    }

    public string Id { get; }
    public string Name { get; }

    /// <summary>Selects a file of the show, by its path or by its file name.</summary>
    public Task<bool> SetPlayingFile(string file)
    {
        var path = _files.Keys.FirstOrDefault(f => f == file || f.Split('/')[^1] == file)
            ?? throw new ArgumentException($"File {file} is not in show {Name}");
        lock (_lock)
        {
            _file = path;
            _startedAt = null;
        }
        return Task.FromResult(true);
    }

    /// <summary>Plays the selected file from its start; with none selected, the show's first file.</summary>
    public Task<bool> Play()
    {
        lock (_lock)
        {
            if (_file == "")
                _file = _files.Keys.FirstOrDefault() ?? throw new InvalidOperationException($"Show {Name} has no files");
            _startedAt = DateTime.UtcNow;
        }
        return Task.FromResult(true);
    }

    public Task<bool> Stop()
    {
        lock (_lock)
            _startedAt = null;
        return Task.FromResult(true);
    }

    public Task<bool> GetPlayStatus() => Task.FromResult(_startedAt != null && Elapsed() < Length());

    public Task<string> GetCurrentPlayingFile() => Task.FromResult(_file);

    public Task<float> GetProgress() => Task.FromResult((float)Math.Min(Elapsed(), Length()));

    public Task<float> GetRemaining() => Task.FromResult((float)(_startedAt == null ? 0 : Math.Max(0, Length() - Elapsed())));

    public Task<IEnumerable<string>> GetAllFiles() => Task.FromResult<IEnumerable<string>>(_files.Keys.ToList());

    private double Length() => _files.GetValueOrDefault(_file);

    private double Elapsed()
    {
        var started = _startedAt;
        return started == null ? 0 : (DateTime.UtcNow - started.Value).TotalSeconds;
    }
}
