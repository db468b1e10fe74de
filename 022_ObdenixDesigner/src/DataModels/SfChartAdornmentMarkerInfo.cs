/*
 * Holds the settings of a chart adornment marker: a symbol shape, interior and stroke colours
 * taken from the package theme, and a size. Width, height and size have separate fields and
 * properties, but every setter among them writes all three fields, so changing any one changes the
 * other two.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.UI.DesignerTemplates;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Resources = Obdenix.Resources;

namespace Obdenix.Designer.DataModels;

public class SfChartAdornmentMarkerInfo : InfoObject
{
    #region properties

    private SfChartAdornmentMarkerInfoSymbols _symbol;

    [Display(Name = nameof(Resources.SfChartAdornmentMarkerInfo_Symbol), ResourceType = typeof(Resources))]
    [ItemsSource(typeof(ControlInfoEnumItemsSource<SfChartAdornmentMarkerInfoSymbols>))]
    public SfChartAdornmentMarkerInfoSymbols Symbol
    {
        get { return _symbol; }
        set { SetProperty(value, ref _symbol); }
    }

    private string _symbolInterior;

    [Display(Name = nameof(Resources.SfChartAdornmentMarkerInfo_SymbolInterior), ResourceType = typeof(Resources))]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ProjectColor()]
    public string SymbolInterior
    {
        get { return _symbolInterior; }
        set { SetProperty(value, ref _symbolInterior); }
    }

    private string _symbolStroke;

    [Display(Name = nameof(Resources.SfChartAdornmentMarkerInfo_SymbolStroke), ResourceType = typeof(Resources))]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ProjectColor()]
    public string SymbolStroke
    {
        get { return _symbolStroke; }
        set { SetProperty(value, ref _symbolStroke); }
    }

    private double _symbolWidth;

    [Display(Order = 31, Name = nameof(Resources.SfChartAdornmentMarkerInfo_SymbolWidth), ResourceType = typeof(Resources))]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    public double SymbolWidth
    {
        get => _symbolWidth;
        // Width has no setter of its own: it goes through SymbolSize, so SymbolWidth = 12 also
        // sets SymbolHeight and SymbolSize to 12.
        set => SymbolSize = value;
    }

    private double _symbolHeight;

    [Display(Order = 32, Name = nameof(Resources.SfChartAdornmentMarkerInfo_SymbolHeight), ResourceType = typeof(Resources))]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    public double SymbolHeight
    {
        get => _symbolHeight;
        // Same as for the width: whichever of width, height or size is assigned last decides all
        // three.
        set => SymbolSize = value;
    }

    private double _symbolSize;

    public double SymbolSize
    {
        get { return _symbolSize; }
        set
        {
            // Each field is set together with the name of the property it backs, so one assignment
            // updates all three properties.
            SetProperty(value, ref _symbolHeight, nameof(SymbolHeight));
            SetProperty(value, ref _symbolWidth, nameof(SymbolWidth));
            SetProperty(value, ref _symbolSize, nameof(SymbolSize));
        }
    }

    #endregion

    #region construction

    public SfChartAdornmentMarkerInfo()
    {
        Symbol = SfChartAdornmentMarkerInfoSymbols.Diamond;

        SymbolInterior = PackageThemeService.SfChartAdornmentMarker.SymbolInterior;
        SymbolStroke = PackageThemeService.SfChartAdornmentMarker.SymbolStroke;
        // Each of these three lines sets all three sizes, so together they leave width, height and
        // size at 10.
        SymbolWidth = 10d;
        SymbolHeight = 10d;
        SymbolSize = 10d;

        // Comes last so that every default assignment above happens before the object is marked
        // unchanged.
        SetUnchanged();
    }

    #endregion

    #region overrides

    /// <summary>
    /// Returns an empty string rather than the type name.
    /// </summary>
    public override string ToString() => string.Empty;

    protected override object CloneOverride() => new SfChartAdornmentMarkerInfo();

    protected override object CloneProperties(object clone) =>
        base.CloneProperties(clone.As<SfChartAdornmentMarkerInfo>(c =>
        {
            c.Symbol = Symbol;
            c.SymbolInterior = SymbolInterior;
            c.SymbolStroke = SymbolStroke;
            c.SymbolWidth = SymbolWidth;
            c.SymbolHeight = SymbolHeight;
            // SymbolSize is assigned last, so it overwrites the width and height copied just above
            // with its own value.
            c.SymbolSize = SymbolSize;
        }));

    public override void Validate(ValidationResultCollection messages) => base.Validate(messages);

    #endregion
}
