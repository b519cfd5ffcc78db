/*
 * Declares the contract for general devices and four feature families: fire features, entry
 * systems, air flow systems and water features, each addressed by its own typed id. Commands that
 * only act return a plain ServiceResult, while queries return ServiceResult<object>, so callers
 * must know the payload type of each query. Device listing is the one synchronous member;
 * everything else is awaited. The fire, air flow and water groups share one shape: on, off, a
 * numeric level, a current state, and a delay in minutes with separate current and total readings
 * plus an update.
 */
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Devices;
using RenravioInterfaces.Devices;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface IDeviceService
    {
        /// <summary>
        /// Returns its result directly rather than as a Task, so an implementation cannot await
        /// anything inside it without blocking.
        /// </summary>
        ServiceResult<object> GetDevices();
        Task<ServiceResult<object>> GetDevice(DeviceId deviceId);
        Task<ServiceResult> UpdateDevice(DeviceDto updateInfo);
        Task<ServiceResult> FireFeatureOn(FireFeatureId id);
        Task<ServiceResult> FireFeatureOff(FireFeatureId id);
        Task<ServiceResult> SetFireFeatureState(FireFeatureId id, int level);
        Task<ServiceResult<object>> GetFireFeatureState(FireFeatureId id);
        Task<ServiceResult<object>> GetFireFeatureDelayTimeMinutes(FireFeatureId id);
        Task<ServiceResult<object>> GetFireFeatureTotalDelayTimeMinutes(FireFeatureId id);
        Task<ServiceResult> UpdateFireFeatureDelayTimeMinutes(FireFeatureId id, int minutes);
        Task<ServiceResult> EntrySystemMoveOpen(EntrySystemId id);
        Task<ServiceResult> EntrySystemMoveClose(EntrySystemId id);
        Task<ServiceResult> EntrySystemMoveStop(EntrySystemId id);
        Task<ServiceResult> EntrySystemLock(EntrySystemId id);
        Task<ServiceResult> EntrySystemUnlock(EntrySystemId id);
        /// <summary>
        /// The buzz length is given in seconds, unlike the minute-based delays of the other feature
        /// families.
        /// </summary>
        Task<ServiceResult> EntrySystemBuzz(EntrySystemId id, int durationInSeconds);
        Task<ServiceResult<object>> GetEntrySystemMovementState(EntrySystemId id);
        /// <summary>
        /// Remaining and total movement time are separate awaited queries in seconds, so a caller
        /// comparing them makes two calls that need not see the same moment.
        /// </summary>
        Task<ServiceResult<object>> GetEntrySystemMovementRemainingTimeSeconds(EntrySystemId id);
        Task<ServiceResult<object>> GetEntrySystemMovementTotalTimeSeconds(EntrySystemId id);
        Task<ServiceResult<object>> GetEntrySystemLockState(EntrySystemId id);
        Task<ServiceResult<object>> GetEntrySystemLockBuzzTimeRemainingSeconds(EntrySystemId id);
        Task<ServiceResult<object>> GetEntrySystemLockBuzzTimeTotalSeconds(EntrySystemId id);
        Task<ServiceResult> AirFlowSystemOn(AirflowSystemId id);
        Task<ServiceResult> AirFlowSystemOff(AirflowSystemId id);
        Task<ServiceResult> SetAirFlowSystemState(AirflowSystemId id, int level);
        Task<ServiceResult<object>> GetAirFlowSystemState(AirflowSystemId id);
        Task<ServiceResult<object>> GetAirFlowSystemDelayTimeMinutes(AirflowSystemId id);
        Task<ServiceResult<object>> GetAirFlowSystemTotalDelayTimeMinutes(AirflowSystemId id);
        Task<ServiceResult> UpdateAirFlowSystemDelayTimeMinutes(AirflowSystemId id, int minutes);
        Task<ServiceResult> WaterFeatureOn(WaterFeatureId id);
        Task<ServiceResult> WaterFeatureOff(WaterFeatureId id);
        Task<ServiceResult> SetWaterFeatureState(WaterFeatureId id, int level);
        Task<ServiceResult<object>> GetWaterFeatureState(WaterFeatureId id);
        Task<ServiceResult<object>> GetWaterFeatureDelayTimeMinutes(WaterFeatureId id);
        Task<ServiceResult<object>> GetWaterFeatureTotalDelayTimeMinutes(WaterFeatureId id);
        Task<ServiceResult> UpdateWaterFeatureDelayTimeMinutes(WaterFeatureId id, int minutes);
    }
}
