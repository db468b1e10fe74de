/*
 * A combo box of font names built once, when the control is initialized. Each entry is a key/value
 * pair with the display name as both key and value, so the selected value is the font's display
 * name. Nullable is read only here, so changing it later does not add or remove the leading None
 * entry, whose value is null.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Obdenix.Designer.Controls
{
    internal class FontSelectionBox : ComboBox
    {
        public bool Nullable
        {
            get { return (bool)GetValue(NullableProperty); }
            set { SetValue(NullableProperty, value); }
        }
        public static readonly DependencyProperty NullableProperty = DependencyProperty.Register(
            nameof(Nullable), typeof(bool), typeof(FontSelectionBox));

        protected override void OnInitialized(System.EventArgs e)
        {
            this.SelectedValuePath = "Value";
            this.DisplayMemberPath = "Key";

            if (Nullable)
            {
                this.Items.Add(new KeyValuePair<string, string>("None", null!));
            }

            // The direct cast throws if GetValues returns anything other than a List<Item>.
            foreach (var item in (List<Item>)new DataModels.ControlInfoFontItemsSource().GetValues())
            {
                this.Items.Add(new KeyValuePair<string, string>(item.DisplayName, item.DisplayName));
            }

            base.OnInitialized(e);
        }
    }
}
