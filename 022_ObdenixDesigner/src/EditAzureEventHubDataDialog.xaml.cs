/*
 * Lets the user create or edit an Azure Event Hub data source. The constructor picks the mode,
 * OnLoaded fills the form, and the OK handler copies the form back through FormToElement. In edit
 * mode the dialog works on a clone of the passed element and keeps the original only to leave it
 * out of the name-uniqueness check. In add mode Element stays null until OnLoaded creates a new
 * one. Callers read Element after a true DialogResult, and each save replaces the element's Items
 * with two generated sample messages.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer
{
    public partial class EditAzureEventHubDataDialog
    {
        /// <summary>
        /// Reference to the element passed in for editing, used to skip that element when checking
        /// whether the chosen name collides with another data source.
        /// </summary>
        private readonly AzureEventHubListElementInfo _originalElement;

        internal bool Editing { get; }

        internal AzureEventHubListElementInfo Element { get; private set; }

        internal EditAzureEventHubDataDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null element leaves the dialog in add mode with its default title. A non-null element
        /// switches the title and edits a clone, so the caller's object is unchanged unless the
        /// caller takes Element.
        /// </summary>
        internal EditAzureEventHubDataDialog(AzureEventHubListElementInfo element) : this()
        {
            if (element != null)
            {
                LocalizationManager.SetResourceValue(
                    LocalizationManager.Property(this, TitleProperty), 
                    "EditAzureEventHubDataDialog_EditEventHubData");
                Editing = true;
                Element = (_originalElement = element).Clone() as AzureEventHubListElementInfo;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Runs before Element is created in add mode, so in that case the indicator
                // receives null.
                TriggeringFlowsIndicator.SetElement(Element);

                if (Editing)
                {
                    NameTextBox.Text = Element.Name;
                    // The name is locked while editing, though FormToElement still validates it
                    // and checks it for duplicates.
                    NameTextBox.IsEnabled = false;
                    EventHubConnectionStringTextBox.Text = Element.EventHubConnectionString;
                    EventHubEntityPathTextBox.Text = Element.EventHubEntityPath;
                    StorageConnectionStringTextBox.Text = Element.StorageConnectionString;
                    StorageContainerNameTextBox.Text = Element.StorageContainerName;

                    // A stored queue size below 1 is shown as 15, so an element saved with 0
                    // reopens showing 15 and saves 15 if left alone.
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
                    Element = new AzureEventHubListElementInfo();
                }

                ScriptTextBox.Text = ScriptHelper.MakeCodeIfNeeded(Element.Script?.Script);
                ScriptTextBox.SimpleScript = Element.Script;
                NameTextBox.Focus();
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!FormToElement()) return;
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private bool FormToElement()
        {
            // The cleaned name is written back to the text box, so the duplicate checks and
            // Element.Name all use the cleaned form.
            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var name))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return false;
            }
            NameTextBox.Text = name;

            DataInfo data = ObdenixProject.Package.Data;
            if (Editing)
            {
                // The original element is filtered out so keeping its own name is not reported as
                // a duplicate; the comparison ignores case, so "Hub" collides with "hub".
                if (!data.Elements
                    .Where((DataElementInfo e) => !e.Equals(_originalElement))
                    .ToList()
                    .IsUnique(NameTextBox.Text, (DataElementInfo e) => e.Name, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                    return false;
                }
            }
            else if (data.Elements[NameTextBox.Text] != null)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                return false;
            }

            if (EventHubConnectionStringTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidConnectionString_"));
                return false;
            }

            if (EventHubEntityPathTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditAzureEventHubDataDialog_InvalidEntityPath_"));
                return false;
            }

            if (StorageConnectionStringTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditAzureEventHubDataDialog_InvalidStorageConnectionString_"));
                return false;
            }

            if (StorageContainerNameTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditAzureEventHubDataDialog_InvalidStorageContainerName_"));
                return false;
            }

            // Any integer text is accepted here, including zero or negative values, and is stored
            // unchanged.
            if (!int.TryParse(QueueSizeTextBox.Text, out var queueSize))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidQueueSize_"));
                return false;
            }

            Element.Name = NameTextBox.Text;
            Element.EventHubConnectionString = EventHubConnectionStringTextBox.Text;
            Element.EventHubEntityPath = EventHubEntityPathTextBox.Text;
            Element.StorageConnectionString = StorageConnectionStringTextBox.Text;
            Element.StorageContainerName = StorageContainerNameTextBox.Text;
            Element.QueueSize = queueSize;

            if (ScriptTextBox.SimpleScript == null && ScriptTextBox.SimpleScript != Element.Script)
            {
                Element.Script.Script = ScriptHelper.NormalizeCode(ScriptTextBox.Text);
            }

            // Existing items are cleared first so repeated saves do not pile up sample rows.
            if (Element.Items.Count > 0)
            {
                Element.Items.Clear();
            }

            var message = new ObjectElementInfo();
            // The first sample is stamped 2 minutes 39 seconds before now (minus 3 minutes, plus
            // 21 seconds), formatted as year, month, day, a dash, then hours, minutes, seconds and
            // milliseconds.
            message.AddOrIgnore(new StringElementInfo("Timestamp", DateTime.Now.AddMinutes(-3).AddSeconds(21).ToString("yyyyMMdd-HHmmss.fff")));
            message.AddOrIgnore(new StringElementInfo("Message", "Hallo?"));
            Element.Items.Add(message);

            message = new ObjectElementInfo();
            // The second sample is stamped one second before now, so it is later than the first.
            message.AddOrIgnore(new StringElementInfo("Timestamp", DateTime.Now.AddSeconds(-1).ToString("yyyyMMdd-HHmmss.fff")));
            message.AddOrIgnore(new StringElementInfo("Message", "Alles klar?"));
            Element.Items.Add(message);

            // Refreshes the element's bound item list after Items has changed.
            Element.UpdateWithNewItemsListForControlBinding();

            return true;
        }
    }
}
