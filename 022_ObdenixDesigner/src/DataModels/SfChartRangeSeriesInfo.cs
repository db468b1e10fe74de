/*
 * Abstract cartesian-series model that adds a low and a high column binding path to the base
 * series settings. Each override calls the base first and then handles the two paths. Cloning
 * copies them. Validation reports a separate error for each path that is null or empty. The
 * property grid lists them after the base names. XAML output writes them as "Low" and "High"
 * attributes after the base attributes.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

abstract class SfChartRangeSeriesInfo : SfChartCartesianSeriesInfo
{
    private string _lowBindingPath;
    private string _highBindingPath;

    /// <summary>
    /// Gets or sets the low bounds binding path
    /// </summary>
    [Display(Name = "_General_LowBindingColumn", GroupName = "_General_General", Order = 2, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(ChartsYAxisListSourceEditor), typeof(ChartsYAxisListSourceEditor))]
    public string LowBindingPath
    {
        get => _lowBindingPath;
        set => SetProperty(value, ref _lowBindingPath, nameof(LowBindingPath));
    }  

    /// <summary>
    /// Gets or sets the High bounds binding path
    /// </summary>
    [Display(Name = "_General_HighBindingColumn", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(ChartsYAxisListSourceEditor), typeof(ChartsYAxisListSourceEditor))]
    public string HighBindingPath
    {
        get => _highBindingPath;
        set => SetProperty(value, ref _highBindingPath, nameof(HighBindingPath));
    }

    protected override object CloneProperties(object clone)
    {
        // The lambda sets both paths on the clone viewed as SfChartRangeSeriesInfo, and its result
        // goes to the base method so the inherited properties are copied too.
        return base.CloneProperties(clone.As<SfChartRangeSeriesInfo>(c =>
        {
            c.LowBindingPath = LowBindingPath;
            c.HighBindingPath = HighBindingPath;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // The index and display name come from the shared object context so the message can say
        // which series failed. Both checks add errors instead of throwing, so one pass can report
        // a missing low path and a missing high path together.
        var seriesIndex = ObjectContext.Get<int>("SeriesIndex");
        var seriesDisplayName = ObjectContext.Get<string>("SeriesDisplayName");

        if (LowBindingPath.IsNullOrEmpty())
        {
            messages.AddError(ResourcesHelper.GetValue("_General_LowBindingColumnPropertyOfThe_0_Series_1_IsNotValid_", seriesIndex, seriesDisplayName));
        }

        if (HighBindingPath.IsNullOrEmpty())
        {
            messages.AddError(ResourcesHelper.GetValue("_General_HighBindingColumnPropertyOfThe_0_Series_1_IsNotValid_", seriesIndex, seriesDisplayName));
        }        
    }

    public override IList GetPropertiesForGrid(bool isDragging = false)
    {
        var list = base.GetPropertiesForGrid(isDragging);
        // Appending to the list the base returns keeps every inherited grid property and adds the
        // two range paths to it.
        list.Add(nameof(LowBindingPath));
        list.Add(nameof(HighBindingPath));
        return list;
    }

    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
    {
        base.WriteXmlAttributesForStartElement(writer);

        // These attributes must follow the base attributes on the same start element and come
        // before any child element is written, because an XmlTextWriter cannot add attributes once
        // element content has started.
        writer.WriteAttributeString("Low", LowBindingPath);
        writer.WriteAttributeString("High", HighBindingPath);
    }
}
