/*
 * Implements a borderless WPF window whose title bar, caption buttons, resize thumbs and rounded
 * border come from its control template; OnApplyTemplate finds them by part name and wires them
 * up. OnSourceInitialized installs a WindowChrome with no caption area and hooks WM_GETMINMAXINFO,
 * so a maximized window fills the monitor's working area and the minimum track size follows
 * MinWidth and MinHeight in device pixels. ClampToWorkingArea keeps limits, size and position
 * inside the current working area. It runs when the native window is created, after content first
 * renders, on DPI changes and on return to Normal. ShowDialog picks a default owner and adjusts
 * where maximized or large nested dialogs start before the base dialog opens.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;
using WindowsScreen = System.Windows.Forms.Screen;

namespace Obdenix.Designer.Controls
{
    public class ObdenixWindow : Window
    {
        /// <summary>
        /// Defaults to null, and OpenHelp opens nothing while the value is null or empty, so a help
        /// button does nothing until this is set.
        /// </summary>
        public static readonly DependencyProperty HelpUrlProperty = DependencyProperty.Register(
            nameof(HelpUrl), typeof(string), typeof(ObdenixWindow), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ShowIconProperty = DependencyProperty.Register(nameof(ShowIcon),
            typeof(bool), typeof(ObdenixWindow), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register(nameof(ShowTitle),
            typeof(bool), typeof(ObdenixWindow), new UIPropertyMetadata(true));

        public static readonly DependencyProperty TitleTextAlignmentProperty = DependencyProperty.Register(
            nameof(TitleTextAlignment), typeof(HorizontalAlignment), typeof(ObdenixWindow),
            new FrameworkPropertyMetadata(HorizontalAlignment.Left));

        public static readonly DependencyProperty TitleBarForegroundProperty =
            DependencyProperty.Register("TitleBarForeground", typeof(Brush), typeof(ObdenixWindow));

        public static readonly DependencyProperty TitleBarBackgroundProperty =
            DependencyProperty.Register("TitleBarBackground", typeof(Brush), typeof(ObdenixWindow));

        /// <summary>
        /// The default of 30 is also used when dragging a maximized window, where half of this
        /// height places the title bar under the cursor after the restore.
        /// </summary>
        public static readonly DependencyProperty TitleBarHeightProperty = DependencyProperty.Register(
            nameof(TitleBarHeight), typeof(double), typeof(ObdenixWindow), new PropertyMetadata(30.0));

        public static readonly DependencyProperty TitleFontSizeProperty = DependencyProperty.Register(
            nameof(TitleFontSize), typeof(double), typeof(ObdenixWindow), new PropertyMetadata(12.0));

        /// <summary>
        /// The default of 0 gives square corners. UpdateCornerRadius applies this value to the
        /// border only while the window is not maximized.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            nameof(CornerRadius), typeof(CornerRadius), typeof(ObdenixWindow),
            new FrameworkPropertyMetadata(new CornerRadius(0)));

        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register(
            nameof(HeaderContent), typeof(object), typeof(ObdenixWindow),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TitleBarContentProperty = DependencyProperty.Register(
            nameof(TitleBarContent), typeof(object), typeof(ObdenixWindow),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty LeftHeaderItemsSourceProperty = DependencyProperty.Register(
            nameof(LeftHeaderItemsSource), typeof(IEnumerable), typeof(ObdenixWindow),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty LeftHeaderItemTemplateProperty = DependencyProperty.Register(
            nameof(LeftHeaderItemTemplate), typeof(DataTemplate), typeof(ObdenixWindow),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Both fields stay null until the template supplies an element named WindowBorder, so
        /// UpdateCornerRadius checks for null before using them.
        /// </summary>
        private Border _windowBorder;
        private RectangleGeometry _windowClip;

        /// <summary>
        /// Shared by the nested-dialog offset and the maximized-start placement, so both kinds of
        /// dialog are pushed 40 units right and 40 down from their reference point.
        /// </summary>
        private const double SubDialogHorizontalOffset = 40.0;
        private const double SubDialogVerticalOffset = 40.0;

        static ObdenixWindow()
        {
            // The title bar, its buttons and WindowBorder that OnApplyTemplate looks up come from
            // the ObdenixWindow style in Themes/Generic.xaml.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ObdenixWindow), new FrameworkPropertyMetadata(typeof(ObdenixWindow)));
        }

        /// <summary>
        /// Returns a monitor handle for a native window. WmGetMinMaxInfo uses it to read that
        /// monitor's full and working rectangles.
        /// </summary>
        [DllImport("user32", EntryPoint = "MonitorFromWindow")]
        private static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// The MONITORINFO passed by ref must have cbSize set before the call, and the call fills
        /// rcMonitor and rcWork in device pixels.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetMonitorInfo", CharSet = CharSet.Auto)]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        public string HelpUrl
        {
            get => (string)GetValue(HelpUrlProperty);

            set => SetValue(HelpUrlProperty, value);
        }

        public bool ShowIcon
        {
            get => (bool)GetValue(ShowIconProperty);

            set => SetValue(ShowIconProperty, value);
        }

        public bool ShowTitle
        {
            get => (bool)GetValue(ShowTitleProperty);

            set => SetValue(ShowTitleProperty, value);
        }

        public HorizontalAlignment TitleTextAlignment
        {
            get => (HorizontalAlignment)GetValue(TitleTextAlignmentProperty);
            set => SetValue(TitleTextAlignmentProperty, value);
        }

        public Brush TitleBarForeground
        {
            get => (Brush)GetValue(TitleBarForegroundProperty);
            set => SetValue(TitleBarForegroundProperty, value);
        }

        public Brush TitleBarBackground
        {
            get => (Brush)GetValue(TitleBarBackgroundProperty);
            set => SetValue(TitleBarBackgroundProperty, value);
        }

        public double TitleBarHeight
        {
            get => (double)GetValue(TitleBarHeightProperty);
            set => SetValue(TitleBarHeightProperty, value);
        }

        public double TitleFontSize
        {
            get => (double)GetValue(TitleFontSizeProperty);
            set => SetValue(TitleFontSizeProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public object HeaderContent
        {
            get => GetValue(HeaderContentProperty);
            set => SetValue(HeaderContentProperty, value);
        }

        public object TitleBarContent
        {
            get => GetValue(TitleBarContentProperty);
            set => SetValue(TitleBarContentProperty, value);
        }

        public IEnumerable LeftHeaderItemsSource
        {
            get => (IEnumerable)GetValue(LeftHeaderItemsSourceProperty);
            set => SetValue(LeftHeaderItemsSourceProperty, value);
        }

        public DataTemplate LeftHeaderItemTemplate
        {
            get => (DataTemplate)GetValue(LeftHeaderItemTemplateProperty);
            set => SetValue(LeftHeaderItemTemplateProperty, value);
        }

        /// <summary>
        /// Runs only for a single click on a TextBlock whose Tag is a QueryListElementInfo, so
        /// double clicks and other senders are ignored. It looks up the query's tree item on the
        /// main window and hides this window while EditQuery runs. If Ctrl alone was held at click
        /// time, the window is shown again afterwards; otherwise it is closed.
        /// </summary>
        private void OnLinkButtonMouseLeftButtonDownForQuery(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null) return;
            var query = textBlock.Tag as QueryListElementInfo;
            if (query == null || e.ClickCount != 1) return;
            // The modifier state is read before Hide and EditQuery run, so the choice to reopen
            // follows the keys held at the moment of the click.
            var isRearrange = Keyboard.Modifiers == ModifierKeys.Control;
            var mainWindow = MainWindow.Current;
            var queryItem = mainWindow.GetQueryItem(query.Name) as TreeViewNodeItem;
            Hide();
            mainWindow.EditQuery(queryItem);
            if (isRearrange)
            {
                Show();
            }
            else
            {
                Close();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Dragging the top edge up gives a negative VerticalChange, for example -10, so Top
            // drops by 10 and Height grows by 10 and the bottom edge stays put. A change that
            // would bring Height to MinHeight or below is ignored.
            SetupResizeThumb("PART_ResizeTop", e =>
            {
                var heightChange = e.VerticalChange;
                if (Height - heightChange <= MinHeight) return;
                Top += heightChange;
                Height -= heightChange;
            });

            // The bottom and right edges only change size because the window origin stays fixed,
            // and a change is applied only if the result stays above the minimum.
            SetupResizeThumb("PART_ResizeBottom", e =>
            {
                if (Height + e.VerticalChange > MinHeight)
                {
                    Height += e.VerticalChange;
                }
            });

            SetupResizeThumb("PART_ResizeLeft", e =>
            {
                var widthChange = e.HorizontalChange;
                if (Width - widthChange <= MinWidth) return;
                Left += widthChange;
                Width -= widthChange;
            });

            SetupResizeThumb("PART_ResizeRight", e =>
            {
                if (Width + e.HorizontalChange > MinWidth)
                {
                    Width += e.HorizontalChange;
                }
            });

            // Corner thumbs check height and width separately, so a drag can still resize along
            // one axis after the other has reached its minimum.
            SetupResizeThumb("PART_ResizeTopLeft", e =>
            {
                var heightChange = e.VerticalChange;
                var widthChange = e.HorizontalChange;
                if (Height - heightChange > MinHeight)
                {
                    Top += heightChange;
                    Height -= heightChange;
                }

                if (Width - widthChange > MinWidth)
                {
                    Left += widthChange;
                    Width -= widthChange;
                }
            });

            SetupResizeThumb("PART_ResizeTopRight", e =>
            {
                var heightChange = e.VerticalChange;
                var widthChange = e.HorizontalChange;
                if (Height - heightChange > MinHeight)
                {
                    Top += heightChange;
                    Height -= heightChange;
                }

                if (Width + widthChange > MinWidth)
                {
                    Width += widthChange;
                }
            });
            SetupResizeThumb("PART_ResizeBottomLeft", e =>
            {
                var heightChange = e.VerticalChange;
                var widthChange = e.HorizontalChange;
                if (Height + heightChange > MinHeight)
                {
                    Height += heightChange;
                }

                if (Width - widthChange > MinWidth)
                {
                    Left += widthChange;
                    Width -= widthChange;
                }
            });
            SetupResizeThumb("PART_ResizeBottomRight", e =>
            {
                var heightChange = e.VerticalChange;
                var widthChange = e.HorizontalChange;
                if (Height + heightChange > MinHeight)
                {
                    Height += heightChange;
                }

                if (Width + widthChange > MinWidth)
                {
                    Width += widthChange;
                }
            });

            var border = GetTemplateChild("WindowBorder") as Border;
            if (border != null)
            {
                var clip = new RectangleGeometry();
                border.Clip = clip;
                border.SizeChanged += (s, e) => UpdateBorderClip();
                UpdateBorderClip();

                void UpdateBorderClip()
                {
                    clip.Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight);
                    clip.RadiusX = border.CornerRadius.TopLeft;
                    clip.RadiusY = border.CornerRadius.TopLeft;
                }
            }

            var minimizeButton = GetTemplateChild("PART_MinimizeButton") as Button;
            var btnMaximize = GetTemplateChild("PART_MaximizeButton") as Button;
            var btnRestore = GetTemplateChild("PART_RestoreButton") as Button;
            var closeButton = GetTemplateChild("PART_CloseButton") as Button;
            var helpButton = GetTemplateChild("PART_HelpButton") as Button;

            var titleBar = GetTemplateChild("PART_TitleBar") as UIElement;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += TitleBar_MouseLeftButtonDown;
            }
            if (minimizeButton != null)
            {
                minimizeButton.Click += (s, e) => { WindowState = WindowState.Minimized; };
            }

            if (btnMaximize != null)
            {
                btnMaximize.Click += (s, e) =>
                {
                    WindowState = WindowState.Maximized;
                    UpdateMaximizeRestoreVisibility(btnMaximize, btnRestore);
                };
            }

            if (btnRestore != null)
            {
                btnRestore.Click += (s, e) =>
                {
                    WindowState = WindowState.Normal;
                    UpdateMaximizeRestoreVisibility(btnMaximize, btnRestore);
                };
            }

            if (closeButton != null)
            {
                closeButton.Click += (s, e) => Close();
            }

            if (helpButton != null)
            {
                helpButton.Click += (sender, args) => OpenHelp();
            }

            // The clip geometry is kept in fields so that UpdateCornerRadius can change its radii
            // when the window state changes, not only when the border resizes.
            var windowBorder = GetTemplateChild("WindowBorder") as Border;
            if (windowBorder != null)
            {
                _windowBorder = windowBorder;
                _windowClip = new RectangleGeometry();
                windowBorder.Clip = _windowClip;
                windowBorder.SizeChanged += (s, e) => UpdateClip(_windowBorder);
                UpdateClip(_windowBorder);
                UpdateCornerRadius();
            }
        }

        /// <summary>
        /// A part missing from the template is skipped without error, so a template can leave out
        /// any of the resize thumbs.
        /// </summary>
        private void SetupResizeThumb(string name, Action<DragDeltaEventArgs> handler)
        {
            if (GetTemplateChild(name) is Thumb thumb)
            {
                thumb.DragDelta += (s, e) => { handler.Invoke(e); };
            }
        }

        /// <summary>
        /// Declared with new rather than override, so only calls made through an ObdenixWindow
        /// reference reach this logic; a call through a Window reference opens the dialog directly.
        /// A window that is not yet visible and has no owner gets the main window as its owner.
        /// Placement adjustments run in order before the base dialog opens.
        /// </summary>
        public new bool? ShowDialog()
        {
            if (!IsVisible && Owner == null)
            {
                Owner = MainWindow.Current;
            }

            ApplyOwnerMonitorForMaximized();
            ApplySubDialogOffset();
            return base.ShowDialog();
        }

        /// <summary>
        /// Only applies to a dialog set to start maximized and centred on an owner. It starts the
        /// window in Normal state at the owner's top-left plus the 40-unit offsets, then maximizes
        /// it once the native window exists. The handler removes itself so it runs only once.
        /// </summary>
        private void ApplyOwnerMonitorForMaximized()
        {
            if (WindowState != WindowState.Maximized) return;
            if (WindowStartupLocation != WindowStartupLocation.CenterOwner) return;
            if (Owner == null) return;

            WindowState = WindowState.Normal;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = Owner.Left + SubDialogHorizontalOffset;
            Top = Owner.Top + SubDialogVerticalOffset;
            SourceInitialized += ReMaximize;

            void ReMaximize(object sender, EventArgs e)
            {
                SourceInitialized -= ReMaximize;
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Only applies to dialogs whose owner is another ObdenixWindow other than the main window,
        /// that start centred on the owner, and that are at least 80 percent as wide as the owner.
        /// Such dialogs are centred manually and then shifted 40 units right and down, so they do
        /// not cover the owner exactly.
        /// </summary>
        private void ApplySubDialogOffset()
        {
            if (Owner is not ObdenixWindow parent) return;
            if (Owner is MainWindow) return;
            if (WindowStartupLocation != WindowStartupLocation.CenterOwner) return;

            // ActualWidth is 0 before the owner has been laid out, so the declared Width is used
            // instead, and that can be NaN for an auto-sized owner.
            var parentWidth = parent.ActualWidth > 0 ? parent.ActualWidth : parent.Width;
            var parentHeight = parent.ActualHeight > 0 ? parent.ActualHeight : parent.Height;
            var childWidth = Width;
            var childHeight = Height;

            // Auto-sized windows have a NaN Width or Height, and a zero parent width would make the
            // ratio undefined, so all of these leave the window centred.
            if (double.IsNaN(parentWidth) || double.IsNaN(childWidth) || parentWidth == 0) return;
            if (double.IsNaN(parentHeight) || double.IsNaN(childHeight)) return;
            // For example, a child 700 wide over an owner 1000 wide gives 0.7, so the window stays
            // centred by WPF. A child 900 wide gives 0.9 and is placed manually.
            if (childWidth / parentWidth < 0.8) return;

            WindowStartupLocation = WindowStartupLocation.Manual;
            var parentLeft = parent.Left;
            var parentTop = parent.Top;

            // With the owner at (100, 50) sized 1000 by 800 and a child of 900 by 600, the centred
            // corner is (150, 150), and the offsets move it to (190, 190).
            var centeredLeft = parentLeft + (parentWidth - childWidth) / 2;
            var centeredTop = parentTop + (parentHeight - childHeight) / 2;

            Left = centeredLeft + SubDialogHorizontalOffset;
            Top = centeredTop + SubDialogVerticalOffset;
        }

        /// <summary>
        /// Forwards to the base Show, so calling it through either type has the same effect.
        /// </summary>
        public new void Show()
        {
            base.Show();
        }

        /// <summary>
        /// Maximized windows get square corners and the restore button, and Normal windows get the
        /// configured corners and the maximize button. Returning to Normal also pulls the window
        /// back into the working area, in case the restored bounds fall outside it.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            UpdateCornerRadius();
            UpdateMaximizeRestoreVisibility(GetTemplateChild("PART_MaximizeButton") as Button,
                GetTemplateChild("PART_RestoreButton") as Button);

            if (WindowState == WindowState.Normal)
            {
                ClampToWorkingArea();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            ClampToWorkingArea();

            // With CaptionHeight 0 the system provides no drag area, so moving the window relies
            // on the title bar's mouse handler. The 6-unit resize border gives native edge
            // resizing alongside the template's thumbs.
            var chrome = new WindowChrome
            {
                CaptionHeight = 0,
                CornerRadius = new CornerRadius(0),
                GlassFrameThickness = new Thickness(0),
                ResizeBorderThickness = new Thickness(6),
                UseAeroCaptionButtons = false
            };
            WindowChrome.SetWindowChrome(this, chrome);

            // The hook is added only when a native handle exists, and WndProc then takes over
            // WM_GETMINMAXINFO for this window.
            var handle = new WindowInteropHelper(this).Handle;
            if (handle != IntPtr.Zero)
            {
                HwndSource.FromHwnd(handle)?.AddHook(WndProc);
            }
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);

            // The scales passed for the new DPI are used directly, so the limits and position are
            // converted with the DPI the window has just moved to.
            ClampToWorkingArea(newDpi.DpiScaleX, newDpi.DpiScaleY);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // After the first render ActualWidth and ActualHeight hold real values, so this pass
            // can clamp the position using the laid-out size instead of a NaN Width for auto-sized
            // windows.
            if (WindowState == WindowState.Normal)
            {
                ClampToWorkingArea();
            }
        }

        /// <summary>
        /// The clip never shrinks below the border's MinWidth and MinHeight. It takes both radii
        /// from the top-left corner, so all four clipped corners share that one radius.
        /// </summary>
        private void UpdateClip(Border border)
        {
            if (border == null) return;
            var w = Math.Max(border.ActualWidth, border.MinWidth);
            var h = Math.Max(border.ActualHeight, border.MinHeight);
            _windowClip.Rect = new Rect(0, 0, w, h);
            _windowClip.RadiusX = border.CornerRadius.TopLeft;
            _windowClip.RadiusY = border.CornerRadius.TopLeft;
        }

        /// <summary>
        /// Sets the border's corners and the clip's radii together, so the clip matches the border
        /// shape whenever the state changes.
        /// </summary>
        private void UpdateCornerRadius()
        {
            if (_windowBorder == null) return;

            var cornerRadius = WindowState == WindowState.Maximized
                ? new CornerRadius(0)
                : CornerRadius;

            _windowBorder.CornerRadius = cornerRadius;

            if (_windowClip != null)
            {
                _windowClip.RadiusX = cornerRadius.TopLeft;
                _windowClip.RadiusY = cornerRadius.TopLeft;
            }
        }

        /// <summary>
        /// Does nothing unless both buttons exist in the template, so exactly one of the two is
        /// visible whenever both are present.
        /// </summary>
        private void UpdateMaximizeRestoreVisibility(Button maximizeBtn, Button restoreBtn)
        {
            if (maximizeBtn == null || restoreBtn == null) return;

            if (WindowState == WindowState.Maximized)
            {
                maximizeBtn.Visibility = Visibility.Collapsed;
                restoreBtn.Visibility = Visibility.Visible;
            }
            else
            {
                maximizeBtn.Visibility = Visibility.Visible;
                restoreBtn.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A double click toggles between Maximized and Normal. A press on a maximized window first
        /// restores it and then starts a drag.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                WindowState = WindowState == WindowState.Maximized
                    ? WindowState.Normal
                    : WindowState.Maximized;
                return;
            }

            if (e.ButtonState == MouseButtonState.Pressed)
            {
                if (WindowState == WindowState.Maximized)
                {
                    // The cursor keeps the same relative spot across the restored width. For
                    // example, a working area 1920 device pixels wide at scale 1.5 with a click at
                    // x 960 gives factor 0.5 and logical x 640. A restored width of 800 then puts
                    // Left at 640 - 400 = 240. Left and Top are kept at or past the working area's
                    // logical top-left corner.
                    var relativePoint = e.GetPosition(this);
                    var dpi = VisualTreeHelper.GetDpi(this);
                    var absolutePoint = PointToScreen(relativePoint);
                    var logicalScreenPoint = new Point(absolutePoint.X / dpi.DpiScaleX, absolutePoint.Y / dpi.DpiScaleY);
                    var workingArea = WindowsScreen.FromPoint(new(
                        (int)absolutePoint.X,
                        (int)absolutePoint.Y)).WorkingArea;
                    // The state must become Normal before RestoreBounds is used to place the
                    // window and before DragMove, which moves a window from its current bounds.
                    WindowState = WindowState.Normal;
                    var factor = (absolutePoint.X - workingArea.Left) / workingArea.Width;
                    var centerLeft = logicalScreenPoint.X - RestoreBounds.Width * factor;
                    var centerTop = logicalScreenPoint.Y - TitleBarHeight / 2;
                    Left = Math.Max(workingArea.Left / dpi.DpiScaleX, centerLeft);
                    Top = Math.Max(workingArea.Top / dpi.DpiScaleY, centerTop);
                }

                DragMove();
            }
        }

        /// <summary>
        /// C# lays out structs sequentially by default, so the field order here must match the
        /// native structure that WmGetMinMaxInfo reads and writes through lParam.
        /// </summary>
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        public struct POINT
        {
            public int X;
            public int Y;
        }

        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private const int WM_GETMINMAXINFO = 0x24;

        /// <summary>
        /// Only WM_GETMINMAXINFO is marked handled, after the adjusted structure has been written
        /// back. All other messages pass through unchanged.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                WmGetMinMaxInfo(hwnd, lParam);
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// ptMaxPosition is relative to the monitor origin, so a left-side taskbar 48 pixels wide
        /// gives X = 48 - 0 = 48. ptMaxSize is the working area size, so a maximized window leaves
        /// the taskbar visible. The minimum track size turns MinWidth and MinHeight into device
        /// pixels, for example 400 at scale 1.5 becomes 600.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            var mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            var monitor = MonitorFromWindow(hwnd, 2);
            if (monitor != IntPtr.Zero)
            {
                var monitorInfo = new MONITORINFO
                {
                    cbSize = Marshal.SizeOf(typeof(MONITORINFO))
                };
                if (GetMonitorInfo(monitor, ref monitorInfo))
                {
                    var rcWorkArea = monitorInfo.rcWork;
                    var rcMonitorArea = monitorInfo.rcMonitor;

                    mmi.ptMaxPosition.X = rcWorkArea.Left - rcMonitorArea.Left;
                    mmi.ptMaxPosition.Y = rcWorkArea.Top - rcMonitorArea.Top;
                    mmi.ptMaxSize.X = rcWorkArea.Right - rcWorkArea.Left;
                    mmi.ptMaxSize.Y = rcWorkArea.Bottom - rcWorkArea.Top;
                }
            }

            // Before the window has a presentation source the scale stays 1.0, so the minimum
            // track size is then MinWidth and MinHeight unscaled.
            double dpiScaleX = 1.0;
            double dpiScaleY = 1.0;
            var source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                dpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                dpiScaleY = source.CompositionTarget.TransformToDevice.M22;
            }

            mmi.ptMinTrackSize.X = (int)(MinWidth * dpiScaleX);
            mmi.ptMinTrackSize.Y = (int)(MinHeight * dpiScaleY);

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        private void ClampToWorkingArea()
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            ClampToWorkingArea(dpi.DpiScaleX, dpi.DpiScaleY);
        }

        /// <summary>
        /// The working area is divided by the DPI scale to get WPF units, for example 1920 by 1040
        /// at 1.25 gives 1536 by 832. Minimum sizes are always capped to that space. Maximum sizes
        /// are capped only for windows that size to content. Size and position are clamped only in
        /// Normal state, and NaN dimensions are left auto-sized.
        /// </summary>
        private void ClampToWorkingArea(double dpiScaleX, double dpiScaleY)
        {
            if (!this.TryGetCurrentWorkingArea(out var workingArea)) return;

            var availableWidth = workingArea.Width / dpiScaleX;
            var availableHeight = workingArea.Height / dpiScaleY;

            MinWidth = Math.Min(MinWidth, availableWidth);
            MinHeight = Math.Min(MinHeight, availableHeight);

            if (SizeToContent != SizeToContent.Manual)
            {
                MaxWidth = Math.Min(MaxWidth, availableWidth);
                MaxHeight = Math.Min(MaxHeight, availableHeight);
            }

            if (WindowState != WindowState.Normal) return;

            if (!double.IsNaN(Width)) Width = Math.Min(Width, availableWidth);
            if (!double.IsNaN(Height)) Height = Math.Min(Height, availableHeight);

            ClampPositionToWorkingArea(workingArea, dpiScaleX, dpiScaleY, availableWidth, availableHeight);
        }

        /// <summary>
        /// If the window is wider than the space, the Math.Min result falls below the left edge and
        /// Math.Max moves it back, so the left and top edges stay visible. For example, Left 1200
        /// with width 800 in a 1536-wide area starting at 0 becomes 736.
        /// </summary>
        private void ClampPositionToWorkingArea(Rectangle workingArea, double dpiScaleX, double dpiScaleY,
            double availableWidth, double availableHeight)
        {
            var windowWidth = ActualWidth > 0 ? ActualWidth : Width;
            var windowHeight = ActualHeight > 0 ? ActualHeight : Height;
            if (double.IsNaN(Left) || double.IsNaN(Top) || double.IsNaN(windowWidth) || double.IsNaN(windowHeight))
                return;

            var waLeft = workingArea.Left / dpiScaleX;
            var waTop = workingArea.Top / dpiScaleY;
            Left = Math.Max(waLeft, Math.Min(Left, waLeft + availableWidth - windowWidth));
            Top = Math.Max(waTop, Math.Min(Top, waTop + availableHeight - windowHeight));
        }

        /// <summary>
        /// ProcessHelper.OpenPath receives the URL only when it is neither null nor empty.
        /// </summary>
        private void OpenHelp()
        {
            if (HelpUrl.IsNotNullOrEmpty())
            {
                ProcessHelper.OpenPath(HelpUrl);
            }
        }
    }
}
