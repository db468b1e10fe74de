/*
 * Confirms deletion of a component definition and lets the user pick one of its instances to
 * promote. The OK handler performs the deletion itself through ComponentHelper before closing with
 * a true result.
 */
using System.Collections.Generic;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    public partial class DeleteComponentDialog : ObdenixWindow
    {
        private readonly ComponentDefinitionInfo _definition;
        private readonly List<ComponentInstanceInfo> _instances;

        public DeleteComponentDialog(ComponentDefinitionInfo definition, List<ComponentInstanceInfo> instances)
        {
            InitializeComponent();
            _definition = definition;
            _instances = instances;

            InfoText.Text = ResourcesHelper.GetValue("DeleteComponentDialog_Message_0_", definition.Name);
            InstanceComboBox.ItemsSource = instances;

            // Preselects the first instance so the promote option has a target; with no instances
            // the combo box stays empty.
            if (instances.Count > 0)
            {
                InstanceComboBox.SelectedIndex = 0;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Promotion happens only when the promote radio is checked and an instance is
            // selected; otherwise null is passed and the definition is deleted without promoting.
            if (PromoteRadio.IsChecked == true && InstanceComboBox.SelectedItem is ComponentInstanceInfo selected)
            {
                ComponentHelper.DeleteComponent(_definition, selected);
            }
            else
            {
                ComponentHelper.DeleteComponent(_definition, null);
            }

            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
