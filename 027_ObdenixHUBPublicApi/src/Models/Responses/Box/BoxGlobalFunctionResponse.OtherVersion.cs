/*
 * Public description of a global function: name, description, return type name and parameters,
 * which default to an empty list.
 */
using System.Collections.Generic;
using Obdenix.HUB.BLL.DTO.Response;

namespace Obdenix.HUB.Public.Api.Models.Responses.Box;

public class BoxGlobalFunctionResponse
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string ReturnType { get; set; }
    public List<BoxGlobalFunctionParameter> Parameters { get; set; } = [];
}
