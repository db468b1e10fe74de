/*
 * Combo box listing the names of the project's ListElementInfo data elements. The list is rebuilt
 * from the current package each time the template is applied.
 */
using System.Collections;
using System.Linq;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

internal class ListSourceEditor : ComboBox
{
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        ItemsSource = CreateItemsSource();
    }

    IEnumerable CreateItemsSource()
    {
        // Returns a deferred LINQ query that runs when the ComboBox enumerates its items.
        return Core.ObdenixProject.Package.Data.Elements
                .Where(e => e is DataModels.ListElementInfo)
                .Select(e => e.Name);
    }
}
