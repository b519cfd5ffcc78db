/*
 * Reports what ProgramHelpers.Program holds for a source: the source object itself, its JSON form,
 * or whether it can be controlled. The single-id check and the per-id dictionary both run through
 * CheckSourceControllableLogic. That method treats a null from GetSource as not controllable
 * instead of as a failure.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Sources;
using Serilog;

namespace Renravio.Core.Sub.Services;

public class SourceInfoService : ISourceInfoService
{
    private readonly ILogger _logger = Log.ForContext<SourceInfoService>();
    public ServiceResult<object> GetSourceInfo(SourceId sourceid)
    {
        try
        {
            // The source is never dereferenced here, so a null lookup yields Success with
            // [{source: null}] rather than a Failure.
            List<object> data = [new {source =  ProgramHelpers.Program.GetSource(sourceid)}];
            return ServiceResult<object>.Success(data);
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "GetSourceInfo", e,
                sourceId: sourceid);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }

    /// <summary>
    /// Has no try/catch, so exceptions from the lookup or from Newtonsoft serialization reach the
    /// caller; a null source gives an empty string.
    /// </summary>
    public string GetSourceInfoRaw(SourceId sourceid)
    {
        var src = ProgramHelpers.Program.GetSource(sourceid);
        return (src == null)
            ? string.Empty
            : Newtonsoft.Json.JsonConvert.SerializeObject(src);
    }

    public ServiceResult<object> CheckSourceControlable(SourceId sourceid)
    {
        return CheckSourceControllableLogic(sourceid);
    }

    public Dictionary<Models.Sources.SourceId, CwsResponse> checkSourceControlableDict(IEnumerable<Models.Sources.SourceId> sources)
    {
        // ToDictionary throws on a repeated id, and that throw happens outside the per-id
        // try/catch. Each success nests the logic's Data list inside Message, for example
        // [[{controllable: true}]], and each failure keeps its ErrorResponse.
        return sources.ToDictionary(source => source, sourceId =>
        {
            var serviceResult = CheckSourceControllableLogic(sourceId);
            if (!serviceResult.IsSuccess)
            {
                return serviceResult.ErrorResponse;
            }

            return new CwsResponse
            {
                Status = "Success",
                Message = serviceResult.Data == null ? [] : [serviceResult.Data]
            };
        });
    }

    private ServiceResult<object> CheckSourceControllableLogic(SourceId sourceid)
    {
        try
        {
            var src = ProgramHelpers.Program.GetSource(sourceid);
            if (src != null)
            {
                List<object> data = [new { controllable = src.Controllable }];
                return ServiceResult<object>.Success(data);
            }
            else
            {
                List<object> data = [new { controllable = false }];
                return ServiceResult<object>.Success(data);
            }
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.SourceControl, "CheckSourceControllableLogic",e ,
                sourceId: sourceid);
            _logger.Error(e, errorMessage.LogMessage);
            return ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
        }
    }
}
