/*
 * Declares source info lookup by SourceId, wrapped or raw, and controllability checks for one
 * source or a batch keyed by SourceId.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Sources;
using System.Collections.Generic;

namespace Renravio.Core.Sub.Interfaces
{
    public interface ISourceInfoService
    {
        ServiceResult<object> GetSourceInfo(SourceId sourceid);
        string GetSourceInfoRaw(SourceId sourceid);
        ServiceResult<object> CheckSourceControlable(SourceId sourceid);
        Dictionary<SourceId, CwsResponse> checkSourceControlableDict(IEnumerable<SourceId> sources);
    }
}
