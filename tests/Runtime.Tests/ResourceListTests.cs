using System.Text.Json;
using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// The resource list the management portal reads (ResourceUpdateHelper.ReadListAsJson) is valid
/// JSON also when a source holds a backslash.
/// </summary>
public class ResourceListTests
{
    [Fact]
    public void Resource_list_is_json_with_a_backslash_in_a_source()
    {
        var json = ResourceUpdateHelper.ReadListAsJson([new FileResource("ts-pbmxdata://resources/Images\\logo.png") { CanRead = true }]);

        using var list = JsonDocument.Parse(json);
        Assert.Equal("/Images\\logo.png", list.RootElement[0].GetProperty("source").GetString());
    }
}
