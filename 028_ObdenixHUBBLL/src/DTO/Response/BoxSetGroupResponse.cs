/*
 * Returns the result of moving a box into a group. It holds the group's id and name, the box's
 * upload defined variables, and a file's name, path and id.
 */
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging;
using Obdenix.HUB.Common.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxSetGroupResponse
    {
        public BoxSetGroupResponse()
        {
        }

        public int boxGroupID { get; set; }
        public string boxGroupName { get; set; }
        public BoxUploadDefinedVariablesResponse uploadDefinedVariables { get; set; }
        public string filename { get; set; }
        public string path { get; set; }
        public long fileId { get; set; }
    }
}
