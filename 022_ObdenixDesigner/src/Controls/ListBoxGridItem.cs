/*
 * A grid with one row for list entries. It holds an icon in a fixed 21-pixel column, text filling
 * the middle column, and a menu button in an auto-sized column. The button is shown only while the
 * pointer is over a row that has a menu. The connection constructor fills the icon and text from
 * the connection and stores the connection in Tag. Setting Text or IconPath redraws the row
 * through change callbacks that call UpdateText and UpdateIcon.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public class ListBoxGridItem : Grid
    {
        #region Members

        public static readonly DependencyProperty IconPathProperty;

        public static readonly DependencyProperty TextProperty;

        private TextBlock _textBlock;
        private DisplayImageOrIcon _image;
        private ValriMexButton _menuButton;
        private ContextMenu _buttonContextMenu;

        #endregion

        #region Constructors

        static ListBoxGridItem()
        {
            // Both change callbacks pass the old and new values on to virtual methods, which
            // redraw the matching child.
            IconPathProperty = DependencyProperty.Register(nameof(IconPath), typeof(string), typeof(ListBoxGridItem), new PropertyMetadata(string.Empty, OnIconPathPropertyChanged));
            TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ListBoxGridItem), new PropertyMetadata(string.Empty, TextPropertyChanged));
        }

        /// <summary>
        /// Builds a row with no text, no icon and no menu.
        /// </summary>
        public ListBoxGridItem() : this(string.Empty, string.Empty)
        {

        }

        /// <summary>
        /// A row for a connection: its icon and name, the connection in <see cref="FrameworkElement.Tag"/>,
        /// and the menu of its button (none when <paramref name="contextMenu"/> is null).
        /// </summary>
        public ListBoxGridItem(ConnectionManager.ConnectionInfo connection, ContextMenu contextMenu)
            : this(connection?.Name ?? string.Empty, connection?.GetType().GetDisplayIcon() ?? string.Empty)
        {
            Tag = connection;
            ButtonContextMenu = contextMenu;
        }

        /// <summary>
        /// Text and icon passed to this constructor are drawn directly and are not stored in Text
        /// or IconPath, so both properties keep their empty values for connection rows.
        /// </summary>
        private ListBoxGridItem(string text, string path)
        {
            DefaultStyleKey = typeof(ListBoxGridItem);

            IconPath = string.Empty;

            // The row is fixed at 26 pixels, and the three columns hold the image, the text and
            // the menu button in that order.
            RowDefinitions.Add(new RowDefinition { MinHeight = 26, MaxHeight = 26 });
            ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 21, MaxWidth = 21 });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Children are added in the order image, text, button. Each Create method does nothing
            // once its child exists, so the Update calls cannot add a second copy.
            CreateImage();
            UpdateIcon(path);

            CreateTextBlock();
            UpdateText(text);

            CreateMenuButton();

            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        #endregion

        #region Methods - Public 

        /// <summary>
        /// Image Path
        /// </summary>
        public string IconPath
        {
            get => (string)GetValue(IconPathProperty);
            set => SetValue(IconPathProperty, value);
        }

        private static void OnIconPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ListBoxGridItem)d)?.OnIconPathChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnIconPathChanged(string oldValue, string newValue)
        {
            UpdateIcon(newValue);
        }

        /// <summary>
        /// Text
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ListBoxGridItem)d).TextChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void TextChanged(string oldValue, string newValue)
        {
            UpdateText(newValue);
        }

        /// <summary>
        /// Sets the same menu as the row's own right-click ContextMenu and as the menu the button
        /// opens; null removes both.
        /// </summary>
        public ContextMenu ButtonContextMenu
        {
            get => _buttonContextMenu;
            set
            {
                ContextMenu = value;
                _buttonContextMenu = value;
            }
        }

        #endregion

        #region Methods - Protected 

        protected void UpdateIcon(string path)
        {
            // An image that shows something is cleared; otherwise CreateImage makes sure the image
            // exists, adding it only the first time. Either way, a null or empty path leaves the
            // icon blank.
            if (_image?.Source != null)
            {
                _image.Source = null;
            }
            else
            {
                CreateImage();
            }

            if (!string.IsNullOrEmpty(path))
            {
                _image.Source = path;
            }
        }

        protected void UpdateText(string text)
        {
            // A TextBlock's Text starts as an empty string, so the else branch runs only before
            // the block has been created. Null or empty text leaves the row blank.
            if (_textBlock?.Text != null)
            {
                _textBlock.Text = string.Empty;
            }
            else
            {
                CreateTextBlock();
            }

            if (!string.IsNullOrEmpty(text))
            {
                _textBlock.Text = text;
            }
        }

        #endregion

        #region Methods - Private 

        private void CreateImage()
        {
            if (_image == null)
            {
                _image = new DisplayImageOrIcon();

                Children.Add(_image);
                SetColumn(_image, 0);
            }
        }

        private void CreateTextBlock()
        {
            if (_textBlock == null)
            {
                _textBlock = new TextBlock();

                Children.Add(_textBlock);
                SetColumn(_textBlock, 1);
            }
        }

        private void CreateMenuButton()
        {
            if (_menuButton == null)
            {
                _menuButton = new ValriMexButton();

                _menuButton.Icon = "pb_icon_menu";
                // The button stays hidden until OnMouseEnter finds a menu to show.
                _menuButton.Visibility = Visibility.Collapsed;
                _menuButton.Click += OnMenuButtonClick;

                Children.Add(_menuButton);
                SetColumn(_menuButton, 2);
            }
        }

        private void OnMenuButtonClick(object sender, RoutedEventArgs args)
        {
            if (ButtonContextMenu != null)
            {
                // The menu opens anchored to the clicked button; a sender that is not a Button
                // leaves the target null.
                ButtonContextMenu.PlacementTarget = sender as Button;
                ButtonContextMenu.IsOpen = true;
            }
        }

        private void OnMouseEnter(object sender, System.EventArgs args)
        {
            // Rows without a menu never show the button.
            if (ButtonContextMenu != null)
            {
                _menuButton.Visibility = Visibility.Visible;
            }
        }

        private void OnMouseLeave(object sender, System.EventArgs args)
        {
            // The button is collapsed on every leave, whether or not the row has a menu.
            _menuButton.Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
