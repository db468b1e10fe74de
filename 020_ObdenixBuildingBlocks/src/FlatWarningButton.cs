/*
 * A path button with a balloon tooltip placed above it, which opens on hover, closes on leave and
 * flips state on click. InitializeTemplate builds the tooltip once, with a TextBlock as its
 * content. ToggleToolTip fills in the text from GetWarningTextCallback and computes the offset
 * from the text width and GetZoomLevelCallback before setting IsOpen. When no zoom callback is
 * set, the zoom is taken as 1.
 */
using Obdenix.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    public class FlatWarningButton : FlatPathButton
    {
        public GetZoomLevelCallback GetZoomLevelCallback { get; set; }

        public GetWarningTextCallback GetWarningTextCallback { get; set; }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The tooltip's font and padding are set here because ToggleToolTip measures this
            // TextBlock to compute the balloon's offset.
            var warningToolTipContent = new TextBlock
            {
                FontFamily = new FontFamily("Sans Serif"),
                FontSize = 14.6667,
                Padding = new Thickness(10, 6, 10, 6),
                Foreground = Constants.BrushMenuItem,
            };

            var balloon = new BalloonToolTip
            {
                PlacementTarget = this,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Top,
                Content = warningToolTipContent,
            };

            ToolTip = balloon;
        }

        protected override void OnLayoutRootMouseEnter(object sender, MouseEventArgs e)
        {
            base.OnLayoutRootMouseEnter(sender, e);
            ToggleToolTip(true);
        }

        protected override void OnLayoutRootMouseLeave(object sender, MouseEventArgs e)
        {
            base.OnLayoutRootMouseLeave(sender, e);
            ToggleToolTip(false);
        }

        protected override void OnClick(RoutedEventArgs e)
        {
            // Flips the current state, so a click while the hover has opened the tooltip closes
            // it. Click is still raised afterwards.
            if (ToolTip is ToolTip tooltip)
            {
                ToggleToolTip(!tooltip.IsOpen);
            }

            base.OnClick(e);
        }

        protected virtual void ToggleToolTip(bool isOpen)
        {
            if (ToolTip is ToolTip tooltip)
            {
                if (tooltip.Content is TextBlock warningToolTipContent)
                {
                    var inputText = GetWarningTextCallback?.Invoke();

                    warningToolTipContent.Text = inputText.IsNullOrEmpty() ? "WARNING" : inputText;
                    var warningToolTipContentSize = TextHelper.CalculateTextSize(warningToolTipContent);

                    // Shifts the balloon left by half its estimated width, which is the text width
                    // plus 40, divided by zoom. For example, text 120 wide at zoom 2 gives (120 +
                    // 40) / 2 / 2 = 40, so HorizontalOffset is -40. Math.Ceiling rounds fractional
                    // results up first.
                    var zoomLevel = GetZoomLevelCallback?.Invoke() ?? 1.0;

                    var horzOffset = (warningToolTipContentSize.Width + 40.0) / 2.0 / zoomLevel;

                    // Placement is anchored at the fixed point (9, 3) of the button. All the
                    // placement values are set before IsOpen, so the tooltip opens at the newly
                    // computed position.
                    tooltip.PlacementRectangle = new Rect(9.0, 3.0, 0.0, 0.0);
                    tooltip.HorizontalOffset = -Math.Ceiling(horzOffset);
                    tooltip.VerticalOffset = 0.0;
                    tooltip.IsOpen = isOpen;
                }
            }
        }
    }
}
