/*
 * Wraps a list of log items as one log payload.
 */
namespace Obdenix.HUB.BLL.DTO.Response.HubFlows;

public class HubFlowLogResponse
{
    public List<HubFlowLogItemResponse> Items { get; set; }
}
