/*
 * Copies a stored BoxGroupScheduledUpdate into a flat response that holds its own id, the id of
 * the group it belongs to, and when it is scheduled.
 */
using System;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxGroupScheduledUpdateResponse
    {
        public int BoxGroupScheduledUpdateId { get; set; }
        public int BoxGroupId { get; set; }
        public DateTime DateTime { get; set; }

        /// <summary>
        /// The fields are read from the entity right away, so a null update throws here.
        /// </summary>
        public BoxGroupScheduledUpdateResponse(BoxGroupScheduledUpdate update)
        {
            BoxGroupScheduledUpdateId = update.BoxGroupScheduledUpdateId;
            BoxGroupId = update.BoxGroupId;
            DateTime = update.DateTime;
        }
    }
}
