/*
 * Edits a step that removes a column. On load, a shared base helper sets up the column picker
 * together with the OK and Cancel buttons. OK closes the dialog only when the base validation of
 * that picker succeeds.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;
using Syncfusion.Windows.Shared;
using System.Windows;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepRemoveColumnDialog : AppliedStepDialog<QueryListElementAppliedStepRemoveColumnInfo>
    {
        public EditQueryAppliedStepRemoveColumnDialog(QueryListElementAppliedStepRemoveColumnInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.InitializeColumnsComboBox(this.ColumnsComboBox, this.OkButton, this.CancelButton, true);
            });
        }

        void OnOKButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // If validation fails, the dialog stays open. DialogResult is set only after a
                // valid choice.
                if (!this.TryValidateColumnsComboBox(this.ColumnsComboBox))
                {
                    return;
                }
                this.DialogResult = true;
            });
        }

        void OnCancelButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.DialogResult = false;
            });
        }
    }
}
