/*
 * Holds a row count for the user to confirm or cancel. RowCount raises PropertyChanged on each
 * assignment so bound controls refresh, and the OK and Cancel handlers close the dialog by setting
 * DialogResult.
 */
using Obdenix.Designer.Helpers;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Designer
{
    public partial class AppliedStepRowRangeDialog : INotifyPropertyChanged
    {
        private int _rowCount;
        public int RowCount
        {
            get { return _rowCount; }
            set
            {
                _rowCount = value;
                // The name passed must match the property name, or bindings on RowCount will not
                // refresh.
                OnPropertyChanged("RowCount");
            }
        }

        public AppliedStepRowRangeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before RowCount is
        /// assigned.
        /// </summary>
        internal AppliedStepRowRangeDialog(int rowCount) : this()
        {
            RowCount = rowCount;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // When the value's text is empty, DialogResult is left unset, so the dialog stays
                // open with focus on UpDown for correction.
                if (UpDown.Value.ToString().IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("AppliedStepRowRangeDialog_RowCountCannotBeNull"));
                    UpDown.Focus();
                    return;
                }
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
