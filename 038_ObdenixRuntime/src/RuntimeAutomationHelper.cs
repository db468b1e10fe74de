namespace Obdenix.Runtime
{
    /// <summary>
    /// Holds an attached DependencyProperty keeping the unsuffixed base id of an element
    /// (<see cref="BaseIdProperty"/>), so that its AutomationId can carry a <c>_row{n}</c>
    /// suffix while the base id stays unchanged.
    /// </summary>
    internal static class RuntimeAutomationHelper
    {
        internal const string RowSuffixSeparator = "_row";

        internal static readonly System.Windows.DependencyProperty BaseIdProperty = System.Windows.DependencyProperty.RegisterAttached(
            "BaseId",
            typeof(string),
            typeof(RuntimeAutomationHelper),
            new System.Windows.PropertyMetadata(null));

        internal static void SetBaseId(System.Windows.DependencyObject element, string value)
        {
            element.SetValue(RuntimeAutomationHelper.BaseIdProperty, value);
        }

        internal static string GetBaseId(System.Windows.DependencyObject element)
        {
            return (string)element.GetValue(RuntimeAutomationHelper.BaseIdProperty);
        }

        /// <summary>
        /// A null id becomes an empty string; the base id is stored as well, so ApplyRowIndex can
        /// add a suffix again later.
        /// </summary>
        internal static void AssignControlId(this System.Windows.DependencyObject element, string id)
        {
            if (element == null)
            {
                return;
            }

            var safe = id ?? string.Empty;
            RuntimeAutomationHelper.SetBaseId(element, safe);
            System.Windows.Automation.AutomationProperties.SetAutomationId(element, safe);
        }

        /// <summary>
        /// The row suffix always goes onto the stored base id and never onto the current
        /// AutomationId, so calling this again replaces the suffix instead of stacking it.
        /// </summary>
        internal static void ApplyRowIndex(System.Windows.DependencyObject element, int rowIndex)
        {
            if (element == null || rowIndex < 0)
            {
                return;
            }

            var baseId = RuntimeAutomationHelper.GetBaseId(element);
            // Elements that never received an id through AssignControlId are left unchanged.
            if (string.IsNullOrEmpty(baseId))
            {
                return;
            }

            System.Windows.Automation.AutomationProperties.SetAutomationId(element, baseId + RuntimeAutomationHelper.RowSuffixSeparator + rowIndex);
        }

        /// <summary>
        /// Assigns an AutomationId to a grid cell.
        ///
        /// The id format is <c>{gridBaseId}_row{row}_c{col}</c> (e.g.
        /// <c>HeaderGrid_row3_c2</c> for the cell in row 3, column 2 of the grid
        /// named <c>HeaderGrid</c>). Reuses <see cref="RuntimeAutomationHelper.RowSuffixSeparator"/>.
        ///
        /// Stamps both the cell and, when the cell is a Border, its inner element.
        /// </summary>
        internal static void AssignGridCellId(System.Windows.DependencyObject cell, string gridBaseId, int row, int col)
        {
            if (cell == null || string.IsNullOrEmpty(gridBaseId) || row < 0 || col < 0)
            {
                return;
            }

            var cellId = gridBaseId
                + RuntimeAutomationHelper.RowSuffixSeparator + row
                + "_c" + col;

            // The full cell id becomes the stored base id, so a later ApplyRowIndex would add a
            // second "_row" suffix to it.
            RuntimeAutomationHelper.AssignControlId(cell, cellId);

            if (cell is System.Windows.Controls.Border border &&
                border.Child is System.Windows.FrameworkElement inner)
            {
                RuntimeAutomationHelper.AssignControlId(inner, cellId);
            }
        }
    }
}
