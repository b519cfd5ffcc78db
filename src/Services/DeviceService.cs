using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Devices;
using RenravioInterfaces;
using RenravioInterfaces.Devices;
using Serilog;

namespace Renravio.Core.Sub.Services;
using static Renravio.Core.Sub.Helpers.ProgramHelpers;

public class DeviceService : IDeviceService
{
    /// <summary>
    /// A single logger is tagged with the DeviceService source context, so every entry written by
    /// this service can be filtered by class.
    /// </summary>
    private readonly ILogger _logger = Log.ForContext<DeviceService>();

    #region ALL
    /// <summary>
    ///  Get the devices on the controller
    /// </summary>
    /// <returns></returns>
    public ServiceResult<object> GetDevices()
    {
        try
        {
            // Any exception from reading the device list is turned into a failure result. An empty
            // list is still a success, so callers must treat zero devices as a valid answer, not
            // an error.
            List<IDevice> devices = Program.GetDevices();
            // The list is returned as is, inside a result typed as object. Serialization of the
            // concrete device types is left to whoever renders the result.
            return ServiceResult<object>.Success(devices);
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Devices, "GetDevices", ex);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Get the device based on the deviceId 
    /// </summary>
    /// <param name="deviceId"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetDevice(DeviceId deviceId)
    {
        try
        {
            // A null here means the controller has no device with this id. That case gets its own
            // error response, separate from the exception path below.
            IDevice? device = await Program.GetDeviceInfo(deviceId);
            if (device == null)
            {
                // This response is built inline rather than through CreateErrorMessage, so the
                // not-found case is not logged. Its message shape follows CwsResponse directly,
                // with Status "Error" and a single text entry.
                CwsResponse errorResponse = new()
                {
                    Status = "Error",
                    Message = new List<object> { $"Device with ID {deviceId} not found." }
                };
                return ServiceResult<object>.Failure(errorResponse);
            }
            return ServiceResult<object>.Success(device);
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Devices, "GetDevice", ex, updateID: deviceId);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }


    /// <summary>
    ///  Update the device data
    /// </summary>
    /// <param name="updateInfo"></param>
    /// <returns></returns>
    public async Task<ServiceResult> UpdateDevice(DeviceDto updateInfo)
    {
        try
        {
            // A false return is a soft failure: it is logged as a Warning and reported to the
            // caller. An exception, by contrast, is logged as an Error.
            bool success = await Program.UpdateDeviceData(updateInfo);
            if (success)
            {
                return ServiceResult.Success();
            }

            // The exception only carries the fixed text into the error builder. The id from
            // updateInfo is attached so the log can be tied to the device.
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Devices, "UpdateDevice", new Exception("Failed to update device"), updateID: updateInfo.Id);
            _logger.Warning(errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
        catch (Exception ex)
        {
            // This reads updateInfo.Id inside the catch block. If updateInfo were null, this line
            // would throw again from within the handler.
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.Devices, "UpdateDevice", ex, updateID: updateInfo.Id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    #endregion

    #region Fire Features

    /// <summary>
    ///  Generic helper method to execute Fire Feature operations with common error handling
    /// </summary>
    /// <param name="id">Fire Feature ID</param>
    /// <param name="methodName">Name of the calling method for error logging</param>
    /// <param name="operation">The operation to execute on the Fire Feature</param>
    /// <returns>ServiceResult indicating success or failure</returns>
    private async Task<ServiceResult> ExecuteFireFeatureOperation(FireFeatureId id, string methodName, Func<IFireFeature, Task<bool>> operation)
    {
        try
        {
            // Check if the Fire Feature exists
            if (!Program.FireFeatures.TryGetValue(id, out IFireFeature? fireFeature))
            {
                Exception exception = new Exception($"Fire features with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.FireFeatures, methodName, exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // Execute the operation
            bool success = await operation(fireFeature);

            if (success)
            {
                return ServiceResult.Success();
            }
            else
            {
                // The synthetic exception is never thrown. It only lets CreateErrorMessage build
                // the log and front-end text the same way as a real exception, giving callers one
                // uniform failure shape.
                ErrorMessageContainer failureMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.FireFeatures, methodName, new Exception("Operation returned false"), fireFeatureId: id);
                _logger.Warning(failureMessage.LogMessage);
                return ServiceResult.Failure(failureMessage.FrontEndResponse);
            }
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.FireFeatures, methodName, ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Generic helper method to execute Fire Feature operations with common error handling for result-returning operations
    /// </summary>
    /// <typeparam name="T">Return type of the operation</typeparam>
    /// <param name="id">Fire Feature ID</param>
    /// <param name="methodName">Name of the calling method for error logging</param>
    /// <param name="operation">The operation to execute on the Fire Feature</param>
    /// <returns>ServiceResult containing the operation result or error information</returns>
    private async Task<ServiceResult<object>> ExecuteFireFeatureOperationWithResult<T>(FireFeatureId id, string methodName, Func<IFireFeature, Task<T>> operation)
    {
        try
        {
            // Check if the Fire Feature exists
            if (!Program.FireFeatures.TryGetValue(id, out IFireFeature? fireFeature))
            {
                Exception exception = new Exception($"Fire features with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.FireFeatures, methodName, exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }

            // Execute the operation
            T result = await operation(fireFeature);
            // The result is boxed into ServiceResult<object>, so the concrete type of T is lost to
            // callers. They must know which getter they called to interpret the value.
            return ServiceResult<object>.Success(result);
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.FireFeatures, methodName, ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }


    /// <summary>
    ///  Turn on the fire feature
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> FireFeatureOn(FireFeatureId id)
    {
        // The nameof value becomes the method label in log and front-end messages. Renaming the
        // method therefore changes what operators see.
        return await ExecuteFireFeatureOperation(id, nameof(FireFeatureOn), async fireFeature => await fireFeature.On());
    }

    /// <summary>
    ///  Turn off the fire feature
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> FireFeatureOff(FireFeatureId id)
    {
        return await ExecuteFireFeatureOperation(id, nameof(FireFeatureOff), async fireFeature => await fireFeature.Off());
    }

    /// <summary>
    ///  Set the fire feature to a certain state
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    /// <returns></returns>
    public async Task<ServiceResult> SetFireFeatureState(FireFeatureId id, int level)
    {
        try
        {
            if (!Program.FireFeatures.TryGetValue(id, out IFireFeature? fireFeature))
            {
                Exception exception = new Exception($"Fire features with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.FireFeatures, nameof(SetFireFeatureState), exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // Success here means only that UpdateState completed without throwing. Unlike the On
            // and Off paths, no boolean result is checked, so a device that quietly rejects the
            // level still yields a success result.
            await fireFeature.UpdateState(level);
            return ServiceResult.Success();
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.FireFeatures, nameof(SetFireFeatureState), ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Get the fire feature state
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetFireFeatureState(FireFeatureId id)
    {
        return await ExecuteFireFeatureOperationWithResult(id, nameof(GetFireFeatureState), async fireFeature => await fireFeature.GetState());
    }


    /// <summary>
    ///  Get the fire feature delay time in minutes
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetFireFeatureDelayTimeMinutes(FireFeatureId id)
    {
        // This is the remaining delay, read separately from the total. With a total of 30 and 12
        // remaining, 18 minutes would already have passed.
        return await ExecuteFireFeatureOperationWithResult(id, nameof(GetFireFeatureDelayTimeMinutes), async fireFeature => await fireFeature.GetDelayTimeRemainingMinutes());
    }

    /// <summary>
    ///  Get the fire feature total delay time in minutes
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetFireFeatureTotalDelayTimeMinutes(FireFeatureId id)
    {
        return await ExecuteFireFeatureOperationWithResult(id, nameof(GetFireFeatureTotalDelayTimeMinutes), async fireFeature => await fireFeature.GetDelayTimeTotalMinutes());
    }


    /// <summary>
    ///  Update fire feature delay time 
    /// </summary>
    /// <param name="id"></param>
    /// <param name="minutes"></param>
    /// <returns></returns>
    public async Task<ServiceResult> UpdateFireFeatureDelayTimeMinutes(FireFeatureId id, int minutes)
    {
        try
        {
            if (!Program.FireFeatures.TryGetValue(id, out IFireFeature? fireFeature))
            {
                Exception exception = new Exception($"Fire features with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.FireFeatures, nameof(UpdateFireFeatureDelayTimeMinutes), exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // As with the level update, any outcome that does not throw is reported as success.
            // The minutes value goes through unchanged, so zero, negative or very large values are
            // left for the fire feature to accept or reject.
            await fireFeature.UpdateDelayTimeRemainingMinutes(minutes);
            return ServiceResult.Success();
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.FireFeatures, nameof(UpdateFireFeatureDelayTimeMinutes), ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    #endregion

    #region Entry Systems

    /// <summary>
    ///  Generic helper method to execute Entry System operations with common error handling
    /// </summary>
    /// <param name="id">Entry System ID</param>
    /// <param name="methodName">Name of the calling method for error logging</param>
    /// <param name="operation">The operation to execute on the Entry System</param>
    /// <returns>ServiceResult indicating success or failure</returns>
    private async Task<ServiceResult> ExecuteEntrySystemOperation(EntrySystemId id, string methodName, Func<IEntrySystem, Task<bool>> operation)
    {
        try
        {
            // Check if the Entry System exists
            if (!Program.EntrySystems.TryGetValue(id, out IEntrySystem? entrySystem))
            {
                Exception exception = new Exception($"Entry system with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.EntrySystems, methodName, exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // Execute the operation
            bool success = await operation(entrySystem);
            
            if (success)
            {
                return ServiceResult.Success();
            }
            else
            {
                ErrorMessageContainer failureMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.EntrySystems, methodName, new Exception("Operation returned false"), fireFeatureId: id);
                _logger.Warning(failureMessage.LogMessage);
                return ServiceResult.Failure(failureMessage.FrontEndResponse);
            }
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.EntrySystems, methodName, ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Generic helper method to execute Entry System operations with common error handling for result-returning operations
    /// </summary>
    /// <typeparam name="T">Return type of the operation</typeparam>
    /// <param name="id">Entry System ID</param>
    /// <param name="methodName">Name of the calling method for error logging</param>
    /// <param name="operation">The operation to execute on the Entry System</param>
    /// <returns>ServiceResult containing the operation result or error information</returns>
    private async Task<ServiceResult<object>> ExecuteEntrySystemOperationWithResult<T>(EntrySystemId id, string methodName, Func<IEntrySystem, Task<T>> operation)
    {
        try
        {
            // Check if the Entry System exists
            if (!Program.EntrySystems.TryGetValue(id, out IEntrySystem? entrySystem))
            {
                Exception exception = new Exception($"Entry system with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.EntrySystems, methodName, exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }

            // Execute the operation
            T result = await operation(entrySystem);
            return ServiceResult<object>.Success(result);
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.EntrySystems, methodName, ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Move the entry system open
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> EntrySystemMoveOpen(EntrySystemId id)
    {
        return await ExecuteEntrySystemOperation(id, nameof(EntrySystemMoveOpen), async entrySystem => await entrySystem.MoveOpen());
    }

    /// <summary>
    ///  Move the entry system closed
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> EntrySystemMoveClose(EntrySystemId id)
    {
        return await ExecuteEntrySystemOperation(id, nameof(EntrySystemMoveClose), async entrySystem => await entrySystem.MoveClose());
    }

    /// <summary>
    ///  Stop the entry system
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> EntrySystemMoveStop(EntrySystemId id)
    {
        return await ExecuteEntrySystemOperation(id, nameof(EntrySystemMoveStop), async entrySystem => await entrySystem.MoveStop());
    }

    /// <summary>
    ///  Lock the entry system
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> EntrySystemLock(EntrySystemId id)
    {
        return await ExecuteEntrySystemOperation(id, nameof(EntrySystemLock), async entrySystem => await entrySystem.Lock());
    }

    /// <summary>
    ///  Unlock the entry system
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> EntrySystemUnlock(EntrySystemId id)
    {
        return await ExecuteEntrySystemOperation(id, nameof(EntrySystemUnlock), async entrySystem => await entrySystem.Unlock());
    }

    /// <summary>
    ///  Buzz the entry system for a period of seconds
    /// </summary>
    /// <param name="id"></param>
    /// <param name="durationInSeconds"></param>
    /// <returns></returns>
    public async Task<ServiceResult> EntrySystemBuzz(EntrySystemId id, int durationInSeconds)
    {
        // The duration is passed through unvalidated. Whether zero or a negative number of seconds
        // is refused, clamped or obeyed depends entirely on the entry system's Buzz, and a false
        // return becomes a Warning-level failure.
        return await ExecuteEntrySystemOperation(id, nameof(EntrySystemBuzz), async entrySystem => await entrySystem.Buzz(durationInSeconds));
    }


    /// <summary>
    ///  Gets the door entry system movement state that is different from the IDevice state
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetEntrySystemMovementState(EntrySystemId id)
    {
        return await ExecuteEntrySystemOperationWithResult(id, nameof(GetEntrySystemMovementState), async entrySystem => await entrySystem.GetMovementState());
    }

    /// <summary>
    ///  Gets the door entry system movement remaining time in seconds
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetEntrySystemMovementRemainingTimeSeconds(EntrySystemId id)
    {
        // Remaining and total movement times are read with separate calls, so they are not
        // guaranteed to come from the same moment.
        return await ExecuteEntrySystemOperationWithResult(id, nameof(GetEntrySystemMovementRemainingTimeSeconds), async entrySystem => await entrySystem.GetMovementRemainingTimeSeconds());
    }


    /// <summary>
    ///  Gets the door entry system movement total time in seconds
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetEntrySystemMovementTotalTimeSeconds(EntrySystemId id)
    {
        return await ExecuteEntrySystemOperationWithResult(id, nameof(GetEntrySystemMovementTotalTimeSeconds), async entrySystem => await entrySystem.GetMovementTotalTimeSeconds());
    }

    /// <summary>
    ///  Gets the door entry system lock state that is different from the IDevice state
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetEntrySystemLockState(EntrySystemId id)
    {
        return await ExecuteEntrySystemOperationWithResult(id, nameof(GetEntrySystemLockState), async entrySystem => await entrySystem.GetLockState());
    }

    /// <summary>
    ///  Gets the door entry system time remaining where it is buzzing
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetEntrySystemLockBuzzTimeRemainingSeconds(EntrySystemId id)
    {
        // This is remaining buzz time. Paired with the total from the next method, a total of 5
        // with 2 remaining means 3 seconds have elapsed.
        return await ExecuteEntrySystemOperationWithResult(id, nameof(GetEntrySystemLockBuzzTimeRemainingSeconds), async entrySystem => await entrySystem.GetLockBuzzTimeRemainingSeconds());
    }

    /// <summary>
    ///  Gets the door entry system total time in seconds
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetEntrySystemLockBuzzTimeTotalSeconds(EntrySystemId id)
    {
        return await ExecuteEntrySystemOperationWithResult(id, nameof(GetEntrySystemLockBuzzTimeTotalSeconds), async entrySystem => await entrySystem.GetLockBuzzTimeTotalSeconds());
    }

    #endregion

    #region Airflow Systems

    /// <summary>
    ///  Generic helper method to execute Airflow System operations with common error handling
    /// </summary>
    /// <param name="id">Airflow System ID</param>
    /// <param name="methodName">Name of the calling method for error logging</param>
    /// <param name="operation">The operation to execute on the Airflow System</param>
    /// <returns>ServiceResult indicating success or failure</returns>
    private async Task<ServiceResult> ExecuteAirFlowSystemOperation(AirflowSystemId id, string methodName, Func<IAirFlowSystem, Task<bool>> operation)
    {
        try
        {
            // Check if the Airflow System exists
            if (!Program.AirFlowSystems.TryGetValue(id, out IAirFlowSystem? airFlowSystem))
            {
                Exception exception = new Exception($"AirFlow system with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AirFlowSystems, methodName, exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // Execute the operation
            bool success = await operation(airFlowSystem);
            
            if (success)
            {
                return ServiceResult.Success();
            }
            else
            {
                ErrorMessageContainer failureMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AirFlowSystems, methodName, new Exception("Operation returned false"), fireFeatureId: id);
                _logger.Warning(failureMessage.LogMessage);
                return ServiceResult.Failure(failureMessage.FrontEndResponse);
            }
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AirFlowSystems, methodName, ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Generic helper method to execute Airflow System operations with common error handling for result-returning operations
    /// </summary>
    /// <typeparam name="T">Return type of the operation</typeparam>
    /// <param name="id">Airflow System ID</param>
    /// <param name="methodName">Name of the calling method for error logging</param>
    /// <param name="operation">The operation to execute on the Airflow System</param>
    /// <returns>ServiceResult containing the operation result or error information</returns>
    private async Task<ServiceResult<object>> ExecuteAirFlowSystemOperationWithResult<T>(AirflowSystemId id, string methodName, Func<IAirFlowSystem, Task<T>> operation)
    {
        try
        {
            // Check if the Airflow System exists
            if (!Program.AirFlowSystems.TryGetValue(id, out IAirFlowSystem? airFlowSystem))
            {
                Exception exception = new Exception($"AirFlow system with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AirFlowSystems, methodName, exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }

            // Execute the operation
            T result = await operation(airFlowSystem);
            return ServiceResult<object>.Success(result);
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AirFlowSystems, methodName, ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Turn on the airflow system
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> AirFlowSystemOn(AirflowSystemId id)
    {
        return await ExecuteAirFlowSystemOperation(id, nameof(AirFlowSystemOn), async airFlowSystem => await airFlowSystem.On());
    }

    /// <summary>
    ///  Turn off the airflow system
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> AirFlowSystemOff(AirflowSystemId id)
    {
        return await ExecuteAirFlowSystemOperation(id, nameof(AirFlowSystemOff), async airFlowSystem => await airFlowSystem.Off());
    }

    /// <summary>
    ///  Set the airflow system to a certain state
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    /// <returns></returns>
    public async Task<ServiceResult> SetAirFlowSystemState(AirflowSystemId id, int level)
    {
        try
        {
            if (!Program.AirFlowSystems.TryGetValue(id, out IAirFlowSystem? airFlowSystem))
            {
                Exception exception = new Exception($"AirFlow system with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AirFlowSystems, nameof(SetAirFlowSystemState), exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // Success here means only that the call did not throw. No return value is inspected,
            // so the caller cannot tell a rejected level from an accepted one.
            await airFlowSystem.UpdateState(level);
            return ServiceResult.Success();
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AirFlowSystems, nameof(SetAirFlowSystemState), ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Get the airflow system state
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetAirFlowSystemState(AirflowSystemId id)
    {
        return await ExecuteAirFlowSystemOperationWithResult(id, nameof(GetAirFlowSystemState), async airFlowSystem => await airFlowSystem.GetState());
    }

    /// <summary>
    ///  Get the airflow system delay time in minutes
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetAirFlowSystemDelayTimeMinutes(AirflowSystemId id)
    {
        return await ExecuteAirFlowSystemOperationWithResult(id, nameof(GetAirFlowSystemDelayTimeMinutes), async airFlowSystem => await airFlowSystem.GetDelayTimeRemainingMinutes());
    }

    /// <summary>
    ///  Get the airflow system total delay time in minutes
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetAirFlowSystemTotalDelayTimeMinutes(AirflowSystemId id)
    {
        return await ExecuteAirFlowSystemOperationWithResult(id, nameof(GetAirFlowSystemTotalDelayTimeMinutes), async airFlowSystem => await airFlowSystem.GetDelayTimeTotalMinutes());
    }

    /// <summary>
    ///  Update airflow system delay time
    /// </summary>
    /// <param name="id"></param>
    /// <param name="minutes"></param>
    /// <returns></returns>
    public async Task<ServiceResult> UpdateAirFlowSystemDelayTimeMinutes(AirflowSystemId id, int minutes)
    {
        try
        {
            if (!Program.AirFlowSystems.TryGetValue(id, out IAirFlowSystem? airFlowSystem))
            {
                Exception exception = new Exception($"AirFlow system with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AirFlowSystems, nameof(UpdateAirFlowSystemDelayTimeMinutes), exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // The minutes value is forwarded without any range check. Success is returned whenever
            // the awaited call finishes without an exception.
            await airFlowSystem.UpdateDelayTimeRemainingMinutes(minutes);
            return ServiceResult.Success();
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AirFlowSystems, nameof(UpdateAirFlowSystemDelayTimeMinutes), ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    #endregion

    #region Water Features

    /// <summary>
    ///  Generic helper method to execute Water Feature operations with common error handling
    /// </summary>
    /// <param name="id">Water Feature ID</param>
    /// <param name="methodName">Name of the calling method for error logging</param>
    /// <param name="operation">The operation to execute on the Water Feature</param>
    /// <returns>ServiceResult indicating success or failure</returns>
    private async Task<ServiceResult> ExecuteWaterFeatureOperation(WaterFeatureId id, string methodName, Func<IWaterFeature, Task<bool>> operation)
    {
        try
        {
            // Check if the Water Feature exists
            if (!Program.WaterFeatures.TryGetValue(id, out IWaterFeature? waterFeature))
            {
                Exception exception = new Exception($"Water features with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.WaterFeatures, methodName, exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // Execute the operation
            bool success = await operation(waterFeature);
            
            if (success)
            {
                return ServiceResult.Success();
            }
            else
            {
                ErrorMessageContainer failureMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.WaterFeatures, methodName, new Exception("Operation returned false"), fireFeatureId: id);
                _logger.Warning(failureMessage.LogMessage);
                return ServiceResult.Failure(failureMessage.FrontEndResponse);
            }
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.WaterFeatures, methodName, ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Generic helper method to execute Water Feature operations with common error handling for result-returning operations
    /// </summary>
    /// <typeparam name="T">Return type of the operation</typeparam>
    /// <param name="id">Water Feature ID</param>
    /// <param name="methodName">Name of the calling method for error logging</param>
    /// <param name="operation">The operation to execute on the Water Feature</param>
    /// <returns>ServiceResult containing the operation result or error information</returns>
    private async Task<ServiceResult<object>> ExecuteWaterFeatureOperationWithResult<T>(WaterFeatureId id, string methodName, Func<IWaterFeature, Task<T>> operation)
    {
        try
        {
            // Check if the Water Feature exists
            if (!Program.WaterFeatures.TryGetValue(id, out IWaterFeature? waterFeature))
            {
                Exception exception = new Exception($"Water features with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.WaterFeatures, methodName, exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }

            // Execute the operation
            T result = await operation(waterFeature);
            return ServiceResult<object>.Success(result);
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.WaterFeatures, methodName, ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Turn on the water feature
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> WaterFeatureOn(WaterFeatureId id)
    {
        return await ExecuteWaterFeatureOperation(id, nameof(WaterFeatureOn), async waterFeature => await waterFeature.On());
    }

    /// <summary>
    ///  Turn off the water feature
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult> WaterFeatureOff(WaterFeatureId id)
    {
        return await ExecuteWaterFeatureOperation(id, nameof(WaterFeatureOff), async waterFeature => await waterFeature.Off());
    }

    /// <summary>
    ///  Set the water feature to a certain state
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    /// <returns></returns>
    public async Task<ServiceResult> SetWaterFeatureState(WaterFeatureId id, int level)
    {
        try
        {
            if (!Program.WaterFeatures.TryGetValue(id, out IWaterFeature? waterFeature))
            {
                Exception exception = new Exception($"Water features with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.WaterFeatures, nameof(SetWaterFeatureState), exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // Success here depends only on the absence of an exception. The level is not validated
            // here, so bounds checking is left to the water feature itself.
            await waterFeature.UpdateState(level);
            return ServiceResult.Success();
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.WaterFeatures, nameof(SetWaterFeatureState), ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    ///  Get the water feature state
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetWaterFeatureState(WaterFeatureId id)
    {
        return await ExecuteWaterFeatureOperationWithResult(id, nameof(GetWaterFeatureState), async waterFeature => await waterFeature.GetState());
    }

    /// <summary>
    ///  Get the water feature delay time in minutes
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetWaterFeatureDelayTimeMinutes(WaterFeatureId id)
    {
        return await ExecuteWaterFeatureOperationWithResult(id, nameof(GetWaterFeatureDelayTimeMinutes), async waterFeature => await waterFeature.GetDelayTimeRemainingMinutes());
    }

    /// <summary>
    ///  Get the water feature total delay time in minutes
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ServiceResult<object>> GetWaterFeatureTotalDelayTimeMinutes(WaterFeatureId id)
    {
        return await ExecuteWaterFeatureOperationWithResult(id, nameof(GetWaterFeatureTotalDelayTimeMinutes), async waterFeature => await waterFeature.GetDelayTimeTotalMinutes());
    }

    /// <summary>
    ///  Update water feature delay time
    /// </summary>
    /// <param name="id"></param>
    /// <param name="minutes"></param>
    /// <returns></returns>
    public async Task<ServiceResult> UpdateWaterFeatureDelayTimeMinutes(WaterFeatureId id, int minutes)
    {
        try
        {
            if (!Program.WaterFeatures.TryGetValue(id, out IWaterFeature? waterFeature))
            {
                Exception exception = new Exception($"Water features with id {id} not found.");
                ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.WaterFeatures, nameof(UpdateWaterFeatureDelayTimeMinutes), exception, fireFeatureId: id);
                _logger.Error(exception, errorMessage.LogMessage);
                return ServiceResult.Failure(errorMessage.FrontEndResponse);
            }

            // Any value of minutes, including zero or a negative number, is handed on unchanged.
            // The only failure path after the lookup is an exception.
            await waterFeature.UpdateDelayTimeRemainingMinutes(minutes);
            return ServiceResult.Success();
        }
        catch (Exception ex)
        {
            ErrorMessageContainer errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.WaterFeatures, nameof(UpdateWaterFeatureDelayTimeMinutes), ex, fireFeatureId: id);
            _logger.Error(ex, errorMessage.LogMessage);
            return ServiceResult.Failure(errorMessage.FrontEndResponse);
        }
    }

    #endregion
}
