/*
 * Supplies a ConditionDataSourceSelector as the editor for a condition's value, with its
 * ConditionValue two-way bound by the base class.
 */
using System.Windows;
using System.Windows.Data;

namespace Obdenix.Designer.Controls;

internal class ConditionDataSourceSelectorEditor : ConditionEditor<ConditionDataSourceSelector>
{
    protected override ConditionDataSourceSelector CreateEditor()
    {
        var ds = new ConditionDataSourceSelector(ignoreTemplateDesignerActivity: true);
        // Each of the three bindings searches up to the nearest Window and reads properties of
        // that window's DataContext. Row-index use and its default both follow
        // TemplateDesignerActive, and the default source name follows TemplateDesignerSourceName.
        var window = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) };
        ds.SetBinding(ConditionDataSourceSelector.EnableUseRowIndexProperty,
            new Binding("DataContext.TemplateDesignerActive") { RelativeSource = window });
        ds.SetBinding(ConditionDataSourceSelector.IsRowIndexSelectedByDefaultProperty,
            new Binding("DataContext.TemplateDesignerActive") { RelativeSource = window });
        ds.SetBinding(ConditionDataSourceSelector.DefaultDataSourceNameProperty,
            new Binding("DataContext.TemplateDesignerSourceName") { RelativeSource = window });
        return ds;
    }

    protected override void SetValueDependencyProperty()
    {
        ValueProperty = ConditionDataSourceSelector.ConditionValueProperty;
    }
}
