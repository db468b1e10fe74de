namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Only the constructor signature is needed so scripts can construct a radius.
/// </summary>
internal class CornerRadiusMock
{
    public CornerRadiusMock(double uniformRadius)
    { }
}
