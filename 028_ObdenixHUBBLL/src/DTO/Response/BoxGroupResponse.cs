/*
 * Carries one box group to the client. It holds the group's id, its name, an open flag, and the
 * boxes in the group as BoxListItemResponse entries.
 */
using System.Collections.Generic;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxGroupResponse
    {
        public BoxGroupResponse()
        {
        }

        public int                    BoxGroupID  { get; set; }
        public string                 Name        { get; set; }
        public bool                   IsOpen      { get; set; }
        public List<BoxListItemResponse> Items       { get; set; }
    }
}
