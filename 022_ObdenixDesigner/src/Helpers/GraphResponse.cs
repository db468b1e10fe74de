/*
 * Pairs a content string with its GraphContentType, which stays Unknown until it is set.
 */
namespace Obdenix.Designer.Helpers;

public class GraphResponse
{
    public GraphContentType Type { get; set; } = GraphContentType.Unknown;

    // The actual string
    public string Content { get; set; } = null!;
}
