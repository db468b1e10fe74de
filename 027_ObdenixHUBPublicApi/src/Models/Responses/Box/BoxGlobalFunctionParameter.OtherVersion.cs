/*
 * Public description of one global-function parameter, with its type given as a name and an
 * optional constraint.
 */
using Obdenix.HUB.BLL.DTO.Response;

namespace Obdenix.HUB.Public.Api.Models.Responses.Box;

public class BoxGlobalFunctionParameter
{
    public string ParameterName { get; set; }
    public string ParameterType { get; set; }
    public bool UseConstraint { get; set; }
    public BoxGlobalFunctionConstraint Constraint { get; set; }
}
