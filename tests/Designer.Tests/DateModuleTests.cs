using MoonSharp.Interpreter;
using Obdenix.Designer.Scripting;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// The script "date" module: the worked time of a shift less its pauses.
/// </summary>
public class DateModuleTests
{
    [Fact]
    public void Shift_duration_subtracts_a_pause_after_midnight()
    {
        var args = new CallbackArguments(new[] { "22:00", "06:00", "01:00", "01:30" }.Select(DynValue.NewString).ToList(), false);

        Assert.Equal(27000d, DateModule.CalculateShiftDuration(null, args).Number);
    }
}
