using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting.Mocks;

internal class ElementDroppedEventArgsMock : RoutedEventArgsMock
{
    public ElementDroppedEventArgsMock()
    : this(new ObjectElementInfo())
    {
    }

    public ElementDroppedEventArgsMock(ObjectElementInfo item)
    {
    }

    /// <summary>
    /// SourceIndex is displayed under the column label and TargetIndex under the row label.
    /// </summary>
    [MockDisplay("Loc _General_Column")]
    public int SourceIndex { get; }

    [MockDisplay("Loc _General_Row")]
    public int TargetIndex { get; }
}
