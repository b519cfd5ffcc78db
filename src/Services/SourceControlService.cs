/*
 * Handles reading, writing, rebooting and time-to-live (TTL) requests for program sources, and
 * returns every outcome as a ServiceResult<object> for a front end. Each method looks up its
 * target through ProgramHelpers.Program, does one operation, and wraps any payload in anonymous
 * objects. Any exception inside a method's try block goes through the same path:
 * ProgramHelpers.CreateErrorMessage builds a SourceControl message naming the method, the log text
 * goes to Serilog, and the front-end text comes back as a Failure. Callers therefore get results
 * and never catch exceptions themselves.
 */
using System.Collections.Generic;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Sources;
using Serilog;
namespace Renravio.Core.Sub.Services;

public class SourceControlService : ISourceControlService
{ 
    /// <summary>
    /// Log.ForContext reads the static Log.Logger when the instance is built, so the global logger
    /// must be configured before this service is created.
    /// </summary>
    private readonly ILogger _logger = Log.ForContext<SourceControlService>();

    /// <summary>
    /// Builds a snapshot of one source: for each of the digital, analog and serial key sets it
    /// reads the current value of every key, and returns three single-property objects in that
    /// order. For example, digital keys 1 and 2 holding true and false give
    /// [{digital:{1:true,2:false}}, {analogs:{...}}, {serials:{...}}], and clients receive exactly
    /// these property names.
    /// </summary>
    public ServiceResult<object> SourceSync(SourceId sourceid)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSource(sourceid);
            //get the keys: a list of all digital, analog and serial keys for the src
            var digitalKeys = src.GetDigitalKeys();
            var analogKeys = src.GetAnalogKeys();
            var serialKeys = src.GetSerialKeys();
            //create a new dictionary for each, with every index set to the value of the source at that index
            var digitalDict = digitalKeys.ToDictionary(dkey => dkey, dkey => src.GetDigital(dkey));
            var analogDict = analogKeys.ToDictionary(akey => akey, akey => src.GetAnalog(akey));
            var serialDict = serialKeys.ToDictionary(skey => skey, skey => src.GetSerial(skey));
            List<object> data =
            [
                new { digital = digitalDict },
                new { analogs = analogDict },
                new { serials = serialDict },
            ];
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "SourceSync", e,
                sourceId: sourceid);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Because the await sits inside the try, exceptions thrown by the asynchronous reboot request
    /// are caught and become a Failure, just as in the synchronous methods.
    /// </summary>
    public async Task<ServiceResult<object>> RequestReboot(SourceId sourceId)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSource(sourceId);
            var result = await src.RequestReboot();
            // The reply counts as failed when it contains "Error"; any other reply is returned as
            // a success wrapped as {message: reply}.
            var status = result.Contains("Error") ? "Error" : "Success";
            var data = new { message = result };
            if (status == "Error")
            {
                // This failure path builds its own CwsResponse holding the reply and skips
                // CreateErrorMessage and logging, so the front end gets the source's own text
                // under Status "Error".
                var errorResponse = new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { data }
                };
                return ServiceResult<object>.Failure(errorResponse);
            }
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "RequestReboot", e,
                sourceId: sourceId);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// The number goes to the source with no range check here, and the value comes back as
    /// [{digital: value}]; the analog and serial readers below return the same shape under the keys
    /// analog and serial.
    /// </summary>
    public ServiceResult<object> GetDigitalValue(SourceId sourceid, int number)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSource(sourceid);
            List<object> data = [new {digital = src.GetDigital(number)}];
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "GetDigitalValue", e,
                sourceId: sourceid);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    public ServiceResult<object> GetAnalogValue(SourceId sourceid, int number)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSource(sourceid);
            List<object> data = [new {analog = src.GetAnalog(number)}];
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "GetAnalogValue", e,
                sourceId: sourceid);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    public ServiceResult<object> GetSerialValue(SourceId sourceid, int number)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSource(sourceid);
            List<object> data = [new {serial = src.GetSerial(number)}];
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "GetSerialValue", e,
                sourceId: sourceid);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Success carries null data, so callers get no payload from any of the three setters.
    /// </summary>
    public ServiceResult<object> SetDigitalValue(SourceId sourceid, int number, bool value)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSource(sourceid);
            src.SendDigital(number, value);
            return ServiceResult<object>.Success(null);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "SetDigitalValue", e,
                sourceId: sourceid);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// The ushort parameter limits analog values to the range 0 through 65535.
    /// </summary>
    public ServiceResult<object> SetAnalogValue(SourceId sourceid, int number, ushort value)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSource(sourceid);
            src.SendAnalog(number, value);
            return ServiceResult<object>.Success(null);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "SetAnalogValue", e,
                sourceId: sourceid);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    public ServiceResult<object> SetSerialValue(SourceId sourceid, int number, string value)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSource(sourceid);
            src.SendSerial(number, value);
            return ServiceResult<object>.Success(null);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "SetSerialValue", e,
                sourceId: sourceid);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
    /// <summary>
    /// The TTL methods find their target with GetSourceEndpoint, not GetSource.
    /// </summary>
    public ServiceResult<object> SetTtl(SourceId sourceId, int ttl)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSourceEndpoint(sourceId);
            src.SetTtl(ttl);
            return ServiceResult<object>.Success(null);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "SetTtl", e,
                sourceId: sourceId);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
    public ServiceResult<object> GetTtl(SourceId sourceId)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSourceEndpoint(sourceId);
            var ttl = src.GetTtl();
            // The data is a list holding one {ttl} object.
            List<object> data = [new { ttl }];
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "GetTtl", e,
                sourceId: sourceId);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
    /// <summary>
    /// Applies one TTL to each endpoint in SourceEndpoints, in enumeration order. If an endpoint
    /// throws partway, the endpoints already visited keep the new value, the rest keep their old
    /// one, and a Failure is returned. With no endpoints the method still succeeds.
    /// </summary>
    public ServiceResult<object> SetAllTtl(int ttl)
    {
        try
        {
            foreach (var endpoint in ProgramHelpers.Program.SourceEndpoints.Values)
            {
                endpoint.SetTtl(ttl);
            }
            // Echoes the requested ttl as a single object, not as a list as GetTtl does.
            var data = new { ttl };
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "SetAllTtl", e);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
    /// <summary>
    /// Pairs each endpoint's TTL with its dictionary key; for example, two endpoints give [{key:
    /// k1, ttl: 30}, {key: k2, ttl: 60}]. An empty SourceEndpoints gives an empty list, and one
    /// failing GetTtl drops the entries already gathered and returns a Failure.
    /// </summary>
    public ServiceResult<object> GetAllTtl()
    {
        try
        {
            var data = new List<object>();
            foreach (var (key, endpoint) in ProgramHelpers.Program.SourceEndpoints)
            {
                var ttl = endpoint.GetTtl();
                data.Add(new { key, ttl });
            }
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "GetAllTtl", e);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
}
