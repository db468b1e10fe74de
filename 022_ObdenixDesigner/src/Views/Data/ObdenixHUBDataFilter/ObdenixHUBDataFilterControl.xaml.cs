/*
 * Hosts the data filter editor and exposes itself through a static Current so child selectors can
 * reach its view model. A model goes in through SetFilterModel, which wraps it in a new view
 * model, and comes back out through GetFilterModel.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Views.Data.ObdenixHUBDataFilter
{
    public partial class ObdenixHUBDataFilterControl : UserControl
    {
        internal string BindingString { get; private set; }
        /// <summary>
        /// Set by each constructor, so it always points to the most recently created filter
        /// control.
        /// </summary>
        public static ObdenixHUBDataFilterControl Current { get; private set; }
        /// <summary>
        /// Casts DataContext, so it only yields a view model after SetFilterModel, or some other
        /// assignment of an ObdenixHUBDataFilterViewModel, has run.
        /// </summary>
        internal ObdenixHUBDataFilterViewModel ViewModel => (ObdenixHUBDataFilterViewModel)DataContext;

        public ObdenixHUBDataFilterControl()
        {
            InitializeComponent();
            Current = this;
        }

        internal void SetFilterModel(ObdenixHUBDataFilterModel model)
        {
            // Replaces the whole view model, so any earlier edits held by the old view model are
            // dropped.
            DataContext = new ObdenixHUBDataFilterViewModel(model);
        }

        public ObdenixHUBDataFilterModel GetFilterModel()
        {
            // Builds a fresh model from the current view model state; it needs SetFilterModel to
            // have run first.
            return ViewModel.CreateObdenixHUBDataFilterModel();
        }
    }
}
