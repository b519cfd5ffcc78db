/*
 * Gives callers group operations: listing, reading, creating, updating and deleting groups, and
 * setting, reading and listing their sources. Each method passes the work to the shared
 * Helpers.ProgramHelpers.Program object and wraps the outcome in a ServiceResult. Any exception
 * thrown inside a try block is caught. CreateErrorMessage then builds an error message tagged with
 * ErrorMessageType.Groups and the calling method's name. That message is logged at Error level
 * with the exception, and a failure carrying its FrontEndResponse is returned. The service keeps
 * no state besides its logger, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Services
{
    public class GroupsService : Interfaces.IGroupsService
    {
        /// <summary>
        /// The logger is bound to this class's context, so every entry records GroupsService as its
        /// source.
        /// </summary>
        private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<GroupsService>();

        /// <summary>
        /// The payload is typed as object, so callers get whatever Program.GetGroups returns
        /// without a typed contract.
        /// </summary>
        public Models.ServiceResult<object> GetGroups()
        {
            try
            {
                var groups = Helpers.ProgramHelpers.Program.GetGroups();
                return Models.ServiceResult<object>.Success(groups);
            }
            catch (Exception e)
            {
                // nameof keeps the method name in the log and response in step with the method if
                // it is renamed.
                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(GetGroups), e);
                _logger.Error(e, errorMessage.LogMessage);
                return Models.ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }
        }

        public Models.ServiceResult<object> GetGroup(Models.Groups.GroupId groupId)
        {
            try
            {
                var group = Helpers.ProgramHelpers.Program.GetGroupInfo(groupId);
                return Models.ServiceResult<object>.Success(group);
            }
            catch (Exception e)
            {
                // The group id is passed so the logged message can say which group failed.
                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(GetGroup), e, groupId: groupId);
                _logger.Error(e, errorMessage.LogMessage);
                return Models.ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }
        }

        /// <summary>
        /// Nothing in the body is awaited, so it runs to completion on the caller's thread and
        /// returns an already completed task.
        /// </summary>
        public async Task<Models.ServiceResult> CreateGroup(Helpers.GroupInfo groupInfo)
        {
            try
            {
                // Program.CreateGroup can report failure by returning false as well as by
                // throwing, so both paths below lead to a failure result.
                var success = Helpers.ProgramHelpers.Program.CreateGroup(groupInfo);

                if (success)
                {
                    return Models.ServiceResult.Success();
                }

                // No exception was thrown here, so one is made up only to give CreateErrorMessage
                // its usual input; it is never thrown.
                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(CreateGroup), new Exception("Failed to create group"), groupId: groupInfo.Id);
                // A false return is logged at Warning without an exception object, which keeps it
                // apart from real exceptions logged at Error below.
                _logger.Warning(errorMessage.LogMessage);
                return Models.ServiceResult.Failure(errorMessage.FrontEndResponse);
            }
            catch (Exception e)
            {
                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(CreateGroup), e, groupId: groupInfo.Id);
                _logger.Error(e, errorMessage.LogMessage);
                return Models.ServiceResult.Failure(errorMessage.FrontEndResponse);
            }
        }

        public async Task<Models.ServiceResult> UpdateGroup(Helpers.GroupInfo groupInfo)
        {
            try
            {
                // As in CreateGroup, a false return and an exception are both turned into failure
                // results, with different log levels.
                var success = Helpers.ProgramHelpers.Program.UpdateGroup(groupInfo);

                if (success)
                {
                    return Models.ServiceResult.Success();
                }

                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(UpdateGroup), new Exception("Failed to update group"), groupId: groupInfo.Id);
                _logger.Warning(errorMessage.LogMessage);
                return Models.ServiceResult.Failure(errorMessage.FrontEndResponse);
            }
            catch (Exception e)
            {
                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(UpdateGroup), e, groupId: groupInfo.Id);
                _logger.Error(e, errorMessage.LogMessage);
                return Models.ServiceResult.Failure(errorMessage.FrontEndResponse);
            }
        }

        public async Task<Models.ServiceResult> DeleteGroup(Models.Groups.GroupId groupId)
        {
            try
            {
                // The id is passed straight through; whether an unknown id returns false or throws
                // depends on Program.DeleteGroup.
                var success = Helpers.ProgramHelpers.Program.DeleteGroup(groupId);

                if (success)
                {
                    return Models.ServiceResult.Success();
                }

                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(DeleteGroup), new Exception("Failed to delete group"), groupId: groupId);
                _logger.Warning(errorMessage.LogMessage);
                return Models.ServiceResult.Failure(errorMessage.FrontEndResponse);
            }
            catch (Exception e)
            {
                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(DeleteGroup), e, groupId: groupId);
                _logger.Error(e, errorMessage.LogMessage);
                return Models.ServiceResult.Failure(errorMessage.FrontEndResponse);
            }
        }

        /// <summary>
        /// powerOffDisplayOnAudioSource defaults to false, so callers that leave it out never
        /// request that behaviour.
        /// </summary>
        public async Task<Models.ServiceResult> SetSource(Models.Groups.GroupId groupId, Models.Sources.SourceId sourceId,
            bool powerOffDisplayOnAudioSource = false)
        {
            try
            {
                // This awaits Program's group source change, so Success is returned only after
                // that call finishes without throwing.
                await Helpers.ProgramHelpers.Program.SetGroupSource(groupId, sourceId, powerOffDisplayOnAudioSource, false);
                return Models.ServiceResult.Success();
            }
            catch (Exception e)
            {
                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(SetSource), e, groupId: groupId);
                _logger.Error(e, errorMessage.LogMessage);
                return Models.ServiceResult.Failure(errorMessage.FrontEndResponse);
            }
        }

        public async Task<Models.ServiceResult<object>> GetSource(Models.Groups.GroupId groupId)
        {
            try
            {
                // The current source is returned as an untyped object in the success payload.
                var currentSource = await Helpers.ProgramHelpers.Program.GetGroupSource(groupId);
                return Models.ServiceResult<object>.Success(currentSource);
            }
            catch (Exception e)
            {
                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(GetSource), e, groupId: groupId);
                _logger.Error(e, errorMessage.LogMessage);
                return Models.ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }
        }

        public async Task<Models.ServiceResult<object>> GetAvailableSources(Models.Groups.GroupId groupId)
        {
            try
            {
                // The two lookups run one after the other, each with a different final flag; if
                // either throws, the whole call fails and no partial list is returned.
                var availableSources = await Helpers.ProgramHelpers.Program.GetGroupAvailableSources(groupId, false);
                var availableAudioSource = await Helpers.ProgramHelpers.Program.GetGroupAvailableSources(groupId, true);

                // Position carries meaning: index 0 holds the false-flag result and index 1 the
                // true-flag result, stored as the audio sources, so callers must read them by
                // index.
                var data = new List<object> { availableSources, availableAudioSource };
                return Models.ServiceResult<object>.Success(data);
            }
            catch (Exception e)
            {
                var errorMessage = Helpers.ProgramHelpers.CreateErrorMessage(Models.ErrorMessageType.Groups, nameof(GetAvailableSources), e, groupId: groupId);
                _logger.Error(e, errorMessage.LogMessage);
                return Models.ServiceResult<object>.Failure(errorMessage.FrontEndResponse);
            }
        }
    }
}
