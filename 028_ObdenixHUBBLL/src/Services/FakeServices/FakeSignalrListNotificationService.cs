/*
 * Provides a list SignalR notifier that ignores every list update, clear and structure change.
 * Both overloads and the other two methods return an already completed task, so callers can await
 * them without anything being sent.
 */
using System.Collections.Generic; 
using System.Threading.Tasks;
using Obdenix.HUB.BLL.SignalR.Services.List;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeSignalrListNotificationService : ISignalrListNotificationService
{
    public Task SendListUpdatedNotificationAsync(int sharedVariableListId, Dictionary<long, List<SharedVariableListDataRowItemModel>> dataModelRows, int[] deletedRowIds)
    {
        return Task.CompletedTask;
    }

    public Task SendListUpdatedNotificationAsync(List<ObdenixHUBDataListInstruction> instructions, Dictionary<string, int> listData)
    {
        return Task.CompletedTask;
    }

    public Task SendListClearedNotificationAsync(int sharedVariableListId)
    {
        return Task.CompletedTask;
    }

    public Task SendListStructureChangedNotificationAsync(int sharedVariableListId)
    {
        return Task.CompletedTask;
    }
}
