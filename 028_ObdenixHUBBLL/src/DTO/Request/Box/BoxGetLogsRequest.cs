/*
 * Request for the logs of box BoxID, limited to one ELogPeriod value.
 */
using Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging;

namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxGetLogsRequest : BoxBaseRequest
{
    public ELogPeriod Period { get; set; }
}
