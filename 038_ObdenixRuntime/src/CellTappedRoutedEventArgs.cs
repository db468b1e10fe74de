/*
 * Routed event data for a tapped cell, giving its row and column and the DataRowColumn that holds
 * the cell's controls.
 */
using System.Windows;

namespace Obdenix.Runtime;

public class CellTappedRoutedEventArgs : RoutedEventArgs
{
    public int Row { get; }
    public int Column { get; }
    public DataRowColumn Content { get; }
    public CellTappedRoutedEventArgs(int row, int column, DataRowColumn content, RoutedEvent routedEvent, object source)
        : base(routedEvent, source)
    {
        Row = row;
        Column = column;
        Content = content;
    }
}
