/*
 * Exposes shade commands to SignalR clients. Each public method takes a zone, load or preset id
 * and wraps the matching IShadesService call in a lambda. It hands that lambda to the inherited
 * ExecuteCommand, together with its own name, the Shades error message type and that same id as
 * the group id. The service calls already return tasks, so the lambdas pass them straight through.
 * Each hub method then returns the CwsResponse task from ExecuteCommand unchanged. The logger and
 * the "shades" metric label reach the base class through SetLog and the GetMetricLabel override.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Presets;
using Renravio.Core.Sub.Models.Shades;

namespace Renravio.Core.Sub.SignalR.Shades;

public class ShadesControl : GenericControlHub<IShadesService>
{
    /// <summary>
    /// Field initializers run before the base constructor and the constructor body, so this logger
    /// already exists when the constructor hands it to SetLog.
    /// </summary>
    readonly Serilog.ILogger log = Serilog.Log.ForContext<ShadesControl>();

    public ShadesControl(IShadesService shadesService) : base(shadesService)
    {
        // Passes the class-scoped logger to the base class; SetLoadPercent and SetLoadValue also
        // use this same instance directly for their debug lines.
        SetLog(log);
    }

    /// <summary>
    /// Returns the fixed label the base class asks for; each hub in this document returns a
    /// different one: "shades", "source_control", "source_info" and "timers".
    /// </summary>
    protected override string GetMetricLabel() => "shades";

    /// <summary>
    /// Area commands use the zone id both as the service argument and as the group id, so every
    /// call for one zone carries the same group id.
    /// </summary>
    public Task<CwsResponse> SetAreaPercent(string zoneid, int level)
    {
        return ExecuteCommand(
            service => service.SetAreaPercent(zoneid, level),
            methodName: nameof(SetAreaPercent),
            errorMessageType: ErrorMessageType.Shades,
            groupId: zoneid
        );
    }

    /// <summary>
    /// Same shape as SetAreaPercent but forwards level to SetAreaLevel; the value is passed as
    /// given, with no range check in the hub.
    /// </summary>
    public Task<CwsResponse> SetAreaLevel(string zoneid, int level)
    {
        return ExecuteCommand(
            service => service.SetAreaLevel(zoneid, level),
            methodName: nameof(SetAreaLevel),
            errorMessageType: ErrorMessageType.Shades,
            groupId: zoneid
        );
    }
    public Task<CwsResponse> SetAreaPreset(string zoneid, int preset)
    {
        return ExecuteCommand(
            service => service.SetAreaPreset(zoneid, preset),
            methodName: nameof(SetAreaPreset),
            errorMessageType: ErrorMessageType.Shades,
            groupId: zoneid
        );
    }

    /// <summary>
    /// Forwards the pressrelease flag unchanged next to the preset number; otherwise identical to
    /// SetAreaPreset.
    /// </summary>
    public Task<CwsResponse> SetAreaPresetPr(string zoneid, int preset, bool pressrelease)
    {
        return ExecuteCommand(
            service => service.SetAreaPresetPr(zoneid, preset, pressrelease),
            methodName: nameof(SetAreaPresetPr),
            errorMessageType: ErrorMessageType.Shades,
            groupId: zoneid
        );
    }

    public Task<CwsResponse> SetAreaOpen(string zoneid)
    {
        return ExecuteCommand(
            service => service.SetAreaOpen(zoneid),
            methodName: nameof(SetAreaOpen),
            errorMessageType: ErrorMessageType.Shades,
            groupId: zoneid
        );
    }

    public Task<CwsResponse> SetAreaClose(string zoneid)
    {
        return ExecuteCommand(
            service => service.SetAreaClose(zoneid),
            methodName: nameof(SetAreaClose),
            errorMessageType: ErrorMessageType.Shades,
            groupId: zoneid
        );
    }

    public Task<CwsResponse> SetAreaStop(string zoneid)
    {
        return ExecuteCommand(
            service => service.SetAreaStop(zoneid),
            methodName: nameof(SetAreaStop),
            errorMessageType: ErrorMessageType.Shades,
            groupId: zoneid
        );
    }

    /// <summary>
    /// Load commands key on the load id instead of a zone id, and that id also becomes the group
    /// id.
    /// </summary>
    public Task<CwsResponse> SetLoadOpen(string loadid)
    {
        return ExecuteCommand(
            service => service.SetLoadOpen(loadid),
            methodName: nameof(SetLoadOpen),
            errorMessageType: ErrorMessageType.Shades,
            groupId: loadid
        );
    }

    public Task<CwsResponse> SetLoadClose(string loadid)
    {
        return ExecuteCommand(
            service => service.SetLoadClose(loadid),
            methodName: nameof(SetLoadClose),
            errorMessageType: ErrorMessageType.Shades,
            groupId: loadid
        );
    }

    public Task<CwsResponse> SetLoadStop(string loadid)
    {
        return ExecuteCommand(
            service => service.SetLoadStop(loadid),
            methodName: nameof(SetLoadStop),
            errorMessageType: ErrorMessageType.Shades,
            groupId: loadid
        );
    }

    /// <summary>
    /// Preset commands take a string preset id, unlike the numeric preset of SetAreaPreset, and use
    /// that id as the group id.
    /// </summary>
    public Task<CwsResponse> RunPreset(string presetId)
    {
        return ExecuteCommand(
            service => service.RunPreset(presetId),
            methodName: nameof(RunPreset),
            errorMessageType: ErrorMessageType.Shades,
            groupId: presetId
        );
    }

    public Task<CwsResponse> LearnPreset(string presetId)
    {
        return ExecuteCommand(
            service => service.LearnPreset(presetId),
            methodName: nameof(LearnPreset),
            errorMessageType: ErrorMessageType.Shades,
            groupId: presetId
        );
    }

    public Task<CwsResponse> ResetPreset(string presetId)
    {
        return ExecuteCommand(
            service => service.ResetPreset(presetId),
            methodName: nameof(ResetPreset),
            errorMessageType: ErrorMessageType.Shades,
            groupId: presetId
        );
    }
    /// <summary>
    /// Although it only reads, it goes through the same ExecuteCommand path as the commands, so its
    /// result also comes back as a CwsResponse.
    /// </summary>
    public Task<CwsResponse> GetPresetState(string presetId)
    {
        return ExecuteCommand(
            service => service.GetPresetState(presetId),
            methodName: nameof(GetPresetState),
            errorMessageType: ErrorMessageType.Shades,
            groupId: presetId
        );
    }

    /// <summary>
    /// Only SetLoadPercent and SetLoadValue log the request before dispatch, and the debug line is
    /// written even if the service call later fails.
    /// </summary>
    public Task<CwsResponse> SetLoadPercent(string loadid, int level)
    {
        log.Debug("Set Load Percent request with loadid {Loadid} and level {Level}", loadid, level);

        return ExecuteCommand(
            service => service.SetLoadPercent(loadid, level),
            methodName: nameof(SetLoadPercent),
            errorMessageType: ErrorMessageType.Shades,
            groupId: loadid
        );
    }

    public Task<CwsResponse> SetLoadValue(string loadid, int level)
    {
        log.Debug("Set Load Value request with loadid {Loadid} and level {Level}", loadid, level);

        return ExecuteCommand(
            service => service.SetLoadValue(loadid, level),
            methodName: nameof(SetLoadValue),
            errorMessageType: ErrorMessageType.Shades,
            groupId: loadid
        );
    }

    /// <summary>
    /// Zone and load reads follow the same pattern as the commands, keyed by zone id or load id.
    /// </summary>
    public Task<CwsResponse> GetAreaPreset(string zoneid)
    {
        return ExecuteCommand(
            service => service.GetAreaPreset(zoneid),
            methodName: nameof(GetAreaPreset),
            errorMessageType: ErrorMessageType.Shades,
            groupId: zoneid
        );
    }

    public Task<CwsResponse> GetAreaLoads(string zoneid)
    {
        return ExecuteCommand(
            service => service.GetAreaLoads(zoneid),
            methodName: nameof(GetAreaLoads),
            errorMessageType: ErrorMessageType.Shades,
            groupId: zoneid
        );
    }

    public Task<CwsResponse> GetLoadValue(string loadid)
    {
        return ExecuteCommand(
            service => service.GetLoadValue(loadid),
            methodName: nameof(GetLoadValue),
            errorMessageType: ErrorMessageType.Shades,
            groupId: loadid
        );
    }

}
