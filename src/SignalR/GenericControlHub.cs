/*
 * Gives derived hubs one wrapper for calling their injected service and shaping the result into a
 * CwsResponse. ExecuteCommand runs the supplied delegate against the service and passes a failed
 * ServiceResult's ErrorResponse straight through. On success it flattens Data into the Message
 * list. Any exception is turned by ProgramHelpers.CreateErrorMessage into a logged message and a
 * front-end response, so the hub method returns normally instead of faulting the SignalR call. The
 * catch path logs through _logger, so a derived hub must call SetLog before commands run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Prometheus;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Renravio.Core.Sub.SignalR;

public abstract class GenericControlHub<TService> : HubWithMetrics
{
    private readonly TService _service;
    protected ILogger _logger;

    protected GenericControlHub(TService service)
    {
        _service = service;
    }

    // Generic wrapper for hub executions
    protected async Task<CwsResponse> ExecuteCommand<T>(
        Func<TService, Task<ServiceResult<T>>> serviceMethod,
        string methodName,
        ErrorMessageType errorMessageType,
        string groupId = null)
    {
        try
        {
            // The delegate receives the hub's own service instance, so callers pass lambdas such
            // as s => s.Method(args) without holding the service themselves.
            var result = await serviceMethod(_service);

            if (!result.IsSuccess)
                return result.ErrorResponse;

            var messageList = new List<object>();
            if (result.Data != null)
            {
                // Collections are spread into Message one item per element, while strings and
                // dictionaries, though enumerable, are kept as a single element. Data of new[] {1,
                // 2, 3} gives [1, 2, 3], and Data of "abc" gives ["abc"] rather than three chars.
                // Null Data gives an empty list.
                if (result.Data is IEnumerable enumerable && !(result.Data is string) &&
                    !(result.Data is IDictionary))
                {
                    foreach (var item in enumerable)
                        messageList.Add(item);
                }
                else
                {
                    messageList.Add(result.Data);
                }
            }

            return new CwsResponse
            {
                Status = "Success",
                Message = messageList
            };
        }
        catch (Exception ex)
        {
            // groupId is forwarded only into the SourceControl slot or the Lights slot, matching
            // errorMessageType; for every other type both slots get null.
            var errorMessage = ProgramHelpers.CreateErrorMessage(errorMessageType, methodName, ex, "", "", "", "", "",
                "", errorMessageType == ErrorMessageType.SourceControl ? groupId : null, "", "",
                errorMessageType == ErrorMessageType.Lights ? groupId : null, "", "", "", "", "", "");
            _logger.Error(ex, errorMessage.LogMessage);
            return errorMessage.FrontEndResponse;
        }
    }

    // Non-generic overload for void operations
    protected async Task<CwsResponse> ExecuteCommand(
        Func<TService, Task<ServiceResult>> serviceMethod,
        string methodName,
        ErrorMessageType errorMessageType,
        string groupId = null)
    {
        try
        {
            var result = await serviceMethod(_service);

            if (!result.IsSuccess)
                return result.ErrorResponse;

            var messageList = new List<object>();
            if (result.Data != null)
            {
                if (result.Data is IEnumerable enumerable && !(result.Data is string) &&
                    !(result.Data is IDictionary))
                {
                    foreach (var item in enumerable)
                        messageList.Add(item);
                }
                else
                {
                    messageList.Add(result.Data);
                }
            }

            return new CwsResponse
            {
                Status = "Success",
                Message = messageList
            };
        }
        catch (Exception ex)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(errorMessageType, methodName, ex, "", "", "", "", "",
                "", errorMessageType == ErrorMessageType.SourceControl ? groupId : null, "", "",
                errorMessageType == ErrorMessageType.Lights ? groupId : null, "", "", "", "", "", "");
            _logger.Error(ex, errorMessage.LogMessage);
            return errorMessage.FrontEndResponse;
        }
    }

    protected void SetLog(ILogger log)
    {
        this._logger = log;
    }
}
