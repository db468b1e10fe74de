using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// Represents a flat ComboBox style.
/// </summary>
public class FlatComboBox : ComboBox
{
    #region Dependency Properties
    /// <summary>
    /// DependencyProperty for the ArrowBrush property.
    /// </summary>
    public static readonly DependencyProperty ArrowBrushProperty = DependencyProperty.Register("ArrowBrush", typeof(Brush), typeof(FlatComboBox), new FrameworkPropertyMetadata(Brushes.DarkGray));

    public Brush ArrowBrush
    {
        get { return (Brush)GetValue(ArrowBrushProperty); }
        set { SetValue(ArrowBrushProperty, value); }
    }
    #endregion

    #region Properties
    protected Border Highlight { get; set; }
    protected Popup Popup { get; set; }
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="FlatComboBox"/> class.
    /// </summary>
    public FlatComboBox()
    {
        // A MinHeight set in code has local priority, so setters in a style cannot override it;
        // only another local value can.
        this.DefaultStyleKey = typeof(FlatComboBox);

        // workaround set via code s.t. a designer can't screw up this control by setting ad-hoc values that overrule the template
        this.MinHeight = 18;
    }

    /// <summary>
    /// When overridden in a derived class, is invoked whenever application code or 
    /// internal processes (such as a rebuilding layout pass) call 
    /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        Highlight = GetTemplateChild("Highlight") as Border;
        // The template must supply "Highlight" and "Popup" parts; a missing Popup throws on the
        // next line.
        Popup = GetTemplateChild("Popup") as Popup;
        Popup.CustomPopupPlacementCallback = PlacePopup;
    }

    #region Event handlers
    /// <summary>
    /// Virtual, unlike the colour picker, so derived boxes can replace the centring. The offset is
    /// added on both axes. For example, a popup 30 wider than the box starts 15 to the left.
    /// </summary>
    protected virtual CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
    {
        if (popupSize.Width > targetSize.Width)
        {
            // to center the dropdown, we need to move it to the left
            double dx = (popupSize.Width - targetSize.Width) / 2;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(new Point(-dx + offset.X, targetSize.Height + offset.Y), PopupPrimaryAxis.Vertical) };
        }
        else
        {
            // to center the dropdown, we need to move it to the right by dx
            double dx = (targetSize.Width - popupSize.Width) / 2;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(new Point(dx + offset.X, targetSize.Height + offset.Y), PopupPrimaryAxis.Vertical) };
        }
    }
    #endregion

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Keys that the shared helper rejects never reach ComboBox, so its selection and opening
        // behaviour does not run for them.
        if (DropDownKeyboardHelper.ShouldIgnoreKey(this, e))
        {
            return;
        }

        base.OnKeyDown(e);
    }

    protected override void OnTextInput(TextCompositionEventArgs e)
    {
        // Text input is dropped as a whole when the helper says so, which blocks the
        // search-as-you-type feature of ComboBox.
        if (DropDownKeyboardHelper.ShouldIgnoreTextInput(this))
        {
            return;
        }

        base.OnTextInput(e);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        // This needs a template with a "Highlight" part; OnApplyTemplate must have run before the
        // pointer first enters.
        Highlight.Visibility = Visibility.Visible;
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        Highlight.Visibility = Visibility.Hidden;
        base.OnMouseLeave(e);
    }
}
