/*
 * Lets the user pick a query step from a list of step descriptions grouped by category. The
 * constructor groups the supplied steps by their Category value and publishes the groups through
 * Categories, while SelectedStep holds the chosen item. Both properties raise PropertyChanged so
 * bound controls refresh. Double-clicking a step or pressing OK closes the dialog with
 * DialogResult true, after which the caller can read SelectedStep.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.Designer
{
    [ExcludeFromCodeCoverage]
    [AvoidLocalization]
    public partial class AddQueryStepDialog : ObdenixWindow, INotifyPropertyChanged
    {
        object _selectedStep;
        public object SelectedStep
        {
            get
            {
                return _selectedStep;
            }
            set
            {
                _selectedStep = value;
                OnPropertyChanged("SelectedStep");
            }
        }

        IEnumerable _categories;
        public IEnumerable Categories
        {
            get
            {
                return _categories;
            }
            set
            {
                _categories = value;
                OnPropertyChanged("Categories");
            }
        }

        internal AddQueryStepDialog()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// An empty array returns early, so Categories stays null and no groups are shown.
        /// </summary>
        internal AddQueryStepDialog(QueryListElementAppliedStepInfo[] steps) : this()
        {
            if (steps.Length == 0)
                return;

            var grouped = steps.GroupBy(s => s.Category);
            Categories = grouped;
        }

        /// <summary>
        /// Accepts the current selection directly, the same as pressing OK.
        /// </summary>
        private void Step_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {            
            DialogResult = true;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
