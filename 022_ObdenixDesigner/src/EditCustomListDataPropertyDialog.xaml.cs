/*
 * Creates or edits a named property whose value editor is set up from a custom list definition.
 * Edits go to a working copy, and the original is never changed here. OK writes the name and value
 * into that copy only after a case-insensitive duplicate-name check. The caller then reads the
 * result from Property.
 */
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditCustomListDataPropertyDialog.xaml
    /// </summary>
    public partial class EditCustomListDataPropertyDialog
    {
        /// <summary>
        /// Working copy that the dialog edits. For an existing property this is a clone, so
        /// cancelling leaves the caller's object unchanged.
        /// </summary>
        internal PropertyInfo Property { get; private set; }

        /// <summary>
        /// The property passed in, or null for a new one. It is only used to exempt its own name
        /// from the duplicate check.
        /// </summary>
        internal PropertyInfo OriginalProperty { get; private set; }

        internal CustomListPropertyDefinition PropertyDefinition { get; private set; }

        /// <summary>
        /// Opens as a new property with no definition, so ValueBox.Data is never set.
        /// </summary>
        internal EditCustomListDataPropertyDialog() : this(null, null)
        {
        }

        internal EditCustomListDataPropertyDialog(CustomListPropertyDefinition propertyDefinition, PropertyInfo property)
        {
            this.TryRun(()=>
            {
                InitializeComponent();

                PropertyDefinition = propertyDefinition;

                if (property == null)
                {
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "_General_NewProperty");

                    Property = new PropertyInfo();
                }
                else
                {
                    Property = property.Clone() as PropertyInfo;
                    OriginalProperty = property;
                }

                NameTextBox.Text = Property.Name;

                if (PropertyDefinition != null)
                {
                    // ValueBox gets the working copy together with the definition, so its editor
                    // is shaped by both.
                    ValueBox.Data = new Controls.CustomListPropertyData
                    {
                        Property = Property,
                        Definition = propertyDefinition
                    };
                }

                NameTextBox.Focus();
            });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(()=>
            {
                SetTextBoxHeight();
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(()=>
            {
                var properties = ObjectContext.Get<PropertyInfoCollection>();
                // The property's own old name is exempt. Example: the original is "Host" and the
                // collection holds "Host" and "Port". Typing "port" is rejected, while "HOST"
                // passes.
                if (properties != null && properties.Count > 0 &&
                    properties.Any(p => p.Name.Equals(NameTextBox.Text, StringComparison.OrdinalIgnoreCase) &&
                                        !p.Name.Equals(OriginalProperty?.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ThePropertyNameIsAlreadyDefined_"));
                    NameTextBox.Focus();
                    return;
                }

                // Reached only after the name check passes, so a rejected OK leaves the working
                // copy untouched.
                Property.Name = NameTextBox.Text;
                Property.Value = ValueBox.GetValue();

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(()=>
            {
                DialogResult = false;
            });
        }

        /// <summary>
        /// A masked definition keeps the compact layout even if it is also multi-line. Otherwise, a
        /// multi-line definition gets a resizable window with a 400-pixel minimum height, and a NaN
        /// height lets ValueBox stretch to fill it.
        /// </summary>
        private void SetTextBoxHeight()
        {
            if (PropertyDefinition?.Masked == true)
            {
                return;
            }

            if (PropertyDefinition?.MultiLine != true)
            {
                return;
            }

            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;

            Height = 400;
            MinHeight = Height;

            ValueBox.Height = double.NaN;
        }
    }
}
