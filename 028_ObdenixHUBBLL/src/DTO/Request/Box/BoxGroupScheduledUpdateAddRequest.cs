/*
 * Request to add a scheduled update at dateTime for box group boxGroupId.
 */
using System;

namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxGroupScheduledUpdateAddRequest : BoxGroupBaseRequest
{
    public DateTime dateTime { get; set; }
}
