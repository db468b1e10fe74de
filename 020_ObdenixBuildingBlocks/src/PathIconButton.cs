/*
 * A FrameworkElement that behaves as a hover-aware button. Entering the mouse sets IsHighlighted,
 * lowers Opacity to GetHighlightOpacity and forces a redraw; leaving clears the flag and restores
 * full opacity. It exposes a bubbling Click routed event. RaiseClick builds the event args and
 * passes them through the overridable OnClick, and since RaiseClick is protected, firing Click is
 * up to derived types. GetBrush supplies a default dark grey for subclasses that draw.
 */
#nullable enable

using System.Windows;
using System.Windows.Media;

using Obdenix.Common;

namespace Obdenix.BuildingBlocks
{
    public class PathIconButton : FrameworkElement
    {
        /// <summary>
        /// Defaults to false and is changed by the mouse enter and leave handlers.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(PathIconButton),
                new FrameworkPropertyMetadata(false));
        public bool IsHighlighted
        {
            get => (bool)GetValue(IsHighlightedProperty);
            set => SetValue(IsHighlightedProperty, value);
        }

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PathIconButton));
        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }
        protected void RaiseClick()
        {
            var e = new RoutedEventArgs(ClickEvent, this);
            OnClick(e);
        }
        /// <summary>
        /// Overrides that skip the base call stop the Click event from being raised.
        /// </summary>
        protected virtual void OnClick(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            this.IsHighlighted = true;
            this.Opacity = GetHighlightOpacity();
            // Forces a re-render so that drawing depending on IsHighlighted updates immediately.
            this.InvalidateVisual();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            this.IsHighlighted = false;
            this.Opacity = 1;
            this.InvalidateVisual();
            base.OnMouseLeave(e);
        }

        protected virtual Brush GetBrush()
        {
            return Brushes.DarkGray;
        }

        /// <summary>
        /// The opacity used while hovered; 0.5 renders the button half transparent.
        /// </summary>
        protected virtual double GetHighlightOpacity()
        {
            return 0.5;
        }
    }
}
