namespace Obdenix.Designer.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Lays its children out row by row in <see cref="Columns"/> columns (a caption column sized to its content, the
    /// others sharing the rest); a child's Grid.ColumnSpan takes that many cells.
    /// </summary>
    public class ControlsDockPanel : Grid
    {
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(nameof(Columns), typeof(int), typeof(ControlsDockPanel),
                new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var columns = Columns < 1 ? 1 : Columns;
            ColumnDefinitions.Clear();
            for (var i = 0; i < columns; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = i == 0 ? GridLength.Auto : new GridLength(1, GridUnitType.Star) });
            }

            RowDefinitions.Clear();
            int row = 0, column = 0;
            foreach (UIElement child in InternalChildren)
            {
                var span = GetColumnSpan(child) > columns ? columns : GetColumnSpan(child);
                if (column + span > columns)
                {
                    row++;
                    column = 0;
                }

                SetRow(child, row);
                SetColumn(child, column);
                column += span;
            }

            for (var i = 0; i <= row; i++)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            return base.MeasureOverride(constraint);
        }
    }
}
