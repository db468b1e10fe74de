using Obdenix.Controls.Helpers;
using Xunit;

namespace Controls.Tests;

/// <summary>
/// The date and time pickers decide from their format whether the value shows a date part, a time
/// part or both (PbDatePicker keeps or drops the time of a parsed value on that answer).
/// </summary>
public class PickerFormatTests
{
    [Fact]
    public void A_time_only_format_shows_the_time_and_no_date()
    {
        Assert.False(PickerFormatHelper.HasDateComponent("HH:mm:ss"));
        Assert.True(PickerFormatHelper.HasTimeComponent("HH:mm:ss"));
    }

    [Theory]
    [InlineData(@"\d\a\y HH:mm")]
    [InlineData("'day' HH:mm")]
    [InlineData("\"d\\\"ay\" HH:mm")]
    public void Escaped_and_quoted_letters_are_not_specifiers(string format)
    {
        Assert.False(PickerFormatHelper.HasDateComponent(format));
        Assert.True(PickerFormatHelper.HasTimeComponent(format));
    }

    [Fact]
    public void An_unterminated_quote_hides_the_rest_of_the_format()
    {
        Assert.False(PickerFormatHelper.HasTimeComponent("dd 'HH:mm"));
        Assert.True(PickerFormatHelper.HasDateComponent("dd 'HH:mm"));
    }
}
