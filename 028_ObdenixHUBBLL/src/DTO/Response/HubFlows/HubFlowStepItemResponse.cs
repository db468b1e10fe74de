/*
 * Describes one flow step for display: type, name, info, data, numeric state, error text and
 * optional output list id.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowStepItemResponse
    {
        public FlowStepType Type { get; set; }
        public string Name { get; set; }
        public string Info { get; set; }
        public string Data { get; set; }

        public int State { get; set; }

        public string ErrorMessage { get; set; }
        /// <summary>
        /// Null when the step has no output list.
        /// </summary>
        public int? HubFlowOutputListId { get; set; }
    }
}
