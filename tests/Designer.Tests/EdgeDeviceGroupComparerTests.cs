using System.Collections;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views.ViewModels.ManageEdge;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// The edge management sorts its devices by GroupOrder with ObdenixEdgeDeviceGroupComparer; a
/// device without a GroupOrder compares equal to any other, whichever side it is on.
/// </summary>
public class EdgeDeviceGroupComparerTests
{
    [Fact]
    public void A_device_without_group_order_compares_equal_on_either_side()
    {
        IComparer comparer = new ObdenixEdgeDeviceGroupComparer();
        var ordered = new ObdenixEdgeDevice { GroupOrder = "2" };
        var blank = new ObdenixEdgeDevice { GroupOrder = "" };

        Assert.Equal(0, comparer.Compare(blank, ordered));
        Assert.Equal(0, comparer.Compare(ordered, blank));
    }
}
