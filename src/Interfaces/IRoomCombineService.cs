/*
 * Declares control of combinable rooms by RoomCombineId with numbered walls. Each wall has a state
 * set by a bool and a string config that can be set, read or cleared singly or for all walls.
 * SetAllWallConfig takes a map from wall number to config string.
 */
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Zones;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface IRoomCombineService
    {
        Task<ServiceResult<object>> SyncStatus(RoomCombineId combineid);
        Task<ServiceResult> SetAllWallConfig(RoomCombineId combineid, Dictionary<int, string> config);
        Task<ServiceResult<object>> GetWallConfig(RoomCombineId combineid, int wall);
        Task<ServiceResult<object>> GetWallStatus(RoomCombineId combineid, int wall);
        Task<ServiceResult<object>> SetWall(RoomCombineId combineid, int wall, bool state);
        Task<ServiceResult<object>> SetWallConfig(RoomCombineId combineid, int wall, string config);
        Task<ServiceResult<object>> ClearWallConfig(RoomCombineId combineid, int wall);
        Task<ServiceResult<object>> ClearAllWallConfig(RoomCombineId combineid);
    }
}
