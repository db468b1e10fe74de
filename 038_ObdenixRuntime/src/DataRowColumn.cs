/*
 * Describes one named cell of a data row: its Border plus either a TextBlock or an
 * ObdenixCachedImage, depending on which constructor built it.
 */
using Obdenix.Runtime.Controls;
using System.Windows.Controls;

namespace Obdenix.Runtime
{
    public class DataRowColumn
    {
        public string Name { get; }
        public Border CellControl { get; }
        public TextBlock TextControl { get; }
        public ObdenixCachedImage ImageControl { get; }

        /// <summary>
        /// The properties have no setters, so an instance made here keeps every property null.
        /// </summary>
        public DataRowColumn()
        {
        }

        public DataRowColumn(string name, Border cellControl, TextBlock textControl)
        {
            Name = name;
            CellControl = cellControl;
            TextControl = textControl;
        }

        /// <summary>
        /// Image cells leave TextControl null and text cells leave ImageControl null.
        /// </summary>
        public DataRowColumn(string name, Border cellControl, ObdenixCachedImage imageControl)
        {
            Name = name;
            CellControl = cellControl;
            ImageControl = imageControl;
        }
    }
}
