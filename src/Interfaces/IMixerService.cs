/*
 * Declares mixer control by MixerId with numbered inputs and outputs: mutes, gains set either as a
 * percent or in dB with a ramp, and crosspoint gains addressed by an input and output pair. Gain,
 * mute, map and source members return ServiceResult<object>, and every member except the map
 * lookup is awaited. Patch info is written and read back as a plain string, outside ServiceResult.
 */
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Sources;
using Renravio.Core.Sub.Models.Zones;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface IMixerService
    {
        Task<ServiceResult<object>> GetMixerStatus(MixerId mixerId);
        Task<ServiceResult<object>> SetMixerInputMute(MixerId mixerId, int input, bool value);
        Task<ServiceResult<object>> SetMixerOutputMute(MixerId mixerId, int output, bool value);
        Task<ServiceResult<object>> SetMixerGainInputPercent(MixerId mixerId, int input, int value, int ramp);
        Task<ServiceResult<object>> SetMixerGainInputDb(MixerId mixerId, int input, int value, int ramp);
        Task<ServiceResult<object>> SetMixerGainOutputPercent(MixerId mixerId, int output, int value, int ramp);
        Task<ServiceResult<object>> SetMixerGainOutputDb(MixerId mixerId, int output, int value, int ramp);
        Task<ServiceResult<object>> SetMixerCrosspointGainPercent(MixerId mixerId, int input, int output, int value, int ramp);
        Task<ServiceResult<object>> SetMixerCrosspointGainDb(MixerId mixerId, int input, int output, int value, int ramp);
        /// <summary>
        /// Input gain and input mute reads take one combined id string instead of a mixer id and
        /// input number, so the caller must build it in the form the implementation parses.
        /// </summary>
        Task<ServiceResult<object>> GetMixerInputGain(string comboId);
        Task<ServiceResult<object>> GetMixerOutputGain(MixerId mixerId, int output);
        Task<ServiceResult<object>> GetMixerInputMute(string comboId);
        Task<ServiceResult<object>> GetMixerOutputMute(MixerId mixerId, int output);
        Task<ServiceResult<object>> GetMixerCrosspointGain(MixerId mixerId, int input, int output);
        ServiceResult<object> GetMixerMap(MixerId id);//gets the information and status of the mixer
        Task<ServiceResult<object>> SourceSelect(MixerId mixerId, int input, SourceId sourceId);//selects the source on the mixer connected to a source
        Task WritePatchInfo(string info);
        Task<string> GetPatchInfo();
    }
}
