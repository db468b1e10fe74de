using Obdenix.Designer.DataModels;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// ThicknessInfo.NaN marks a margin that was never set: ControlInfo.ToXaml leaves the Margin
/// attribute out only when the margin equals it.
/// </summary>
public class ThicknessInfoTests
{
    [Fact]
    public void A_margin_never_set_equals_the_unset_marker()
    {
        Assert.True(new ThicknessInfo(double.NaN) == ThicknessInfo.NaN);
    }
}
