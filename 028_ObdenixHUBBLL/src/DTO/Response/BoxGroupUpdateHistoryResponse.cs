/*
 * Flattens a BoxGroupUpdateHistoryEntry into the group's name, the entry's message, and whether
 * the update succeeded.
 */
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxGroupUpdateHistoryResponse
    {
        public BoxGroupUpdateHistoryResponse()
        {
        }

        /// <summary>
        /// The entry's BoxGroup must be loaded, because reading Name from a null BoxGroup throws
        /// NullReferenceException.
        /// </summary>
        public BoxGroupUpdateHistoryResponse(BoxGroupUpdateHistoryEntry updateHistoryEntry)
        {
            BoxGroupName = updateHistoryEntry.BoxGroup.Name;
            Message = updateHistoryEntry.Message;
            IsSuccess = updateHistoryEntry.Successful;
        }

        public string BoxGroupName { get; set; }
        public string Message { get; set; }
        public bool IsSuccess { get; set; }
    }
}
