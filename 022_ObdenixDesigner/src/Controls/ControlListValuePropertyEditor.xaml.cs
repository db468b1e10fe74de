/*
 * Lets the user pick a tabular data element as the value of a list property. On load it gathers
 * every tabular element from the project data, sorted by name, and narrows that set when the
 * template designer is active. It then feeds the set to the auto-complete list and preselects the
 * element named in the current binding value. Picking another tabular element rewrites the value
 * from that element's name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public partial class ControlListValuePropertyEditor : ControlValueBindingEditor, INotifyPropertyChanged
    {
        private DesignerBinding designerBinding;

        private DataElementInfo designerElement;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ControlListValuePropertyEditor()
        {
            InitializeComponent();
            this.Loaded += this.ControlListValuePropertyEditor_Loaded;
        }

        private void ControlListValuePropertyEditor_Loaded(object sender, RoutedEventArgs e)
        {
            DataInfo data = ObdenixProject.Package.Data;
            // Only tabular elements are offered, ordered by name so the suggestions appear
            // alphabetically.
            List<DataElementInfo> list = data.Elements.Where((DataElementInfo i) => i.GetElementCategory() == DataElementInfoCategories.Tabular).ToArray().OrderBy((DataElementInfo s) => s.Name).ToList();
            if (ObjectContext.GetCombined(ObjectContextID.TemplateDesignerActive, defaultValue: false))
            {
                if (Model is ListView2Info || Model is TileView2Info)
                {
                    // In the template designer, list and tile views accept only query list
                    // elements.
                    list.RemoveAll((DataElementInfo s) => !(s is QueryListElementInfo));
                }
                else
                {
                    ListElementInfo combined = ObjectContext.GetCombined(ObjectContextID.TemplateDesignerSource, (ListElementInfo)null);
                    if (combined != null)
                    {
                        // For other controls only the template source element is kept, compared by
                        // reference; with no source set, all tabular elements stay.
                        list.RemoveAll((DataElementInfo x) => (object)x != (object)combined);
                    }
                }
            }
            SourceList.AutoCompleteSource = list;
            // When parsing yields null, nothing is preselected and the list shows no selection.
            designerBinding = DesignerBinding.Parse((string)base.Value, true);
            if (designerBinding != null)
            {
                // A binding that names an element no longer in the data gives null here, so the
                // selection is left empty.
                designerElement = data.Elements[designerBinding.ElementName];
                if (designerElement != null)
                {
                    SourceList.SelectedItem = designerElement;
                }
            }
        }

        private void OnSourceListSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A cleared selection, or any item that is not a data element, leaves the value
            // unchanged.
            if (!(SourceList.SelectedItem is DataElementInfo dataElementInfo))
            {
                return;
            }
            // A non-tabular element leaves the value unchanged.
            if (dataElementInfo.GetElementCategory() == DataElementInfoCategories.Tabular)
            {
                base.Value = "{{{0}}}".ReplaceWith(dataElementInfo.Name);
            }
        }
    }
}
