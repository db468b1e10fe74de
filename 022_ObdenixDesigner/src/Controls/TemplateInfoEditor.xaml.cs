using System;
using System.Linq;
using System.Collections.Generic;
using Syncfusion.Data.Extensions;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TemplateInfoEditor.xaml
/// </summary>
public partial class TemplateInfoEditor : ControlEditorBase
{
    public TemplateInfoEditor()
    {
        InitializeComponent();
    }

    public override void OnApplyTemplate()
    {
        // Width and Height are dropped before the section check below, so an AC tile template
        // leaves the size section hidden.
        var properties = PropertyInfo.GetPropertiesForGrid();

        //Remove values for AC Tiles
        if (Core.ObjectContext.Get<bool>(Core.ObjectContextID.TemplateDesignerAcTile) && PropertyInfo is DataModels.TemplateInfo)
        {
            if (properties.Contains("Width")) properties.Remove("Width");
            if (properties.Contains("Height")) properties.Remove("Height");
        }
        
        // Fixed is removed for every editor, whatever the context flag says.
        if (properties.Contains("Fixed"))
        {
            properties.Remove("Fixed");
        }

        List<string> targetList = new List<string>
        {
            "Width",
            "Height"
        };

        // Check if any of the target items are in the source list
        if (properties.Cast<string>().Intersect(targetList).Any())
        {
            WidthAndHeightSection.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
