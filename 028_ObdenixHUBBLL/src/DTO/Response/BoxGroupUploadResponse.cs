/*
 * Reports the result of an upload to the boxes of a group. Each box goes into either a succeeded
 * list or a failed list, identified by its id and name.
 */
using System.Collections.Generic;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxGroupUploadResponse
    {
        public BoxGroupUploadResponse()
        {
        }

        /// <summary>
        /// Both lists start empty, so callers can add boxes without checking for null.
        /// </summary>
        public List<BoxGroupUploadBox> UploadedBoxes { get; set; } = new List<BoxGroupUploadBox>();
        public List<BoxGroupUploadBox> FailedBoxes { get; set; } = new List<BoxGroupUploadBox>();
    }

    public class BoxGroupUploadBox
    {
        public BoxGroupUploadBox()
        {
        }

        public int BoxId { get; set; }
        public string BoxName { get; set; }
    }
}
