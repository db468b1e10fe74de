using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting.Mocks.Handlers;

namespace Obdenix.Designer.Scripting.Mocks;

[MockHandler(typeof(DataRowLoadedRoutedEventArgsMockHandler))]
internal class DataRowLoadedRoutedEventArgsMock : RoutedEventArgsMock
{
    /// <summary>
    /// Chaining to the item constructor means Columns and DataRow are never null, even when no item
    /// is given.
    /// </summary>
    public DataRowLoadedRoutedEventArgsMock()
    : this(new ObjectElementInfo())
    {
    }

    public DataRowLoadedRoutedEventArgsMock(ObjectElementInfo item)
    {
        Columns = new DataRowColumnCollectionMock();
        DataRow = new ObjectElementUserData(item, false);
    }

    /// <summary>
    /// No constructor assigns Index, so it is always 0.
    /// </summary>
    [MockDisplay("Loc _General_Index")]
    [MoonSharpVisible(true)]
    public int Index { get; }

    [MockDisplay("Loc _General_Columns")]
    public DataRowColumnCollectionMock Columns { get; }

    [MockDisplay("Loc DataRowLoadedRoutedEventArgsMock_DataRow")]
    [MoonSharpVisible(true)]
    public ObjectElementUserData DataRow { get; }
}
