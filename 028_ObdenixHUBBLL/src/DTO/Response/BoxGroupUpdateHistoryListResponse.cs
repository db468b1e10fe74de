/*
 * Wraps the update history entries of box groups in one list. The list stays null until a caller
 * assigns it.
 */
using System.Collections.Generic;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxGroupUpdateHistoryListResponse
    {
        public BoxGroupUpdateHistoryListResponse()
        {
        }

        public List<BoxGroupUpdateHistoryResponse> UpdateHistory { get; set; }
    }
}
