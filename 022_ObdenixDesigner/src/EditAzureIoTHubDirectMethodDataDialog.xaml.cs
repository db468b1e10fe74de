/*
 * Edits the name and script of one Azure IoT Hub direct method for EditAzureIoTHubDataDialog. As
 * in the parent dialog, editing works on a clone held in Element, and create mode builds a new
 * instance in OnLoaded. FormToElement reads the parent's collection from ObjectContext under
 * "DirectMethods" to reject names already in use, then copies the form into Element. OK closes
 * with DialogResult true only when that succeeds.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer
{

    public partial class EditAzureIoTHubDirectMethodDataDialog : ObdenixWindow
    {
        #region Properties

        /// <summary>
        /// Kept only so the duplicate check can skip the method being edited.
        /// </summary>
        private readonly AzureIoTHubListElementDirectMethodInfo _originalElement;

        internal bool Editing { get; }
        /// <summary>
        /// The result the parent dialog stores in its collection after OK.
        /// </summary>
        internal AzureIoTHubListElementDirectMethodInfo Element { get; private set; }

        #endregion

        #region Constructors and destructors

        internal EditAzureIoTHubDirectMethodDataDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unlike the parent dialog, this one leaves the name editable in edit mode.
        /// </summary>
        internal EditAzureIoTHubDirectMethodDataDialog(AzureIoTHubListElementDirectMethodInfo element) : this()
        {
            if (element != null)
            {
                LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditAzureIoTHubDirectMethodDataDialog_EditAzureIoTHubDirectMethod");
                Editing = true;
                Element = (_originalElement = element).Clone() as AzureIoTHubListElementDirectMethodInfo;
            }
        }


        #endregion

        #region Event handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (Editing)
                {
                    NameTextBox.Text = Element.Name;
                }
                else
                {
                    Element = new AzureIoTHubListElementDirectMethodInfo();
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

        private bool FormToElement()
        {
            string name;

            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out name))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                return false;
            }

            NameTextBox.Text = name;

            // When this lookup gives null or an empty collection, the duplicate check is skipped
            // entirely.
            AzureIoTHubListElementDirectMethodInfoCollection directMethods = ObjectContext.Get<AzureIoTHubListElementDirectMethodInfoCollection>("DirectMethods");
            if (directMethods != null && directMethods.Count > 0)
            {
                if (Editing)
                {
                    // The check is case-insensitive and ignores the original entry, so changing
                    // only the case of a method's own name, say Reboot to reboot, passes.
                    if (!directMethods.Where(e => !e.Equals(_originalElement)).ToList().IsUnique(name, e => e.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                        return false;
                    }
                }
                else
                {
                    if (directMethods[name] != null)
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_You_reTryingToUseADataSourceNameThatIsAlreadyDefined_"));
                        return false;
                    }
                }
            }

            // This runs after the duplicate check and tests the cleaned name written back above.
            if (NameTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidName_"));
                return false;
            }

            Element.Name = NameTextBox.Text;

            // Same rule as the parent dialog: when the editor holds no simple script and the
            // element has one, that script's code is replaced by the normalised text.
            if (ScriptTextBox.SimpleScript == null && !ReferenceEquals(ScriptTextBox.SimpleScript, Element.Script))
            {
                Element.Script.Script = ScriptHelper.NormalizeCode(ScriptTextBox.Text);
            }

            return true;
        }

        #endregion
    }

}
