/*
 * Code-behind for a column picker inside a filter condition. When DataSourceColumnName changes, it
 * looks up the bound condition item's LeftValue in the owning FilterStepConditionalControl's
 * column list and sets LeftValueType from the match. It also stamps an automation id on its
 * data-source combo box, first at initialization and again whenever AutomationIdPrefix changes on
 * a loaded control. The prefix falls back to the control's own automation id and then to its type
 * name.
 */
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Obdenix.Designer.ViewModels;

// ReSharper disable once CheckNamespace
namespace Obdenix.Designer.Controls
{
    public partial class FilterStepColumnSelector : UserControl
    {
    /// <summary>
    /// Identifies the <see cref="AutomationIdPrefix"/> dependency property.
    /// Pass the hosting control's automation path (for example "Filter_TopLevel_1_Condition_1")
    /// to make every descendant addressable in GUI tests.
    /// </summary>
        public static readonly DependencyProperty AutomationIdPrefixProperty = DependencyProperty.Register(nameof(AutomationIdPrefix), typeof(string), typeof(FilterStepColumnSelector), new PropertyMetadata(string.Empty, OnAutomationIdPrefixChanged));
        public string AutomationIdPrefix
        {
            get => (string)GetValue(AutomationIdPrefixProperty);
            set => SetValue(AutomationIdPrefixProperty, value);
        }

        private static void OnAutomationIdPrefixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a loaded control reapplies the ids here; otherwise the ids come from the call
            // in OnInitialized.
            if (d is FilterStepColumnSelector control && control.IsLoaded)
            {
                control.ApplyAutomationIds();
            }
        }
        public static readonly DependencyProperty DataSourceColumnNameProperty = DependencyProperty.Register(nameof(DataSourceColumnName), typeof(string), typeof(FilterStepColumnSelector), new PropertyMetadata(null, OnDataSourceColumnNameChanged));
        public string DataSourceColumnName
        {
            get => (string)GetValue(DataSourceColumnNameProperty);
            set => SetValue(DataSourceColumnNameProperty, value);
        }

        private static void OnDataSourceColumnNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FilterStepColumnSelector)d).OnDataSourceColumnNameChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Both values are ignored: the column is matched by name against the item's LeftValue, and
        /// when no column matches, LeftValueType becomes null.
        /// </summary>
        private void OnDataSourceColumnNameChanged(string oldValue, string newValue)
        {
            // Nothing changes when the DataContext is not a FilterStepConditionBlockItem.
            if (DataContext is FilterStepConditionBlockItem filterConditionBlockItem)
            {
                // Uses the FilterStepConditionalControl that contains this selector, falling back to
                // the most recently created one; the type stays null while it has no view model.
                var owner = this.GetParentIncludingLogicalTree<FilterStepConditionalControl>() ?? FilterStepConditionalControl.Current;
                filterConditionBlockItem.LeftValueType = owner?.ViewModel?.Columns
                    ?.FirstOrDefault(column => column.Name == filterConditionBlockItem.LeftValue)?.DataType;
            }
        }

        public FilterStepColumnSelector()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Applies the ids once at initialization, so they are set even if the prefix never
            // changes afterwards.
            ApplyAutomationIds();
        }

        private void ApplyAutomationIds()
        {
            // For example, the prefix "Filter_TopLevel_1_Condition_1" yields
            // "Filter_TopLevel_1_Condition_1_ComboDS"; with no prefix and no automation id of its
            // own, this class yields "FilterStepColumnSelector_ComboDS".
            var prefix = !string.IsNullOrEmpty(AutomationIdPrefix)
                ? AutomationIdPrefix
                : !string.IsNullOrEmpty(AutomationProperties.GetAutomationId(this))
                    ? AutomationProperties.GetAutomationId(this)
                    : GetType().Name;
            AutomationProperties.SetAutomationId(CmbDataSourceSelector, prefix + "_ComboDS");
        }

    }
}
