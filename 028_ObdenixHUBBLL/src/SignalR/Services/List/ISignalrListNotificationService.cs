/*
 * Notifies subscribers of shared variable lists about row changes, clears and structure changes.
 * Row changes arrive in one of two forms: as rows keyed by long together with deleted row ids, or
 * as data list instructions. For instructions, a map from list name to list id supplies the ids
 * that the instructions name only by list.
 */
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.SignalR.Services.List
{
    public interface ISignalrListNotificationService
    {
        Task SendListUpdatedNotificationAsync(int sharedVariableListId, Dictionary<long, List<SharedVariableListDataRowItemModel>> dataModelRows, int[] deletedRowIds);

        /// <summary>
        /// Sends the list updated notification based on the instructions.
        /// </summary>
        /// <param name="instructions">The instructions.</param>
        /// <param name="listData">listName to listId</param>
        Task SendListUpdatedNotificationAsync(List<ObdenixHUBDataListInstruction> instructions, Dictionary<string, int> listData);

        Task SendListClearedNotificationAsync(int sharedVariableListId);

        Task SendListStructureChangedNotificationAsync(int sharedVariableListId);
    }
}
