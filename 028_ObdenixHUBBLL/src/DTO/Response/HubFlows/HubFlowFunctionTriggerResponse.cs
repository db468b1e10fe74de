/*
 * Names a function trigger and lists its parameter descriptions.
 */
namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowFunctionTriggerResponse
    {
        public string Name { get; set; }

        public List<HubFlowFunctionParameterResponse> Parameters { get; set; }
    }
}
