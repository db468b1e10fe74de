using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Balloon tooltip that is centered below the target element.
/// </summary>
internal class BalloonToolTip : ToolTip
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BalloonToolTip"/> class.
    /// </summary>
    public BalloonToolTip()
    {
        DefaultStyleKey = typeof(BalloonToolTip);
        Placement = PlacementMode.Custom;
    }

    /// <summary>
    /// When overridden in a derived class, is invoked whenever application code or internal
    /// processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.
    /// In simplest terms, this means the method is called just before a UI element displays in
    /// an application. For more information, see Remarks.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Setting the callback here takes effect only because the constructor already chose
        // PlacementMode.Custom.
        CustomPopupPlacementCallback = PlacePopup;
    }

    /// <summary>
    /// Placement callback.
    /// </summary>
    /// <param name="popupSize">Size of the popup.</param>
    /// <param name="targetSize">Size of the target.</param>
    /// <param name="offset">Offset.</param>
    /// <returns>Custom popup placement.</returns>
    protected virtual CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, System.Windows.Point offset)
    {
        if (popupSize.Width > targetSize.Width)
        {
            // The popup is wider than the target, so it is shifted left by half the excess. For
            // example, popup 100 and target 60 give -20.
            var relativeOffsetLeft = (popupSize.Width - targetSize.Width) / 2;
            // The popup sits 3 pixels below the target's bottom edge.
            var pointR = new System.Windows.Point(-relativeOffsetLeft + offset.X, targetSize.Height + offset.Y + 3);

            // Vertical primary axis: if the popup goes off screen, it is flipped above the target
            // instead of being shifted sideways.
            return [new CustomPopupPlacement(pointR, PopupPrimaryAxis.Vertical)];
        }
        else
        {
            // The popup is narrower than or equal to the target, so it is shifted right by half
            // the spare width. Equal widths give 0.
            var relativeOffsetLeft = (targetSize.Width - popupSize.Width) / 2;
            var pointL = new System.Windows.Point(relativeOffsetLeft + offset.X, targetSize.Height + offset.Y + 3);

            return [new CustomPopupPlacement(pointL, PopupPrimaryAxis.Vertical)];
        }
    }
}
