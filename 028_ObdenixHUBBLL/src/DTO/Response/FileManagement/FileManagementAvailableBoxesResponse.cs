/*
 * Lists boxes by name and numeric id, with BoxItemResponse copying both from a Box entity.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    public class BoxItemResponse
    {
        public BoxItemResponse(Box box)
        {
            name = box.Name;
            boxID = box.BoxId;
        }
        public string name { get; set; }

        public int boxID { get; set; }
    }
    public class FileManagementAvailableBoxesResponse
    {
        /// <summary>
        /// Not initialised; null until a caller assigns a list.
        /// </summary>
        public List<BoxItemResponse> boxes { get; set; }
    }
}
