/*
 * Wraps the climate-zone calls on ProgramHelpers.Program in ServiceResult<object> values, so
 * callers get either the zone data or a failure carrying a front-end message instead of an
 * exception. Each method catches any exception, builds a climate-tagged ErrorMessageContainer
 * naming the method, logs its log message with the exception, and returns its front-end response
 * as the failure. UpdateClimateZone writes first and then reads the zone back, so its success
 * result is the zone as read after the write.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Climate;
using RenravioInterfaces.Climate;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Services
{
    public class ClimateService : IClimateService
    {
        /// <summary>
        /// Logger with this class as its source context, used by every catch block below.
        /// </summary>
        readonly ILogger _logger = Log.ForContext<ClimateService>();

        public ServiceResult<object> GetClimateZones()
        {
            try
            {
                var climateZones = ProgramHelpers.Program.GetClimateZones();
                return ServiceResult<object>.Success(climateZones);
            }
            catch (Exception e)
            {
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Climate, nameof(GetClimateZones), e, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }
        }

        public async Task<ServiceResult<object>> GetClimateZone(ClimateId climateId)
        {
            try
            {
                var climateZone = await ProgramHelpers.Program.GetClimateZoneInfo(climateId);
                return ServiceResult<object>.Success(climateZone);
            }
            catch (Exception e)
            {
                // The climate id fills one of the context slots, so the logged error and front-end
                // message can name the zone that failed; the other slots stay empty.
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Climate, nameof(GetClimateZone), e, "", "", "", "", "", "", "", "", "", "", "", "", "", climateId, "", "");
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }
        }

        public async Task<ServiceResult<object>> UpdateClimateZone(ClimateZoneDto data)
        {
            try
            {
                var success = await ProgramHelpers.Program.UpdateClimateZoneData(data);
                // Reads the zone back by the payload's id after the write, and returns that rather
                // than the update's own outcome.
                var climateZone = await ProgramHelpers.Program.GetClimateZoneInfo(data.Id);
                return ServiceResult<object>.Success(climateZone);
            }
            catch (Exception e)
            {
                // A null data has no id, so the error then names no climate id.
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Climate, nameof(UpdateClimateZone), e, "", "", "", "", "", "", "", "", "", "", "", "", "", data?.Id, "", "");
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }
        }
    }
}
