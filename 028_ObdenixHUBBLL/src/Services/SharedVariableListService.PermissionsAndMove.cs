/*
 * Reads a shared variable list's permissions for one user group, and moves lists between list
 * groups within a user group. The permissions read loads the permission record, falls back to
 * loading the list directly, and merges the list's columns with per-column permissions and schema
 * lengths into a single response. The move call checks the request first: list ids, then the
 * caller's membership in the user group, then the optional target group. It then saves each list
 * separately and records one outcome per id. A failure on one list is logged and recorded without
 * stopping the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PCLCrypto;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.SharedVariableLists;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Flows.Common;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.Web.Common.Exceptions;
using Serilog;

namespace Obdenix.HUB.BLL.Services
{
    using Data.Common.Enums;

    public partial class SharedVariableListService : ISharedVariableListService
    {
        public async Task<ResponseResult<SharedVariableListPermissionsResponse>> GetVariableListPermissionsAsync(int sharedVariableListId, int userGroupId, bool validateAgainstCurrentUserGroup = false)
        {
            var permissions = await _obdenixDatabase.SharedVariableListRepository.GetVariableListPermissionsAsync(sharedVariableListId, userGroupId);
            SharedVariableList list;
            // The permission record may be absent, or may lack its loaded list, so the list is
            // fetched by id only in that case.
            if (permissions?.UserGroupSharedVariableList?.SharedVariableList != null)
            {
                list = permissions.UserGroupSharedVariableList.SharedVariableList;
            }
            else
            {
                list = await _obdenixDatabase.SharedVariableListRepository.GetSharedVariableListAsync(sharedVariableListId);
            }

            // The flag is passed through unchanged, so whether columns are checked against the
            // current user's group is decided by GetVariableListResponseAsync.
            var columns = await GetVariableListResponseAsync(list, validateAgainstCurrentUserGroup);
            // Schema rows are materialized once so the per-column MaxLength lookups below do not
            // enumerate the query again.
            var lengths = (await _obdenixDatabase.SharedVariableListRepository.GetVariableListSchemaDataAsync(sharedVariableListId)).ToList();

            // With no permission record every list-level flag defaults to true, so a group without
            // stored permissions gets full rights.
            var response = new SharedVariableListPermissionsResponse
            {
                Name = list.Name,
                SharedVariableListID = sharedVariableListId,
                UserGroupId = userGroupId,
                CanDeleteRows = permissions?.CanDeleteRows ?? true,
                CanAddRows = permissions?.CanAddRows ?? true,
                CanModifyStructure = permissions?.CanModifyStructure ?? true,
                CanClear = permissions?.CanClear ?? true
            };

            foreach (var columnVm in columns.Columns)
            {
                // Columns whose type could not be resolved get no permission entry at all.
                if (columnVm.Type == SharedVariableListColumnTypeEnum.Unknown)
                {
                    continue; // ignore unknown columns
                }

                // Column permissions match by exact column name; a column with no entry is
                // writable (IsReadOnly false), and MaxLength stays null when no schema row has
                // that name.
                var columnPerm = permissions?.ColumnPermissions.FirstOrDefault(x => x.ColumnName == columnVm.Name);
                response.ColumnPermissions.Add(new SharedVariableListColumnPermissionsResponse
                {
                    Name = columnVm.Name,
                    DataType = columnVm.Type.ToString(),
                    IsReadOnly = columnPerm?.IsReadOnly ?? false,
                    MaxLength = lengths.FirstOrDefault(x => x.Name == columnVm.Name)?.MaxLength
                });
            }
            
            return new ResponseResult<SharedVariableListPermissionsResponse>(null, null, response);
        }
        
        public async Task<ResponseResult<List<BulkListOperationOutcome>>> MoveListsToGroupAsync(MoveListToGroupRequest request)
        {
            try
            {
                // Distinct stops the same id from being moved twice and producing two outcomes; a
                // null request or id list leaves this null for the validator to reject.
                var sharedVariableListIds = request?.SharedVariableListIDs?.Distinct().ToList();
                // Any non-null message from the validator ends the call before the database is
                // touched.
                var validationError = ValidateBulkListIds(sharedVariableListIds);
                if (validationError != null)
                {
                    return new ResponseResult<List<BulkListOperationOutcome>>(validationError);
                }

                var inTargetGroup = await _obdenixDatabase.UserGroupUserRepository
                    .IsUserInGroup(request.UserGroupId, _session.UserID);
                if (!inTargetGroup)
                {
                    return new ResponseResult<List<BulkListOperationOutcome>>("User does not have access to this user group.");
                }

                // The target group must belong to the same user group as the request. When no
                // group id is given, the lists are moved out of any group.
                if (request.SharedVariableListGroupId.HasValue)
                {
                    var group = await _obdenixDatabase.SharedVariableListGroupRepository.FirstOrDefaultAsync(
                        g => g.SharedVariableListGroupId == request.SharedVariableListGroupId.Value &&
                             g.UserGroupId == request.UserGroupId);
                    if (group == null)
                    {
                        return new ResponseResult<List<BulkListOperationOutcome>>("List group not found.");
                    }
                }

                var outcomes = new List<BulkListOperationOutcome>();
                foreach (var sharedVariableListId in sharedVariableListIds)
                {
                    try
                    {
                        // Only lists already assigned to the requested user group can be moved;
                        // other ids get a failed outcome, and the loop goes on.
                        var ugl = await _obdenixDatabase.UserGroupSharedVariableListRepository.FirstOrDefaultAsync(
                            x => x.UserGroupId == request.UserGroupId && x.SharedVariableListId == sharedVariableListId);
                        if (ugl == null)
                        {
                            outcomes.Add(new BulkListOperationOutcome
                            {
                                SharedVariableListID = sharedVariableListId,
                                Success = false,
                                Error = "List is not assigned to this user group."
                            });
                            continue;
                        }

                        // The old group id is kept before it is overwritten, since it is needed
                        // after the save.
                        var previousGroupId = ugl.SharedVariableListGroupId;
                        ugl.SharedVariableListGroupId = request.SharedVariableListGroupId;
                        // Each list is saved on its own, so earlier moves stay stored even if a
                        // later id fails.
                        await _obdenixDatabase.SaveChangesAsync();
                        if (previousGroupId.HasValue)
                        {
                            // Runs after the save, so the previous group is only looked at once
                            // this list has left it.
                            await DeleteSharedVariableListGroupIfLastList(previousGroupId.Value);
                        }

                        outcomes.Add(new BulkListOperationOutcome
                        {
                            SharedVariableListID = sharedVariableListId,
                            Success = true
                        });
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, exception.Message);
                        // Clearing the tracker drops this list's unsaved change, so the next
                        // iteration's SaveChangesAsync does not try to save it again.
                        _obdenixDatabase.Context.ChangeTracker.Clear();
                        outcomes.Add(new BulkListOperationOutcome
                        {
                            SharedVariableListID = sharedVariableListId,
                            Success = false,
                            Error = exception.Message
                        });
                    }
                }

                return new ResponseResult<List<BulkListOperationOutcome>>(null, null, outcomes);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
                return new ResponseResult<List<BulkListOperationOutcome>>(exception.Message);
            }
        }
    }
}
