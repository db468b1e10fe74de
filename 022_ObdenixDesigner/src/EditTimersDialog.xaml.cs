/*
 * Lets the user manage a collection of timer scripts. The constructor wraps the collection in an
 * EditTimersDialogViewModel used as DataContext. The handlers open an EditScriptDataDialog to
 * create or edit a timer, delete a timer through the view model, or close with DialogResult true.
 * A new timer reaches the view model only through the AddedNewScript event of the nested dialog's
 * editor control. Editing passes the existing object and makes no view-model call afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using Xceed.Wpf.Toolkit;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Obdenix.Designer
{
    public partial class EditTimersDialog
    {
        #region Constructors

        /// <summary>
        /// Delegates with null, so the view model gets a null collection and the grid starts with
        /// no row selected.
        /// </summary>
        internal EditTimersDialog()
            : this(null)
        {
        }

        internal EditTimersDialog(TimerScriptInfoCollection timers)
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            this.TryRun(() =>
            {
                this.InitializeComponent();

                // ViewModel casts DataContext back, so DataContext must be set here before any
                // handler runs.
                DataContext = new EditTimersDialogViewModel(timers);

                // A null or empty collection leaves the grid with no selection; otherwise the
                // first row is selected and focused.
                if (timers != null && timers.Count > 0)
                {
                    TimersGrid.SelectedIndex = 0;
                    TimersGrid.Focus();
                }
            });
        }

        #endregion

        #region Properties

        internal EditTimersDialogViewModel ViewModel => (EditTimersDialogViewModel) DataContext;

        #endregion

        #region Event Handlers

        private void OnNewButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // A new timer starts with an Interval of 1000 and uses the same three trailing
                // arguments as the edit handler.
                var scriptDataDialog = new EditScriptDataDialog(
                    new TimerScriptInfo { Interval = 1000 },
                    null,
                    null,
                    true);

                scriptDataDialog.Owner = this;
                // The handler is attached before ShowDialog, which blocks until the nested dialog
                // closes, so the timer is added only if the event fires while it is open.
                scriptDataDialog.ScriptEditorControl.AddedNewScript += (scriptEditorControl, eventArgs) =>
                {
                    ViewModel.AddTimer(eventArgs.Script as TimerScriptInfo);

                    // Selects the last row, for example index 2 when the grid holds 3 rows.
                    TimersGrid.SelectedIndex = TimersGrid.Items.Count - 1;
                    TimersGrid.Focus();
                };

                scriptDataDialog.ShowDialog();
            });
        }

        private void OnEditItemClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                TimerScriptInfo timer = null;

                // The same handler serves a SplitButton and a MenuItem, and either way the timer
                // is the first item of the sender's BindingGroup; any other sender leaves timer
                // null, and the dialog still opens with it.
                var splitButton = sender as SplitButton;
                if (splitButton != null)
                {
                    timer = splitButton.BindingGroup.Items[0] as TimerScriptInfo;
                }
                else
                {
                    var menuItem = sender as MenuItem;
                    if (menuItem != null)
                    {
                        timer = menuItem.BindingGroup.Items[0] as TimerScriptInfo;
                    }
                }

                var scriptDataDialog = new EditScriptDataDialog(
                    timer,
                    null,
                    null,
                    true);

                scriptDataDialog.Owner = this;
                scriptDataDialog.ShowDialog();
            });
        }

        private void OnDeleteItemClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                ViewModel.DeleteTimer((sender as MenuItem).BindingGroup.Items[0] as TimerScriptInfo);

                // After a deletion the selection goes back to the first row, or stays empty when
                // no rows remain.
                if (TimersGrid.Items.Count > 0)
                {
                    TimersGrid.SelectedIndex = 0;
                    TimersGrid.Focus();
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Setting DialogResult closes the modal window and makes ShowDialog return true to
                // the caller.
                this.DialogResult = true;
            });
        }

        #endregion
    }
}
