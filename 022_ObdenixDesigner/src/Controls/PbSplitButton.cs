/*
 * A toggle button with an icon, icon size, corner radius and an attached context menu.
 * MainButtonEnabled can suppress its main click without disabling the whole control. When a menu
 * is assigned, OnMenuChanged copies the button's DataContext onto it so the menu's bindings
 * resolve against the same data as the button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Represents a Obdenix split button that extends the ToggleButton class.
    /// </summary>
    public class PbSplitButton : ToggleButton
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(string), typeof(PbSplitButton), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(PbSplitButton), new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// AffectsMeasure makes a change to the icon width trigger a new layout measure of the
        /// button. IconHeight below works the same way.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty = 
            DependencyProperty.Register("IconWidth", typeof(double), typeof(PbSplitButton), new FrameworkPropertyMetadata(18.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty IconHeightProperty = 
            DependencyProperty.Register("IconHeight", typeof(double), typeof(PbSplitButton), new FrameworkPropertyMetadata(18.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty MainButtonEnabledProperty =
            DependencyProperty.Register("MainButtonEnabled", typeof(bool), typeof(PbSplitButton), new PropertyMetadata(true));

        /// <summary>
        /// OnMenuChanged runs each time a different menu is assigned.
        /// </summary>
        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register("Menu", typeof(ContextMenu), typeof(PbSplitButton), new UIPropertyMetadata(null, OnMenuChanged));
        
        /// <summary>
        /// This controls PbSplitButton.
        /// </summary>
        public PbSplitButton()
        {
            // Setting the key per instance makes WPF apply the style keyed by PbSplitButton
            // instead of the ToggleButton style.
            DefaultStyleKey = typeof(PbSplitButton);
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        public bool MainButtonEnabled
        {
            get { return (bool)GetValue(MainButtonEnabledProperty); }
            set { SetValue(MainButtonEnabledProperty, value); }
        }

        public ContextMenu Menu
        {
            get { return (ContextMenu)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var splitButton = (PbSplitButton)d;
            // NewValue is null when the menu is cleared, and the null check then skips the copy.
            var contextMenu = (ContextMenu)e.NewValue;
            if (contextMenu != null)
            {
                // The DataContext is copied only at the moment the menu is assigned. This code
                // does not update the menu if the button's DataContext changes later.
                contextMenu.DataContext = splitButton.DataContext; // better bindings with this
            }
        }

        protected override void OnClick()
        {
            // When MainButtonEnabled is false, the base OnClick is skipped, so IsChecked does not
            // toggle and Click and Command are not raised.
            if (MainButtonEnabled)
                base.OnClick();
        }
    }
}
