/*
 * Exposes group management to SignalR clients. Each hub method passes the inherited ExecuteCommand
 * four things: a lambda over IGroupsService, an operation name, the Groups error category, and the
 * id being acted on. The method then returns the resulting CwsResponse. Create, update and delete
 * also notify every connected client through the injected hub context, but only once the response
 * status reads "Success". Source selection and the read-only queries notify no one.
 */
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Prometheus;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Groups;
using Serilog;
using System.Threading.Tasks;
using Renravio.Core.Sub.Models.Sources;
using Serilog.Events;

namespace Renravio.Core.Sub.SignalR.Groups;

public class GroupsControl : GenericControlHub<IGroupsService>
{
    private readonly ILogger log;
    private readonly IHubContext<GroupsControl> _context;

    /// <summary>
    /// The logger field is assigned before SetLog is called, so the base class receives the
    /// contextual logger rather than a still-null field.
    /// </summary>
    public GroupsControl(IGroupsService groupsService, IHubContext<GroupsControl> context) : base(groupsService)
    {
        log = Log.ForContext<GroupsControl>();
        _context = context;
        SetLog(log);
    }

    /// <summary>
    /// The base class receives "Groups" through this override; the lights hub supplies its own
    /// lowercase label.
    /// </summary>
    protected override string GetMetricLabel()
    {
        return "Groups";
    }

    /// <summary>
    /// The service's GetGroups is synchronous, so Task.FromResult wraps its value into the task the
    /// delegate must return. An empty string goes in the id slot because no single group is
    /// addressed.
    /// </summary>
    public Task<CwsResponse> GetGroups()
    {
        return ExecuteCommand<object>(service => Task.FromResult(service.GetGroups()), "GetGroups", ErrorMessageType.Groups, "");
    }

    public Task<CwsResponse> GetGroup(string groupId)
    {
        return ExecuteCommand<object>(service => Task.FromResult(service.GetGroup(groupId)), "GetGroup", ErrorMessageType.Groups, groupId);
    }

    /// <summary>
    /// groupInfo.Id is read while building the arguments, so a null groupInfo throws before
    /// ExecuteCommand runs. Any status other than "Success" skips the broadcast. Clients.All
    /// includes the caller too. Because SendAsync is awaited, a send failure reaches the caller
    /// after the service call has finished.
    /// </summary>
    public async Task<CwsResponse> CreateGroup(Helpers.GroupInfo groupInfo)
    {

        var result = await ExecuteCommand(service => service.CreateGroup(groupInfo), "CreateGroup", ErrorMessageType.Groups, groupInfo.Id);
        if (result.Status == "Success")
        {
            await _context.Clients.All.SendAsync("GroupsChanged", groupInfo);
        }
       
        return result;
    }

    public async Task<CwsResponse> UpdateGroup(Helpers.GroupInfo groupInfo)
    {
        var result = await ExecuteCommand(service => service.UpdateGroup(groupInfo), "UpdateGroup", ErrorMessageType.Groups, groupInfo.Id);
        if (result.Status == "Success")
        {
            await _context.Clients.All.SendAsync("GroupsChanged", groupInfo);
        }
        return result;
    }

    /// <summary>
    /// Unlike create and update, deletion broadcasts only the id, under the separate GroupDeleted
    /// event.
    /// </summary>
    public async Task<CwsResponse> DeleteGroup(string groupId)
    {
        var result  = await ExecuteCommand(service => service.DeleteGroup(groupId), "DeleteGroup", ErrorMessageType.Groups, groupId);
        if (result.Status == "Success")
        {
            await _context.Clients.All.SendAsync("GroupDeleted", groupId);
        }
        return result;

    }

    /// <summary>
    /// A source change is not broadcast, so only the caller learns the outcome, from the returned
    /// response.
    /// </summary>
    public Task<CwsResponse> SetSource(string groupId, string sourceId, bool powerOffDisplayOnAudioSource = false)
    {
        return ExecuteCommand(service => service.SetSource(groupId, sourceId, powerOffDisplayOnAudioSource), "SetSource", ErrorMessageType.Groups, groupId);
    }

    public Task<CwsResponse> GetSource(string groupId)
    {
        return ExecuteCommand<object>(service => service.GetSource(groupId), "GetSource", ErrorMessageType.Groups, groupId);
    }

    public Task<CwsResponse> GetAvailableSources(string groupId)
    {
        return ExecuteCommand<object>(service => service.GetAvailableSources(groupId), "GetAvailableSources", ErrorMessageType.Groups, groupId);
    }
}
