using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// PointerDeviceType is hidden from the editor yet remains a member of the type.
/// </summary>
public class DoubleTappedRoutedEventArgsMock : RoutedEventArgsMock
{
    [MockMemberIgnore]
    [MockBlockMemberIgnore]
    public PointerDeviceTypeMock PointerDeviceType { get; }
}
