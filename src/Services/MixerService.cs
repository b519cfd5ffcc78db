/*
 * Exposes mixer controls (gains, mutes, crosspoints, mixer maps, source selection and patch info)
 * as service calls that return results instead of throwing. Each mixer call looks up the mixer
 * through ProgramHelpers.Program on every request, so the class keeps no per-mixer state beyond
 * its logger and a shared static gauge. Setters write to the mixer and then read the same control
 * back, so responses report what the device holds after the write. Every method except the two
 * patch-info pass-throughs catches any exception, builds an AudioControls error message, logs it
 * with Serilog and returns a Failure carrying the front-end text.
 */
#region

using Prometheus;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Serilog;

#endregion

namespace Renravio.Core.Sub.Services;

public class MixerService : IMixerService
{
    /// <summary>
    /// Logger tagged with this class as its source context; every catch block writes the full
    /// exception plus the built log message through it.
    /// </summary>
    private readonly ILogger _logger = Log.ForContext<MixerService>();

    /// <summary>
    /// Static, so one series is shared by all instances; only GetMixerStatus increments it and
    /// nothing decrements it, so its value only grows for the life of the process.
    /// </summary>
    private static readonly Gauge GetStatus =
        Metrics.CreateGauge("sub_signalr_mixergetstatus_guage", "Number of times mixer status has been retreived");

    /// <summary>
    /// Builds a full snapshot as a list of seven single-property objects in a fixed order, so
    /// callers find each part by position or property name rather than from one flat object. For
    /// MaxInputs 2 and MaxOutputs 3 it makes 2×2 + 3×2 + 2×3 = 16 awaited device reads, one after
    /// another, and returns InputGains of length 2, OutputGains of length 3 and OutputInputGains
    /// with keys "Input 1" and "Input 2", each holding 3 dB values.
    /// </summary>
    public async Task<ServiceResult<object>> GetMixerStatus(Models.Zones.MixerId mixerId)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            var mixerInputGains = new List<double>();
            var mixerInputMute = new List<bool>();
            var mixerOutputGains = new List<double>();
            var mixerOutputInputGains = new Dictionary<string, List<double>>();
            var mixerOutputMute = new List<bool>();

            // Channels are numbered from 1 to MaxInputs inclusive, so list index 0 holds channel
            // 1; a maximum of 0 or less skips the loop and leaves the lists empty rather than
            // failing.
            for (var i = 1; i <= mxr.MaxInputs; i++)
            {
                mixerInputGains.Add(await mxr.GetGainInputDb(i));
                mixerInputMute.Add(await mxr.GetInputMute(i));
            }

            // Same 1-based numbering for outputs, so OutputGains and OutputMutes each get exactly
            // MaxOutputs entries.
            for (var i = 1; i <= mxr.MaxOutputs; i++)
            {
                mixerOutputGains.Add(await mxr.GetGainOutputDb(i));
                mixerOutputMute.Add(await mxr.GetOutputMute(i));
            }

            // Crosspoint matrix: row i holds the dB gain from input i to each output j in output
            // order. Keys are distinct because i is distinct, so Add never hits a duplicate key.
            for (var i = 1; i <= mxr.MaxInputs; i++)
            {
                var outputlist = new List<double>();
                for (var j = 1; j <= mxr.MaxOutputs; j++) outputlist.Add(await mxr.GetGainInputOutputDb(i, j));

                mixerOutputInputGains.Add($"Input {i}", outputlist);
            }

            var data = new List<object>
            {
                new { MaximumInputs = mxr.MaxInputs },
                new { MaximumOutputs = mxr.MaxOutputs },
                new { InputGains = mixerInputGains },
                new { InputMutes = mixerInputMute },
                new { OutputGains = mixerOutputGains },
                new { OutputMutes = mixerOutputMute },
                new { OutputInputGains = mixerOutputInputGains }
            };
            // Counted only after every read has succeeded; a status call that throws midway is not
            // counted and returns no partial data.
            GetStatus.Inc();
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            // The mixer id goes into the error message so the logged text shows which mixer
            // failed; LogMessage is for the log, and FrontEndResponse is what the caller receives
            // inside the Failure.
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(GetMixerStatus),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// MuteStatus is read back from the mixer after the set rather than echoed from value, so a
    /// write the device ignored still shows its real state.
    /// </summary>
    public async Task<ServiceResult<object>> SetMixerInputMute(Models.Zones.MixerId mixerId, int input, bool value)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            await mxr.SetInputMute(input, value);
            var muteStatus = await mxr.GetInputMute(input);
            return ServiceResult<object>.Success(new { MixerId = mixerId, Input = input, MuteStatus = muteStatus });
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(SetMixerInputMute),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Output counterpart of SetMixerInputMute, with the same set-then-read-back order.
    /// </summary>
    public async Task<ServiceResult<object>> SetMixerOutputMute(Models.Zones.MixerId mixerId, int output, bool value)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            await mxr.SetOutputMute(output, value);
            var muteStatus = await mxr.GetOutputMute(output);
            return ServiceResult<object>.Success(new { MixerId = mixerId, Output = output, MuteStatus = muteStatus });
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(SetMixerOutputMute),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Ramp is passed to the mixer unchanged; this method does not check the range of value or
    /// ramp.
    /// </summary>
    public async Task<ServiceResult<object>> SetMixerGainInputPercent(Models.Zones.MixerId mixerId, int input, int value,
        int ramp)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            // The response returns both the requested Value and the GainPercent read back
            // afterwards; these can differ when the device clamps or is still ramping over the
            // given ramp time.
            await mxr.SetInputGainPercent(input, value, ramp);
            var gainPercent = await mxr.GetGainInputPercent(input);
            return ServiceResult<object>.Success(new
            {
                MixerId = mixerId, Input = input, Value = value, GainPercent = gainPercent
            });
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(SetMixerGainInputPercent),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    public async Task<ServiceResult<object>> SetMixerGainInputDb(Models.Zones.MixerId mixerId, int input, int value,
        int ramp)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            // The dB value is set as an int but read back as the mixer reports it, so GainDb may
            // carry a fractional value that Value cannot.
            await mxr.SetInputGainDb(input, value, ramp);
            var gainDb = await mxr.GetGainInputDb(input);
            return ServiceResult<object>.Success(new { MixerId = mixerId, Input = input, Value = value, GainDb = gainDb });
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(SetMixerGainInputDb),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Value echoes the request while GainPercent is the read-back, as with the input percent
    /// setter.
    /// </summary>
    public async Task<ServiceResult<object>> SetMixerGainOutputPercent(Models.Zones.MixerId mixerId, int output,
        int value, int ramp)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            await mxr.SetOutputGainPercent(output, value, ramp);
            var gainPercent = await mxr.GetGainOutputPercent(output);
            return ServiceResult<object>.Success(new
            {
                MixerId = mixerId, Output = output, Value = value, GainPercent = gainPercent
            });
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(SetMixerGainOutputPercent),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Output dB setter; the same int-in, mixer-reported-value-out split applies to Value and
    /// GainDb.
    /// </summary>
    public async Task<ServiceResult<object>> SetMixerGainOutputDb(Models.Zones.MixerId mixerId, int output, int value,
        int ramp)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            await mxr.SetOutputGainDb(output, value, ramp);
            var gainDb = await mxr.GetGainOutputDb(output);
            return ServiceResult<object>.Success(new { MixerId = mixerId, Output = output, Value = value, GainDb = gainDb });
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(SetMixerGainOutputDb),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Addresses one cell of the input-to-output matrix that GetMixerStatus reports under
    /// OutputInputGains, but sets it as a percent, while the snapshot reports dB.
    /// </summary>
    public async Task<ServiceResult<object>> SetMixerCrosspointGainPercent(Models.Zones.MixerId mixerId, int input,
        int output, int value, int ramp)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            await mxr.SetInputOutputGainPercent(input, output, value, ramp);
            var gainPercent = await mxr.GetGainInputOutputPercent(input, output);
            return ServiceResult<object>.Success(new
            {
                MixerId = mixerId, Output = output, Input = input, Value = value, GainPercent = gainPercent
            });
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(SetMixerCrosspointGainPercent),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// dB form of the crosspoint setter; GainDb is the read-back for the same input/output cell.
    /// </summary>
    public async Task<ServiceResult<object>> SetMixerCrosspointGainDb(Models.Zones.MixerId mixerId, int input,
        int output, int value, int ramp)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            await mxr.SetInputOutputGainDb(input, output, value, ramp);
            var gainDb = await mxr.GetGainInputOutputDb(input, output);
            return ServiceResult<object>.Success(new
            {
                MixerId = mixerId, Output = output, Input = input, Value = value, GainDb = gainDb
            });
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(SetMixerCrosspointGainDb),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Takes a combined id of the form "mixer:input" instead of separate arguments, and passes the
    /// mixer part to GetMixer as a string. For "abc:3", mixerid is "abc" and input is 3; a string
    /// with no colon throws IndexOutOfRangeException, a non-numeric input throws FormatException,
    /// and both come back as Failure. Any segments after the second are ignored.
    /// </summary>
    public async Task<ServiceResult<object>> GetMixerInputGain(string comboId)
    {
        try
        {
            var splitComboId = comboId.Split(':');
            var mixerid = splitComboId[0];
            var input = Convert.ToInt32(splitComboId[1]);
            var mxr = ProgramHelpers.Program.GetMixer(mixerid);

            // Percent and dB are read in two separate awaited calls, percent first, and wrapped in
            // a one-element list, unlike GetMixerOutputGain, which returns the bare object.
            List<object> data = new() { new { GainPercent = await mxr.GetGainInputPercent(input), GainDb = await mxr.GetGainInputDb(input) } };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            // The raw comboId, not the parsed mixer id, is logged, so a malformed string appears
            // as the caller sent it.
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(GetMixerInputGain),
                e,
                mixer: comboId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Output gain read returning one object with both the percent and dB forms of the same
    /// control.
    /// </summary>
    public async Task<ServiceResult<object>> GetMixerOutputGain(Models.Zones.MixerId mixerId, int output)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            var data = new { GainPercent = await mxr.GetGainOutputPercent(output), GainDb = await mxr.GetGainOutputDb(output) };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(GetMixerOutputGain),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Uses the same "mixer:input" parsing and failure cases as GetMixerInputGain; the result is a
    /// bare object with a single MuteStatus field.
    /// </summary>
    public async Task<ServiceResult<object>> GetMixerInputMute(string comboId)
    {
        try
        {
            var splitComboId = comboId.Split(':');
            var mixerid = splitComboId[0];
            var input = Convert.ToInt32(splitComboId[1]);

            var mxr = ProgramHelpers.Program.GetMixer(mixerid);
            var data = new { MuteStatus = await mxr.GetInputMute(input) };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(GetMixerInputMute),
                e,
                mixer: comboId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Output mute read that takes a typed mixer id instead of a combined string.
    /// </summary>
    public async Task<ServiceResult<object>> GetMixerOutputMute(Models.Zones.MixerId mixerId, int output)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            var data = new { MuteStatus = await mxr.GetOutputMute(output) };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(GetMixerOutputMute),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Reads both forms of one crosspoint cell; the two reads are sequential, so a ramp in progress
    /// can make them disagree.
    /// </summary>
    public async Task<ServiceResult<object>> GetMixerCrosspointGain(Models.Zones.MixerId mixerId, int input, int output)
    {
        try
        {
            var mxr = ProgramHelpers.Program.GetMixer(mixerId);
            var data = new { GainPercent = await mxr.GetGainInputOutputPercent(input, output), GainDb = await mxr.GetGainInputOutputDb(input, output) };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(GetMixerCrosspointGain),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Synchronous because it only reads the program's in-memory MixerMaps; nothing is sent to the
    /// mixer. Any exception from the lookup is returned as Failure. The result's ZoneID property
    /// holds the mixer id that was passed in.
    /// </summary>
    public ServiceResult<object> GetMixerMap(Models.Zones.MixerId id)
    {
        try
        {
            var mixerMap = ProgramHelpers.Program.MixerMaps[id];
            var data = new
            {
                ZoneID = id,
                Inputs = mixerMap.Inputs
            };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(GetMixerMap),
                e,
                mixer: id
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Resolves a mixer input to its zone through the mixer map, then changes that zone's source
    /// rather than any mixer control. It uses the first entry of the zone's AudioRouter.Values for
    /// both the set and the read-back, so the returned Source comes from the same router that was
    /// written.
    /// </summary>
    public async Task<ServiceResult<object>> SourceSelect(Models.Zones.MixerId mixerId, int input, Models.Sources.SourceId sourceId)
    {
        try
        {
            var map = ProgramHelpers.Program.MixerMaps[mixerId];
            // LINQ First throws InvalidOperationException when no map input has this Number; the
            // catch turns that into a Failure.
            var inputmap = map.Inputs.First(x => x.Number == input);
            var zone = ProgramHelpers.Program.Zones[inputmap.ZoneID];
            // Also throws InvalidOperationException when the zone has no audio routers, which ends
            // in the same Failure path.
            await zone.SetRouter(zone.AudioRouter.Values.First().Id, sourceId);
            var data = new {
                Source = await zone.GetRouter(zone.AudioRouter.Values.First().Id)
            };

            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(
                ErrorMessageType.AudioControls,
                nameof(SourceSelect),
                e,
                mixer: mixerId
            );
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Unlike the other methods, this has no try/catch, so any exception from SetMixerPatchInfo
    /// reaches the caller directly.
    /// </summary>
    public async Task WritePatchInfo(string info)
    {
        await ProgramHelpers.Program.SetMixerPatchInfo(info);
    }

    /// <summary>
    /// Returns the stored patch info string as-is; exceptions propagate to the caller just as in
    /// WritePatchInfo.
    /// </summary>
    public async Task<string> GetPatchInfo()
    {
        return await ProgramHelpers.Program.GetMixerPatchInfo();
    }
}
