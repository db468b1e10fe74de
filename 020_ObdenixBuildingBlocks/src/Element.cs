/*
 * Base class for one laid-out piece of a row. It holds its row, its position and size, a left
 * padding, and the width of blocks attached to it. Subclasses fill Width and Height in Measure and
 * place their content in Arrange; the two bounds rectangles are computed from these values on each
 * read. The debugger shows ToFormattedString.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    [DebuggerDisplay("{ToFormattedString()}")]
    public abstract class Element
    {
        public Row Row { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double PaddingLeft { get; set; }

        public double ConnectedBlocksWidth { get; set; }

        public virtual double WidthWithConnectedBlocks
        {
            // Calls the virtual GetWidthWithConnectedBlocks, which by default returns Width;
            // subclasses override it to include attached blocks.
            get => this.GetWidthWithConnectedBlocks();
        }

        public FieldVAlignment VAlignment { get; set; }

        public Rect Bounds
        {
            get => new Rect(this.X, this.Y, this.Width, this.Height);
        }

        public Rect BoundsWithConnectedBlocks
        {
            // Uses WidthWithConnectedBlocks instead of Width, so for elements with attached blocks
            // this rectangle can be wider than Bounds.
            get => new Rect(this.X, this.Y, this.WidthWithConnectedBlocks, this.Height);
        }

        public Element(Row row)
        {
            this.Row = row.GetOrThrowIfNull(nameof(row));
            this.VAlignment = FieldVAlignment.CentreAroundSpecialElements;
        }

        public abstract void Measure(Size availableSize);

        public abstract void Arrange(Rect finalRect);

        public virtual double GetWidthWithConnectedBlocks()
        {
            return this.Width;
        }

        public string ToFormattedString()
        {
            // Each value is rounded to one decimal, e.g. X 12.345 shows as 12.3; the padding
            // appears last, in brackets.
            return $"{this.GetType().Name}:  {Math.Round(this.X, 1)}  {Math.Round(this.Y, 1)}  {Math.Round(this.Width, 1)}  {Math.Round(this.Height, 1)}  ({Math.Round(this.PaddingLeft, 1)})";
        }
    }
}
