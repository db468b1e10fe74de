using Obdenix.Designer.Core;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// Surface positions read from a screen's group and control hierarchy.
/// </summary>
public class HierarchyGroupItemTests
{
    [Fact]
    public void An_empty_group_starts_after_the_controls_before_it()
    {
        var root = new HierarchyGroupItem { ID = 0 };
        root.Children.Add(new HierarchyControlItem { Parent = root });
        root.Children.Add(new HierarchyGroupItem { ID = 5, Parent = root });

        Assert.Equal(1, root.CalculateControlIndexInGroupForSurface(5, true));
    }
}
