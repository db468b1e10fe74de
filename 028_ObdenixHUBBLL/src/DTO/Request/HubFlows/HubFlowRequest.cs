/*
 * Selects a hub flow by id, with an optional log period that may be null.
 */
using Obdenix.HUB.Web.Common.Logging.Enums;

namespace Obdenix.HUB.BLL.DTO.Request.HubFlows;

public class HubFlowRequest
{
    public int HubFlowId { get; set; }

    public LogPeriod? LogPeriod { get; set; }
}
