namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Both weights stay null because nothing assigns them.
/// </summary>
internal class FontWeightsMock
{
    public static FontWeightMock Bold { get; }

    public static FontWeightMock Normal { get; }
}
