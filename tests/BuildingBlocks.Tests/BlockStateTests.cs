using Obdenix.BuildingBlocks;
using Xunit;

namespace BuildingBlocks.Tests;

/// <summary>
/// A block's state is saved as one "state" attribute and read back when the script loads.
/// </summary>
public class BlockStateTests
{
    [Fact]
    public void State_values_survive_the_encoded_attribute()
    {
        var state = new BlockState();
        state.Set("FOLDER", "reports/ä");
        state.Set("MLTI", "1");

        var loaded = new BlockState();
        loaded.LoadFromEncodedValues(state.EncodeValues());

        // Get is not called here: its case-insensitive fallback reads the WPF-bound Constants.
        Assert.Equal(2, loaded.Count);
        Assert.Equal(state.EncodeValues(), loaded.EncodeValues());
    }

    [Fact]
    public void An_empty_state_writes_no_attribute_and_a_null_value_removes_a_key()
    {
        var state = new BlockState();
        Assert.Null(state.EncodeValues());

        state.Set("A", "1");
        state.Set("A", null);

        Assert.Null(state.EncodeValues());
    }
}
