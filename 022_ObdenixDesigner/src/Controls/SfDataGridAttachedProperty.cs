/*
 * Defines an attachable ColumnsMinimumWidth value. When it changes on an SfDataGrid, the value is
 * copied onto each column's MinimumWidth and Width. On any other element it is stored but has no
 * effect.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;

namespace Obdenix.Designer.Controls
{
    public class SfDataGridAttachedProperty
    {
        public static readonly DependencyProperty ColumnsMinimumWidthProperty =
            DependencyProperty.RegisterAttached("ColumnsMinimumWidth", typeof(double),
                typeof(SfDataGridAttachedProperty), new FrameworkPropertyMetadata((double)0,
                    OnColumnsMinimumWidthChanged));

        public static void SetColumnsMinimumWidth(UIElement element, double value)
        {
            element.SetValue(ColumnsMinimumWidthProperty, value);
        }

        public static double GetColumnsMinimumWidth(UIElement element)
        {
            return (double)element.GetValue(ColumnsMinimumWidthProperty);
        }


        /// <summary>
        /// Runs only when the value changes, so the default of 0 is never pushed to the grid. It
        /// reaches only the columns present at that moment. For example, setting 120 gives every
        /// existing column a MinimumWidth of 120 and a Width of 120.
        /// </summary>
        private static void OnColumnsMinimumWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var datagrid = d as SfDataGrid;
            if (datagrid == null)
            {
                return;
            }

            foreach (var col in datagrid.Columns)
            {
                col.MinimumWidth = (double)args.NewValue;
                col.Width = (double)args.NewValue;
            }
        }
    }
}
