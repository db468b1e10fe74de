/*
 * A templated control that shows a vector path inside a Viewbox and raises a bubbling Click routed
 * event when the left mouse button goes down on it. Its look comes from the default style keyed to
 * FlatPathButton. Data, Fill, Stroke and StrokeThickness are exposed as dependency properties for
 * that style. InitializeTemplate finds the LayoutRoot and PathBox template parts and attaches
 * mouse handlers to LayoutRoot. The hover handlers dim LayoutRoot to half opacity and then restore
 * it. Subclasses change behaviour by overriding the virtual mouse handlers or OnClick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obdenix.BuildingBlocks
{
    public class FlatPathButton : TemplatedControl
    {
        #region Dependency Properties

        /// <summary>
        /// The default geometry is parsed once, when the property is registered, and every instance
        /// that does not set Data shares it.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(Geometry), typeof(FlatPathButton),
                new FrameworkPropertyMetadata(
                    (Geometry)new GeometryConverter().ConvertFromString(
                        "M75.429,34.286H61.715v27.429H34.286v13.714h27.429v27.43h13.714v-27.43h27.429V61.715H75.429V34.286z M109.715,0H27.429    C12.28,0,0,12.281,0,27.429v82.286c0,15.149,12.28,27.429,27.429,27.429h82.286c15.149,0,27.429-12.28,27.429-27.429V27.429    C137.144,12.281,124.864,0,109.715,0z M123.43,102.858c0,11.361-9.21,20.572-20.571,20.572H34.286    c-11.361,0-20.571-9.21-20.571-20.572V34.286c0-11.361,9.21-20.572,20.571-20.572h68.573c11.361,0,20.571,9.21,20.571,20.572 V102.858z"
                        )));

        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(FlatPathButton),
                new FrameworkPropertyMetadata(Brushes.White));

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(FlatPathButton),
                new FrameworkPropertyMetadata(Brushes.DarkGray));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(FlatPathButton),
                new FrameworkPropertyMetadata(1.0));

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        #endregion Dependency Properties

        #region Routed Event

        /// <summary>
        /// The event bubbles, so an ancestor can handle clicks from any FlatPathButton inside it
        /// through ClickEvent.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FlatPathButton));

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        /// <summary>
        /// The event goes through the virtual OnClick, so a subclass can act before raising it. An
        /// override that skips the base call stops Click from being raised.
        /// </summary>
        protected void RaiseClick()
        {
            OnClick(new RoutedEventArgs(ClickEvent, this));
        }

        protected virtual void OnClick(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        #endregion

        protected Viewbox LayoutRoot { get; set; }

        protected Path PathBox { get; set; }

        public FlatPathButton()
        {
            // Selects the default style keyed to FlatPathButton. Subclasses that do not reassign
            // DefaultStyleKey, such as QuickAddButton, use this same style.
            DefaultStyleKey = typeof(FlatPathButton);
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // The template must provide a Viewbox named LayoutRoot, because the handlers below are
            // attached to it with no null check.
            LayoutRoot = GetTemplateChild("LayoutRoot") as Viewbox;
            PathBox = GetTemplateChild("PathBox") as Path;
            // TemplatedControl calls InitializeTemplate only on the first template application, so
            // these handlers are attached only once.
            LayoutRoot.MouseEnter += OnLayoutRootMouseEnter;
            LayoutRoot.MouseLeave += OnLayoutRootMouseLeave;
            LayoutRoot.MouseLeftButtonDown += OnLayoutMouseLeftButtonDown;
        }

        protected virtual void OnLayoutRootMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover feedback: the arrow cursor and half opacity. OnLayoutRootMouseLeave undoes
            // both.
            Cursor = Cursors.Arrow;
            LayoutRoot.Opacity = 0.5;
        }

        protected virtual void OnLayoutRootMouseLeave(object sender, MouseEventArgs e)
        {
            // Setting Cursor to null clears the local cursor, so the cursor falls back to what the
            // element tree provides.
            Cursor = null;
            LayoutRoot.Opacity = 1.0;
        }

        protected virtual void OnLayoutMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Click is raised on the button press itself, not on release.
            RaiseClick();
        }
    }
}
