/*
 * Exposes read, set and clear operations on the walls of an audio room combine and turns each
 * outcome into a ServiceResult instead of an exception. Every method first resolves the combine
 * from its id through ProgramHelpers.Program, then calls the combine's wall methods in sequence,
 * awaiting each one before the next. The methods that change a single wall read the wall back
 * afterwards, so the caller receives the state the combine reports rather than the value it sent.
 * The class keeps no state of its own apart from the logger, so each call starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;

using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models.Zones;
using RenravioInterfaces;
using Renravio.Core.Sub.Interfaces;

namespace Renravio.Core.Sub.Services {
    public class RoomCombineService : Interfaces.IRoomCombineService {
        /// <summary>
        /// A Serilog logger tagged with this class as its source context, used only in the catch
        /// blocks.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<RoomCombineService>();

        #region Public Methods

        /// <summary>
        /// Builds a snapshot of every wall, numbered from 1 to MaxWalls inclusive. Each wall's
        /// open/closed flag goes into one dictionary and its config string into another.
        /// </summary>
        public async Task<ServiceResult<object>> SyncStatus(RoomCombineId combineid) {
            try {
                IAudioRoomCombine roomCombine = ProgramHelpers.Program.GetRoomCombine(combineid);
                var wallStatus = new Dictionary<int, bool>();
                var wallConfig = new Dictionary<int, string>();

                // The loop starts at 1, not 0. With MaxWalls = 3 it visits walls 1, 2 and 3 and
                // produces keys 1..3 in both dictionaries. With MaxWalls = 0 or less, both
                // dictionaries stay empty and the result is still Success.
                for (int i = 1; i <= roomCombine.MaxWalls; i++) {
                    // Each wall's status is awaited before its config, and each wall is finished
                    // before the next starts, so the combine sees one query at a time.
                    wallStatus.Add(i, await roomCombine.GetWallStatus(i));
                    wallConfig.Add(i, await roomCombine.GetWallConfigStatus(i));
                }

                // The data is a list of two anonymous objects carrying the property names walls
                // and wwallConfig. Renaming either property changes the shape of the returned
                // data.
                var data = new List<object> { new { walls = wallStatus }, new { wwallConfig = wallConfig } };
                return ServiceResult<object>.Success(data: data);
            } catch (Exception e) {
                // Every catch in this class follows this pattern. The full exception goes to the
                // log with LogMessage, and only FrontEndResponse is returned to the caller. The
                // request-related fields are passed as empty strings.
                var errorMessage = ProgramHelpers.CreateErrorMessage(type: ErrorMessageType.AudioControls, s: nameof(SyncStatus), e: e, path: "", request: "", ipAddress: "", headers: "", id: "",combineid: combineid);
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(message: errorMessage.FrontEndResponse);
            }
        }

        /// <summary>
        /// Applies each key/value pair as a wall number and its config, in the dictionary's
        /// enumeration order. The keys are not checked against MaxWalls here.
        /// </summary>
        public async Task<ServiceResult> SetAllWallConfig(RoomCombineId combineid, Dictionary<int, string> config) {
            try {
                IAudioRoomCombine roomCombine = ProgramHelpers.Program.GetRoomCombine(combineid);
                // If one SetWallConfig throws, the walls already written keep their new config and
                // the method returns Failure. With an empty dictionary, only GetStatus runs.
                foreach (var wallconfig in config) {
                    await roomCombine.SetWallConfig(wall: wallconfig.Key, config: wallconfig.Value);
                }
                // GetStatus is called and whatever it returns is discarded, so this method does
                // not wait on it or use its value.
                _ = roomCombine.GetStatus();
                return ServiceResult.Success();
            } catch (Exception e) {
                var errorMessage = ProgramHelpers.CreateErrorMessage(type: ErrorMessageType.AudioControls, s: nameof(SetAllWallConfig), e: e, path: "", request: "", ipAddress: "", headers: "", id: "", combineid: combineid);
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult.Failure(message: errorMessage.FrontEndResponse);
            }
        }

        public async Task<ServiceResult<object>> GetWallConfig(RoomCombineId combineid, int wall) {
            try {
                IAudioRoomCombine roomCombine = ProgramHelpers.Program.GetRoomCombine(combineid);
                string wallConfigStatus = await roomCombine.GetWallConfigStatus(wall);
                // Unlike SetWallConfig, this wraps the single config string in a one-element list
                // under wwallConfig.
                var data = new List<object> { new { wwallConfig = wallConfigStatus } };
                return ServiceResult<object>.Success(data: data);
            } catch (Exception e) {
                var errorMessage = ProgramHelpers.CreateErrorMessage(type: ErrorMessageType.AudioControls, s: nameof(GetWallConfig), e: e, path: "", request: "", ipAddress: "", headers: "", id: "", combineid: combineid);
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(message: errorMessage.FrontEndResponse);
            }
        }

        /// <summary>
        /// Reads one wall's flag. The wall number is passed through to the combine without any
        /// range check here.
        /// </summary>
        public async Task<ServiceResult<object>> GetWallStatus(RoomCombineId combineid, int wall) {
            try {
                IAudioRoomCombine roomCombine = ProgramHelpers.Program.GetRoomCombine(combineid);
                bool wallstatus = await roomCombine.GetWallStatus(wall);
                var data = new List<object> { new { walls = wallstatus } };
                return ServiceResult<object>.Success(data: data);
            } catch (Exception e) {
                var errorMessage = ProgramHelpers.CreateErrorMessage(type: ErrorMessageType.AudioControls, s: nameof(GetWallStatus), e: e, path: "", request: "", ipAddress: "", headers: "", id: "", combineid: combineid);
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(message: errorMessage.FrontEndResponse);
            }
        }

        /// <summary>
        /// Writes the new state, calls GetStatus without using its return value, and then reads the
        /// wall back. The reported value therefore comes from the combine, not from the state
        /// argument.
        /// </summary>
        public async Task<ServiceResult<object>> SetWall(RoomCombineId combineid, int wall, bool state) {
            try {
                IAudioRoomCombine roomCombine = ProgramHelpers.Program.GetRoomCombine(combineid);
                await roomCombine.SetWall(wall: wall, state: state);
                _ = roomCombine.GetStatus();
                bool wallStatus = await roomCombine.GetWallStatus(wall: wall);
                // A single object is returned here, not the one-element list used by
                // GetWallStatus.
                var data = new { walls = wallStatus };
                return ServiceResult<object>.Success(data: data);
            } catch (Exception e) {
                var errorMessage = ProgramHelpers.CreateErrorMessage(type: ErrorMessageType.AudioControls, s: nameof(SetWall), e: e, path: "", request: "", ipAddress: "", headers: "", id: "", combineid: combineid);
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(message: errorMessage.FrontEndResponse);
            }
        }

        public async Task<ServiceResult<object>> SetWallConfig(RoomCombineId combineid, int wall, string config) {
            try {
                IAudioRoomCombine roomCombine = ProgramHelpers.Program.GetRoomCombine(combineid);
                await roomCombine.SetWallConfig(wall: wall, config: config);
                _ = roomCombine.GetStatus();
                string wallConfigStatus = await roomCombine.GetWallConfigStatus(wall: wall);
                // The read-back config string is returned under the property name walls.
                var data = new { walls = wallConfigStatus };
                return ServiceResult<object>.Success(data: data);
            } catch (Exception e) {
                var errorMessage = ProgramHelpers.CreateErrorMessage(type: ErrorMessageType.AudioControls, s: nameof(SetWallConfig), e: e, path: "", request: "", ipAddress: "", headers: "", id: "", combineid: combineid);
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(message: errorMessage.FrontEndResponse);
            }
        }

        /// <summary>
        /// Clears one wall by writing string.Empty as its config and then reading the config back.
        /// Unlike the setters, no GetStatus call follows.
        /// </summary>
        public async Task<ServiceResult<object>> ClearWallConfig(RoomCombineId combineid, int wall) {
            try {
                IAudioRoomCombine roomCombine = ProgramHelpers.Program.GetRoomCombine(combineid);
                await roomCombine.SetWallConfig(wall: wall, config: string.Empty);
                string wallConfigStatus = await roomCombine.GetWallConfigStatus(wall: wall);
                var data = new { walls = wallConfigStatus };
                return ServiceResult<object>.Success(data: data);
            } catch (Exception e) {
                var errorMessage = ProgramHelpers.CreateErrorMessage(type: ErrorMessageType.AudioControls, s: nameof(ClearWallConfig), e: e, path: "", request: "", ipAddress: "", headers: "", id: "", combineid: combineid);
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(message: errorMessage.FrontEndResponse);
            }
        }

        /// <summary>
        /// Clears walls 1 through MaxWalls one at a time, reading each back right after its write,
        /// and returns the read-back values keyed by wall number.
        /// </summary>
        public async Task<ServiceResult<object>> ClearAllWallConfig(RoomCombineId combineid) {
            try {
                IAudioRoomCombine roomCombine = ProgramHelpers.Program.GetRoomCombine(combineid);

                var wallConfig = new Dictionary<int, string>();

                // If a write or read throws partway through, the walls before it stay cleared, the
                // partial dictionary is dropped, and Failure is returned.
                for (int i = 1; i <= roomCombine.MaxWalls; i++) {
                    await roomCombine.SetWallConfig(i, string.Empty);
                    wallConfig.Add(i, await roomCombine.GetWallConfigStatus(i));
                }
                var data = new { wwallConfig = wallConfig };
                return ServiceResult<object>.Success(data: data);
            } catch (Exception e) {
                var errorMessage = ProgramHelpers.CreateErrorMessage(type: ErrorMessageType.AudioControls, s: nameof(ClearAllWallConfig), e: e, path: "", request: "", ipAddress: "", headers: "", id: "", combineid: combineid);
                _logger.Error(e, errorMessage.LogMessage);
                return ServiceResult<object>.Failure(message: errorMessage.FrontEndResponse);
            }
        }
        #endregion
    }
}
