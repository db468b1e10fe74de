/*
 * Pipe request payload naming a HUB flow by ID, a trigger function name and named parameters.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.Common.PipeCommunication.PipeRequestModels
{
    public class HubFlowPipeRequest : BasePipeRequest
    {
        public int HubFlowId { get; set; }
        public string TriggerFunctionName { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }
}
