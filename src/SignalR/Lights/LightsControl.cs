/*
 * Exposes lighting control to SignalR clients as a thin set of hub methods over ILightingService.
 * Each method forwards its arguments unchanged inside a lambda to the inherited ExecuteCommand.
 * Alongside the lambda it passes the operation name, the Lights error category and the target id.
 * That id may be a zone, load, preset or area id. Setters and actions use the inferred overload.
 * Queries, and also park and unpark, pass object as the type argument, so the service's return
 * value is carried back typed as object. The hub keeps no state of its own beyond its logger.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Lights;
using Serilog;

namespace Renravio.Core.Sub.SignalR.Lights;

    public class LightsControl : GenericControlHub<ILightingService>
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so SetLog below always receives an
        /// initialized logger.
        /// </summary>
        private ILogger _log = Log.ForContext<LightsControl>();

        public LightsControl(ILightingService lightingService) : base(lightingService)
        {
            SetLog(_log);
        }

        /// <summary>
        /// Area setters address a zone id, and that same id is handed to ExecuteCommand as the
        /// target identifier. Level values are passed through without any range check in this hub.
        /// </summary>
        public Task<CwsResponse>SetAreaPercent(string zoneid, int level)
        {
     
            return ExecuteCommand(service => service.SetAreaPercent(zoneid, level), "SetAreaPercent", ErrorMessageType.Lights, zoneid);
        }

        public Task<CwsResponse> SetAreaKelvin(string zoneid, int kelvin)
        {
            return ExecuteCommand(service => service.SetAreaKelvin(zoneid, kelvin), "SetAreaKelvin", ErrorMessageType.Lights, zoneid);
        }

        public Task<CwsResponse> SetAreaHueSaturation(string zoneid, int hue, int saturationPercent)
        {
            return ExecuteCommand(service => service.SetAreaHueSaturation(zoneid, hue, saturationPercent), "SetAreaHueSaturation", ErrorMessageType.Lights, zoneid);
        }

        public Task<CwsResponse> SetAreaEffect(string zoneid, int effectNumber)
        {
            return ExecuteCommand(service => service.SetAreaEffect(zoneid, effectNumber), "SetAreaEffect", ErrorMessageType.Lights, zoneid);
        }

        /// <summary>
        /// The three levels reach the service in red, green, blue order, matching the parameter
        /// order here.
        /// </summary>
        public Task<CwsResponse> SetAreaRbg(string zoneid, int redLevel, int greenLevel, int blueLevel)
        {
            return ExecuteCommand(service => service.SetAreaRbg(zoneid, redLevel, greenLevel, blueLevel), "SetAreaRbg", ErrorMessageType.Lights, zoneid);
        }

        public Task<CwsResponse> SetAreaPreset(string zoneid, int preset)
        {
            return ExecuteCommand(service => service.SetAreaPreset(zoneid, preset), "SetAreaPreset", ErrorMessageType.Lights, zoneid);
        }

        /// <summary>
        /// Same as SetAreaPreset but with the extra pressrelease flag, which is forwarded
        /// untouched.
        /// </summary>
        public Task<CwsResponse> SetAreaPresetPr(string zoneid, int preset, bool pressrelease)
        {
            return ExecuteCommand(service => service.SetAreaPresetPr(zoneid, preset, pressrelease), "SetAreaPresetPr", ErrorMessageType.Lights, zoneid);
        }

        public Task<CwsResponse> SetAreaLevel(string zoneid, int level)
        {
            return ExecuteCommand(service => service.SetAreaLevel(zoneid, level), "SetAreaLevel", ErrorMessageType.Lights, zoneid);
        }

        /// <summary>
        /// Unlike the other area setters, this one also forwards a ramp value along with the
        /// percent.
        /// </summary>
        public Task<CwsResponse> ChangeAreaLevelByPercent(string zoneId, int percent, int ramp)
        {
            return ExecuteCommand(service => service.ChangeAreaLevelByPercent(zoneId, percent, ramp),
                "ChangeAreaLevelByPercent", ErrorMessageType.Lights, zoneId);
        }

        /// <summary>
        /// Load setters target a single load id instead of a zone. SetLoadPercentRamp differs from
        /// this method only by the extra ramp argument.
        /// </summary>
        public Task<CwsResponse> SetLoadPercent(string loadid, int level)
        {
            return ExecuteCommand(service => service.SetLoadPercent(loadid, level), "SetLoadPercent", ErrorMessageType.Lights, loadid);
        }

        public Task<CwsResponse> SetLoadPercentRamp(string loadid, int level, int ramp)
        {
            return ExecuteCommand(service => service.SetLoadPercentRamp(loadid, level, ramp), "SetLoadPercentRamp", ErrorMessageType.Lights, loadid);
        }

        /// <summary>
        /// This is the only method in the hub that logs its arguments before executing. It logs at
        /// Debug level, with Loadid and Level as structured properties.
        /// </summary>
        public Task<CwsResponse> SetLoadValue(string loadid, int level)
        {
            _log.Debug("Set Load Value request with loadid {Loadid} and level {Level}", loadid, level );
            return ExecuteCommand(service => service.SetLoadValue(loadid, level), "SetLoadValue", ErrorMessageType.Lights, loadid);
        }

        public Task<CwsResponse> SetLoadKelvin(string loadid, int kelvin)
        {
            return ExecuteCommand(service => service.SetLoadKelvin(loadid, kelvin), "SetLoadKelvin", ErrorMessageType.Lights, loadid);
        }

        public Task<CwsResponse> SetLoadHueSaturation(string loadid, int hue, int saturationPercent)
        {
            return ExecuteCommand(service => service.SetLoadHueSaturation(loadid, hue, saturationPercent), "SetLoadHueSaturation", ErrorMessageType.Lights, loadid);
        }

        public Task<CwsResponse> SetLoadEffect(string loadid, int effectNumber)
        {
            return ExecuteCommand(service => service.SetLoadEffect(loadid, effectNumber), "SetLoadEffect", ErrorMessageType.Lights, loadid);
        }

        /// <summary>
        /// The explicit object type argument fixes the result type for this query and the other
        /// getters. Whatever the service returns is therefore handed back typed as object.
        /// </summary>
        public Task<CwsResponse> GetMode(string loadid)
        {
            return ExecuteCommand<object>(service => service.GetMode(loadid), "GetMode", ErrorMessageType.Lights, loadid);
        }

        public Task<CwsResponse> GetAreaPreset(string zoneid)
        {
            return ExecuteCommand<object>(service => service.GetAreaPreset(zoneid), "GetAreaPreset", ErrorMessageType.Lights, zoneid);
        }

        /// <summary>
        /// Preset actions are keyed by preset id rather than zone. That id also serves as the
        /// identifier passed to ExecuteCommand.
        /// </summary>
        public Task<CwsResponse> RunPreset(string presetId)
        {
            return ExecuteCommand( service => service.RunPreset(presetId), "RunPreset", ErrorMessageType.Lights, presetId);
        }

        public Task<CwsResponse> LearnPreset(string presetId)
        {
            return ExecuteCommand(service => service.LearnPreset(presetId), "LearnPreset", ErrorMessageType.Lights, presetId);
        }

        public Task<CwsResponse> ResetPreset(string presetId)
        {
            return ExecuteCommand(service => service.ResetPreset(presetId), "ResetPreset", ErrorMessageType.Lights, presetId);
        }


        /// <summary>
        /// Returns the presets of one zone, whereas GetAreaPreset above asks about a single current
        /// preset value for the zone.
        /// </summary>
        public Task<CwsResponse> GetAreaPresets(string zoneId)
        {
            return ExecuteCommand<object>(service => service.GetAreaPresets(zoneId), "GetAreaPresets", ErrorMessageType.Lights, zoneId);
        }

        public Task<CwsResponse> GetAreaLoads(string zoneid)
        {
            return ExecuteCommand<object>( service => service.GetAreaLoads(zoneid), "GetAreaLoads", ErrorMessageType.Lights, zoneid);
        }

        public Task<CwsResponse> GetPresetState(string presetId)
        {
            return ExecuteCommand<object>(service => service.GetPresetState(presetId), "GetPresetState", ErrorMessageType.Lights, presetId);
        }

        public Task<CwsResponse> GetLoadValue(string loadid)
        {
            return ExecuteCommand<object>(service => service.GetLoadValue(loadid), "GetLoadValue", ErrorMessageType.Lights, loadid);
        }

        public Task<CwsResponse> GetLoadKelvin(string loadid)
        {
            return ExecuteCommand<object>( service => service.GetLoadKelvin(loadid), "GetLoadKelvin", ErrorMessageType.Lights, loadid);
        }

        public Task<CwsResponse> GetLoadHueSaturation(string loadid)
        {
            return ExecuteCommand<object>(service => service.GetLoadHueSaturation(loadid), "GetLoadHueSaturation", ErrorMessageType.Lights, loadid);
        }

        public Task<CwsResponse> GetLoadParkState(string loadId)
        {
            return ExecuteCommand<object>(service => service.GetLoadParkState(loadId), "GetLoadParkState", ErrorMessageType.Lights, loadId);
        }

        /// <summary>
        /// This park query is keyed by area id, unlike the load-keyed park methods around it.
        /// </summary>
        public Task<CwsResponse> GetParkedLoads(string areaId)
        {
            return ExecuteCommand<object>(service => service.GetParkedLoads(areaId), "GetParkedLoads", ErrorMessageType.Lights, areaId);
        }

        /// <summary>
        /// Park and unpark are actions, yet they use ExecuteCommand&lt;object&gt;. As a result, the
        /// service's return value travels back like a query result.
        /// </summary>
        public Task<CwsResponse> ParkLoad(string loadId)
        {
            return ExecuteCommand<object>(service => service.ParkLoad(loadId), "ParkLoad", ErrorMessageType.Lights, loadId);
        }

        public Task<CwsResponse> UnParkLoad(string loadId)
        {
            return ExecuteCommand<object>(service => service.UnParkLoad(loadId), "UnParkLoad", ErrorMessageType.Lights, loadId);
        }

        /// <summary>
        /// The base class receives "lights" through this override; the groups hub supplies "Groups"
        /// with a capital.
        /// </summary>
        protected override string GetMetricLabel()
        {
            return "lights";
        }
}
