/*
 * Combo box that offers the name of every list element in the current project, sorted by name, and
 * applies the property-grid combo box style when its template is applied.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    class ChartsListSourceEditor : System.Windows.Controls.ComboBox
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.Style = (Style) this.FindResource("ComboBoxPropertyGridStyle");
            // The list is read from the project when the template is applied and is not kept in
            // step with the project afterwards.
            this.ItemsSource = GetItemSource();
        }

        private static IEnumerable GetItemSource()
        {
            var project = ObdenixProject.Package.Data.Elements;
            // The query is lazy, so Elements is read when the combo box enumerates it.
            return project.Where(e => e is ListElementInfo)
                .OrderBy(e => e.Name)
                .Select(e => e.Name);
        }

        public ChartsListSourceEditor()
        {
        }
    }
}
