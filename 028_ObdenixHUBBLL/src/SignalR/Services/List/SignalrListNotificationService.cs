using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Obdenix.HUB.BLL.SignalR.Core;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Obdenix.HUB.Common.SignalR;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using Serilog;

namespace Obdenix.HUB.BLL.SignalR.Services.List;

/// <summary>
/// Service for sending SignalR notifications related to shared variable lists
/// </summary>
internal class SignalrListNotificationService : SignalrNotificationServiceBase, ISignalrListNotificationService
{
    public SignalrListNotificationService(IHubContext<LiveUpdatesHub> hubContext, IHttpContextAccessor httpContextAccessor) : base(hubContext, httpContextAccessor)
    {
    }

    /// <summary>
    /// Sends notification about updated shared variable list to all list subscribers
    /// </summary>
    /// <param name="sharedVariableListId">ID of the updated shared variable list</param>
    /// <param name="dataModelRows">Updated data rows</param>
    /// <param name="deletedRowIds">Rows deleted from list</param>
    public async Task SendListUpdatedNotificationAsync(int sharedVariableListId, Dictionary<long, List<SharedVariableListDataRowItemModel>> dataModelRows, int[] deletedRowIds)
    {
        try
        {
            var tasks = new List<Task>();
            // Row key -1 marks newly added rows; they are filtered out here because clients
            // receive only a generic Add signal for them, never their column values. For example,
            // keys {5, 9, -1} yield an Update carrying rows 5 and 9 only.
            var dataToUpdate = dataModelRows.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Select(item => new { ColumnName = item.ColumnName, Value = item.Value }).ToList()).Where(p => p.Key != -1);
            // The Where result is lazy and never null, so Count re-runs the projection; an empty
            // result sends no Update message at all.
            if (dataToUpdate != null && dataToUpdate.Count() > 0)
            {
                // Each row's items are widened to object so the anonymous column/value pairs fit
                // the shared Dictionary<long, List<object>> payload shape.
                tasks.Add(SendListUpdateNotificationToGroupAsync(sharedVariableListId, dataToUpdate.ToDictionary(p => p.Key, p => p.Value.Cast<object>().ToList())));
            }
            // The int row ids are widened to long so delete payloads match the long keys used by
            // update payloads.
            if (deletedRowIds.Length > 0)
            {
                tasks.Add(SendListDeleteNotificationToGroupAsync(sharedVariableListId, deletedRowIds.Select(i => (long)i).ToArray()));
            }
            // A single Add signal is sent however many -1 rows exist; clients are expected to
            // reload rather than receive the inserted data.
            if (dataModelRows.Any(p => p.Key == -1))
            {
                tasks.Add(SendListAddNotificationToGroupAsync(sharedVariableListId));
            }

            // Wait for all notification tasks to complete
            await Task.WhenAll(tasks);
        }
        catch (Exception ex)
        {
            // Log the exception but don't throw it to avoid breaking the main operation flow
            Log.Error(ex.Message);
        }
    }

    /// <summary>
    /// Sends notification about shared variable list's data update (change, insert, delete) to all list subscribers using Obdenix instructions
    /// </summary>
    public async Task SendListUpdatedNotificationAsync(List<ObdenixHUBDataListInstruction> instructions, Dictionary<string, int> listData)
    {
        try
        {
            var tasks = new List<Task>();
            // Instructions whose DataSourceName is missing from listData are skipped silently;
            // each remaining instruction produces its own message, so N changes to one list send N
            // messages.
            foreach (var instruction in instructions)
            {
                if(listData.TryGetValue(instruction.DataSourceName, out int listId))
                {
                    if (instruction.OpCode == ObdenixHUBDataListInstructionType.Set)
                    {
                        var updatedData = new Dictionary<long, List<object>>();
                        // A Change with null Data sends nothing, so an empty row update is never
                        // pushed.
                        if (instruction.Data != null)
                        {
                            // Each instruction gets a fresh dictionary, so every Update message
                            // carries exactly one row keyed by its LineNumber.
                            updatedData[instruction.LineNumber] = new List<object>();
                            foreach (var keyValue in instruction.Data)
                            {
                                var item = new { ColumnName = keyValue.Key, Value = keyValue.Value };
                                updatedData[instruction.LineNumber].Add(item);
                            }
                            tasks.Add(SendListUpdateNotificationToGroupAsync(listId, updatedData));
                        }
                    }
                    else if (instruction.OpCode == ObdenixHUBDataListInstructionType.Delete)
                    {
                        tasks.Add(SendListDeleteNotificationToGroupAsync(listId, new long[] { instruction.LineNumber }));
                    }
                    else if (instruction.OpCode == ObdenixHUBDataListInstructionType.Insert)
                    {
                        // Opcodes other than Change, Delete and Insert fall through without any
                        // notification.
                        tasks.Add(SendListAddNotificationToGroupAsync(listId));
                    }
                }
            }

            // Wait for all notification tasks to complete
            await Task.WhenAll(tasks);
        }
        catch (Exception ex)
        {
            // Log the exception but don't throw it to avoid breaking the main operation flow
            Log.Error(ex.Message);
        }
    }

    /// <summary>
    /// Sends notification about cleared shared variable list to all list subscribers
    /// </summary>
    /// <param name="sharedVariableListId">ID of the cleared shared variable list</param>
    public async Task SendListClearedNotificationAsync(int sharedVariableListId)
    {
        try
        {
            var notificationPayload = new
            {
                sharedVariableListId = sharedVariableListId,
                action = ActionEnum.Clear.ToString(),
                data = true
            };
            await SendNotificationToGroupAsync(SignalrEntityEnum.List, sharedVariableListId, notificationPayload, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameListUpdated);
        }
        catch (Exception ex)
        {
            // Log the exception but don't throw it to avoid breaking the main operation flow
            Log.Error(ex.Message);
        }
    }

    /// <summary>
    /// Tells list subscribers the columns changed; data is a constant true flag, so clients must
    /// refetch the list.
    /// </summary>
    public async Task SendListStructureChangedNotificationAsync(int sharedVariableListId)
    {
        try
        {
            var notificationPayload = new
            {
                sharedVariableListId = sharedVariableListId,
                action = ActionEnum.StructureChanged.ToString(),
                data = true
            };
            await SendNotificationToGroupAsync(SignalrEntityEnum.List, sharedVariableListId, notificationPayload, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameListUpdated);
        }
        catch (Exception ex)
        {
            // Log the exception but don't throw it to avoid breaking the main operation flow
            Log.Error(ex.Message);
        }
    }

    /// <summary>
    /// Sends notification about added rows to all list subscribers
    /// </summary>
    /// <param name="sharedVariableListId">ID of the updated shared variable list</param>
    private Task SendListAddNotificationToGroupAsync(int sharedVariableListId)
    {
        var notificationPayload = new
        {
            sharedVariableListId = sharedVariableListId,
            action = ActionEnum.Add.ToString(),
            data = true
        };
        return SendNotificationToGroupAsync(SignalrEntityEnum.List, sharedVariableListId, notificationPayload, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameListUpdated);
    }

    /// <summary>
    /// Sends notification about additional or updated data in shared variable list to all list subscribers
    /// </summary>
    /// <param name="sharedVariableListId">ID of the added or updated shared variable list</param>
    /// <param name="data">Data added or updated in the list</param>
    private Task SendListUpdateNotificationToGroupAsync(int sharedVariableListId, Dictionary<long, List<object>> data)
    {
        var notificationPayload = new
        {
            sharedVariableListId = sharedVariableListId,
            action = ActionEnum.Update.ToString(),
            data = data
        };
        return SendNotificationToGroupAsync(SignalrEntityEnum.List, sharedVariableListId, notificationPayload, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameListUpdated);
    }

    /// <summary>
    /// Sends notification about deleted rows in shared variable list to all list subscribers
    /// </summary>
    /// <param name="sharedVariableListId">ID of the deleted variable list</param>
    /// <param name="deletedRowIds">IDs of deleted rows</param>
    private Task SendListDeleteNotificationToGroupAsync(int sharedVariableListId, long[] deletedRowIds)
    {
        var notificationPayload = new
        {
            sharedVariableListId = sharedVariableListId,
            action = ActionEnum.Delete.ToString(),
            data = deletedRowIds
        };
        return SendNotificationToGroupAsync(SignalrEntityEnum.List, sharedVariableListId, notificationPayload, Obdenix.HUB.BLL.SignalR.Core.Constants.ClientMethodNameListUpdated);
    }
}
