/*
 * Lets the user edit five OPC UA subscription values on a clone of the passed settings object, so
 * the original changes only when OK succeeds. Loading and Reset fill the text boxes from the
 * clone. OK parses every box into the clone, runs its Validate, and if there are no errors copies
 * the five values back to the original and closes with true. Cancel closes with false and leaves
 * the original untouched.
 */
using System.Text;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    public partial class EditOpcUASubscriptionSettingsDialog
    {
        internal EditOpcUASubscriptionSettingsDialog(OpcUaListElementSubscriptionInfo settings)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                Settings = settings;
                // Edits go to this clone, so a failed parse, a validation error or Cancel never
                // alters the caller's object.
                InnerSettings = (OpcUaListElementSubscriptionInfo)settings?.Clone();
            });
        }

        /// <summary>
        /// The caller's object, written only by OnOkButtonClick after validation reports no errors.
        /// </summary>
        internal OpcUaListElementSubscriptionInfo Settings { get; private set; }
        internal OpcUaListElementSubscriptionInfo InnerSettings { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs args) => this.TryRun(() => InnerSettingsToForm());

        private void OnResetButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            // Only the clone is reset. The caller's object stays unchanged until OK is accepted,
            // so pressing Cancel after Reset discards the reset.
            InnerSettings.InitializeSettings();
            InnerSettingsToForm();

        });

        private void OnOkButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            // A parse failure has already shown its own message, so the dialog just stays open.
            if (!FormToInnerSettings())
            {
                return;
            }

            var result = new ValidationResultCollection();
            InnerSettings.Validate(result);

            if (result.Errors.Count > 0)
            {
                // The message is a header line, a blank line, then one line per error. The dialog
                // stays open so the values can be corrected.
                var builder = new StringBuilder();
                builder.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                builder.AppendLine();

                foreach (var error in result.Errors)
                {
                    builder.AppendLine(error.Message);
                }

                MessageBoxHelper.ShowError(this, builder.ToString());
            }
            else
            {
                // Only these five fields are copied back to the caller's object; the clone itself
                // is then dropped.
                Settings.PublishingInterval = InnerSettings.PublishingInterval;
                Settings.Priority = InnerSettings.Priority;
                Settings.LifetimeCount = InnerSettings.LifetimeCount;
                Settings.KeepAliveCount = InnerSettings.KeepAliveCount;
                Settings.MaxNotificationsPerPublish = InnerSettings.MaxNotificationsPerPublish;

                // Setting DialogResult closes the modal window and makes ShowDialog return true.
                DialogResult = true;
            }
        });

        private void OnCancelButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            DialogResult = false;
        });

        private void InnerSettingsToForm()
        {
            PublishingIntervalTextBox.Text = InnerSettings.PublishingInterval.ToString(System.Globalization.CultureInfo.InvariantCulture);
            PriorityTextBox.Text = InnerSettings.Priority.ToString(System.Globalization.CultureInfo.InvariantCulture);
            LifetimeCountTextBox.Text = InnerSettings.LifetimeCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            KeepAliveCountTextBox.Text = InnerSettings.KeepAliveCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            MaxNotificationsPerPublishTextBox.Text = InnerSettings.MaxNotificationsPerPublish.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the boxes in order and stops at the first failure, showing one message. The five
        /// assignments happen only after every parse succeeds, so the clone is never left
        /// half-updated. Each TryParse checks only that the text fits the target type: "300" fails
        /// for priority because a byte holds 0 to 255, and "-5" fails for the uint counts.
        /// </summary>
        private bool FormToInnerSettings()
        {
            if (!int.TryParse(PublishingIntervalTextBox?.Text, out int publishingInterval))
            {
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("EditOpcUASubscriptionSettingsDialog_ThePublishingIntervalMustBeAPositiveInteger_"));
                return false;
            }

            if (!byte.TryParse(PriorityTextBox?.Text, out byte priority))
            {
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("EditOpcUASubscriptionSettingsDialog_ThePriorityBeAPositiveInteger_"));
                return false;
            }

            if (!uint.TryParse(LifetimeCountTextBox?.Text, out uint lifetimeCount))
            {
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("EditOpcUASubscriptionSettingsDialog_TheLifetimeCountMustBeAPositiveInteger_"));
                return false;
            }

            if (!uint.TryParse(KeepAliveCountTextBox?.Text, out uint keepAliveCount))
            {
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("EditOpcUASubscriptionSettingsDialog_TheKeepAliveValueMustBeAPositiveInteger_"));
                return false;
            }

            if (!uint.TryParse(MaxNotificationsPerPublishTextBox?.Text, out uint maxNotificationsPerPublish))
            {
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("EditOpcUASubscriptionSettingsDialog_TheMaxNotificationsCountMustBeAPositiveInteger_"));
                return false;
            }

            InnerSettings.PublishingInterval = publishingInterval;
            InnerSettings.Priority = priority;
            InnerSettings.LifetimeCount = lifetimeCount;
            InnerSettings.KeepAliveCount = keepAliveCount;
            InnerSettings.MaxNotificationsPerPublish = maxNotificationsPerPublish;

            return true;
        }
    }
}
