/*
 * Describes a named script function: its description, sharing and visibility flags, script text,
 * an integer return type and an ordered list of parameters. Each parameter type is a plain int,
 * and each parameter may carry a JSON constraint next to a UseConstraint flag.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class GlobalFunctionParameterModel
    {
        public string ParameterName { get; set; }
        public int ParameterType { get; set; }
        public bool UseConstraint { get; set; }
        public JObject Constraint { get; set; }
    }

    public class GlobalFunctionModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsSharedFunction { get; set; }
        public bool IsUserVisible { get; set; }
        public object PreFunctionStatement { get; set; }
        public string Script { get; set; }
        public int ReturnType { get; set; }
        public List<GlobalFunctionParameterModel> Parameters { get; set; }
    }
}
