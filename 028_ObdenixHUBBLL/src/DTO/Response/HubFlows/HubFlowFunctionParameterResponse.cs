/*
 * Describes a function trigger parameter by name and type, with an optional constraint whose
 * range, tick size, allowed values or regex pattern bound the accepted values.
 */
namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    public class HubFlowFunctionParameterResponse
    {
        public string ParameterName { get; set; }

        public string ParameterType { get; set; }

        public bool UseConstraint { get; set; }

        public HubFlowFunctionParameterConstraintResponse Constraint { get; set; }
    }

    public class HubFlowFunctionParameterConstraintResponse
    {
        public string Type { get; set; }
        /// <summary>
        /// Nullable so each numeric bound can be left unset on its own.
        /// </summary>
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public double? TickSize { get; set; }
        public List<string> AllowedValues { get; set; }
        public string RegexPattern { get; set; }
    }
}
