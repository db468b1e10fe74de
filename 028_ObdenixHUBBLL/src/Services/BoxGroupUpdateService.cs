/*
 * Manages a dated update schedule per box group and the update history of the current user's user
 * group. Adding a schedule first rejects past times and any state with no update version
 * available. It then changes the group's existing entry if one is found, or inserts a new one, and
 * saves once. Getting and deleting look up the same entry by box group ID and return bool false
 * when none exists. The history methods find the session user's user group and then read or delete
 * that group's history. Every method logs exceptions and returns a fixed error message instead of
 * throwing.
 */
using Obdenix.HUB.Data;
using Obdenix.HUB.Web.Common.DTO;
using System;
using System.Linq;
using System.Threading.Tasks;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.Common.Resources;
using Serilog;

namespace Obdenix.HUB.BLL.Services
{
    internal class BoxGroupUpdateService : IBoxGroupUpdateService
    {
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        private IAuthSessionService _session;
        /// <summary>
        /// Only its AvailableBoxVersion is read, as a gate before scheduling.
        /// </summary>
        private BoxUpdateProcessor _boxUpdateProcessor;

        public BoxGroupUpdateService(
            IObdenixHUBDatabase obdenixHubDatabase,
            IAuthSessionService session,
            BoxUpdateProcessor boxUpdateProcessor)
        {
            _obdenixDatabase = obdenixHubDatabase;
            _session = session;
            _boxUpdateProcessor = boxUpdateProcessor;
        }

        public async Task<ResponseResult> AddBoxGroupScheduledUpdateAsync(int boxGroupId, DateTime dateTime)
        {
            try
            {
                // CompareTo > 0 means the current UTC time is later than dateTime, so a time one
                // minute ago is rejected. Only ticks are compared, so a local-time value is
                // treated as if it were UTC.
                if (DateTime.UtcNow.CompareTo(dateTime) > 0)
                    return new ResponseResult(ResourcesHelper.GetValue("BoxGroupUpdateService_UpdatesCannotBeScheduledForThePast"));

                // With no update version available, no schedule is stored.
                if (_boxUpdateProcessor.AvailableBoxVersion == null)
                    return new ResponseResult("There is no update file available. Please contact your system administrator.");

                var scheduledUpdate = await _obdenixDatabase.BoxGroupScheduledUpdateRepository.FirstOrDefaultAsync(
                    u => u.BoxGroupId == boxGroupId);

                // An existing entry for the group has its time changed, so this path never adds a
                // second row for the same group.
                if (scheduledUpdate != null)
                {
                    scheduledUpdate.DateTime = dateTime;
                    _obdenixDatabase.BoxGroupScheduledUpdateRepository.Update(scheduledUpdate);
                }
                else
                {
                    scheduledUpdate = new BoxGroupScheduledUpdate
                    {
                        BoxGroupId = boxGroupId,
                        DateTime = dateTime
                    };
                    _obdenixDatabase.BoxGroupScheduledUpdateRepository.Add(scheduledUpdate);
                }

                // One save commits either the update or the insert.
                await _obdenixDatabase.SaveChangesAsync();

                // The response is built from the saved entity and returned as data.
                return new ResponseResult<BoxGroupScheduledUpdateResponse>(data: new BoxGroupScheduledUpdateResponse(scheduledUpdate));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error adding scheduled update.");
            }
        }

        /// <summary>
        /// Deleting a group that has no entry is not an error; it returns data false and saves
        /// nothing.
        /// </summary>
        public async Task<ResponseResult> DeleteBoxGroupScheduledUpdateAsync(int boxGroupId)
        {
            try
            {
                var scheduledUpdate = await _obdenixDatabase.BoxGroupScheduledUpdateRepository.FirstOrDefaultAsync(
                    u => u.BoxGroupId == boxGroupId);

                if (scheduledUpdate != null)
                {
                    _obdenixDatabase.BoxGroupScheduledUpdateRepository.Remove(scheduledUpdate);

                    await _obdenixDatabase.SaveChangesAsync();

                    return new ResponseResult<bool>(data: true);
                }
                else
                {
                    return new ResponseResult<bool>(data: false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error removing scheduled update");
            }
        }

        public async Task<ResponseResult> GetBoxGroupScheduledUpdateAsync(int boxGroupId)
        {
            try
            {
                var scheduledUpdate = await _obdenixDatabase.BoxGroupScheduledUpdateRepository.FirstOrDefaultAsync(
                    u => u.BoxGroupId == boxGroupId);

                // Callers get data false when nothing is scheduled and a
                // BoxGroupScheduledUpdateResponse otherwise, so they must handle both data types.
                if (scheduledUpdate == null)
                {

                    return new ResponseResult<bool>(data: false);
                }
                return new ResponseResult<BoxGroupScheduledUpdateResponse>(data: new BoxGroupScheduledUpdateResponse(scheduledUpdate));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting scheduled update");
            }
        }

        public async Task<ResponseResult> CheckBoxGroupUpdateIssuesAsync()
        {
            try
            {
                // If the session user has no user-group record, dereferencing UserGroupId throws
                // and the catch returns the generic error.
                var userGroupId = (await _obdenixDatabase.UserGroupUserRepository.GetAsync(_session.UserID)).UserGroupId;

                var updateHistory = await _obdenixDatabase.BoxGroupScheduledUpdateHistoryRepository.GetUserGroupUpdatesHistoryAsync(userGroupId);

                var responseModel = new BoxGroupUpdateHistoryListResponse();
                responseModel.UpdateHistory = updateHistory.Select(p => new BoxGroupUpdateHistoryResponse(p)).ToList();

                return new ResponseResult<BoxGroupUpdateHistoryListResponse>(data: responseModel);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting update issues");
            }
        }

        public async Task<ResponseResult> DismissBoxGroupUpdateIssuesAsync()
        {
            try
            {
                var userGroupId = (await _obdenixDatabase.UserGroupUserRepository.GetAsync(_session.UserID)).UserGroupId;

                // The history removal only takes effect after the SaveChangesAsync that follows.
                await _obdenixDatabase.BoxGroupScheduledUpdateHistoryRepository.DeleteUserGroupUpdatesHistoryAsync(userGroupId);
                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error dismissing update issues");
            }
        }
    }
}
