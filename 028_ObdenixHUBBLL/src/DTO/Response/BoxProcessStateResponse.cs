/*
 * Reports a box's update progress: whether an update is running, whether its file is downloading,
 * which version is available, and whether an update is required.
 */
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxProcessStateResponse
    {
        public BoxProcessStateResponse()
        {
        }

        public bool IsBoxUpdatingInProcess { get; set; }

        public bool IsDownloadingUpdateFile { get; set; }

        public string AvailableVersionToUpdate { get; set; }

        public bool IsBoxUpdateRequired { get; set; }
    }
}
