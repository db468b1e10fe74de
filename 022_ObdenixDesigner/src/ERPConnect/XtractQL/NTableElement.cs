using System;

namespace ERPConnect.XtractQL
{
    /// <summary>Base class for elements of the <see cref="NTable">NTable element</see>.</summary>
    public class NTableElement
    {
        public NTableElement(NTable table)
        {
            Table = table ?? throw new ArgumentNullException(nameof(table));
        }

        /// <summary>Gets the table this element belongs to.</summary>
        public NTable Table { get; }
    }
}
