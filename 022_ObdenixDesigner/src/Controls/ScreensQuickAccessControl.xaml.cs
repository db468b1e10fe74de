/*
 * Shows the current screen's title in the designer toolbar, with first, previous, next and last
 * buttons and a drop-down menu listing every screen of the package. The view model is taken from
 * the main window when the control is loaded. Once IsDesignerLoadedAndShown turns true, LoadData
 * copies the view model's screen index and refreshes the name and menu. Navigation requests go to
 * the main window rather than changing CurrentScreenIndex directly. A refresh happens when
 * CurrentScreenIndex changes or Reload is called.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Controls
{
    public partial class ScreensQuickAccessControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until Loaded fires; LoadData, UpdateScreenName and the navigation handlers read it,
        /// so they depend on the control having been loaded.
        /// </summary>
        MainWindowViewModel _viewModel;

        #region Screen Index

        /// <summary>
        /// Defaults to 0; a change runs UpdateScreenName through CurrentScreenIndexChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentScreenIndexProperty = DependencyProperty.Register(
            nameof(CurrentScreenIndex), typeof(int), typeof(ScreensQuickAccessControl),
            new FrameworkPropertyMetadata(0, CurrentScreenIndexPropertyChanged));

        public int CurrentScreenIndex
        {
            get { return (int)GetValue(CurrentScreenIndexProperty); }
            set { SetValue(CurrentScreenIndexProperty, value); }
        }

        private static void CurrentScreenIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScreensQuickAccessControl)d).CurrentScreenIndexChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void CurrentScreenIndexChanged(int oldValue, int newValue)
        {
            if (newValue != oldValue)
            {
                UpdateScreenName();
            }
        }

        #endregion

        #region Screen Name

        private string _screenName;

        public string ScreenName
        {
            get
            {
                return _screenName;
            }
            set
            {
                _screenName = value;
                OnPropertyChanged(nameof(ScreenName));
            }
        }

        #endregion Screen Name

        #region Screen Loaded

        /// <summary>
        /// Only a change to true loads data; a change to false does nothing.
        /// </summary>
        public static readonly DependencyProperty IsDesignerLoadedAndShownProperty = DependencyProperty.Register(
            nameof(IsDesignerLoadedAndShown), typeof(bool), typeof(ScreensQuickAccessControl),
            new FrameworkPropertyMetadata(false, IsDesignerLoadedAndShownPropertyChanged));

        public bool IsDesignerLoadedAndShown
        {
            get { return (bool)GetValue(IsDesignerLoadedAndShownProperty); }
            set { SetValue(IsDesignerLoadedAndShownProperty, value); }
        }

        private static void IsDesignerLoadedAndShownPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScreensQuickAccessControl)d).IsDesignerLoadedAndShownChanged((bool)e.NewValue);
        }

        protected virtual void IsDesignerLoadedAndShownChanged(bool isLoadedAndShown)
        {
            if (isLoadedAndShown)
            {
                LoadData();
            }            
        }

        #endregion Screen Loaded

        #region Constructor

        public ScreensQuickAccessControl()
        {
            // The control is its own DataContext, so its XAML binds to ScreenName and the other
            // properties directly.
            DataContext = this;
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel = MainWindow.Current.ViewModel;
        }

        #endregion

        private void LoadData()
        {
            // The comparison below holds after the assignment, so the name and menu are refreshed
            // here even when the index was already equal and no change callback ran.
            CurrentScreenIndex = _viewModel.CurrentScreenIndex;

            if (CurrentScreenIndex == _viewModel.CurrentScreenIndex)
            {
                UpdateScreenName();
            }
        }

        private void CreateScreensContextMenu()
        {
            var contextMenu = new ContextMenu();

            // Each item's Tag is its zero-based screen index. With 3 screens and
            // CurrentScreenIndex 1, items 0, 1 and 2 are built and the second gets the marker
            // icon.
            for (int i = 0; i < _viewModel.Package.Screens.Count; i++)
            {
                var screen = _viewModel.Package.Screens[i];
                var menuItem = new MenuItem() { Header = screen.Title, Tag = i };

                if (CurrentScreenIndex == i)
                {
                    menuItem.Icon = "pb_icon_view";
                }

                menuItem.Click += OnScreensMenuItemClick;
                contextMenu.Items.Add(menuItem);
            }

            // The menu is rebuilt from scratch on every refresh, replacing the previous one
            // together with its item handlers.
            ScreensDropDownButton.Menu = contextMenu;
        }

        private void OnScreensMenuItemClick(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            // The Tag holds the boxed index and is parsed back from its text; if parsing fails,
            // tryParsedValue is 0 and the first screen is requested.
            int.TryParse(menuItem.Tag.ToString(), out int tryParsedValue);
            MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(tryParsedValue);
        }

        /// <summary>
        /// Only UI packages (those with screens) show a screen name and menu; for other types both stay as they
        /// were.
        /// </summary>
        private void UpdateScreenName()
        {
            // For a UI package with 4 screens and index 2, the name becomes the third screen's
            // title.
            if (_viewModel.Package.Type == DataModels.PackageInfoTypes.UI)
            {
                ScreenName = _viewModel.Package?.Screens?[CurrentScreenIndex].Title;
                CreateScreensContextMenu();
            }
        }

        private void FirstScreen(object sender, RoutedEventArgs e)
        {
            // Always requests screen 0, without checking the current index.
            MainWindow.Current.SetDesignerScreen(0);
        }

        private void PreviousScreen(object sender, RoutedEventArgs e)
        {
            // At index 0 the button does nothing.
            if (CurrentScreenIndex > 0)
            {
                MainWindow.Current.SetDesignerScreen(CurrentScreenIndex - 1);
            }  
        }

        private void NextScreen(object sender, RoutedEventArgs e)
        {
            // With 5 screens, index 4 is the last, so 4 < 4 fails and nothing happens.
            if (CurrentScreenIndex < _viewModel.Package.Screens.Count - 1)
            {
                MainWindow.Current.SetDesignerScreen(CurrentScreenIndex + 1);
            }
        }

        private void LastScreen(object sender, RoutedEventArgs e)
        {
            // Requests index Count - 1; with 5 screens that is index 4.
            MainWindow.Current.SetDesignerScreen(_viewModel.Package.Screens.Count - 1);
        }

        /// <summary>
        /// Refreshes the name and menu without an index change, since otherwise only a change of
        /// CurrentScreenIndex or the loaded flag triggers one.
        /// </summary>
        public void Reload()
        {
            UpdateScreenName();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
