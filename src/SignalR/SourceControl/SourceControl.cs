/*
 * Exposes source control calls to SignalR clients by routing each one through the inherited
 * ExecuteCommand with the SourceControl error message type. Most of the ISourceControlService
 * methods used here are synchronous, so their results are wrapped in Task.FromResult to fit the
 * task-returning delegate. RequestReboot differs: it passes the service's own task through. The
 * source id lands in the fourth parameter, groupId, either positionally or by name. The calls that
 * cover all sources pass an empty group id.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Sources;

namespace Renravio.Core.Sub.SignalR.SourceControl;

public class SourceControl : GenericControlHub<ISourceControlService>
{
    readonly Serilog.ILogger log;

    public SourceControl(ISourceControlService sourceControlService) : base(sourceControlService)
    {
        // Must be assigned before SetLog is called below, otherwise the base class would receive a
        // null logger.
        log = Serilog.Log.ForContext<SourceControl>();

        SetLog(log);
    }

    protected override string GetMetricLabel() => "source_control";

    /// <summary>
    /// The service call runs synchronously when ExecuteCommand invokes the lambda, and
    /// Task.FromResult only wraps the finished value. An exception from SourceSync is therefore
    /// thrown by the lambda itself rather than stored in a faulted task.
    /// </summary>
    public Task<CwsResponse> SourceSync(string sourceid)
    {
        return ExecuteCommand(
                service => Task.FromResult(service.SourceSync(sourceid)), // Wraps synchronous method in Task
                methodName: nameof(SourceSync),
                errorMessageType: ErrorMessageType.SourceControl,
                sourceid
            );
    }

    /// <summary>
    /// The string id is converted to SourceId by an explicit cast inside the lambda, so the
    /// conversion happens only when ExecuteCommand calls it. Awaiting here yields the same
    /// CwsResponse that the other methods return without awaiting.
    /// </summary>
    public async Task<CwsResponse> RequestReboot(string sourceId)
    {
        return await ExecuteCommand(
             service => service.RequestReboot((SourceId)sourceId),
             methodName: nameof(RequestReboot),
             errorMessageType: ErrorMessageType.SourceControl,
             sourceId
         );
    }

    /// <summary>
    /// Both the source id and number are passed through unchanged with no check in the hub; the
    /// analog and serial reads below work the same way.
    /// </summary>
    public Task<CwsResponse> GetDigitalValue(string sourceid, int number)
    {
        return ExecuteCommand(
            service => Task.FromResult(service.GetDigitalValue(sourceid, number)), // Wraps synchronous method in Task
            methodName: nameof(GetDigitalValue),
            errorMessageType: ErrorMessageType.SourceControl,
            sourceid
        );
    }

    public Task<CwsResponse> GetAnalogValue(string sourceid, int number)
    {
        return ExecuteCommand(
           service => Task.FromResult(service.GetAnalogValue(sourceid, number)), // Wraps synchronous method in Task
           methodName: nameof(GetAnalogValue),
           errorMessageType: ErrorMessageType.SourceControl,
           sourceid
       );
    }

    public Task<CwsResponse> GetSerialValue(string sourceid, int number)
    {
        return ExecuteCommand(
            service => Task.FromResult(service.GetSerialValue(sourceid, number)), // Wraps synchronous method in Task
            methodName: nameof(GetSerialValue),
            errorMessageType: ErrorMessageType.SourceControl,
            sourceid
        );
    }

    public Task<CwsResponse> SetDigitalValue(string sourceid, int number, bool value)
    {
        return ExecuteCommand(
           service => Task.FromResult(service.SetDigitalValue(sourceid, number, value)), // Wraps synchronous method in Task
           methodName: nameof(SetDigitalValue),
           errorMessageType: ErrorMessageType.SourceControl,
           sourceid
       );
    }

    /// <summary>
    /// The value is typed ushort, so by the time it reaches the service it is within 0 to 65535.
    /// </summary>
    public Task<CwsResponse> SetAnalogValue(string sourceid, int number, ushort value)
    {
        return ExecuteCommand(
           service => Task.FromResult(service.SetAnalogValue(sourceid, number, value)), // Wraps synchronous method in Task
           methodName: nameof(SetAnalogValue),
           errorMessageType: ErrorMessageType.SourceControl,
           sourceid
       );
    }

    public Task<CwsResponse> SetSerialValue(string sourceid, int number, string value)
    {
        return ExecuteCommand(
                   service => Task.FromResult(service.SetSerialValue(sourceid, number, value)), // Wraps synchronous method in Task
                   methodName: nameof(SetSerialValue),
                   errorMessageType: ErrorMessageType.SourceControl,
                   sourceid
               );
    }

    /// <summary>
    /// The TTL calls name groupId explicitly instead of passing the id positionally; the argument
    /// ends up in the same parameter either way.
    /// </summary>
    public Task<CwsResponse> SetTtl(string sourceId, int ttl)
    {
        return ExecuteCommand(
            service => Task.FromResult(service.SetTtl(sourceId, ttl)),
            methodName: nameof(SetTtl),
            errorMessageType: ErrorMessageType.SourceControl,
            groupId: sourceId
        );
    }
    public Task<CwsResponse> GetTtl(string sourceId)
    {
        return ExecuteCommand(
            service => Task.FromResult(service.GetTtl(sourceId)),
            methodName: nameof(GetTtl),
            errorMessageType: ErrorMessageType.SourceControl,
            groupId: sourceId
        );
    }
    /// <summary>
    /// SetAllTtl takes no source id, so it has no id to give as group id and passes an empty string
    /// instead; GetAllTtl below does the same.
    /// </summary>
    public Task<CwsResponse> SetAllTtl(int ttl)
    {
        return ExecuteCommand(
            service => Task.FromResult(service.SetAllTtl(ttl)),
            methodName: nameof(SetAllTtl),
            errorMessageType: ErrorMessageType.SourceControl,
            groupId: ""
        );
    }

    public Task<CwsResponse> GetAllTtl()
    {
        return ExecuteCommand(
            service => Task.FromResult(service.GetAllTtl()),
            methodName: nameof(GetAllTtl),
            errorMessageType: ErrorMessageType.SourceControl,
            groupId: ""
        );
    }
}
