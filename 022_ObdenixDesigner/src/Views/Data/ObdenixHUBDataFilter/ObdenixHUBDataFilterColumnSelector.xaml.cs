/*
 * Keeps a condition block's left-value type in step with its column choice. Whenever
 * DataSourceColumnName changes, the block item in DataContext gets the type of the matching column
 * from the view model of the static ObdenixHUBDataFilterControl.Current. A filter control with its
 * view model must therefore exist before a change arrives.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Views.Data.ObdenixHUBDataFilter
{
    public partial class ObdenixHUBDataFilterColumnSelector : UserControl
    {
        public static readonly DependencyProperty DataSourceColumnNameProperty = DependencyProperty.Register(nameof(DataSourceColumnName), typeof(string), typeof(ObdenixHUBDataFilterColumnSelector), new PropertyMetadata(null, OnDataSourceColumnNameChanged));

        public string DataSourceColumnName
        {
            get { return (string)GetValue(DataSourceColumnNameProperty); }
            set { SetValue(DataSourceColumnNameProperty, value); }
        }

        /// <summary>
        /// Static callback required by the dependency property system; it forwards the change to
        /// the instance handler.
        /// </summary>
        static void OnDataSourceColumnNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ObdenixHUBDataFilterColumnSelector).OnDataSourceColumnNameChanged(e.OldValue as string, e.NewValue as string);
        }

        private void OnDataSourceColumnNameChanged(string oldValue, string newValue)
        {
            // Only acts when the DataContext is a HubContitionBlockItem; any other data context
            // leaves nothing to update.
            if (DataContext is HubContitionBlockItem blockItem)
            {
                // The column is looked up by the block item's LeftValue, not by newValue, with an
                // exact, case-sensitive name match. If the column list is null or no name matches,
                // LeftValueType becomes null.
                blockItem.LeftValueType = ObdenixHUBDataFilterControl.Current.ViewModel.Columns?.FirstOrDefault(a => a.Name == blockItem.LeftValue)?.Type;
            }
        }

        public ObdenixHUBDataFilterColumnSelector()
        {
            InitializeComponent();
        }
    }
}
