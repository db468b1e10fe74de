/*
 * Describes one horizontal row of a block's layout: position, size, minimum size and the width
 * taken by attached blocks. Subclasses compute Width and Height in Measure and place their
 * elements in Arrange. RowCollection treats the first row as the top row and the last as the
 * bottom row, collects the UI controls of every row, and finds a field's control by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;


namespace Obdenix.BuildingBlocks
{
    [DebuggerDisplay("{FormattedString}")]
    public abstract class Row
    {
        // this field serves kind of a cache for the Elements property
        // it is initialized lazily on the first access and then always returns the same instance of the element collection
        private ElementCollection _elements;

        public Block Block { get; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double ConnectedBlocksWidth { get; set; }
        /// <summary>
        /// Delegates to the virtual method, so overrides in subclasses also change this property
        /// and the debugger text.
        /// </summary>
        public virtual double WidthWithConnectedBlocks
        {
            get { return GetWidthWithConnectedBlocks(); }
        }
        public FieldAlignment? Align { get; set; }

        public ElementCollection Elements {
            // Created on first access, so rows that never touch Elements allocate no collection.
            get { return _elements ?? (_elements = new ElementCollection()); }
        }

        //---------- For debugging ---------- 
        public string FormattedString
        {
            get
            {
                // Rounds to one decimal for the debugger display; X = 12.345 shows as 12.3.
                return $"{GetType().Name}:  {Math.Round(X, 1)}  {Math.Round(Y, 1)}  {Math.Round(Width, 1)}  {Math.Round(Height, 1)}  ({Math.Round(WidthWithConnectedBlocks, 1)})";
            }
        }


        public Row(Block block)
        {
            this.Block = block.GetOrThrowIfNull("block");
        }


        /// <summary>
        /// In the subclasses shown, Measure sets Width and Height to at least MinWidth and
        /// MinHeight, and Arrange positions the row's content.
        /// </summary>
        public abstract void Measure(Size availableSize);
        public abstract void Arrange(Rect finalRect);


        public virtual double GetWidthWithConnectedBlocks()
        {
            return Width;
        }


        //---------- IEnumerable<System.Windows.UIElement> ---------- 
        public virtual IEnumerable<System.Windows.UIElement> GetControls()
        {
            // Yields the Control of every ControlElement or subtype in Elements, skipping elements
            // whose Control is null; BottomRow overrides this with its connector.
            return 
                this.Elements.OfTypeOrBaseType<ControlElement>()
                    .Where(e => e.Control != null)
                    .Select(e => e.Control);
        }
    }


    /// <summary>
    /// All types of Row.
    /// </summary>
    public class RowCollection : RowCollection<Row>
    {
    }


    /// <summary>
    /// Represents a collection of Rows.
    /// </summary>
    public class RowCollection<T> : ValueCollection<T> where T : Row
    {
        public TopRow TopRow
        {
            // The as cast gives null when the first row is not a TopRow, just as for an empty
            // collection.
            get { return this.Count > 0 ? this[0] as TopRow : null; }
        }


        public BottomRow BottomRow
        {
            get { return this.Count > 0 ? this[this.Count - 1] as BottomRow : null; }
        }


        //---------- IEnumerable<System.Windows.UIElement> ---------- 
        public IEnumerable<System.Windows.UIElement> GetControls()
        {
            // Controls are flattened in row order, then in each row's own order.
            return this.SelectMany(r => r.GetControls());
        }


        /// <summary>
        /// Returns the first control whose Tag is a Field with a matching name, compared
        /// case-insensitively, so "COLOUR" finds a field named "colour". A field without a name
        /// counts as an empty string, so an empty name finds the first unnamed field, while a null
        /// name matches nothing. Returns null when no control matches.
        /// </summary>
        public System.Windows.UIElement GetFieldElement(string name)
        {
            foreach (var control in this.GetControls())
            {
                // Check whether this is a framework element.
                if (control is System.Windows.FrameworkElement fe)
                {
                    // Get the associated Field.
                    if (fe.Tag is Field field)
                    {
                        // Compare to Field.Name.
                        if ((field.Name ?? string.Empty).Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            return control;
                        }
                    }
                }
            }

            // Return null.
            return null;
        }

    }
}
