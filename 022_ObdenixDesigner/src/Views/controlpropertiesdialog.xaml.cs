/*
 * Edits the properties of a designer control one at a time, listing those marked with
 * ControlPropertiesDialogAttribute and hosting the editor type that attribute names. Selecting a
 * property creates a fresh editor, seeded from a static cache of pending values keyed by
 * PropertyInfo. ValueChanged and property switches write the editor's value back into that cache.
 * OK makes UpdateModel copy every cached value onto the model by reflection. Because the cache is
 * static it is shared by all instances and is cleared each time a dialog loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PropertyInfo = System.Reflection.PropertyInfo;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Helpers;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Controls;
using System.ComponentModel;
using System.Collections;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;

namespace Obdenix.Designer.Views
{
    /// <summary>
    /// Interaction logic for ControlPropertiesDialog.xaml
    /// </summary>
    internal partial class ControlPropertiesDialog : ModelDialog<ControlInfo>, INotifyPropertyChanged
    {
        /// <summary>
        /// Pending values per property; only properties whose editor was opened get an entry, so
        /// only those are written back, and editors also receive this map as ControlInfoProperties.
        /// </summary>
        private static readonly Dictionary<PropertyInfo, object> _properties = new Dictionary<PropertyInfo, object>();
        /// <summary>
        /// The selected designer controls of exactly the primary selection's type; here it only
        /// feeds the count in the title.
        /// </summary>
        private static IList<DesignerControl> _multipleSelectionControls;

        private string _controlName;
        public string ControlName
        {
            get { return this._controlName; }
            set
            {
                this._controlName = value;
                this.OnPropertyChanged(nameof(ControlName));
            }
        }

        private IList<PropertyInfo> _controlProperties;
        public IList<PropertyInfo> ControlProperties
        {
            get { return this._controlProperties; }
            set
            {
                this._controlProperties = value;
                this.OnPropertyChanged(nameof(ControlProperties));
            }
        }

        private PropertyInfo _selectedProperty;
        public PropertyInfo SelectedProperty
        {
            get => this._selectedProperty;
            set
            {
                // Before switching, the outgoing editor's value is saved, which assumes
                // DialogContent still holds that property's editor; properties never opened have
                // no entry and are skipped.
                if (_selectedProperty != null && _properties.ContainsKey(_selectedProperty)) //keep the value last property but do not hold the new one yet so case of changing position of another control or item will not cause issues
                {
                    //we should store the values here when switching property in gridview
                    var selectedProperty = this.DialogContent.Content as ControlValueBindingEditor;
                    _properties[_selectedProperty] = selectedProperty.Value; //hold the prev property value
                }

                this._selectedProperty = value;

                this.OnPropertyChanged(nameof(SelectedProperty));
            }
        }

        /// <summary>
        /// Pending value for the selected property, or null when none is selected or its editor has
        /// not been opened yet.
        /// </summary>
        public object SelectedPropertyValue
        {
            get
            {
                if (_selectedProperty != null && _properties.ContainsKey(_selectedProperty))
                {
                    return _properties?[_selectedProperty];
                }

                return null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Name of the property to open first, set only by the two-argument constructor.
        /// </summary>
        private readonly string _defaultPropertyName = string.Empty;

        public ControlPropertiesDialog(ControlInfo model) : base(model)
        {
            this.InitializeComponent();
        }

        public ControlPropertiesDialog(ControlInfo model, string defaultPropertyName) : this(model)
        {
            this._defaultPropertyName = defaultPropertyName;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Clearing first drops values left in the static cache by an earlier dialog.
                _properties.Clear();

                var controlName = Model?.GetDisplayName(true) ?? string.Empty;
                var controlTypeLocaleKey = Model?.GetLocalizedResourceKey();

                // Only selected items of the primary item's exact type are counted; with three
                // text boxes and a label selected, and a text box as primary, the title reads "3 …
                // controls".
                var primarySelectionType = MainWindow.Current.Designer.SelectedItem.GetType();

                _multipleSelectionControls = MainWindow.Current.Designer.SelectedItems
                    .Where(i => i.GetType() == primarySelectionType)
                    .Cast<DesignerControl>()
                    .ToList();


                if ((_multipleSelectionControls?.Count ?? 0) > 1)
                {
                    // Without a locale key the type name is used with "Info" removed, so
                    // "LabelInfo" becomes "Label".
                    string controlType = !string.IsNullOrEmpty(controlTypeLocaleKey)
                        ? ResourcesHelper.GetValue(controlTypeLocaleKey)
                        : Model.GetType().Name.Replace("Info", string.Empty);

                    controlName = $"{_multipleSelectionControls?.Count ?? 0} {controlType} controls";
                }

                //set control name

                ControlName = controlName;

                //get useful properties

                var shownProperties = Model.GetPropertiesForGrid(false);
                // Keeps attributed properties that the grid also shows, ordered by Display order;
                // a property without DisplayAttribute yields a null key, which sorts before any
                // number.
                ControlProperties = Model.GetType().GetProperties()
                    .Where(prop => Attribute.IsDefined(prop, typeof(ControlPropertiesDialogAttribute)) && shownProperties.IndexOf(prop.Name) > -1)
                    .OrderBy(prop => prop.GetCustomAttribute<DisplayAttribute>()?.GetOrder()).ToList();

                if (ControlProperties.Count > 0)
                {
                    // An explicit default name wins, then the last property marked
                    // DefaultDialogAttribute, then the first property; a default name not in the
                    // list leaves nothing selected.
                    var propertyToBeSelected = this.ControlProperties.LastOrDefault(prop => Attribute.IsDefined(prop, typeof(DefaultDialogAttribute)));

                    if (propertyToBeSelected != null && string.IsNullOrEmpty(_defaultPropertyName))
                    {
                        this.SelectedProperty = propertyToBeSelected;
                    }
                    else if (!string.IsNullOrEmpty(_defaultPropertyName))
                    {
                        var selectedPropertyInfo = this.ControlProperties.Where(p => p.Name == _defaultPropertyName).FirstOrDefault();
                        if (selectedPropertyInfo != null)
                        {
                            this.SelectedProperty = selectedPropertyInfo;
                        }
                    }
                    else
                    {
                        this.SelectedProperty = this.ControlProperties[0];
                    }
                }
            });
        }

        /// <summary>
        /// Throws when the attribute or its editor type is missing or the editor type is not a
        /// ControlValueBindingEditor. The editor starts from the model's value, but a cached value
        /// replaces it, so returning to a property shows the edit in progress.
        /// </summary>
        private void SetPropertyUserControl()
        {
            // get the control property editor dialog from attributes
            var attribute = SelectedProperty.GetCustomAttributes(true).OfType<ControlPropertiesDialogAttribute>().FirstOrDefault();
            if (attribute == null || attribute.EditorType == null || !attribute.EditorType.InheritsOrImplements(typeof(ControlValueBindingEditor)))
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("ControlPropertiesDialog_EditorTypeIsNotDefinedCorrectly_"));
            }

            // show the control property editor dialog
            var editor = Activator.CreateInstance(attribute.EditorType) as ControlValueBindingEditor;

            if (editor != null)
            {
                editor.Model = this.Model;
                var value = this.SelectedProperty.GetValue(this.Model);

                if (value != null)
                {
                    editor.Value = value;
                }

                if (attribute.DataType != null)
                {
                    editor.DataInfoType = attribute.DataType;
                }

                editor.IgnoreDatasources = attribute.IgnoreDatasources;
                editor.ControlInfoProperties = ControlPropertiesDialog._properties;

                //the below code is needed for switching back on the Grid View properties editor 
                if (!ControlPropertiesDialog._properties.ContainsKey(SelectedProperty))
                {
                    ControlPropertiesDialog._properties.Add(SelectedProperty, editor.Value);

                }
                else
                {
                    editor.Value = ControlPropertiesDialog._properties[SelectedProperty];
                }

                editor.ValueChanged += this.Editor_ValueChanged;

                this.DialogContent.Content = editor;
            }
        }

        /// <summary>
        /// Updates the cache only when the property already has an entry, which
        /// SetPropertyUserControl creates before subscribing.
        /// </summary>
        private void Editor_ValueChanged(object sender, EventArgs e)
        {
            var selectedProperty = sender as ControlValueBindingEditor;

            if (ControlPropertiesDialog._properties.ContainsKey(this.SelectedProperty))
            {
                ControlPropertiesDialog._properties[this.SelectedProperty] = selectedProperty.Value;
            }
        }

        /// <summary>
        /// Every selection change builds a new editor for the selected property.
        /// </summary>
        private void PropertiesListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.SetPropertyUserControl();
        }

        /// <summary>
        /// Writes every cached entry, including unchanged ones that still hold the original value,
        /// and always reports success.
        /// </summary>
        protected override bool UpdateModel()
        {
            foreach (var property in ControlPropertiesDialog._properties)
            {
                property.Key.SetValue(this.Model, property.Value);
            }

            return true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateModel();

            base.OnOKButtonClick(sender, e);
        }

        /// <summary>
        /// Closes without UpdateModel; the cached values are discarded when the next dialog loads.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        /// <summary>
        /// Casts the pending value to T, returning default for null or another type; a cached int 5
        /// gives 5 for int and null for string.
        /// </summary>
        public T GetSelectedPropertyValue<T>()
        {
            var value = this.SelectedPropertyValue;

            return value is T ? (T)value : default(T);
        }
    }
}
