using System.Collections.Generic;
using Obdenix.Designer.Controls;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// A binding's parameters written out and read back.
/// </summary>
public class DesignerBindingTests
{
    [Fact]
    public void A_parameter_value_with_a_backslash_reads_back_unchanged()
    {
        var binding = DesignerBinding.CreateFrom("Orders", new Dictionary<string, object> { ["File"] = @"C:\new\table.csv" }, null);

        var parsed = DesignerBinding.Parse(binding.ToDesignerBindingString());

        Assert.Equal(@"C:\new\table.csv", ((Dictionary<string, object>)parsed.Extra)["File"]);
    }
}
