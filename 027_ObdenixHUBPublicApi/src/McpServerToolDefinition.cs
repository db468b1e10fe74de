/*
 * Plain data shapes for listing tools. A tool has a name, description, annotation hints and
 * parameters, and each parameter carries a type string such as "number" or "array".
 */
namespace Obdenix.HUB.Public.Api
{

    public class McpServerToolDefinition
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public McpServerToolParameterDefinition[] Parameters { get; set; } = [];
        public Dictionary<string, object> Annotations { get; set; } = new();
    }

    public class McpServerToolParameterDefinition
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Type { get; set; } = "string";
        public bool Required { get; set; }
    }
}
