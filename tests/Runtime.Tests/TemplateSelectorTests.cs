using Obdenix.Runtime.Controls;
using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// An item's template as ObdenixTemplateSelector.SelectTemplate picks it from its Definition (the
/// resource lookup that follows is WPF and not run here).
/// </summary>
public class TemplateSelectorTests
{
    [Theory]
    [InlineData("on", "Alarm")]
    // A text property without a value matches NE and not EQ.
    [InlineData(null, "Idle")]
    public void Item_gets_the_template_of_its_first_matching_block(string state, string expected)
    {
        var blocks = ObdenixTemplateSelectorBlockCollection.Parse("Alarm#State;EQ;on|Idle#State;NE;on");
        var properties = new DataElementCollection { new StringElement { Name = "State", Value = state } };

        Assert.True(blocks.TryExecute(properties, out var templateName));
        Assert.Equal(expected, templateName);
    }
}
