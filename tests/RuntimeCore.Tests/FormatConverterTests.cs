using System.Globalization;
using Obdenix.Runtime;
using Xunit;

namespace RuntimeCore.Tests;

/// <summary>
/// A custom number format keeps its multiplier as invariant text ("0.5"); the output reads it back
/// the same way on every machine.
/// </summary>
public class FormatConverterTests
{
    [Fact]
    public void A_fractional_multiplier_scales_the_output_on_a_machine_with_comma_decimals()
    {
        var converter = FormatConverter.CreateCustomConverterForNumber(".", 0.5, ",", ".", 0, "", "", "-", "", false, null);
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal("5", converter.Convert(10d));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void A_built_in_converter_shows_its_own_display_name()
    {
        Assert.Equal("Number", FormatConverter.DefaultConverters["NUMBDE0"].DisplayName);
    }
}
