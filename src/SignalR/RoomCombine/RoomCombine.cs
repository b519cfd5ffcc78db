using RenravioInterfaces;
using Microsoft.AspNetCore.SignalR;
using Renravio.Core.Sub.Models.Zones;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Services.Controls;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Serilog;
using Renravio.Core.Sub.Services.Audio;

namespace Renravio.Core.Sub.SignalR.RoomCombine
{
	using static Renravio.Core.Sub.Helpers.ProgramHelpers;
	/// <summary>
	/// Each hub method delegates to the service through ExecuteCommand, which receives the command
	/// name, error category and combine id for its handling.
	/// </summary>
	public class RoomCombine : GenericControlHub<IRoomCombineService>
	{
		private readonly ILogger log;

		public RoomCombine(IRoomCombineService roomCombineService, IHubContext<RoomCombine> context) : base(roomCombineService)
		{
			log = Log.ForContext<RoomCombine>();
			SetLog(log);
		}

		/// <summary>
		/// Synchronizes the status of a room combine.
		/// </summary>
		/// <param name="combineid">The id of the room combine.</param>
		public Task<CwsResponse> SyncStatus(string combineid)
		{
			// The string id is cast to RoomCombineId inside the lambda, so a conversion failure
			// happens within ExecuteCommand.
			return ExecuteCommand(
				service => service.SyncStatus((RoomCombineId)combineid),
				"SyncStatus",
				ErrorMessageType.AudioControls,
				combineid
			);
		}

		/// <summary>
		/// Updates multiple walls with specific configurations for a room combine.
		/// </summary>
		public async Task<CwsResponse> SetAllWallConfig(string combineid, Dictionary<int, string> config)
		{
			var result = await ExecuteCommand(
				service => service.SetAllWallConfig((RoomCombineId)combineid, config),
				"SetAllWallConfig",
				ErrorMessageType.AudioControls,
				combineid
			);

			// Broadcasts depend on the exact status string "Success"; any other value skips
			// notifying other panels.
			if (result.Status == "Success")
			{
				// Get the current wall configurations
				var cbn = Program.GetRoomCombine(combineid);
				// The full status is re-read rather than echoing the request, so other clients get
				// the stored configs, not the submitted dictionary.
				var allWallConfigStatus = await cbn.GetAllWallConfigStatus();

				// Others excludes the caller, which already holds the result; a failure here
				// surfaces after the walls were changed.
				await Clients.Others.SendAsync("WallConfigAllChanged", combineid, allWallConfigStatus);
			}

			return result;
		}

		/// <summary>
		/// Gets the preset configuration for a specific wall.
		/// </summary>
		public Task<CwsResponse> GetWallConfig(string combineid, int wall)
		{
			return ExecuteCommand(
				service => service.GetWallConfig((RoomCombineId)combineid, wall),
				"GetWallConfig",
				ErrorMessageType.AudioControls,
				combineid
			);
		}

		/// <summary>
		/// Gets the open/closed status of a specific wall.
		/// </summary>
		public Task<CwsResponse> GetWallStatus(string combineid, int wall)
		{
			return ExecuteCommand(
				service => service.GetWallStatus((RoomCombineId)combineid, wall),
				"GetWallStatus",
				ErrorMessageType.AudioControls,
				combineid
			);
		}

		/// <summary>
		/// Sets a wall open/closed state.
		/// </summary>
		public async Task<CwsResponse> SetWall(string combineid, int wall, bool state)
		{
			var result = await ExecuteCommand(
				service => service.SetWall((RoomCombineId)combineid, wall, state),
				"SetWall",
				ErrorMessageType.AudioControls,
				combineid
			);

			// Only Message[0] is read: the wall state the service read back.
			if (result.Status == "Success" && result.Message.Count > 0)
			{
				// Broadcast the wall state update to the other clients
				dynamic data = result.Message[0];
				var wallStatus = (bool)data.walls;
				await Clients.Others.SendAsync("WallChanged", combineid, wall, wallStatus);
			}

			return result;
		}

		/// <summary>
		/// Sets a wall config for a specific wall (configuration).
		/// </summary>
		public async Task<CwsResponse> SetWallConfig(string combineid, int wall, string config)
		{
			var result = await ExecuteCommand(
				service => service.SetWallConfig((RoomCombineId)combineid, wall, config),
				"SetWallConfig",
				ErrorMessageType.AudioControls,
				combineid
			);

			if (result.Status == "Success" && result.Message.Count > 0)
			{
				// Broadcast the wall config status update to all clients
				dynamic data = result.Message[0];
				// The service returns the read-back config string under "walls".
				var wallConfigStatus = (string)data.walls;
				// Unlike SetWall, this goes to All clients, so the caller also receives
				// WallConfigChanged alongside its own response.
				await Clients.All.SendAsync("WallConfigChanged", combineid, wall, wallConfigStatus);
			}

			return result;
		}

		/// <summary>
		/// Clears/resets a wall config for a specific wall.
		/// </summary>
		public Task<CwsResponse> ClearWallConfig(string combineid, int wall)
		{
			// No broadcast follows a clear, so other panels keep showing the old config until they
			// query it.
			return ExecuteCommand(
				service => service.ClearWallConfig((RoomCombineId)combineid, wall),
				"ClearWallConfig",
				ErrorMessageType.AudioControls,
				combineid
			);
		}

		 /// <summary>
        /// Clears/resets all wall configs for a room combine (does not affect the wall states). 
        /// </summary>
        public Task<CwsResponse> ClearAllWallConfig(string combineid)
        {
            return ExecuteCommand(
                service => service.ClearAllWallConfig((RoomCombineId)combineid),
                "ClearAllWallConfig",
                ErrorMessageType.AudioControls,
                combineid
            );
        }

		/// <summary>
		/// Gets the metric label for the room combine group.
		/// </summary>
		/// <returns>The metric label.</returns>
		protected override string GetMetricLabel()
		{
			// Labels this hub's metrics in the shared base class.
			return "room_combine";
		}
	}
}
