/*
 * A ListView subclass that exposes bindable settings for its items and for a header area: a
 * per-item checkbox switch, the side of the drag handle, the header content, and the header's
 * background, foreground and margin. Each one is a dependency property, so it can be set from
 * XAML, styled or bound. The constructor points the control at a style keyed to its own type,
 * where a template can read these values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    public class PbDraggableListView : ListView
    {
        /// <summary>
        /// Defaults are no checkbox (false) and the drag handle on the Right. This PropertyMetadata
        /// carries only these defaults and has no change callbacks.
        /// </summary>
        public static readonly DependencyProperty ShowCheckboxProperty = DependencyProperty.Register(nameof(ShowCheckbox), typeof(bool), typeof(PbDraggableListView), new PropertyMetadata(false));
        public static readonly DependencyProperty DragIconPositionProperty = DependencyProperty.Register(nameof(DragIconPosition), typeof(PbDraggableListViewDragIconPosition), typeof(PbDraggableListView), new PropertyMetadata(PbDraggableListViewDragIconPosition.Right));
        
        /// <summary>
        /// Controls the visibility of the checkbox per item
        /// </summary>
        public bool ShowCheckbox
        {
            get { return (bool)GetValue(ShowCheckboxProperty); }
            set { SetValue(ShowCheckboxProperty, value); }
        }

        
        /// <summary>
        /// Controls the position of the drag handle per item
        /// </summary>
        public PbDraggableListViewDragIconPosition DragIconPosition
        {
            get { return (PbDraggableListViewDragIconPosition)GetValue(DragIconPositionProperty); }
            set { SetValue(DragIconPositionProperty, value); }
        }

        /// <summary>
        /// Defaults to null, which leaves no header element to show. This FrameworkPropertyMetadata
        /// adds no options beyond the default value.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register(
            nameof(HeaderContent), typeof(UIElement), typeof(PbDraggableListView), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// The headercontent to be displayed above the list
        /// </summary>
        public UIElement HeaderContent
        {
            get { return (UIElement)GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        // Header background
        public static readonly DependencyProperty HeaderContentBackgroundProperty = DependencyProperty.Register(
            nameof(HeaderContentBackground), typeof(Brush), typeof(PbDraggableListView), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Optional background for the HeaderContent
        /// </summary>
        public Brush HeaderContentBackground
        {
            get { return (Brush)GetValue(HeaderContentBackgroundProperty); }
            set { SetValue(HeaderContentBackgroundProperty, value); }
        }

        // Header foreground
        public static readonly DependencyProperty HeaderContentForegroundProperty = DependencyProperty.Register(
            nameof(HeaderContentForeground), typeof(Brush), typeof(PbDraggableListView), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
        /// <summary>
        /// Optional foreground for the HeaderContent
        /// </summary>
        public Brush HeaderContentForeground
        {
            get { return (Brush)GetValue(HeaderContentForegroundProperty); }
            set { SetValue(HeaderContentForegroundProperty, value); }
        }

        // Header margin
        public static readonly DependencyProperty HeaderContentMarginProperty = DependencyProperty.Register(
            nameof(HeaderContentMargin), typeof(Thickness), typeof(PbDraggableListView), new FrameworkPropertyMetadata(new Thickness(0)));
        /// <summary>
        /// Margin around the HeaderContent
        /// </summary>
        public Thickness HeaderContentMargin
        {
            get { return (Thickness)GetValue(HeaderContentMarginProperty); }
            set { SetValue(HeaderContentMarginProperty, value); }
        }

        public PbDraggableListView()
        {
            // Without this line, style lookup would keep using ListView's default style. With it,
            // the lookup uses the style keyed to PbDraggableListView.
            DefaultStyleKey = typeof(PbDraggableListView);
        }
    }
}
