/*
 * Exposes climate-zone calls to SignalR clients. Each call hands a lambda over the injected
 * IClimateService to the inherited ExecuteCommand, together with its own name, the Climate error
 * category and, where there is one, the zone id. The CwsResponse from ExecuteCommand goes back to
 * the client. UpdateClimateZone first logs the calling client's id, looked up from the connection
 * context.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models.Climate;
using Microsoft.AspNetCore.SignalR;
using RenravioInterfaces.Climate;
using Serilog;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.SignalR.Climate
{
    /// <summary>
    /// Add hub calls that will work on Climate System via a Climate Service
    /// </summary>
    public class ClimateControl : GenericControlHub<IClimateService>
    {
        private readonly ILogger log;
        private readonly IHubContext<ClimateControl> _context;

        public ClimateControl(
            IClimateService climateService,
            IHubContext<ClimateControl> context
            ) : base(climateService)
        {
            // The logger is assigned before SetLog, so the base hub receives this hub's logger
            // rather than null.
            log = Log.ForContext<ClimateControl>();
            _context = context;
            SetLog(log);
        }

        protected override string GetMetricLabel() => "Climate";

        /// <summary>
        /// The service's GetClimateZones is synchronous, so Task.FromResult wraps its result to fit
        /// ExecuteCommand's task-returning delegate.
        /// </summary>
        public Task<CwsResponse> GetClimateZones()
            => ExecuteCommand(
                service => Task.FromResult(service.GetClimateZones()),
                nameof(GetClimateZones),
                Models.ErrorMessageType.Climate);

        public Task<CwsResponse> GetClimateZone(string climateId)
            => ExecuteCommand(
                service => service.GetClimateZone(climateId),
                nameof(GetClimateZone),
                Models.ErrorMessageType.Climate,
                climateId);

        public Task<CwsResponse> UpdateClimateZone(ClimateZoneDto data)
        {
            // The looked-up client id is only logged here, along with the destructured payload; it
            // is not passed on to the service.
            var lookUpId = ProgramHelpers.LookupClient(Context, log);
            log.Debug("Runway Client Id: [{RunwayClientId}] found in request to update climate zone with data {@Data}", lookUpId, data);
            return ExecuteCommand(
                service => service.UpdateClimateZone(data),
               nameof(UpdateClimateZone),
                Models.ErrorMessageType.Climate,
                data?.Id
                );
        }
    }
}
