/*
 * Declares group management, with synchronous listing and lookup by GroupId, awaited create,
 * update and delete, and per-group source selection and queries.
 */
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Groups;
using Renravio.Core.Sub.Models.Sources;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface IGroupsService
    {
        ServiceResult<object> GetGroups();
        ServiceResult<object> GetGroup(GroupId groupId);
        Task<ServiceResult> CreateGroup(GroupInfo groupInfo);
        Task<ServiceResult> UpdateGroup(GroupInfo groupInfo);
        Task<ServiceResult> DeleteGroup(GroupId groupId);

        /// <summary>
        /// powerOffDisplayOnAudioSource defaults to false, so callers that omit it leave that
        /// behaviour off.
        /// </summary>
        Task<ServiceResult> SetSource(GroupId groupId, SourceId sourceId, bool powerOffDisplayOnAudioSource = false);
        Task<ServiceResult<object>> GetSource(GroupId groupId);
        Task<ServiceResult<object>> GetAvailableSources(GroupId groupId);
    }
}
