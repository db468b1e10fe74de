/*
 * Describes one threshold rule: a comparison operator, a value or binding text, a segment brush,
 * and an optional line with its own brush and thickness. IsConditionFulfilled evaluates the rule.
 * ToStringRepresentation serialises it as a colon-separated record that the collection parser
 * reads back. CloneWithValue copies the rule with a concrete numeric value.
 */
namespace Obdenix.Designer.Controls
{
    using System.Windows.Controls;
    using System.Windows.Media;

    public class ThresholdValueDefinition
    {
        public ThresholdValueDefinition() 
            : this(ThresholdValueOperator.LT, "0", Brushes.SteelBlue, false, Brushes.Red, 3)
        {
        }

        public ThresholdValueDefinition(ThresholdValueOperator op, string valueOrBinding, SolidColorBrush segmentBrush, bool showLine, SolidColorBrush lineBrush, double lineThickness)
        {
            this.Operator = op;
            this.ValueOrBinding = valueOrBinding;
            this.SegmentBrush = segmentBrush;
            this.ShowLine = showLine;
            this.LineBrush = lineBrush;
            this.LineThickness = lineThickness;
        }

        public ThresholdValueOperator Operator { get; set; }
        public string ValueOrBinding { get; set; }
        /// <summary>
        /// Colour views over the brushes. Reading returns the default Color when the brush is null,
        /// and writing replaces the brush with a new SolidColorBrush.
        /// </summary>
        public Color SegmentColor
        {
            get { return this.SegmentBrush?.Color ?? default(Color); }
            set { this.SegmentBrush = new SolidColorBrush(value); }
        }
        public SolidColorBrush SegmentBrush { get; set; }
        public bool ShowLine { get; set; }
        public Color LineColor
        {
            get { return this.LineBrush?.Color ?? default(Color); }
            set { this.LineBrush = new SolidColorBrush(value); }
        }
        public SolidColorBrush LineBrush { get; set; }
        public double LineThickness { get; set; }

        /// <summary>
        /// value is the threshold and currentValue is the value being tested. For example, LT with
        /// value 5 and currentValue 3 returns true. Any operator without its own case is treated as
        /// not-equal.
        /// </summary>
        public bool IsConditionFulfilled(double value, double currentValue)
        {
            switch (Operator)
            {
                case ThresholdValueOperator.LT:
                    return (currentValue < value);
                case ThresholdValueOperator.GT:
                    return (currentValue > value);
                case ThresholdValueOperator.LE:
                    return (currentValue <= value);
                case ThresholdValueOperator.GE:
                    return (currentValue >= value);
                case ThresholdValueOperator.EQ:
                    return (currentValue == value);
                default:
                    return (currentValue != value);
            }
        }

        public string ToStringRepresentation()
        {
            // Field order is operator, value, segment colour, line flag as "1" or "0", line brush,
            // and thickness. This matches the fragment positions that FromStringRepresentation
            // reads.
            return $"{this.Operator}:{this.ValueOrBinding}:{this.SegmentColor}:{(this.ShowLine ? "1" : "0")}:{this.LineBrush}:{this.LineThickness}";
        }

        public ThresholdValueDefinition CloneWithValue(double value)
        {
            // The invariant culture makes 0.5 become "0.5" whatever the locale. The brushes are
            // passed by reference, so the clone shares them with the original.
            return new ThresholdValueDefinition(this.Operator, value.ToString(System.Globalization.CultureInfo.InvariantCulture), this.SegmentBrush, this.ShowLine, this.LineBrush, this.LineThickness);
        }
    }
}
