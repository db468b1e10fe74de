using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// Represents a ComboBox style.
/// </summary>
public class FlatColourPicker : ComboBox
{
    #region Dependency Properties
    /// <summary>
    /// DependencyProperty for the ArrowBrush property.
    /// </summary>
    public static readonly DependencyProperty ArrowBrushProperty = DependencyProperty.Register("ArrowBrush", typeof(Brush), typeof(FlatColourPicker), new FrameworkPropertyMetadata(Brushes.DarkGray));

    /// <summary>
    /// Brush for the dropdown arrow; it defaults to dark grey.
    /// </summary>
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
    /// Initializes a new instance of the <see cref="FlatColourPicker"/> class.
    /// </summary>
    public FlatColourPicker()
    {
        this.DefaultStyleKey = typeof(FlatColourPicker);
    }

    /// <summary>
    /// When overridden in a derived class, is invoked whenever application code or 
    /// internal processes (such as a rebuilding layout pass) call 
    /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Both parts are required. Without them the null Popup throws here, and a missing
        // Highlight throws on mouse enter or leave.
        Highlight = GetTemplateChild("Highlight") as Border;
        Popup = GetTemplateChild("Popup") as Popup;
        Popup.CustomPopupPlacementCallback = PlacePopup;
    }

    /// <summary>
    /// The popup is centred horizontally below the box. For example, a 200-wide popup under a
    /// 120-wide box is shifted left by 40; a 80-wide popup is shifted right by 20.
    /// </summary>
    private CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
    {
        if (popupSize.Width > targetSize.Width)
        {
            // to center the dropdown, we need to move it to the left
            double dx = (popupSize.Width - targetSize.Width) / 2;
            // Y is the target height, so the popup sits just below the box. The vertical primary
            // axis lets WPF flip it above the box when there is no room below.
            return new CustomPopupPlacement[] { new CustomPopupPlacement(new Point(-dx + offset.X, targetSize.Height + offset.Y), PopupPrimaryAxis.Vertical) };
        }
        else
        {
            // to center the dropdown, we need to move it to the right by dx
            double dx = (targetSize.Width - popupSize.Width) / 2;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(new Point(dx + offset.X, targetSize.Height + offset.Y), PopupPrimaryAxis.Vertical) };
        }
    }

    #region Mouse and Key Events
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // The helper can suppress key handling, so the ComboBox's own navigation does not run for
        // those keys.
        if (DropDownKeyboardHelper.ShouldIgnoreKey(this, e))
        {
            return;
        }

        base.OnKeyDown(e);
    }

    protected override void OnTextInput(TextCompositionEventArgs e)
    {
        if (DropDownKeyboardHelper.ShouldIgnoreTextInput(this))
        {
            return;
        }

        base.OnTextInput(e);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        // The highlight uses Hidden rather than Collapsed, so it keeps its layout space and
        // hovering never shifts the layout.
        Highlight.Visibility = Visibility.Visible;
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        Highlight.Visibility = Visibility.Hidden;
        base.OnMouseLeave(e);
    }
    #endregion
}
