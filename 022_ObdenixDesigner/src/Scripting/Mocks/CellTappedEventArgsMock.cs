/*
 * Mock event arguments for a tapped grid cell, with column and row indexes and the cell content.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.Designer.Scripting.Mocks
{
    internal class CellTappedEventArgsMock : RoutedEventArgsMock
    {
        /// <summary>
        /// Gets the column index.
        /// </summary>
        [MockDisplay("Loc _General_Column")]
        public int Column { get; }

        /// <summary>
        /// Gets the row index.
        /// </summary>
        [MockDisplay("Loc _General_Row")]
        public int Row { get; }

        /// <summary>
        /// Gets the content.
        /// </summary>
        [MockDisplay("Loc CellTappedEventArgsMock_Content")]
        public DataRowColumnMock Content { get; }

        /// <summary>
        /// Forwards an empty ObjectElementInfo. On either path Content is a new DataRowColumnMock,
        /// while Column and Row keep their default of 0.
        /// </summary>
        public CellTappedEventArgsMock()
            : this(new ObjectElementInfo())
        { }

        public CellTappedEventArgsMock(ObjectElementInfo item)
        {
            Content = new DataRowColumnMock();
        }
    }
}
