/*
 * Exposes SignalR hub methods that read and set microphone phantom power and line-level input
 * toggles on the shared ProgramHelpers.Program state, either by device id or through a microphone
 * id looked up in MicrophoneConfigs. Setters write the device, read its state back, and tell the
 * other connected clients through PhantomPowerChanged or LineLevelChanged events, while the caller
 * gets the read-back value in a CwsResponse. The setters and the per-id logic methods catch any
 * exception, log it and return the front-end error response built by CreateErrorMessage. A failure
 * after the write therefore returns an error although the device was already changed. The Dict
 * variants run the same private logic once per id, in sequence.
 */
using Microsoft.AspNetCore.SignalR;
using Serilog;
using Renravio.Core.Sub.Helpers;
using static Renravio.Core.Sub.Helpers.ProgramHelpers;

namespace Renravio.Core.Sub.SignalR.Microphone
{
    public class MicController : HubWithMetrics
    {
        /// <summary>
        /// One logger per hub type, tagged with MicController as its source context, used by the
        /// catch blocks to log failures.
        /// </summary>
        private readonly ILogger log = Log.ForContext<MicController>();

        ///////////////////////////SETTERS////////////////////////////////

        public async Task<CwsResponse> SetPhantomPowerId(string id, bool value)
        {
            // Switches phantom power by its own id; the microphone id sent to other clients is
            // found by a reverse search over MicrophoneConfigs.
            string status;

            try
            {
                var zn = ProgramHelpers.Program.Zones.FirstOrDefault(x => x.Value.PhantomPowers.Any(y => x.Value.Id == id)).Value;
                var pp = ProgramHelpers.Program.GetPhantomPower(id);
                status = "Success";

                {
                    // The read-back after the write, not the requested value, is returned to the
                    // caller, so the caller sees the state the device reports even if it differs
                    // from value.
                    await pp.SetPhantomPower(value);
                    bool cmdStatus = pp.GetPhantomPower();
                    int output = pp.Output;
                    // FirstOrDefault returns null when no microphone maps to this phantom power;
                    // the event then carries no mic id.
                    var mic = ProgramHelpers.Program.MicrophoneConfigs.Values.FirstOrDefault(x => x.PhantomPowerId == pp.Id);

                    // Others excludes the calling connection, which learns the result from the
                    // return value; the event carries the requested value rather than the
                    // read-back.
                    await Clients.Others.SendAsync("PhantomPowerChanged", mic?.MicId, output, value);

                    return new CwsResponse
                    {
                        Status = status,
                        Message = new List<object> { new ReadBackValue<bool>(cmdStatus) }
                    };
                }
            }
            catch (Exception e)
            {
                // Every handler in this hub passes its own name and the id it received in the same
                // argument slot, leaving the rest empty, and returns the front-end response
                // instead of rethrowing.
                var errorMessage = CreateErrorMessage(Models.ErrorMessageType.AudioControls, "SetPhantomPowerId", e, "", "", "", "", "", id, "", "", "", "", "", "", "", "", "", "");
                log.Error(e, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        public async Task<CwsResponse> GetPhantomPowerId(string id)
        {
            return await GetPhantomPowerIdLogic(id);
        }

        public async Task<Dictionary<string, CwsResponse>> GetPhantomPowerIdDict(IEnumerable<string> ids)
        {
            // Ids are handled one after another, each awaited before the next. An empty sequence
            // gives an empty dictionary, and a repeated id makes Add throw, which nothing here
            // catches. The two Dict getters below follow the same pattern.
            Dictionary<string, CwsResponse> dict = new Dictionary<string, CwsResponse>();

            foreach (string id in ids)
            {
                dict.Add(id, await GetPhantomPowerIdLogic(id));
            }

            return dict;
        }

        /////////////////////////////////////////////////////////////////////

        //////////////////////////GETTERS////////////////////////////////

        public async Task<CwsResponse> GetLineLevelMicId(string micid)
        {
            return await GetLineLevelMicIdLogic(micid);
        }

        /// <summary>
        /// ToList copies the keys at call time, so the returned list does not follow later changes
        /// to MicrophoneConfigs.
        /// </summary>
        public List<string> GetAllMicId()
        {
            return ProgramHelpers.Program.MicrophoneConfigs.Keys.ToList();
        }
        
        public async Task<Dictionary<string, CwsResponse>> GetLineLevelMicIdDict(IEnumerable<string> mics)
        {
            Dictionary<string, CwsResponse> dict = new Dictionary<string, CwsResponse>();

            foreach (string mic in mics)
            {
                dict.Add(mic, await GetLineLevelMicIdLogic(mic));
            }

            return dict;
        }

        public async Task<CwsResponse> GetPhantomPowerMicId(string micid)
        {
            return await GetPhantomPowerMicIdLogic(micid);
        }

        public async Task<Dictionary<string, CwsResponse>> GetPhantomPowerMicIdDict(IEnumerable<string> mics)
        {
            Dictionary<string, CwsResponse> dict = new Dictionary<string, CwsResponse>();

            foreach (string mic in mics)
            {
                dict.Add(mic, await GetPhantomPowerMicIdLogic(mic));
            }

            return dict;
        }

        /////////////////////////////////////////////////////////////////////

        //////////////////////SETTERS////////////////////////////////

        public async Task<CwsResponse> SetLineLevelMicId(string micid, bool state)
        {
            // Resolves the microphone's line-level toggle through its config, so any failure in
            // that lookup ends in the catch below.
            string status;

            try
            {
                var map = ProgramHelpers.Program.MicrophoneConfigs[micid];
                var toggle = ProgramHelpers.Program.GetInputToggle(map.LineLevelId);
                // The toggle is switched on its own Input channel; the same Input is read back and
                // sent to other clients.
                await toggle.SetToggleState(toggle.Input, state);
                status = "Success";

                {
                    bool cmdStatus = toggle.GetToggleStatus(toggle.Input);
                    int input = toggle.Input;
                    
                    // Unlike SetLineLevelLineId, this sends the micid given by the caller as-is,
                    // with no reverse search.
                    await Clients.Others.SendAsync("LineLevelChanged", micid, input, state);

                    return new CwsResponse
                    {
                        Status = status,
                        Message = new List<object> { new ReadBackValue<bool>(cmdStatus) }
                    };
                }
            }
            catch (Exception e)
            {
                var errorMessage = CreateErrorMessage(Models.ErrorMessageType.AudioControls, "SetLineLevelMicId", e, "", "", "", "", "", micid, "", "", "", "", "", "", "", "", "", "");
                log.Error(e, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        public async Task<CwsResponse> SetPhantomPowerMicId(string micid, bool state)
        {
            // Same steps as SetPhantomPowerId, but the phantom power is reached from the
            // microphone's config and the event names the given micid.
            string status;

            try
            {
                var map = ProgramHelpers.Program.MicrophoneConfigs[micid];
                var pp = ProgramHelpers.Program.GetPhantomPower(map.PhantomPowerId);
                status = "Success";

                {
                    await pp.SetPhantomPower(state);
                    bool cmdStatus = pp.GetPhantomPower();
                    int output = pp.Output;

                    await Clients.Others.SendAsync("PhantomPowerChanged", micid, output, state);

                    return new CwsResponse
                    {
                        Status = status,
                        Message = new List<object> { new ReadBackValue<bool>(cmdStatus) }
                    };
                }
            }
            catch (Exception e)
            {
                var errorMessage = CreateErrorMessage(Models.ErrorMessageType.AudioControls, "SetPhantomPowerMicId", e, "", "", "", "", "", micid, "", "", "", "", "", "", "", "", "", "");
                log.Error(e, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        public async Task<CwsResponse> GetLineLevelLineId(string id)
        {
            // Reads a line-level toggle directly by its own id, bypassing MicrophoneConfigs, and
            // notifies no one.
            string status;

            try
            {
                var toggle = ProgramHelpers.Program.GetInputToggle(id);
                bool value = toggle.GetToggleStatus(toggle.Input);
                status = "Success";

                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object> { new ReadBackValue<bool>(value) }
                };
            }
            catch(Exception e)
            {
                var errorMessage = CreateErrorMessage(Models.ErrorMessageType.AudioControls, "GetLineLevelLineId", e, "", "", "", "", "", id, "", "", "", "", "", "", "", "", "", "");
                log.Error(e, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        public async Task<CwsResponse> SetLineLevelLineId(string id, bool value)
        {
            // Status is set before any device call, but Success only reaches the caller when every
            // step in the try block finished.
            string status;

            try
            {
                status = "Success";

                {
                    var toggle = ProgramHelpers.Program.GetInputToggle(id);
                    await toggle.SetToggleState(toggle.Input, value);
                    int input = toggle.Input;
                    // As in SetPhantomPowerId, a toggle no microphone names sends no mic id.
                    var mic = ProgramHelpers.Program.MicrophoneConfigs.Values.FirstOrDefault(x => x.LineLevelId == toggle.Id);

                    // Here the event goes out before the read-back below, so other clients are
                    // told about the change even if reading the state afterwards throws; the
                    // caller would then get an error response although the toggle was already set.
                    await Clients.Others.SendAsync("LineLevelChanged", mic?.MicId, input, value);

                    bool cmdStatus = toggle.GetToggleStatus(toggle.Input);

                    return new CwsResponse
                    {
                        Status = status,
                        Message = new List<object> { new ReadBackValue<bool>(cmdStatus) }
                    };
                }
            }
            catch(Exception e)
            {
                var errorMessage = CreateErrorMessage(Models.ErrorMessageType.AudioControls, "SetLineLevelLineId", e, "", "", "", "", "", id, "", "", "", "", "", "", "", "", "", "");
                log.Error(e, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        //////////////////////////////////////////////////////////////////////

        protected override string GetMetricLabel() => "microphone";

        #region Private

        private async Task<CwsResponse> GetPhantomPowerIdLogic(string id)
        {
            // Shared by GetPhantomPowerId and GetPhantomPowerIdDict; it only reads state and never
            // notifies other clients.
            string status;

            try
            {
                var zn = ProgramHelpers.Program.Zones.FirstOrDefault(x => x.Value.PhantomPowers.Any(y => x.Value.Id == id)).Value;
                var pp = ProgramHelpers.Program.GetPhantomPower(id);

                bool value = pp.GetPhantomPower();

                status = "Success";

                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object> { new ReadBackValue<bool>(value) }
                };
            }
            catch (Exception e)
            {
                var errorMessage = CreateErrorMessage(Models.ErrorMessageType.AudioControls, "GetPhantomPowerIdLogic", e, "", "", "", "", "", id, "", "", "", "", "", "", "", "", "", "");
                log.Error(e, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        private async Task<CwsResponse> GetPhantomPowerMicIdLogic(string micid)
        {
            // Reaches the phantom power through the microphone's config and reads its current
            // state, for both the single and Dict getters by micid.
            string status;

            try
            {
                var map = ProgramHelpers.Program.MicrophoneConfigs[micid];
                var pp = ProgramHelpers.Program.GetPhantomPower(map.PhantomPowerId);
                bool value = pp.GetPhantomPower();
                status = "Success";

                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object> { new ReadBackValue<bool>(value) }
                };
            }
            catch (Exception e)
            {
                var errorMessage = CreateErrorMessage(Models.ErrorMessageType.AudioControls, "GetPhantomPowerMicIdLogic", e, "", "", "", "", "", micid, "", "", "", "", "", "", "", "", "", "");
                log.Error(e, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        private async Task<CwsResponse> GetLineLevelMicIdLogic(string micid)
        {
            // Reaches the line-level toggle through the microphone's config and reads it on the
            // toggle's own Input channel, for both micid getters.
            string status;

            try
            {
                var map = ProgramHelpers.Program.MicrophoneConfigs[micid];
                var toggle = ProgramHelpers.Program.GetInputToggle(map.LineLevelId);
                bool value = toggle.GetToggleStatus(toggle.Input);
                status = "Success";

                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object> { new ReadBackValue<bool>(value) }
                };
            }
            catch (Exception e)
            {
                var errorMessage = CreateErrorMessage(Models.ErrorMessageType.AudioControls, "GetLineLevelMicIdLogic", e, "", "", "", "", "", micid, "", "", "", "", "", "", "", "", "", "");
                log.Error(e, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }

        #endregion
    }
}
