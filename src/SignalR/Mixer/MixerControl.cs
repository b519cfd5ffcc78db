/*
 * A SignalR hub that passes mixer control calls from clients to an injected mixer service through
 * the base class's ExecuteCommand wrapper. That wrapper takes the service call, an operation name,
 * an error category and an id, and returns a CwsResponse. Setters run the command. When the result
 * is "Success" and carries at least one message, they read fields from the first message at
 * runtime and push a change event to every other connected client, while the caller gets the
 * result directly. Getters return the wrapped response, and the Dict variants gather one call per
 * id into a dictionary keyed by that id. A patch-info write is pushed to all clients, the caller
 * included.
 */
using Microsoft.AspNetCore.SignalR;
using Prometheus;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Serilog;

namespace Renravio.Core.Sub.SignalR.Mixer;

public class MixerControl : GenericControlHub<IMixerService>
{
    /// <summary>
    /// Logger scoped to this hub type; the constructor hands it to the base class.
    /// </summary>
    private readonly ILogger log = Serilog.Log.ForContext<MixerControl>();

    /// <summary>
    /// Static, so the gauge is registered with the Prometheus registry once per process rather than
    /// once per hub instance.
    /// </summary>
    private static readonly Gauge GetStatus =
        Metrics.CreateGauge("sub_signalr_mixergetstatus_guage", "Number of times mixer status has been retreived");

    /// <summary>
    /// Override consulted by the base class; this hub reports under the "mixers" label.
    /// </summary>
    protected override string GetMetricLabel() => "mixers";

    /// <summary>
    /// SetLog runs after the base constructor, so the base class's logging uses this hub's
    /// contextual logger.
    /// </summary>
    public MixerControl(IMixerService mixerService) : base(mixerService)
    {
        SetLog(log);
    }

    #region Status Methods
    /// <summary>
    /// The mixerid is passed both to the service and as the wrapper's id argument, so any failure
    /// is tagged with that mixer.
    /// </summary>
    public  Task<CwsResponse> GetMixerStatus(string mixerid) =>
        this.ExecuteCommand(
            service => service.GetMixerStatus(mixerid),
            "GetMixerStatus",
            ErrorMessageType.AudioControls,
            mixerid);
    #endregion
    #region Put Mixer Methods

    public async Task<CwsResponse> SetMixerInputMute(string mixerid, int input, bool value)
    {
        var result = await this.ExecuteCommand(
            service => service.SetMixerInputMute(mixerid, input, value),
            "SetMixerInputMute",
            ErrorMessageType.AudioControls,
            mixerid);

        // Both checks are needed: Message[0] would throw on an empty list, and non-success results
        // must not be broadcast. Status is matched as the exact, case-sensitive string "Success".
        if (result.Status == "Success" && result.Message.Count > 0)
        {
            // The fields are bound at runtime from the service's reply. If the payload lacks
            // MixerId, Input or MuteStatus, or holds an incompatible type, the binder throws here
            // even though the command itself succeeded.
            dynamic data = result.Message[0];
            string broadcastMixerId = data.MixerId;
            int broadcastInput = data.Input;
            bool broadcastMuteStatus = data.MuteStatus;

            // Others leaves out the calling connection, which learns the outcome from the returned
            // result. The broadcast carries the values the service reported, not the request
            // arguments.
            await Clients.Others.SendAsync("MixerInputMuteChanges", broadcastMixerId, broadcastInput, broadcastMuteStatus);
        }
        return result;
    }

    public async Task<CwsResponse> SetMixerOutputMute(string mixerid, int output, bool value)
    {
        var result = await this.ExecuteCommand(
            service => service.SetMixerOutputMute(mixerid, output, value),
            "SetMixerOutputMute",
            ErrorMessageType.AudioControls,
            mixerid);
        // Same guard as the input mute setter: success only, and a first message must exist.
        if (result.Status == "Success" && result.Message.Count > 0)
        {
            dynamic data = result.Message[0];
            string broadcastMixerId = data.MixerId;
            int broadcastOutput = data.Output;
            bool broadcastMuteStatus = data.MuteStatus;

            await Clients.Others.SendAsync("MixerOutputMuteChanges", broadcastMixerId, broadcastOutput, broadcastMuteStatus);
        }
        return result;
    }

    /// <summary>
    /// Ramp goes to the service but is not broadcast; peers receive both Value and GainPercent as
    /// the service's reply reports them.
    /// </summary>
    public async Task<CwsResponse> SetMixerGainInputPercent(string mixerid, int input, int value, int ramp)
    {
        var result = await this.ExecuteCommand(
            service => service.SetMixerGainInputPercent(mixerid, input, value, ramp),
            "SetMixerGainInputPercent",
            ErrorMessageType.AudioControls,
            mixerid);

        if (result.Status == "Success" && result.Message.Count > 0)
        {
            dynamic data = result.Message[0];
            string broadcastMixerId = data.MixerId;
            int broadcastInput = data.Input;
            int broadcastValue = data.Value;
            int broadcastGainPercent = data.GainPercent;

            await Clients.Others.SendAsync("MixerInputGainChanged", broadcastMixerId, broadcastInput, broadcastValue, broadcastGainPercent);
        }
        return result;
    }

    public async Task<CwsResponse> SetMixerGainInputDb(string mixerid, int input, int value, int ramp)
    {
        var result = await this.ExecuteCommand(
            service => service.SetMixerGainInputDb(mixerid, input, value, ramp),
            "SetMixerGainInputDb",
            ErrorMessageType.AudioControls,
            mixerid);

        if (result.Status == "Success" && result.Message.Count > 0)
        {
            dynamic data = result.Message[0];
            string broadcastMixerId = data.MixerId;
            int broadcastInput = data.Input;
            int broadcastValue = data.Value;
            // The dB variants read GainDb as a double, while the percent variants read GainPercent
            // as an int.
            double broadcastGainDb = data.GainDb;

            await Clients.Others.SendAsync("MixerInputGainDbChanged", broadcastMixerId, broadcastInput, broadcastValue, broadcastGainDb);
        }
        return result;
    }

    public async Task<CwsResponse> SetMixerGainOutputPercent(string mixerid, int output, int value, int ramp)
    {
        var result = await this.ExecuteCommand(
            service => service.SetMixerGainOutputPercent(mixerid, output, value, ramp),
            "SetMixerGainOutputPercent",
            ErrorMessageType.AudioControls,
            mixerid);

        if (result.Status == "Success" && result.Message.Count > 0)
        {
            dynamic data = result.Message[0];
            string broadcastMixerId = data.MixerId;
            int broadcastOutput = data.Output;
            int broadcastValue = data.Value;
            int broadcastGainPercent = data.GainPercent;

            await Clients.Others.SendAsync("MixerOutputGainChanged", broadcastMixerId, broadcastOutput, broadcastValue, broadcastGainPercent);
        }
        return result;
    }

    public async Task<CwsResponse> SetMixerGainOutputDb(string mixerid, int output, int value, int ramp)
    {
        var result = await this.ExecuteCommand(
            service => service.SetMixerGainOutputDb(mixerid, output, value, ramp),
            "SetMixerGainOutputDb",
            ErrorMessageType.AudioControls,
            mixerid);

        if (result.Status == "Success" && result.Message.Count > 0)
        {
            dynamic data = result.Message[0];
            string broadcastMixerId = data.MixerId;
            int broadcastOutput = data.Output;
            int broadcastValue = data.Value;
            double broadcastGainDb = data.GainDb;

            await Clients.Others.SendAsync("MixerOutputGainDbChanged", broadcastMixerId, broadcastOutput, broadcastValue, broadcastGainDb);
        }
        return result;
    }

    /// <summary>
    /// Parameters arrive as input then output, but the broadcast below sends output before input,
    /// so client handlers must expect that order.
    /// </summary>
    public async Task<CwsResponse> SetMixerCrosspointGainPercent(string mixerid, int input, int output, int value, int ramp)
    {
        var result = await this.ExecuteCommand(
            service => service.SetMixerCrosspointGainPercent(mixerid, input, output, value, ramp),
            "SetMixerCrosspointGainPercent",
            ErrorMessageType.AudioControls,
            mixerid);

        if (result.Status == "Success" && result.Message.Count > 0)
        {
            dynamic data = result.Message[0];
            string broadcastMixerId = data.MixerId;
            int broadcastOutput = data.Output;
            int broadcastInput = data.Input;
            int broadcastValue = data.Value;
            int broadcastGainPercent = data.GainPercent;

            // Argument order on the wire is mixer id, output, input, value, gain percent.
            await Clients.Others.SendAsync("MixerCrosspointGainChanged", broadcastMixerId, broadcastOutput, broadcastInput, broadcastValue, broadcastGainPercent);
        }
        return result;
    }

    public async Task<CwsResponse> SetMixerCrosspointGainDb(string mixerid, int input, int output, int value, int ramp)
    {
        var result = await this.ExecuteCommand(
            service => service.SetMixerCrosspointGainDb(mixerid, input, output, value, ramp),
            "SetMixerCrosspointGainDb",
            ErrorMessageType.AudioControls,
            mixerid);

        if (result.Status == "Success" && result.Message.Count > 0)
        {
            dynamic data = result.Message[0];
            string broadcastMixerId = data.MixerId;
            int broadcastOutput = data.Output;
            int broadcastInput = data.Input;
            int broadcastValue = data.Value;
            double broadcastGainDb = data.GainDb;

            await Clients.Others.SendAsync("MixerCrosspointGainDbChanged", broadcastMixerId, broadcastOutput, broadcastInput, broadcastValue, broadcastGainDb);
        }
        return result;
    }

    #endregion

    #region Get Mixer Methods

    /// <summary>
    /// Input getters fold the mixer and input into one "mixerid:input" key, e.g. mixer "m1" with
    /// input 3 becomes "m1:3". The output getters pass the two values separately.
    /// </summary>
    public Task<CwsResponse> GetMixerInputGain(string mixerid, int input) =>
        this.ExecuteCommand(
            service => service.GetMixerInputGain($"{mixerid}:{input}"),
            "GetMixerInputGain",
            ErrorMessageType.AudioControls,
            mixerid);

    /// <summary>
    /// Each comboId must already be in combined "mixerid:input" form and also serves as the error
    /// id. Calls are awaited one at a time in enumeration order. An empty sequence returns an empty
    /// dictionary, and a duplicate id makes Dictionary.Add throw after the earlier calls have
    /// already run.
    /// </summary>
    public async Task<Dictionary<string, CwsResponse>> GetMixerInputGainDict(IEnumerable<string> comboIds)
    {
        var dict = new Dictionary<string, CwsResponse>();
        foreach (var id in comboIds)
        {
            dict.Add(id, await this.ExecuteCommand(
                service => service.GetMixerInputGain(id),
                "GetMixerInputGain",
                ErrorMessageType.AudioControls,
                id));
        }
        return dict;
    }

    public Task<CwsResponse> GetMixerOutputGain(string mixerid, int output) =>
        this.ExecuteCommand(
            service => service.GetMixerOutputGain(mixerid, output),
            "GetMixerOutputGain",
            ErrorMessageType.AudioControls,
            mixerid);

    public Task<CwsResponse> GetMixerInputMute(string mixerid, int input) =>
        this.ExecuteCommand(
            service => service.GetMixerInputMute($"{mixerid}:{input}"),
            "GetMixerInputMute",
            ErrorMessageType.AudioControls,
            mixerid);

    /// <summary>
    /// Same sequential pattern as GetMixerInputGainDict: combined ids, one awaited call each, and a
    /// throw on a duplicate id.
    /// </summary>
    public async Task<Dictionary<string, CwsResponse>> GetMixerInputMuteDict(IEnumerable<string> comboIds)
    {
        var dict = new Dictionary<string, CwsResponse>();
        foreach (var id in comboIds)
        {
            dict.Add(id, await this.ExecuteCommand(
                service => service.GetMixerInputMute(id),
                "GetMixerInputMute",
                ErrorMessageType.AudioControls,
                id));
        }
        return dict;
    }

    public Task<CwsResponse> GetMixerOutputMute(string mixerid, int output) =>
        this.ExecuteCommand(
            service => service.GetMixerOutputMute(mixerid, output),
            "GetMixerOutputMute",
            ErrorMessageType.AudioControls,
            mixerid);

    public Task<CwsResponse> GetMixerCrosspointGain(string mixerid, int input, int output) =>
        this.ExecuteCommand(
            service => service.GetMixerCrosspointGain(mixerid, input, output),
            "GetMixerCrosspointGain",
            ErrorMessageType.AudioControls,
            mixerid);

    /// <summary>
    /// The service's GetMixerMap returns synchronously, so Task.FromResult adapts it to the
    /// task-returning delegate that ExecuteCommand expects; the map is built on the calling thread.
    /// </summary>
    public Task<CwsResponse> GetMixerMap(string id) =>
        this.ExecuteCommand(
            service => Task.FromResult(service.GetMixerMap(id)),
            "GetMixerMap",
            ErrorMessageType.AudioControls,
            id);

    /// <summary>
    /// Unlike the input Dict methods, this starts every map lookup before awaiting any of them.
    /// </summary>
    public async Task<Dictionary<string, CwsResponse>> GetMixerMapDict(IEnumerable<string> mixerIds)
    {
        // ToDictionary throws on a duplicate mixer id, and by then the lookups for the earlier ids
        // have already been started.
        var tasks = mixerIds.ToDictionary(mixerId => mixerId, mixerId => GetMixerMap(mixerId));
        await Task.WhenAll(tasks.Values);
        // Result does not block here, because WhenAll has already finished every task.
        return tasks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Result);
    }

    #endregion

    #region Patch Info Methods

    /// <summary>
    /// The service write returns no value, so the lambda wraps a plain ServiceResult.Success() for
    /// the wrapper. An empty id is passed because no single mixer is involved.
    /// </summary>
    public async Task<CwsResponse> WritePatchInfo(string info)
    {
        var result = await this.ExecuteCommand(
            async service =>
            {
                await service.WritePatchInfo(info);
                return ServiceResult.Success();
            },
            "WritePatchInfo",
            ErrorMessageType.AudioControls,
            "");

        // Only the status is checked because no reply payload is needed; the broadcast sends the
        // caller's own info string.
        if (result.Status == "Success")
        {
            // Broadcast patch changed to ALL clients on write
            await Clients.All.SendAsync("NewPatchInfo", info);
        }

        return result;
    }

    /// <summary>
    /// Returns a bare string rather than a CwsResponse. A failure, an empty message list and a null
    /// first element all give string.Empty, so the caller cannot tell an error from empty patch
    /// info.
    /// </summary>
    public async Task<string> GetPatchInfo()
    {
        var result = await this.ExecuteCommand(
            async service =>
            {
                var info = await service.GetPatchInfo();
                return ServiceResult.Success(info);
            },
            "GetPatchInfo",
            ErrorMessageType.AudioControls,
            "");

        if (result.Status == "Success" && result.Message.Count > 0)
        {
            // A null first message yields string.Empty instead of throwing.
            return result.Message[0]?.ToString() ?? string.Empty;
        }

        return string.Empty;
    }

    #endregion

    #region Legacy Mixer Methods

    /// <summary>
    /// Straight pass-through to the service, with mixerid as the error id.
    /// </summary>
    public Task<CwsResponse> SourceSelect(string mixerid, int input, string sourceid) =>
        this.ExecuteCommand(
            service => service.SourceSelect(mixerid, input, sourceid),
            "SourceSelect",
            ErrorMessageType.AudioControls,
            mixerid);

    #endregion
}
