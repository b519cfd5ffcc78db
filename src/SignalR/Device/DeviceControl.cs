/*
 * Exposes device operations to SignalR clients. Each hub method hands a lambda over the injected
 * IDeviceService to the inherited ExecuteCommand, together with its own name, an error category
 * and, for most per-device calls, the device id. The calls fall into four families by error
 * category (fire features, entry systems, air flow systems and water features), plus general
 * device reads and updates. GetEntrySystemForDoorbell alone skips both the service and
 * ExecuteCommand. It reads the doorbell table on ProgramHelpers.Program directly and builds its
 * own CwsResponse and error handling.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Devices;
using Microsoft.AspNetCore.SignalR;
using System.Threading.Tasks;
using Serilog;
using RenravioInterfaces;
using RenravioInterfaces.Devices;
using System;
using System.Collections.Generic;

namespace Renravio.Core.Sub.SignalR.Device
{
    /// <summary>
    /// Add hub calls that will work on Device System via a Device Service
    /// </summary>
    public class DeviceControl : GenericControlHub<IDeviceService>
    {
        /// <summary>
        /// Logger scoped to this hub. The constructor passes it to the base through SetLog, and the
        /// doorbell lookup uses it to log its own failures.
        /// </summary>
        private readonly ILogger log;
        private readonly IHubContext<DeviceControl> _context;

        public DeviceControl(
            IDeviceService deviceService,
            IHubContext<DeviceControl> context
            ) : base(deviceService)
        {
            // Assigned before SetLog runs, so the base receives this logger and not a null field.
            log = Log.ForContext<DeviceControl>();
            _context = context;
            SetLog(log);
        }

        /// <summary>
        /// Label this hub supplies to the base through the GetMetricLabel override; the climate hub
        /// supplies Climate in the same place.
        /// </summary>
        protected override string GetMetricLabel() => "Device";
        /// <summary>
        /// The service's GetDevices is synchronous, so its result is wrapped in a completed Task to
        /// fit ExecuteCommand's task-returning delegate.
        /// </summary>
        public Task<CwsResponse> GetDevices()
            => ExecuteCommand(
                service => Task.FromResult(service.GetDevices()),
                nameof(GetDevices),
                ErrorMessageType.Devices);

        /// <summary>
        /// Unlike the per-feature calls below, no id follows the error category, so deviceId is not
        /// handed to ExecuteCommand as error context.
        /// </summary>
        public Task<CwsResponse> GetDevice(string deviceId)
            => ExecuteCommand(
                service => service.GetDevice(deviceId),
                nameof(GetDevice),
                ErrorMessageType.Devices);

        /// <summary>
        /// The payload's own Id is passed as the extra argument, so any error is tied to the device
        /// named inside the update.
        /// </summary>
        public Task<CwsResponse> UpdateDevice(DeviceDto updateInfo)
            => ExecuteCommand(
                service => service.UpdateDevice(updateInfo),
               nameof(UpdateDevice),
                ErrorMessageType.Devices,
                updateInfo.Id
                );

        /// <summary>
        /// Fire feature calls all use the FireFeatures category and pass the id last. On and Off
        /// take only the id, while the setter below also forwards a level.
        /// </summary>
        public Task<CwsResponse> FireFeatureOn(string id)
            => ExecuteCommand(
                service => service.FireFeatureOn(id),
                nameof(FireFeatureOn),
                ErrorMessageType.FireFeatures,
                id
                );
        public Task<CwsResponse> FireFeatureOff(string id)
            => ExecuteCommand(
                service => service.FireFeatureOff(id),
                nameof(FireFeatureOff),
                ErrorMessageType.FireFeatures,
                id
                );
        /// <summary>
        /// level is forwarded as given; the hub checks no range, so any limit is the service's to
        /// enforce. Only id reaches ExecuteCommand as error context.
        /// </summary>
        public Task<CwsResponse> SetFireFeatureState(string id, int level)
            => ExecuteCommand(
                service => service.SetFireFeatureState(id, level),
                nameof(SetFireFeatureState),
                ErrorMessageType.FireFeatures,
                id
                );
        /// <summary>
        /// Reads follow the same shape as commands: the hub only routes, and any shaping of the
        /// returned value happens in the service.
        /// </summary>
        public Task<CwsResponse> GetFireFeatureState(string id)
            => ExecuteCommand(
                service => service.GetFireFeatureState(id),
                nameof(GetFireFeatureState),
                ErrorMessageType.FireFeatures,
                id
                );
        /// <summary>
        /// Delay reads come in pairs, this one for the current delay and the next for the total
        /// delay. Each pair member is its own service call.
        /// </summary>
        public Task<CwsResponse> GetFireFeatureDelayTimeMinutes(string id)
            => ExecuteCommand(
                service => service.GetFireFeatureDelayTimeMinutes(id),
                nameof(GetFireFeatureDelayTimeMinutes),
                ErrorMessageType.FireFeatures,
                id
                );

        public Task<CwsResponse> GetFireFeatureTotalDelayTimeMinutes(string id)
            => ExecuteCommand(
                service => service.GetFireFeatureTotalDelayTimeMinutes(id),
                nameof(GetFireFeatureTotalDelayTimeMinutes),
                ErrorMessageType.FireFeatures,
                id
                );
        /// <summary>
        /// minutes goes to the service unchecked, and only id is passed for error context, so a
        /// rejected value is not named in the error.
        /// </summary>
        public Task<CwsResponse> UpdateFireFeatureDelayTimeMinutes(string id, int minutes)
            => ExecuteCommand(
                service => service.UpdateFireFeatureDelayTimeMinutes(id, minutes),
                nameof(UpdateFireFeatureDelayTimeMinutes),
                ErrorMessageType.FireFeatures,
                id
                );
        /// <summary>
        /// Entry system calls use the EntrySystems category. Open, close and stop are separate
        /// service calls rather than one call with a direction argument.
        /// </summary>
        public Task<CwsResponse> EntrySystemMoveOpen(string id)
            => ExecuteCommand(
                service => service.EntrySystemMoveOpen(id),
                nameof(EntrySystemMoveOpen),
                ErrorMessageType.EntrySystems,
                id
                );
        public Task<CwsResponse> EntrySystemMoveClose(string id)
            => ExecuteCommand(
                service => service.EntrySystemMoveClose(id),
                nameof(EntrySystemMoveClose),
                ErrorMessageType.EntrySystems,
                id
                );
        public Task<CwsResponse> EntrySystemMoveStop(string id)
            => ExecuteCommand(
                service => service.EntrySystemMoveStop(id),
                nameof(EntrySystemMoveStop),
                ErrorMessageType.EntrySystems,
                id
                );
        /// <summary>
        /// Lock and unlock are also separate calls, each tagged only with the id.
        /// </summary>
        public Task<CwsResponse> EntrySystemLock(string id)
            => ExecuteCommand(
                service => service.EntrySystemLock(id),
                nameof(EntrySystemLock),
                ErrorMessageType.EntrySystems,
                id
                );
        public Task<CwsResponse> EntrySystemUnlock(string id)
            => ExecuteCommand(
                service => service.EntrySystemUnlock(id),
                nameof(EntrySystemUnlock),
                ErrorMessageType.EntrySystems,
                id
                );
        /// <summary>
        /// durationInSeconds is forwarded as given with no bounds check in the hub; only id is kept
        /// as error context.
        /// </summary>
        public Task<CwsResponse> EntrySystemBuzz(string id, int durationInSeconds)
            => ExecuteCommand(
                service => service.EntrySystemBuzz(id, durationInSeconds),
                nameof(EntrySystemBuzz),
                ErrorMessageType.EntrySystems,
                id
                );
        /// <summary>
        /// Movement reads cover the state plus a remaining-and-total pair of timings, each fetched
        /// by its own service call.
        /// </summary>
        public Task<CwsResponse> GetEntrySystemMovementState(string id)
            => ExecuteCommand(
                service => service.GetEntrySystemMovementState(id),
                nameof(GetEntrySystemMovementState),
                ErrorMessageType.EntrySystems,
                id
                );
        public Task<CwsResponse> GetEntrySystemMovementRemainingTimeSeconds(string id)
            => ExecuteCommand(
                service => service.GetEntrySystemMovementRemainingTimeSeconds(id),
                nameof(GetEntrySystemMovementRemainingTimeSeconds),
                ErrorMessageType.EntrySystems,
                id
                );
        public Task<CwsResponse> GetEntrySystemMovementTotalTimeSeconds(string id)
            => ExecuteCommand(
                service => service.GetEntrySystemMovementTotalTimeSeconds(id),
                nameof(GetEntrySystemMovementTotalTimeSeconds),
                ErrorMessageType.EntrySystems,
                id
                );
        /// <summary>
        /// Lock reads mirror the movement reads: the state plus a remaining-and-total pair for the
        /// buzz time.
        /// </summary>
        public Task<CwsResponse> GetEntrySystemLockState(string id)
            => ExecuteCommand(
                service => service.GetEntrySystemLockState(id),
                nameof(GetEntrySystemLockState),
                ErrorMessageType.EntrySystems,
                id
                );
        public Task<CwsResponse> GetEntrySystemLockBuzzTimeRemainingSeconds(string id)
            => ExecuteCommand(
                service => service.GetEntrySystemLockBuzzTimeRemainingSeconds(id),
                nameof(GetEntrySystemLockBuzzTimeRemainingSeconds),
                ErrorMessageType.EntrySystems,
                id
                );
        public Task<CwsResponse> GetEntrySystemLockBuzzTimeTotalSeconds(string id)
            => ExecuteCommand(
                service => service.GetEntrySystemLockBuzzTimeTotalSeconds(id),
                nameof(GetEntrySystemLockBuzzTimeTotalSeconds),
                ErrorMessageType.EntrySystems,
                id
                );
        /// <summary>
        /// Air flow calls repeat the fire feature shape (on, off, level, state, delay pair, delay
        /// update) under the AirFlowSystems category.
        /// </summary>
        public Task<CwsResponse> AirFlowSystemOn(string id)
            => ExecuteCommand(
                service => service.AirFlowSystemOn(id),
                nameof(AirFlowSystemOn),
                ErrorMessageType.AirFlowSystems,
                id
                );
        public Task<CwsResponse> AirFlowSystemOff(string id)
            => ExecuteCommand(
                service => service.AirFlowSystemOff(id),
                nameof(AirFlowSystemOff),
                ErrorMessageType.AirFlowSystems,
                id
                );
        /// <summary>
        /// level is forwarded unchecked, as in the fire feature setter.
        /// </summary>
        public Task<CwsResponse> SetAirFlowSystemState(string id, int level)
            => ExecuteCommand(
                service => service.SetAirFlowSystemState(id, level),
                nameof(SetAirFlowSystemState),
                ErrorMessageType.AirFlowSystems,
                id
                );
        public Task<CwsResponse> GetAirFlowSystemState(string id)
            => ExecuteCommand(
                service => service.GetAirFlowSystemState(id),
                nameof(GetAirFlowSystemState),
                ErrorMessageType.AirFlowSystems,
                id
                );
        public Task<CwsResponse> GetAirFlowSystemDelayTimeMinutes(string id)
            => ExecuteCommand(
                service => service.GetAirFlowSystemDelayTimeMinutes(id),
                nameof(GetAirFlowSystemDelayTimeMinutes),
                ErrorMessageType.AirFlowSystems,
                id
                );
        public Task<CwsResponse> GetAirFlowSystemTotalDelayTimeMinutes(string id)
            => ExecuteCommand(
                service => service.GetAirFlowSystemTotalDelayTimeMinutes(id),
                nameof(GetAirFlowSystemTotalDelayTimeMinutes),
                ErrorMessageType.AirFlowSystems,
                id
                );
        /// <summary>
        /// minutes is forwarded unchecked; only id is carried for error context.
        /// </summary>
        public Task<CwsResponse> UpdateAirFlowSystemDelayTimeMinutes(string id, int minutes)
            => ExecuteCommand(
                service => service.UpdateAirFlowSystemDelayTimeMinutes(id, minutes),
                nameof(UpdateAirFlowSystemDelayTimeMinutes),
                ErrorMessageType.AirFlowSystems,
                id
                );
        /// <summary>
        /// Water feature calls repeat the same shape again under the WaterFeatures category.
        /// </summary>
        public Task<CwsResponse> WaterFeatureOn(string id)
            => ExecuteCommand(
                service => service.WaterFeatureOn(id),
                nameof(WaterFeatureOn),
                ErrorMessageType.WaterFeatures,
                id
                );
        public Task<CwsResponse> WaterFeatureOff(string id)
            => ExecuteCommand(
                service => service.WaterFeatureOff(id),
                nameof(WaterFeatureOff),
                ErrorMessageType.WaterFeatures,
                id
                );
        /// <summary>
        /// level is forwarded unchecked, as in the other level setters.
        /// </summary>
        public Task<CwsResponse> SetWaterFeatureState(string id, int level)
            => ExecuteCommand(
                service => service.SetWaterFeatureState(id, level),
                nameof(SetWaterFeatureState),
                ErrorMessageType.WaterFeatures,
                id
                );
        public Task<CwsResponse> GetWaterFeatureState(string id)
            => ExecuteCommand(
                service => service.GetWaterFeatureState(id),
                nameof(GetWaterFeatureState),
                ErrorMessageType.WaterFeatures,
                id
                );
        public Task<CwsResponse> GetWaterFeatureDelayTimeMinutes(string id)
            => ExecuteCommand(
                service => service.GetWaterFeatureDelayTimeMinutes(id),
                nameof(GetWaterFeatureDelayTimeMinutes),
                ErrorMessageType.WaterFeatures,
                id
                );
        public Task<CwsResponse> GetWaterFeatureTotalDelayTimeMinutes(string id)
            => ExecuteCommand(
                service => service.GetWaterFeatureTotalDelayTimeMinutes(id),
                nameof(GetWaterFeatureTotalDelayTimeMinutes),
                ErrorMessageType.WaterFeatures,
                id
                );
        /// <summary>
        /// minutes is forwarded unchecked; only id is carried for error context.
        /// </summary>
        public Task<CwsResponse> UpdateWaterFeatureDelayTimeMinutes(string id, int minutes)
            => ExecuteCommand(
                service => service.UpdateWaterFeatureDelayTimeMinutes(id, minutes),
                nameof(UpdateWaterFeatureDelayTimeMinutes),
                ErrorMessageType.WaterFeatures,
                id
                );
        /// <summary>
        /// Maps a doorbell id to the id of its entry system. It reads the doorbell table directly
        /// rather than going through the service or ExecuteCommand.
        /// </summary>
        public async Task<CwsResponse> GetEntrySystemForDoorbell(string id)
        {
            try
            {
                // TryGetValue reports a miss through success instead of throwing, and doorbell is
                // only dereferenced when success is true.
                bool success = ProgramHelpers.Program.Doorbells.TryGetValue(id, out IDoorbell doorbell);
                // For example, if id "d1" is in the table with EntrySystemId "e4", the result is
                // Status "Success" with Message ["e4"]. An unknown id gives Status "Failure" with
                // an empty Message list rather than an error.
                return new CwsResponse
                {
                    Status = success ? "Success" : "Failure",
                    Message = success ? new List<object> { doorbell.EntrySystemId } : new List<object> { }
                };
            }
            catch (Exception e)
            {
                // Any exception in the lookup is logged with the doorbell id as context, and the
                // front-end response is returned directly as this method's CwsResponse.
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Devices, nameof(GetEntrySystemForDoorbell), e, "", "", "", "", "", "", "", "", "", "", "", "", "", id, "", "");
                log.Error(e, errorMessage.LogMessage);
                return errorMessage.FrontEndResponse;
            }
        }
    }
}
