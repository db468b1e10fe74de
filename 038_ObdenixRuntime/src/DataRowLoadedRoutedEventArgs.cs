/*
 * Routed event data raised for a loaded data row, carrying its index, the cell controls of each
 * column and the row itself as script user data.
 */
using System.Collections.Generic;
using System.Windows;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime;

public class DataRowLoadedRoutedEventArgs : RoutedEventArgs
{
    /// <summary>
    /// Only Index and DataRow carry the MoonSharpVisible mark; Columns has none.
    /// </summary>
    [MoonSharpVisible(true)]
    public int Index { get; }
    public IList<DataRowColumn> Columns { get; }
    [MoonSharpVisible(true)]
    public ObjectElementUserData DataRow { get; }

    public DataRowLoadedRoutedEventArgs(int index, IList<DataRowColumn> columns, ObjectElementUserData dataRow, RoutedEvent routedEvent, object source)
        : base(routedEvent, source)
    {
        Index = index;
        DataRow = dataRow;
        Columns = columns;
    }
}
