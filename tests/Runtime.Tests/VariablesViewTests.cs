using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// The debugger's preview of a list value (VariablesViewHelper.IEnumerableToHtmlView).
/// </summary>
public class VariablesViewTests
{
    [Fact]
    public void An_array_is_previewed_with_its_items()
    {
        Assert.Equal("{ 1, 2, 3 }", VariablesViewHelper.IEnumerableToHtmlView(new[] { 1, 2, 3 }));
    }
}
