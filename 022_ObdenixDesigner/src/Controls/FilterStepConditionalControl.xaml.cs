/*
 * Hosts the filter-condition editor: SetFilterModel wraps a model in a
 * FilterStepConditionalControlViewModel and sets it as the DataContext. The other members forward
 * to that view model to read back the model or a Lua script string, check validity, or clear the
 * conditions, so SetFilterModel must run first.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.ViewModels;

// ReSharper disable once CheckNamespace
namespace Obdenix.Designer.Controls
{
    public partial class FilterStepConditionalControl : UserControl
    {
        /// <summary>
        /// Each constructor call sets this, so it refers to the most recently created instance, not
        /// necessarily the one in use.
        /// </summary>
        public static FilterStepConditionalControl Current { get; private set; }

        internal FilterStepConditionalControlViewModel ViewModel => (FilterStepConditionalControlViewModel)DataContext;

        public FilterStepConditionalControl()
        {
            InitializeComponent();
            Current = this;
        }

        internal void SetFilterModel(FilterStepConditionalFilterModel model)
        {
            DataContext = new FilterStepConditionalControlViewModel(model);
        }

        public FilterStepConditionalFilterModel GetFilterModel()
        {
            return ViewModel.CreateFilterModel();
        }

        public string GetScriptString()
        {
            return ViewModel.ConvertToLuaScriptString();
        }

        public bool AreConditionsValid()
        {
            return ViewModel.AreConditionsValid();
        }

        public bool HasConditions()
        {
            return ViewModel.RootFilter.AndBlockConditionItems.Count > 0;
        }

        public void ClearConditions()
        {
            ViewModel.ClearAll();
        }
    }
}
