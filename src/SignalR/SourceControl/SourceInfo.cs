/*
 * Serves source information to SignalR clients. GetSourceInfo and CheckSourceControlable route
 * synchronous ISourceInfoService calls through the inherited ExecuteCommand. GetSourceInfoRaw
 * turns the first message of a successful info response into a JSON string.
 * checkSourceControlableDict runs the controllability check for several sources at once.
 */
using Microsoft.AspNetCore.SignalR;

using Newtonsoft.Json;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Sources;

namespace Renravio.Core.Sub.SignalR.SourceControl;

public class SourceInfo : GenericControlHub<ISourceInfoService>
{
    readonly Serilog.ILogger log;

    public SourceInfo(ISourceInfoService sourceInfoService) : base(sourceInfoService)
    {
        log = Serilog.Log.ForContext<SourceInfo>();

        SetLog(log);
    }

    protected override string GetMetricLabel() => "source_info";

    public Task<CwsResponse> GetSourceInfo(string sourceid)
    {
        return ExecuteCommand(
                service => Task.FromResult(service.GetSourceInfo(sourceid)), // Wraps synchronous method in Task
                methodName: nameof(GetSourceInfo),
                errorMessageType: ErrorMessageType.SourceControl,
                sourceid
            );
    }

    public string GetSourceInfoRaw(string sourceid)
    {
        // Blocks the caller until the info request completes. A Status other than "Success" or an
        // empty Message list gives an empty string; otherwise only Message[0] is serialized with
        // Newtonsoft.Json.
        var cwsResponse = GetSourceInfo(sourceid).Result;

        if (cwsResponse.Status != "Success" || cwsResponse.Message.Count == 0)
            return string.Empty;

        return JsonConvert.SerializeObject(cwsResponse.Message[0]);


    }


    public Task<CwsResponse> CheckSourceControlable(string sourceid)
    {
        return ExecuteCommand(
                service => Task.FromResult(service.CheckSourceControlable(sourceid)), // Wraps synchronous method in Task
                methodName: nameof(CheckSourceControlable),
                errorMessageType: ErrorMessageType.SourceControl,
                sourceid
            );
    }

    public async Task<Dictionary<string, CwsResponse>> checkSourceControlableDict(IEnumerable<string> sources)
    {
        // Every check is started before any is awaited, keyed by source id. A duplicate id makes
        // ToDictionary throw, and an empty list yields an empty result. Reading Result after
        // WhenAll does not block.
        var tasks = sources.ToDictionary(source => source, source => CheckSourceControlable(source));
        await Task.WhenAll(tasks.Values);

        return tasks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Result);
    }
}
