/*
 * Runs the icon picker. It loads categories and icons from embedded JSON resources and puts the
 * model's current icon first, with its fill colors turned into {0}/{1} placeholders. Icon
 * visibility is filtered by category and by search text. The two chosen colors live in the static
 * Colors array that every Icon's Xaml getter formats with, so the color pickers update that array
 * and then refresh each icon. OnInitialized takes the colors from the model before loading, and OK
 * writes the selected icon's raw template, both colors and the category back to the model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.Properties;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit;

namespace Obdenix.Designer.Views
{

    /// <summary>
    /// Interaktionslogik für SelectIconDialog.xaml
    /// </summary>
    internal partial class SelectIconDialog : ModelDialog<IconViewInfo>, INotifyPropertyChanged
    {
        #region Properties
        public string Xaml { get; set; }
        /// <summary>
        /// Static, so it is shared by every Icon and every dialog instance. Index 0 is the primary
        /// color and index 1 the secondary, matching the {0} and {1} placeholders. Opening another
        /// dialog overwrites both.
        /// </summary>
        public static string[] Colors = new string[2];
        /// <summary>
        /// Stays false until the constructor finishes InitializeComponent, so color-changed events
        /// raised before that return early. OnInitialized fills Colors directly, so nothing is lost
        /// by ignoring them.
        /// </summary>
        readonly bool _triggerChangedEvent;
        /// <summary>
        /// Replaced by the constructor's argument. UpdateModel writes into that same object.
        /// </summary>
        IconViewInfo _model = new IconViewInfo();

        bool _backgroundToggle;
        /// <summary>
        /// Setting it also repaints the list background. OnInitialized restores it from the
        /// settings, and OK saves it.
        /// </summary>
        public bool BackgroundToggle
        {
            get => _backgroundToggle;
            set
            {
                _backgroundToggle = value;
                OnPropertyChanged(nameof(BackgroundToggle));
                UpdatePreviewBackground();
            }
        }

        /// <summary>
        /// Holds the latest search text. Only the text-changed handler uses it; a category change
        /// resets visibility without applying it.
        /// </summary>
        string _filter = string.Empty;
        IconCategory _selectedIconCategory;
        /// <summary>
        /// Every assignment reapplies the category filter, including the assignment made while
        /// categories are loading.
        /// </summary>
        public IconCategory SelectedIconCategory
        {
            get => _selectedIconCategory;
            set
            {
                _selectedIconCategory = value;
                OnPropertyChanged(nameof(SelectedIconCategory));
                OnIconCategoryChanged();
            }
        }

        public ObservableCollection<Icon> Icons { get; } = new ObservableCollection<Icon>();

        public ObservableCollection<IconCategory> IconCategories { get; } = new ObservableCollection<IconCategory>();
        #endregion

        /// <summary>
        /// Errors from InitializeComponent are shown in a box instead of being thrown. In that case
        /// _triggerChangedEvent stays false and color changes are ignored.
        /// </summary>
        public SelectIconDialog(IconViewInfo model) : base(model)
        {
            try
            {

                _model = model;

                InitializeComponent();

                _triggerChangedEvent = true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectIconDialog_SomethingWentWrongInTheIconDialog_", ex));
            }
        }

        /// <summary>
        /// Colors is filled from the model before the pickers are set, so the static array is ready
        /// before any icon formats its Xaml. ColorConverter throws on strings it cannot parse.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            Colors[0] = _model.PrimaryColor;
            Colors[1] = _model.SecondaryColor;

            PrimaryColor.SelectedColor = (Color)ColorConverter.ConvertFromString(Colors[0]);
            SecondaryColor.SelectedColor = (Color)ColorConverter.ConvertFromString(Colors[1]);
            BackgroundToggle = SettingsHelper.ReadBackgroundToggle();
            BackgroundToggleCheckBox.IsChecked = BackgroundToggle;
        }

        /// <summary>
        /// Runs on every activation, not only the first. Icons is cleared and reloaded each time.
        /// </summary>
        async void SelectIconDialog_Activated(object sender, RoutedEventArgs e)
        {
            LoadIconCategoriesAndIconsAsync();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses dark gray (45,45,45) when the toggle is on and white when it is off. Does nothing
        /// while the list does not exist yet.
        /// </summary>
        private void UpdatePreviewBackground()
        {
            if (IconList != null)
            {
                IconList.Background = BackgroundToggle
                    ? new SolidColorBrush(Color.FromRgb(45, 45, 45))
                    : new SolidColorBrush(Color.FromRgb(255, 255, 255));
            }
        }

        /// <summary>
        /// Categories load first so SelectedIconCategory can match the model's category. Icons load
        /// next. The category filter then runs again, because the icons did not exist when the
        /// category was first selected.
        /// </summary>
        private void LoadIconCategoriesAndIconsAsync()
        {
            try
            {
                LoadIconCategories();
                LoadIcons();
                OnIconCategoryChanged();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectIconDialog_SomethingWentWrongWhenLoadingTheIcons_"), ex);
            }
        }

        /// <summary>
        /// The final order is the model's current icon, then every icon from output.json, then
        /// every icon from hmi.json.
        /// </summary>
        private void LoadIcons()
        {
            Icons.Clear();

            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = $"Obdenix.Designer.Resources.Images.IconControl.output.json";
            // GetManifestResourceStream returns null for an unknown resource name, and the
            // StreamReader constructor then throws ArgumentNullException. That exception reaches
            // the error box in LoadIconCategoriesAndIconsAsync.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                var serializer = new JsonSerializer();

                Icons.AddRange(
                    (List<Icon>)serializer.Deserialize(reader, typeof(List<Icon>))
                );
            }

            string xamlstring = _model.MainIcon;

            if (_model != null)
            {
                // The default namespace is removed so the unprefixed XPath below can match
                // Viewbox, Canvas and Path. It is put back once the fills are templated.
                string mystring = xamlstring.Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", "");

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(mystring);
                // Paths without a Fill attribute are skipped and keep their markup as is.
                XmlNodeList pathmod = doc.SelectNodes("/Viewbox/Canvas//Path");
                // Collects Fill values in document order, with duplicates kept.
                var alllist = new List<string>();

                foreach (XmlNode childNodex in pathmod)
                {

                    var fill = childNodex.Attributes.GetNamedItem("Fill");
                    if (fill != null) alllist.Add(fill.Value);
                }

                // Templating happens only when there are exactly one or two distinct fill colors.
                // With none, or with three or more, every fill keeps its literal value and the
                // icon ignores the color pickers.
                var uniqueList = new HashSet<string>(alllist).ToList();
                // Example: fills #000, #F00, #000 give two distinct values, so every path using
                // the first listed value becomes {0} and every path using the other becomes {1}.
                if (uniqueList.Count == 2)
                {

                    foreach (XmlNode childNode in pathmod)
                    {
                        if (childNode.Attributes.GetNamedItem("Fill")?.Value == uniqueList[0])
                        {
                            // The literal "{0}" becomes a format placeholder that Icon.Xaml fills
                            // with Colors[0].
                            childNode.Attributes.GetNamedItem("Fill").Value = "{0}";
                        }

                        else if (childNode.Attributes.GetNamedItem("Fill")?.Value == uniqueList[1])
                        {
                            childNode.Attributes.GetNamedItem("Fill").Value = "{1}";
                        }

                    }
                }
                else if (uniqueList.Count == 1)
                {
                    foreach (XmlNode childNode in pathmod)
                    {
                        if (childNode.Attributes.GetNamedItem("Fill")?.Value == uniqueList[0])
                        {
                            childNode.Attributes.GetNamedItem("Fill").Value = "{0}";
                        }

                    }
                }

                var cleanresult = doc.InnerXml.ToString();

                // Restores the namespace only when the root element serializes exactly as
                // <Viewbox>. A root with attributes is left without a default namespace.
                var allstringreplaced = cleanresult.Replace("<Viewbox>", "<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">");


                // This icon has no CatEN. Under "All" it stays visible. Other categories leave its
                // visibility as it was, and the search filter skips it.
                var singeIcons = new Obdenix.Designer.Views.Icon
                {
                    Name = _model.IconName,
                    Xaml = allstringreplaced
                };

                // Placed at index 0 and selected so the dialog opens on the icon the model
                // currently uses.
                Icons.Insert(0, singeIcons);

                IconList.SelectedItem = singeIcons;
            }

            var assemblybackup = Assembly.GetExecutingAssembly();
            var resourceNameBackup = $"Obdenix.Designer.Resources.Images.IconControl.hmi.json";

            using (Stream stream = assemblybackup.GetManifestResourceStream(resourceNameBackup))
            using (StreamReader reader = new StreamReader(stream))
            {
                var serializer = new JsonSerializer();

                Icons.AddRange(
                    (List<Icon>)serializer.Deserialize(reader, typeof(List<Icon>))
                );
            }
        }

        /// <summary>
        /// The category whose Tag equals the model's category tag is selected, which runs
        /// OnIconCategoryChanged. With no match the selection is null and filtering is skipped.
        /// </summary>
        private void LoadIconCategories()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = $"Obdenix.Designer.Resources.Images.IconControl.icon_categories.json";

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                var serializer = new JsonSerializer();

                IconCategories.AddRange(
                    (List<IconCategory>)serializer.Deserialize(reader, typeof(List<IconCategory>))
                );
            }

            SelectedIconCategory = IconCategories.FirstOrDefault(x => x.Tag == Model.IconCategory.Tag);
        }

        /// <summary>
        /// The setting is saved and the dialog closes with true whatever UpdateModel returns. A
        /// failure there only shows its own error box.
        /// </summary>
        void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            SettingsHelper.SaveBackgroundToggle(BackgroundToggle);
            UpdateModel();

            DialogResult = true;
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #region Event handler
        /// <summary>
        /// Acts as OK only when the focused element's type is exactly ListBoxItem. Subclasses and
        /// other focused elements do not count.
        /// </summary>
        void Listbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (FocusManager.GetFocusedElement(this)?.GetType() == typeof(ListBoxItem))
                    OnOKButtonClick(null, null);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SomethingWentWrongWhenSelectingTheIcon_"), ex);
            }
        }

        /// <summary>
        /// "All" shows every icon outside the SCADA category, including icons with no category. Any
        /// other tag shows icons whose CatEN matches it case-insensitively (tag "abc" matches
        /// "ABC"), hides the rest, and leaves icons with a null CatEN unchanged.
        /// </summary>
        void OnIconCategoryChanged()
        {
            try
            {
                if (SelectedIconCategory == null)
                    return;

                if (SelectedIconCategory.Tag == "All")
                {                    
                    foreach (var icon in Icons)
                    {
                        if (icon.CatEN != "SCADA")
                        {
                            icon.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            icon.Visibility = Visibility.Collapsed;
                        }
                    }
                                        
                }
                else
                {
                    foreach (var icon in Icons)
                    {
                        if (icon.CatEN != null)
                        {
                            icon.Visibility = icon.CatEN.ToUpper().Equals(SelectedIconCategory.Tag.ToUpper()) ? Visibility.Visible : Visibility.Collapsed;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SomethingWentWrongWhenSelectingTheIcon_"), ex);
            }
        }

        /// <summary>
        /// The search text is matched case-insensitively as a substring. Under "All" it checks the
        /// name, the three tags and the keywords in both languages for non-SCADA icons. Under
        /// "SCADA" it checks only the name. Under any other tag it checks the same fields as "All",
        /// limited to that category. Icons outside the checked set keep their visibility, and an
        /// empty filter shows every checked icon because Contains("") is true.
        /// </summary>
        void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                if (sender is TextBox textBox)
                {
                    _filter = textBox.Text;

                    if (SelectedIconCategory.Tag == "All")
                    {

                        foreach (var icon in Icons)
                        {
                            if (icon.Name != null && icon.CatEN != null)
                            {
                                if (icon.CatEN != "SCADA")
                                {

                                    icon.Visibility = (icon.Name?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                         (icon.Tag1EN?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                         (icon.Tag2EN?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                         (icon.Tag3EN?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                         (icon.Tag1DE?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                         (icon.Tag2DE?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                         (icon.Tag3DE?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                         (icon.KeywordsEN?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                         (icon.KeywordsDE?.ToUpper().Contains(_filter.ToUpper()) ?? false)
                                        ? Visibility.Visible : Visibility.Collapsed;

                                }

                            }
                        }

                        //separate handling of "SCADA" category - since its icon and the name call match     
                        //and that category is not incedent of All

                    }

                    else if (SelectedIconCategory.Tag == "SCADA")
                    {
                        foreach (var icon in Icons)
                        {
                            if (icon.Name != null && icon.CatEN != null && icon.CatEN.ToUpper().Equals(SelectedIconCategory.Tag.ToUpper()))
                            {

                                // SCADA icons are matched by name only, and this branch applies
                                // only to icons of the SCADA category.
                                icon.Visibility = (icon.Name?.ToUpper().Contains(_filter.ToUpper()) ?? false) ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }

                    }
                    else
                    {

                        foreach (var icon in Icons)
                        {
                            if (icon.Name != null && icon.CatEN != null && icon.CatEN.ToUpper().Equals(SelectedIconCategory.Tag.ToUpper()))
                            {

                                icon.Visibility = (icon.Name?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                     (icon.Tag1EN?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                     (icon.Tag2EN?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                     (icon.Tag3EN?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                     (icon.Tag1DE?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                     (icon.Tag2DE?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                     (icon.Tag3DE?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                     (icon.KeywordsEN?.ToUpper().Contains(_filter.ToUpper()) ?? false) ||
                                     (icon.KeywordsDE?.ToUpper().Contains(_filter.ToUpper()) ?? false)
                                    ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SomethingWentWrongWhenSelectingTheIcon_"), ex);
            }
        }
        #endregion

        /// <summary>
        /// Stores the raw template, so the placeholders stay in the model and the colors are saved
        /// separately. With no selection the cast item is null, the dereference throws, the error
        /// box is shown and false is returned.
        /// </summary>
        protected override bool UpdateModel()
        {
            try
            {
                _model.IconName = ((Icon)IconList.SelectedItem).Name;
                _model.MainIcon = ((Icon)IconList.SelectedItem).GetXamlWithoutColors();
                _model.PrimaryColor = Colors[0];
                _model.SecondaryColor = Colors[1];
                _model.IconCategory = SelectedIconCategory;
                return true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SomethingWentWrongWhenSelectingTheIcon_"), ex);
                return false;
            }
        }

        // Color changed, update the icon color
        private void PropertyGridEditorNullableColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            try
            {
                // Both pickers must hold a color, so clearing either one leaves Colors unchanged.
                if (PrimaryColor == null || !PrimaryColor.SelectedColor.HasValue || SecondaryColor == null || !SecondaryColor.SelectedColor.HasValue)
                    return;

                if (!_triggerChangedEvent)
                    return;

                // Color.ToString yields the #AARRGGBB form, e.g. opaque red gives #FFFF0000, which
                // XAML accepts as a brush value.
                Colors[0] = PrimaryColor.SelectedColor.ToString();
                Colors[1] = SecondaryColor.SelectedColor.ToString();

                // Refreshing each icon makes its bindings read Xaml again, which formats it with
                // the new Colors.
                foreach (var icon in Icons)
                    icon.Refresh();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectIconDialog_SomethingWentWrongWhenChangingTheColor_"), ex);
            }
        }
    }
}
