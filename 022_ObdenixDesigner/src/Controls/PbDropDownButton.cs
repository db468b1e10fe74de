namespace Obdenix.Designer.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// A button that opens its <see cref="Menu"/> (or its context menu) below itself; it stays checked while the menu is open.
    /// </summary>
    public class PbDropDownButton : ToggleButton
    {
        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register(nameof(Menu), typeof(ContextMenu), typeof(PbDropDownButton));

        public ContextMenu Menu
        {
            get => (ContextMenu)GetValue(MenuProperty);
            set => SetValue(MenuProperty, value);
        }

        // The checked state follows the menu, not the click.
        protected override void OnToggle()
        {
        }

        protected override void OnClick()
        {
            base.OnClick();
            var menu = Menu ?? ContextMenu;
            if (menu == null || menu.IsOpen)
            {
                return;
            }

            menu.PlacementTarget = this;
            menu.Placement = PlacementMode.Bottom;
            menu.Closed -= OnMenuClosed;
            menu.Closed += OnMenuClosed;
            IsChecked = true;
            menu.IsOpen = true;
        }

        private void OnMenuClosed(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
        }
    }
}
