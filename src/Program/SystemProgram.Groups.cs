using System.Collections.Concurrent;
using Renravio.Core.Sub.ConfigFile;
using Renravio.Core.Sub.Helpers;

namespace Renravio.Core.Sub.Program;

/// <summary>
/// The groups part: rooms and groups of audio zones and displays, from the site config's Groups,
/// changed by the GroupsControl hub. A source set on a group goes to every zone and display of the
/// group that can take it; the empty GUID turns them all off.
/// </summary>
public partial class SystemProgram
{
    private static readonly string NoSource = Guid.Empty.ToString();

    public ConcurrentDictionary<string, GroupInfo> Groups { get; } = new();

    private void BuildGroups(VirtualRgpConfigModel config) =>
        BuildPart(config.Groups, g => g.Id, WithMemberLists, Groups,
            _initialization.ReportGroupFailure, _initialization.MarkGroupsSystemCompleted);

    public List<GroupInfo> GetGroups() => Groups.Values.ToList();

    /// <summary>The group with this id, or null.</summary>
    public GroupInfo GetGroupInfo(string groupId) => Groups.GetValueOrDefault(groupId);

    /// <summary>False when the group's id is taken.</summary>
    public bool CreateGroup(GroupInfo groupInfo) => Groups.TryAdd(groupInfo.Id, WithMemberLists(groupInfo));

    /// <summary>False when the group is unknown.</summary>
    public bool UpdateGroup(GroupInfo groupInfo)
    {
        if (!Groups.ContainsKey(groupInfo.Id))
            return false;
        Groups[groupInfo.Id] = WithMemberLists(groupInfo);
        return true;
    }

    public bool DeleteGroup(string groupId) => Groups.TryRemove(groupId, out _);

    /// <summary>
    /// Routes the source to every zone and display of the group that has it among its available
    /// sources (the empty GUID: all off). Displays that can't take it are turned off when
    /// powerOffDisplayOnAudioSource is set, else left as they are. Every caller passes false
    /// for the last flag, and no caller says what it is for.
    /// </summary>
    public async Task SetGroupSource(string groupId, string sourceId, bool powerOffDisplayOnAudioSource = false, bool reserved = false)
    {
        var group = Group(groupId);
        var off = sourceId == NoSource;
        var zones = group.ZoneIds.Select(id => Zones[id])
            .Where(z => off || z.AvailableSources.Any(s => s.Id == sourceId)).ToList();
        var displays = group.DisplayIds.Select(id => Displays[id]).ToList();
        var video = displays.Where(d => off || d.AvailableSources.Any(s => s.Id == sourceId)).ToList();
        if (zones.Count == 0 && video.Count == 0 && !off)
            throw new ArgumentException($"Source {sourceId} is not available to group {groupId}");
        foreach (var zone in zones)
            await zone.SetRoute(sourceId);
        foreach (var display in displays.Where(d => video.Contains(d) || powerOffDisplayOnAudioSource))
            SetDisplaySource(display.Id, video.Contains(display) ? sourceId : NoSource);
        _log.Information("Group {GroupId} set to source {SourceId}", groupId, sourceId);
    }

    /// <summary>The source of each zone and display of the group, and the group's current source.</summary>
    public async Task<GroupStatus> GetGroupSource(string groupId)
    {
        var group = Group(groupId);
        var zoneSources = new Dictionary<string, string>();
        foreach (var id in group.ZoneIds)
            zoneSources[id] = await Zones[id].GetARoute();
        var displaySources = group.DisplayIds.ToDictionary(id => id, id => (string)GetDisplaySource(id));
        var audio = zoneSources.Values.FirstOrDefault(s => s != NoSource) ?? NoSource;
        var video = displaySources.Values.FirstOrDefault(s => s != NoSource) ?? NoSource;
        return new GroupStatus
        {
            currentSourceId = video != NoSource ? video : audio,
            activeAudioSource = audio,
            activeVideoSource = video,
            zoneCurrentSources = zoneSources,
            displayCurrentSources = displaySources
        };
    }

    /// <summary>The ids of the sources available to the group's zones (audio) or displays.</summary>
    public Task<List<string>> GetGroupAvailableSources(string groupId, bool audio)
    {
        var group = Group(groupId);
        var sources = audio
            ? group.ZoneIds.SelectMany(id => Zones[id].AvailableSources.Select(s => s.Id))
            : group.DisplayIds.SelectMany(id => Displays[id].AvailableSources.Select(s => s.Id));
        return Task.FromResult(sources.Distinct().ToList());
    }

    private GroupInfo Group(string groupId) =>
        Groups.TryGetValue(groupId, out var group) ? group : throw new KeyNotFoundException($"Group {groupId} not found");

    /// <summary>A group without zones or displays has empty lists of them.</summary>
    private static GroupInfo WithMemberLists(GroupInfo groupInfo)
    {
        groupInfo.ZoneIds ??= [];
        groupInfo.DisplayIds ??= [];
        return groupInfo;
    }
}
