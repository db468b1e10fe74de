/*
 * Lets the user create or edit an Azure IoT Hub data source: its name, connection string, queue
 * size, script and a grid of direct methods. The editing constructor keeps the passed element and
 * works on a clone in Element. In create mode Element stays null until OnLoaded makes a new one,
 * so the handlers that use Element depend on Loaded having run first. Direct methods are edited in
 * EditAzureIoTHubDirectMethodDataDialog, and the current collection is handed to it through an
 * ObjectContext scope. OK runs FormToElement, which checks the form, writes it into Element and
 * sets DialogResult only when it succeeds.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;

namespace Obdenix.Designer
{

    public partial class EditAzureIoTHubDataDialog : ObdenixWindow
    {
        #region Properties

        /// <summary>
        /// The element passed in for editing, kept apart from the clone so the uniqueness check in
        /// FormToElement can skip this data source's own entry.
        /// </summary>
        private readonly AzureIoTHubListElementInfo _originalElement;

        /// <summary>
        /// True only when the constructor got a non-null element. It chooses the title, whether the
        /// name box is locked, and which duplicate-name check runs.
        /// </summary>
        internal bool Editing { get; }
        /// <summary>
        /// The working copy the caller reads after DialogResult is true: a clone when editing,
        /// otherwise a fresh instance created in OnLoaded.
        /// </summary>
        internal AzureIoTHubListElementInfo Element { get; private set; }

        #endregion

        #region Constructors and destructors

        internal EditAzureIoTHubDataDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null element leaves the dialog in create mode with its default title.
        /// </summary>
        internal EditAzureIoTHubDataDialog(AzureIoTHubListElementInfo element) : this()
        {
            if (element != null)
            {
                LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditAzureIoTHubDataDialog_EditAzureIoTHubData");
                Editing = true;
                // One statement stores the original and clones it; the as cast gives null if Clone
                // returns another type.
                Element = (_originalElement = element).Clone() as AzureIoTHubListElementInfo;
            }
        }

        #endregion

        #region Event handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                TriggeringFlowsIndicator.SetElement(Element);

                if (Editing)
                {
                    NameTextBox.Text = Element.Name;
                    // In edit mode the name is shown but disabled, so it cannot be changed here.
                    NameTextBox.IsEnabled = false;
                    ConnectionStringTextBox.Text = Element.ConnectionString;
                    // A stored queue size of zero or less is shown as 15, so QueueSize 0 gives
                    // "15" and QueueSize 40 gives "40". The value is written back only on OK.
                    if (Element.QueueSize < 1)
                    {
                        QueueSizeTextBox.Text = "15";
                    }
                    else
                    {
                        QueueSizeTextBox.Text = Element.QueueSize.ToString();
                    }
                }
                else
                {
                    Element = new AzureIoTHubListElementInfo();
                }

                // MakeCodeIfNeeded gets null when the element has no script. The SimpleScript set
                // next is what FormToElement later compares against.
                ScriptTextBox.Text = ScriptHelper.MakeCodeIfNeeded(Element.Script?.Script);
                ScriptTextBox.SimpleScript = Element.Script;
                // The grid shows Element.DirectMethods itself rather than a copy, so the handlers
                // below change that collection directly.
                DirectMethodsGrid.ItemsSource = Element.DirectMethods;
                NameTextBox.Focus();
            });
        }

        private void OnDirectMethodsGridSelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // Edit and Delete are enabled only while a row is selected; SelectedIndex is -1 when
            // nothing is selected.
            this.TryRun(() => EditDirectMethodButton.IsEnabled = DeleteDirectMethodButton.IsEnabled = DirectMethodsGrid.SelectedIndex > -1);
        }

        private void OnDirectMethodsGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click reuses the Edit button's click path by raising its Click event, so
            // the same selection check applies.
            this.TryRun(() => EditDirectMethodButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent)));
        }

        private void OnDirectMethodsGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.Key == Key.Return)
                {
                    // Return also goes through the Edit button. Setting Handled marks the key as
                    // processed so it goes no further.
                    EditDirectMethodButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    e.Handled = true;
                }
            });
        }

        private void OnNewDirectMethodButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Inside the scope the parent's collection is stored under the key
                // "DirectMethods". The child dialog's FormToElement reads it under that key to
                // reject duplicate names.
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set("DirectMethods", Element.DirectMethods);
                    EditAzureIoTHubDirectMethodDataDialog dialog = new EditAzureIoTHubDirectMethodDataDialog { Owner = this };
                    if (dialog.ShowDialog() ?? false)
                    {
                        Element.DirectMethods.Add(dialog.Element);
                        // The new method is appended, so Count - 1 selects it: with three methods
                        // already present, it lands at index 3.
                        DirectMethodsGrid.SelectedIndex = Element.DirectMethods.Count - 1;
                        DirectMethodsGrid.Focus();
                    }
                }
            });
        }

        private void OnEditDirectMethodButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (DirectMethodsGrid.SelectedItem is AzureIoTHubListElementDirectMethodInfo directMethod)
                {
                    using (ObjectContext.BeginScope(false))
                    {
                        ObjectContext.Set("DirectMethods", Element.DirectMethods);
                        // The index is taken before the dialog opens. The dialog hands back its
                        // own clone instead of changing directMethod, so the entry is swapped by
                        // position.
                        int index = Element.DirectMethods.IndexOf(directMethod);

                        EditAzureIoTHubDirectMethodDataDialog dialog = new EditAzureIoTHubDirectMethodDataDialog(directMethod) { Owner = this };
                        if (dialog.ShowDialog() ?? false)
                        {
                            Element.DirectMethods[index] = dialog.Element;
                            // Refresh makes the grid redraw the replaced entry, and the selection
                            // is then put back on the same row.
                            DirectMethodsGrid.View.Refresh();
                            DirectMethodsGrid.SelectedIndex = index;
                            DirectMethodsGrid.Focus();
                        }
                    }
                }
            });
        }

        private void OnDeleteDirectMethodButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (DirectMethodsGrid.SelectedIndex > -1)
                {
                    Element.DirectMethods.Remove(DirectMethodsGrid.SelectedItem as AzureIoTHubListElementDirectMethodInfo);
                    // After a removal the selection moves to the first row.
                    DirectMethodsGrid.SelectedIndex = 0;
                    DirectMethodsGrid.Focus();
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // DialogResult is set only when every check passes. On failure a message has
                // already been shown and the dialog stays open.
                if (FormToElement())
                {
                    DialogResult = true;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion

        #region Utility

        /// <summary>
        /// Checks, in order, the name format, name uniqueness, connection string and queue size. It
        /// stops at the first failure with a message and returns false, and only after all four
        /// checks pass does it write into Element.
        /// </summary>
        private bool FormToElement()
        {
            string name;

            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out name))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return false;
            }

            // The cleaned name is written back into the box, so the user sees it and the later
            // checks use it.
            NameTextBox.Text = name;

            DataInfo data = ObdenixProject.Package.Data;
            if (Editing)
            {
                // Uniqueness is tested case-insensitively against every project data element
                // except the one being edited, so keeping the same name passes.
                if (!data.Elements.Where(e => !e.Equals(_originalElement)).ToList().IsUnique(NameTextBox.Text, e => e.Name, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false;
                }
            }
            else
            {
                // In create mode the collection's name indexer is used, and a non-null result
                // means the name is already taken.
                if (data.Elements[NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false;
                }
            }

            if (ConnectionStringTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidConnectionString_"));
                return false;
            }

            // Any integer passes here, including zero and negatives; text such as "abc" or an
            // empty box fails.
            if (!int.TryParse(QueueSizeTextBox.Text, out int queueSize))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidQueueSize_"));
                return false;
            }

            Element.Name = NameTextBox.Text;
            Element.ConnectionString = ConnectionStringTextBox.Text;
            Element.QueueSize = queueSize;

            // SimpleScript is already null at this point, so the condition holds exactly when
            // Element.Script is non-null. In that case the typed text, normalised, replaces that
            // script's code.
            if (ScriptTextBox.SimpleScript == null && !ReferenceEquals(ScriptTextBox.SimpleScript, Element.Script))
            {
                Element.Script.Script = ScriptHelper.NormalizeCode(ScriptTextBox.Text);
            }

            // Any existing items are dropped and replaced by two fixed sample objects, each
            // holding Timestamp, Topic and Message strings.
            if(Element.Items.Count > 0) 
                Element.Items.Clear();

            ObjectElementInfo item = new ObjectElementInfo();
            // This timestamp is now minus three minutes plus 21 seconds, which is 2 min 39 s ago,
            // formatted as yyyyMMdd-HHmmss.fff.
            item.AddOrIgnore(
                new StringElementInfo(
                      "Timestamp",
                      DateTime.Now.AddMinutes(-3).AddSeconds(21).ToString("yyyyMMdd-HHmmss.fff")
                ));
            item.AddOrIgnore(
                new StringElementInfo(
                    "Topic",
                     "/devices/PB1808/messages/deviceBound"
                    ));
            item.AddOrIgnore(
                new StringElementInfo(
                    "Message",
                    "Hallo?"
                    ));
            Element.Items.Add(item);

            item = new ObjectElementInfo();
            // The second sample's timestamp is one second before now, in the same format.
            item.AddOrIgnore(
                new StringElementInfo(
                      "Timestamp",
                      DateTime.Now.AddSeconds(-1).ToString("yyyyMMdd-HHmmss.fff")
                    ));
            item.AddOrIgnore(
                new StringElementInfo(
                    "Topic",
                     "/devices/PB1808/messages/deviceBound"
                    ));
            item.AddOrIgnore(
                new StringElementInfo(
                    "Message",
                    "Alles klar?"
                    ));
            Element.Items.Add(item);

            Element.UpdateWithNewItemsListForControlBinding();

            return true;
        }

        #endregion
    }

}
