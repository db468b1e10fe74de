using System.Collections.Generic;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Utility.ProjectColorsConverters;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// The project colours dialog writes each picked colour over its original one, one colour at a
/// time, into properties that hold several colours in one text.
/// </summary>
public class ColorPropertyTests
{
    private class SeriesColors
    {
        public string Colors { get; set; }
    }

    [Fact]
    public void Swapping_two_colors_keeps_both()
    {
        var series = new SeriesColors { Colors = "#FFFF0000|#FF00FF00" };
        var colors = new Dictionary<string, string> { { "#FFFF0000", "#FFFF0000" }, { "#FF00FF00", "#FF00FF00" } };
        var colorProperty = new ColorProperty(series, typeof(SeriesColors).GetProperty(nameof(SeriesColors.Colors)), colors, series.Colors, new ChartSeriesCustomColorsConvertor());

        colorProperty.SetValue("#FFFF0000", "#FF00FF00");
        colorProperty.SetValue("#FF00FF00", "#FFFF0000");

        Assert.Equal("#FF00FF00|#FFFF0000", series.Colors);
    }
}
