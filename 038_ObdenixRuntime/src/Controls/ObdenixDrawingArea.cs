/*
 * A drawing surface built on a WPF InkCanvas, with a generated toolbar of colour swatches and an
 * eraser, five stroke sizes, and a clear button and a lock/unlock button. Dependency properties
 * hold the visible state, and their change callbacks push that state into the toolbar buttons. The
 * buttons' handlers write it back into Color, Thickness and the canvas's DefaultDrawingAttributes.
 * InitializeTemplate resolves the template parts and builds every button, so the callbacks do
 * nothing until TemplateApplied is true. When SaveOnBox is set, the strokes are loaded from the
 * database as XAML when the template is initialized, and saved again once five seconds pass
 * without a new stroke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// Draw-only toolbar logic sits on top of the base control; colour and size selection are kept as
/// single-choice groups of ToggleButtons by the Checked/Unchecked handlers below.
/// </summary>
public class ObdenixDrawingArea : ObdenixControl<System.Windows.Controls.InkCanvas>
{
    /// <summary>
    /// Holds one swatch per entry of _colors plus the eraser button, so choosing the eraser
    /// deselects every colour and the reverse.
    /// </summary>
    private readonly List<ToggleButton> _colorButtons = new List<ToggleButton>();
    /// <summary>
    /// Size buttons in the order of _sizes; each Tag is its 1-based position (1 to 5), not the
    /// pixel width.
    /// </summary>
    private readonly List<ToggleButton> _sizeButtons = new List<ToggleButton>();
        
    public ObdenixDrawingArea()
    {
        DefaultStyleKey = typeof(ObdenixDrawingArea);
        
    }
    /// <summary>
    /// Maps display names to strings that ColorConverter can parse; swatches are tagged with the
    /// value, so the Color property may hold either a key such as "Black" or a value such as
    /// "#201F1F".
    /// </summary>
    private readonly Dictionary<string, string> _colors = new()
        {
            { "Black", "#201F1F" },
            { "White", "#EDEBEB" },
            { "Red", "Red" },
            { "Green", "Green" },
            { "Blue", "Blue" },
            { "Orange", "Orange" }
        };

        /// <summary>
        /// Ink widths in device-independent pixels, indexed by Thickness minus one; for example,
        /// Thickness 3 selects 6.
        /// </summary>
        private readonly List<double> _sizes = new() { 2, 4, 6, 8, 10 };

        /// <summary>
        /// Types a stored drawing may instantiate when it is read back in LoadDrawing; primitives
        /// are also accepted through IsStrokeXamlType.
        /// </summary>
        private static readonly HashSet<Type> _strokeXamlTypes = new HashSet<Type>
        {
            typeof(StrokeCollection),
            typeof(Stroke),
            typeof(DrawingAttributes),
            typeof(StylusPointCollection),
            typeof(StylusPoint),
            typeof(StylusPointDescription),
            typeof(StylusPointPropertyInfo),
            typeof(Color),
            typeof(Matrix),
            typeof(string),
            typeof(System.Windows.Markup.NullExtension)
        };

        // Template parts
        private StackPanel _colorButtonsPanel;
        private StackPanel _sizeButtonsPanel;
        private StackPanel _rightUtilityPanel;
        /// <summary>
        /// Target of all ink, erasing, saving and loading in this class.
        /// </summary>
        private InkCanvas _drawingCanvas;

        /// <summary>
        /// Its hit testing follows IsActive, so it takes no mouse input while the control is
        /// locked.
        /// </summary>
        private ObdenixShadowFrame _shadowFrame;
        
        private ToggleButton _clearButton;
        private ToggleButton _activateButton;

        /// <summary>
        /// Set only by SetEraserMode; _drawingCanvas_MouseMove reads it to decide whether to remove
        /// whole strokes.
        /// </summary>
        private bool _isEraserMode = false;

        /// <summary>
        /// Created only when SaveOnBox is true at template time; restarted on each collected stroke
        /// so that a save happens five seconds after the last one.
        /// </summary>
        private DispatcherTimer _debounceTimer;

        #region Restore BaseControl functionality
        /// <summary>
        /// The four Show* flags default to true; a panel is shown only when both its flag and
        /// IsActive are true, except the activate button, which depends on ShowActivate alone.
        /// </summary>
        public static readonly DependencyProperty ShowColorsProperty =
            DependencyProperty.Register("ShowColors", typeof(bool), typeof(ObdenixDrawingArea),
                new PropertyMetadata(true, OnShowColorsPropertyChanged));

        /// <summary>
        /// Gets or sets if the color buttons are shown.
        /// </summary>
        public bool ShowColors
        {
            get { return (bool)GetValue(ShowColorsProperty); }
            set { SetValue(ShowColorsProperty, value); }
        }

        private static void OnShowColorsPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixDrawingArea)d;
            control.OnShowColorsChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnShowColorsChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                // Applies the same rule as InitializeTemplate: a locked control keeps the colour
                // row collapsed, whatever ShowColors says.
                _colorButtonsPanel.Visibility = IsActive && newValue
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty ShowThicknessProperty =
            DependencyProperty.Register("ShowThickness", typeof(bool), typeof(ObdenixDrawingArea),
                new PropertyMetadata(true, OnShowThicknessPropertyChanged));

        /// <summary>
        /// Gets or sets if the thickness buttons are shown.
        /// </summary>
        public bool ShowThickness
        {
            get { return (bool)GetValue(ShowThicknessProperty); }
            set { SetValue(ShowThicknessProperty, value); }
        }

        private static void OnShowThicknessPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixDrawingArea)d;
            control.OnShowThicknessChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnShowThicknessChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                _sizeButtonsPanel.Visibility = IsActive && newValue
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty ShowActivateProperty =
            DependencyProperty.Register("ShowActivate", typeof(bool), typeof(ObdenixDrawingArea),
                new PropertyMetadata(true, OnShowActivatePropertyChanged));

        /// <summary>
        /// Gets or sets if the activation button is shown.
        /// </summary>
        public bool ShowActivate
        {
            get { return (bool)GetValue(ShowActivateProperty); }
            set { SetValue(ShowActivateProperty, value); }
        }

        private static void OnShowActivatePropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixDrawingArea)d;
            control.OnShowActivateChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnShowActivateChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                // Unlike the other toolbar parts, this button stays visible while inactive, so the
                // user can unlock the control again.
                _activateButton.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty ShowClearProperty =
            DependencyProperty.Register("ShowClear", typeof(bool), typeof(ObdenixDrawingArea),
                new PropertyMetadata(true, OnShowClearPropertyChanged));

        /// <summary>
        /// Gets or sets if the clear button is shown.
        /// </summary>
        public bool ShowClear
        {
            get { return (bool)GetValue(ShowClearProperty); }
            set { SetValue(ShowClearProperty, value); }
        }

        private static void OnShowClearPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixDrawingArea)d;
            control.OnShowClearChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnShowClearChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                _clearButton.Visibility = IsActive && newValue
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Defaults to true, so a fresh control accepts ink; the activate button's
        /// Checked/Unchecked handlers also write to it.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ObdenixDrawingArea),
                new PropertyMetadata(true, OnIsActivePropertyChanged));

        /// <summary>
        /// Gets or sets if the extension is active.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void OnIsActivePropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixDrawingArea)d;
            control.OnIsActiveChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        

        protected virtual void OnIsActiveChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                // Keeps the lock button in step when IsActive is set from code; the button's own
                // handlers then set IsActive to the value it already has, which raises no further
                // callback.
                _activateButton.IsChecked = newValue;

                // Here the panels become Hidden rather than Collapsed, so they keep their space in
                // the layout while the control is locked.
                _colorButtonsPanel.Visibility = newValue && ShowColors
                    ? Visibility.Visible : Visibility.Hidden;

                _sizeButtonsPanel.Visibility = newValue && ShowThickness
                    ? Visibility.Visible : Visibility.Hidden;

                _clearButton.Visibility = newValue && ShowClear
                    ? Visibility.Visible : Visibility.Hidden;

                // When inactive, the frame stops receiving mouse input; the toolbar panels above
                // are hidden in the same step.
                _shadowFrame.IsHitTestVisible = newValue;
            }
        }


        /// <summary>
        /// Read only once, in InitializeTemplate; it decides whether strokes are loaded and whether
        /// the save timer is wired up.
        /// </summary>
        public static readonly DependencyProperty SaveOnBoxProperty =
            DependencyProperty.Register("SaveOnBox", typeof(bool), typeof(ObdenixDrawingArea),
                new PropertyMetadata(false, OnSaveOnBoxPropertyChanged));

        public bool SaveOnBox
        {
            get { return (bool)GetValue(SaveOnBoxProperty); }
            set { SetValue(SaveOnBoxProperty, value); }
        }

        private static void OnSaveOnBoxPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixDrawingArea)d;
            control.OnSaveOnBoxChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnSaveOnBoxChanged(bool oldValue, bool newValue)
        {
        }


        /// <summary>
        /// Holds a size button Tag in the range 1 to 5, not a pixel width; the default 3 maps to
        /// _sizes[2], which is 6.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register("Thickness", typeof(int), typeof(ObdenixDrawingArea),
                new PropertyMetadata(3, OnThicknessPropertyChanged));

        public int Thickness
    {
        get { return (int)GetValue(ThicknessProperty); }
        set { SetValue(ThicknessProperty, value); }
    }

    private static void OnThicknessPropertyChanged(DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
        var control = (ObdenixDrawingArea)d;
        control.OnThicknessChanged((int)e.OldValue, (int)e.NewValue);
    }

    protected virtual void OnThicknessChanged(int oldValue, int newValue)
    {
        if (TemplateApplied)
        {
            // Tags are boxed ints, so Equals matches only an int value from 1 to 5; any other
            // value is just logged, and the list it prints is "1, 2, 3, 4, 5".
            if (_sizeButtons.Any(b => b.Tag.Equals(newValue)))
            {
                _sizeButtons.ForEach(b =>
                {
                    b.IsChecked = false;
                });
                _sizeButtons.FirstOrDefault(b => (int)b.Tag == newValue).IsChecked = true;
            }
            else Log.Error($"Size {newValue} does not exist. Choose one of these sizes: {string.Join(", ", _sizeButtons.Select(b => b.Tag))}");
        }
    }


        /// <summary>
        /// The default is the hex value of the "Black" entry, so on first load the black swatch is
        /// found by its Tag.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(string), typeof(ObdenixDrawingArea),
                new PropertyMetadata("#201F1F", OnColorPropertyChanged));

        /// <summary>
        /// Gets or sets the current color, as string e.g. Black.
        /// </summary>
        public string Color
        {
            get { return (string)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        private static void OnColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixDrawingArea)d;
            control.OnColorChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnColorChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                // Only keys of _colors select a swatch here; the swatch is found by the mapped
                // value, since that is what each Tag holds.
                if(newValue != null && _colors.ContainsKey(newValue))
                {
                    _colorButtons.ForEach(b =>
                    {
                        b.IsChecked = false;
                    });
                    _colorButtons.FirstOrDefault(b => b.Tag.Equals(_colors[newValue])).IsChecked = true;
                }
                else if(newValue.IsNotNullOrEmpty() && !_colors.ContainsValue(newValue)) 
                    Log.Error("Color " + newValue + " does not exist. Choose one of these colors: " + string.Join(", ", _colors.Keys));
            }
        }


        #endregion



        /// <summary>
        /// The order matters: the panels must be found before the buttons are added to them, and
        /// the buttons must exist before the initial colour, size and visibility are applied.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The `as` casts yield null if a part is missing or has another type; the steps below
            // dereference these fields directly.
            _colorButtonsPanel = GetTemplateChild("ColorButtonsPanel") as StackPanel;
            _sizeButtonsPanel = GetTemplateChild("SizeButtonsPanel") as StackPanel;
            _rightUtilityPanel = GetTemplateChild("RightUtilityPanel") as StackPanel;
            _drawingCanvas = GetTemplateChild("DrawingCanvas") as InkCanvas;
            
            _shadowFrame = GetTemplateChild("ShadowFrame") as ObdenixShadowFrame;

            // The eraser is added after the colour loop, so it always ends up as the last entry of
            // _colorButtons and the last child of the colour panel.
            BuildColorButtons();
            AddEraserButton();
            BuildSizeButtons();
            AddBottomButtons();
            
            ChangeColor(Color);
            // Checking the button runs SizeButton_Checked, which calls ChangeSize; with the
            // default Thickness 3, the ink becomes 6 px wide and high.
            _sizeButtons.FirstOrDefault(b => (int)b.Tag == Thickness).IsChecked = true;


            // The indices follow the order in which AddBottomButtons appends them, clear first and
            // then activate, provided the panel starts out empty.
            _clearButton = _rightUtilityPanel.Children[0] as ToggleButton;
            _activateButton = _rightUtilityPanel.Children[1] as ToggleButton;

            // On first display, hidden parts are Collapsed; later IsActive changes use Hidden
            // instead.
            _colorButtonsPanel.Visibility = IsActive && ShowColors
                    ? Visibility.Visible : Visibility.Collapsed;
            _sizeButtonsPanel.Visibility = IsActive && ShowThickness
                ? Visibility.Visible : Visibility.Collapsed;
            _clearButton.Visibility = IsActive && ShowClear
                ? Visibility.Visible : Visibility.Collapsed;
            _activateButton.Visibility = ShowActivate
                ? Visibility.Visible : Visibility.Collapsed;

            _shadowFrame.IsHitTestVisible = IsActive;
            // A key is turned into its value, because swatches are tagged with values; a value
            // such as "#201F1F" is used as it stands.
            var selectedColor = Color != null && _colors.ContainsKey(Color) ? _colors[Color] : Color;
            var selectedColorButton = _colorButtons.FirstOrDefault(b => b.Tag.Equals(selectedColor));
            // Checking the swatch runs ColorButton_Checked, which reapplies the colour and stores
            // the swatch's value in Color. A colour matching no swatch leaves every swatch
            // unchecked.
            if (selectedColorButton != null) selectedColorButton.IsChecked = true;

            // The panel arrangement needs the laid-out sizes, so it waits for Loaded.
            this.Loaded += ObdenixDrawingArea_Loaded;

            // Strokes are loaded before StrokeCollected is hooked up; StrokeCollected is raised
            // for user ink and not for assigning Strokes.
            if (SaveOnBox)
            {
                LoadDrawing();
                
                // A DispatcherTimer repeats until it is stopped; OnDebounceElapsed stops it, so
                // each burst of drawing leads to one save.
                _debounceTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(5) 
                };
                _debounceTimer.Tick += OnDebounceElapsed; 
                // Only finished pen strokes restart the timer; strokes removed by the eraser or
                // Clear do not schedule a save.
                _drawingCanvas.StrokeCollected += BaseControl_StrokeCollected;
            }
        }
        
        /// <summary>
        /// Stop followed by Start restarts the five-second interval, so strokes drawn less than
        /// five seconds apart delay the save until the last one.
        /// </summary>
        private void BaseControl_StrokeCollected(object sender, System.Windows.Controls.InkCanvasStrokeCollectedEventArgs e)
        {
            _debounceTimer.Stop();
            _debounceTimer.Start();
        }
        
        /// <summary>
        /// async void, because it is an event handler; an exception from SaveDrawing surfaces on
        /// the dispatcher after the await.
        /// </summary>
        private async void OnDebounceElapsed(object sender, EventArgs e)
        {
            _debounceTimer.Stop();
            
            // SaveDrawing sends its work back to the UI thread with Dispatcher.Invoke, since the
            // strokes belong to that thread; the pool thread only waits for it.
            await Task.Run(() =>
            {
                SaveDrawing();
            });
        }
        

        private void ObdenixDrawingArea_Loaded(object sender, RoutedEventArgs e)
        {
            // If the two panels plus a 5 px gap do not fit in Width, the size panel wraps below
            // the colour panel. Otherwise it is right-aligned. When Width is not set, the
            // laid-out ActualWidth is used instead.
            var width = double.IsNaN(Width) ? ActualWidth : Width;
            if (_sizeButtonsPanel.ActualWidth + _colorButtonsPanel.ActualWidth + 5 > width)
            {
                // A top margin equal to the colour row's height places the size row directly below
                // it.
                _sizeButtonsPanel.Margin = new Thickness(0,_colorButtonsPanel.ActualHeight,0,0);
                _sizeButtonsPanel.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                // The left margin pushes the row to the right edge; for example, width 400 with a
                // 200 px size panel gives a margin of 200.
                _sizeButtonsPanel.Margin = new Thickness(width - _sizeButtonsPanel.ActualWidth, 0, 0, 0);
            }
            
        }

        /// <summary>
        /// One 30×30 swatch per _colors value. The handlers make the group single-select, and the
        /// Tag carries the colour string that ChangeColor and the Color property receive.
        /// </summary>
        private void BuildColorButtons()
        {
            foreach (var color in _colors.Values)
            {
                // ConvertFromString accepts both the hex strings and the named colours in _colors,
                // so every entry yields a circle.
                var button = new ToggleButton
                {
                    Width = 30,
                    Height = 30,
                    Margin = new Thickness(5),
                    Tag = color,
                    Background = Brushes.Transparent,
                    BorderBrush = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Template = CreateCircleToggleTemplate((Color)ColorConverter.ConvertFromString(color))
                };

                button.Checked += ColorButton_Checked;
                button.Unchecked += ColorButton_Unchecked;

                _colorButtons.Add(button);
                _colorButtonsPanel.Children.Add(button);
            }
        }

        /// <summary>
        /// Builds a circular swatch: a 30×30 border with radius 15 around a 20 px filled ellipse.
        /// When checked, it gets a black 3 px ring.
        /// </summary>
        private ControlTemplate CreateCircleToggleTemplate(Color fillColor)
        {
            var template = new ControlTemplate(typeof(ToggleButton));

            // Outer border template
            var OuterBorder = new FrameworkElementFactory(typeof(Border));
            // The trigger setters find the border by this name, so it must match the TargetName
            // used below.
            OuterBorder.Name = "OuterBorder";
            OuterBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            OuterBorder.SetValue(FrameworkElement.WidthProperty, 30.0);
            OuterBorder.SetValue(FrameworkElement.HeightProperty, 30.0);
            OuterBorder.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            OuterBorder.SetValue(Border.BorderThicknessProperty, new Thickness(2));

            var innerBorder = new FrameworkElementFactory(typeof(Ellipse));
            innerBorder.SetValue(Ellipse.FillProperty, new SolidColorBrush(fillColor));
            innerBorder.SetValue(FrameworkElement.WidthProperty, 20.0);
            innerBorder.SetValue(FrameworkElement.HeightProperty, 20.0);
            innerBorder.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            innerBorder.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);


            OuterBorder.AppendChild(innerBorder);
            template.VisualTree = OuterBorder;

            // Checked Trigger
            var checkedTrigger = new Trigger
            {
                Property = ToggleButton.IsCheckedProperty,
                Value = true
            };
            checkedTrigger.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black, "OuterBorder"));
            checkedTrigger.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(3), "OuterBorder"));

            template.Triggers.Add(checkedTrigger);

            return template;
        }
        
        /// <summary>
        /// The Tag is the running index i, which starts at 1, while the template shows a dot of the
        /// real pixel size; Thickness and ChangeSize rely on this index.
        /// </summary>
        private void BuildSizeButtons()
        {
            int i = 1;
            foreach (var size in _sizes)
            {
                var button = new ToggleButton
                {
                    Width = 30,
                    Height = 30,
                    Margin = new Thickness(5),
                    Tag = i,
                    Background = Brushes.Transparent,
                    BorderBrush = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Template = CreateSizeToggleTemplate(size)
                };

                button.Checked += SizeButton_Checked;
                button.Unchecked += SizeButton_Unchecked;

                _sizeButtons.Add(button);
                _sizeButtonsPanel.Children.Add(button);
                i++;
            }
            // Wired here because the canvas already exists at this point; the handler only acts
            // while eraser mode is on.
            _drawingCanvas.MouseMove += _drawingCanvas_MouseMove;
        }
        

        /// <summary>
        /// The eraser uses the colour handlers, so it takes part in the colour group's single
        /// selection; its Tag is a marker string that ColorButton_Checked checks for.
        /// </summary>
        private void AddEraserButton()
        {
            var button = new ToggleButton
            {
                Width = 30,
                Height = 30,
                Margin = new Thickness(5),
                Template = CreateEraserToggleTemplate(),
                Tag = "__eraser__"
            };

            button.Checked += ColorButton_Checked;
            button.Unchecked += ColorButton_Unchecked;

            _colorButtons.Add(button);
            _colorButtonsPanel.Children.Add(button);
        }

        private ControlTemplate CreateEraserToggleTemplate()
        {
            ControlTemplate template = new ControlTemplate(typeof(ToggleButton));

            var border = new FrameworkElementFactory(typeof(Border));
            border.Name = "OuterBorder";
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            border.SetValue(FrameworkElement.WidthProperty, 30.0);
            border.SetValue(FrameworkElement.HeightProperty, 30.0);
            border.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);

            var icon = new FrameworkElementFactory(typeof(TextBlock));
            icon.SetValue(TextBlock.TextProperty, "✖");
            icon.SetValue(TextBlock.FontSizeProperty, 16.0);
            icon.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            icon.SetValue(TextBlock.ForegroundProperty, Brushes.Red);
            icon.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            icon.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            border.AppendChild(icon);
            template.VisualTree = border;

            var checkedTrigger = new Trigger
            {
                Property = ToggleButton.IsCheckedProperty,
                Value = true
            };
            checkedTrigger.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black, "OuterBorder"));
            checkedTrigger.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(3), "OuterBorder"));

            template.Triggers.Add(checkedTrigger);
            return template;
        }
        
        /// <summary>
        /// Creates the clear button and the activate button, in the order that InitializeTemplate
        /// uses to read them back as children 0 and 1.
        /// </summary>
        private void AddBottomButtons()
        {
            
            var clearButton = new ToggleButton
            {
                Width = 30,
                Height = 30,
                Template = CreateClearToggleTemplate(),
            };

            // Only a double click clears the drawing; the handler then resets IsChecked, so the
            // button does not stay toggled.
            clearButton.MouseDoubleClick += (s, e) =>
            {
                Clear();
                clearButton.IsChecked = false;
            };
            
            _rightUtilityPanel.Children.Add(clearButton);
            
            var activateButton = new ToggleButton
            {
                Width = 30,
                Height = 30,
                Template = CreateActivateToggleTemplate()
            };
            // Starts in step with IsActive; from then on, the button and OnIsActiveChanged keep
            // the two matched.
            activateButton.IsChecked = IsActive;
            activateButton.Checked += (s, e) =>
            {
                IsActive = true;
            };
            activateButton.Unchecked += (s, e) =>
            {
                IsActive = false;
            };
            _rightUtilityPanel.Children.Add(activateButton);
            
        }

        
        /// <summary>
        /// Removes every stroke. Through Dispatcher.Invoke it can be called from any thread; on the
        /// UI thread the call runs synchronously.
        /// </summary>
        public void Clear()
        {
            Dispatcher.Invoke( () =>
            {
                _drawingCanvas.Strokes.Clear();
            });
        }

        /// <summary>
        /// Same 30×30 round border as the other buttons, but with no checked trigger, so its look
        /// never changes.
        /// </summary>
        private ControlTemplate CreateClearToggleTemplate()
        {
            var template = new ControlTemplate(typeof(ToggleButton));

            var border = new FrameworkElementFactory(typeof(Border));
            border.Name = "ClearBorder";
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            border.SetValue(FrameworkElement.WidthProperty, 30.0);
            border.SetValue(FrameworkElement.HeightProperty, 30.0);
            border.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);

            var icon = new FrameworkElementFactory(typeof(TextBlock));
            icon.SetValue(TextBlock.TextProperty, "🗑");
            icon.SetValue(TextBlock.FontSizeProperty, 16.0);
            icon.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            icon.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            border.AppendChild(icon);
            template.VisualTree = border;

            return template;
        }

        /// <summary>
        /// The icon reads "🔓" while the button is checked (active), and the trigger below swaps it
        /// to "🔒" when unchecked.
        /// </summary>
        private ControlTemplate CreateActivateToggleTemplate()
        {
            var template = new ControlTemplate(typeof(ToggleButton));

            var border = new FrameworkElementFactory(typeof(Border));
            border.Name = "ActivateBorder";
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            border.SetValue(FrameworkElement.WidthProperty, 30.0);
            border.SetValue(FrameworkElement.HeightProperty, 30.0);
            border.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);

            var icon = new FrameworkElementFactory(typeof(TextBlock));
            icon.Name = "LockIcon";
            icon.SetValue(TextBlock.FontSizeProperty, 16.0);
            icon.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            icon.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            icon.SetValue(TextBlock.TextProperty,"🔓");

            border.AppendChild(icon);
            template.VisualTree = border;
            
            // Despite the variable name, this trigger fires when IsChecked is false, meaning the
            // control is locked.
            var checkedTrigger = new Trigger
            {
                Property = ToggleButton.IsCheckedProperty,
                Value = false
            };
            checkedTrigger.Setters.Add(new Setter(TextBlock.TextProperty, "🔒", "LockIcon"));

            template.Triggers.Add(checkedTrigger);

            return template;
        }
        
        /// <summary>
        /// Size button template: the dot's diameter is the actual ink width from _sizes, centred in
        /// a 30 px round border that gets a black ring when checked.
        /// </summary>
        private ControlTemplate CreateSizeToggleTemplate(double size)
        {
            var template = new ControlTemplate(typeof(ToggleButton));

            var outerBorder = new FrameworkElementFactory(typeof(Border));
            outerBorder.Name = "OuterBorder";
            outerBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            outerBorder.SetValue(FrameworkElement.WidthProperty, 30.0);
            outerBorder.SetValue(FrameworkElement.HeightProperty, 30.0);
            outerBorder.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            outerBorder.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            outerBorder.SetValue(Border.BackgroundProperty, Brushes.Transparent);

            var innerGrid = new FrameworkElementFactory(typeof(Grid));

            var dot = new FrameworkElementFactory(typeof(Ellipse));
            dot.SetValue(Ellipse.FillProperty, Brushes.Black);
            dot.SetValue(FrameworkElement.WidthProperty, size);
            dot.SetValue(FrameworkElement.HeightProperty, size);
            dot.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            dot.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            innerGrid.AppendChild(dot);
            outerBorder.AppendChild(innerGrid);
            template.VisualTree = outerBorder;

            var checkedTrigger = new Trigger
            {
                Property = ToggleButton.IsCheckedProperty,
                Value = true
            };
            checkedTrigger.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black, "OuterBorder"));
            checkedTrigger.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(3), "OuterBorder"));

            template.Triggers.Add(checkedTrigger);

            return template;
        }


        /// <summary>
        /// Clears every other button in the group first, so the checked button found next is the
        /// sender. The Unchecked handlers fired here do nothing, because the sender is still
        /// checked.
        /// </summary>
        private void ColorButton_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var b in _colorButtons)
            {
                if (b != sender)
                {
                    b.IsChecked = false;
                }
            }

            // This is the swatch's colour value, or the eraser marker, not a _colors key.
            string color = _colorButtons.Find(b => (bool)b.IsChecked)?.Tag?.ToString();
            
            // The eraser keeps the current ink colour and does not change the Color property.
            if (color == "__eraser__")
            {
                SetEraserMode(true);
                return;
            }

            SetEraserMode(false);
            ChangeColor(color);
            // Stores the value string; OnColorChanged finds it among the _colors values and so
            // neither reselects a swatch nor logs an error.
            Color = color;
            
        }
        /// <summary>
        /// If the last checked button is unchecked (for example, by clicking it again), it is
        /// checked again, so the group never has zero selected.
        /// </summary>
        private void ColorButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_colorButtons.Exists(b => b.IsChecked == true))
            {
                ((ToggleButton)sender).IsChecked = true;
            }
        }

        private void SizeButton_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var b in _sizeButtons)
            {
                if (b != sender)
                {
                    b.IsChecked = false;
                }
            }
            // The Tag is the 1-based index, so it is stored as Thickness and also passed to
            // ChangeSize, which looks up the pixel width.
            var thickness = (int)_sizeButtons.FirstOrDefault(b => (bool)b.IsChecked).Tag;
            Thickness = thickness;
            ChangeSize(thickness);
            
        }
        /// <summary>
        /// Same rule as the colour group: the size group always keeps one button checked.
        /// </summary>
        private void SizeButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_sizeButtons.Exists(b => b.IsChecked == true))
            {
                ((ToggleButton)sender).IsChecked = true;
            }
        }


        /// <summary>
        /// Replaces the whole DrawingAttributes object but copies the current width and height, so
        /// a colour change keeps the stroke size. A null colour falls back to #201F1F.
        /// </summary>
        private void ChangeColor(string color)
        {
            // ConvertFromString throws for a string that is neither a known colour name nor a
            // valid colour literal.
            Color selectedColor = (Color)ColorConverter.ConvertFromString(color??"#201F1F");
            _drawingCanvas.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = selectedColor,
                Width = _drawingCanvas.DefaultDrawingAttributes.Width,
                Height = _drawingCanvas.DefaultDrawingAttributes.Height,
                FitToCurve = true
            };
        }
        
        /// <summary>
        /// Takes a 1-based index and maps it to a pixel width; for example, 5 becomes _sizes[4],
        /// which is 10, for both width and height. The current colour is copied across unchanged.
        /// </summary>
        private void ChangeSize(double size)
        {
            _drawingCanvas.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = _drawingCanvas.DefaultDrawingAttributes.Color,
                Width = _sizes[(int)size-1],
                Height = _sizes[(int)size-1],
                FitToCurve = true
            };
        }

        /// <summary>
        /// Serializes the current strokes as XAML and stores the UTF-8 text under the project ID
        /// and this control's ID, which is the same key LoadDrawing reads.
        /// </summary>
        private void SaveDrawing()
        {
            // Runs on the UI thread, since the InkCanvas strokes and XamlWriter.Save must be used
            // from there.
            Dispatcher.Invoke(() =>
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    System.Windows.Markup.XamlWriter.Save(_drawingCanvas.Strokes, ms);
                    RuntimeApplication.Current.CheckAccess(new[] { default(RA), RA.DatabaseManager });
                    IDatabaseManager databaseManager = RuntimeApplication.Current.DatabaseManager;
                    var access = databaseManager.ParseAccessibility(true, true);
                    // The call is not awaited, so SaveDrawing returns before the database write
                    // completes.
                    databaseManager.SaveVariableValueToDatabaseAsync(RuntimeApplication.Current.ProjectID, ID,
                        System.Text.Encoding.UTF8.GetString(ms.ToArray()), access, false);
                }
            });
        }

        /// <summary>
        /// Restores strokes saved by SaveDrawing, checking the type of every object in the stored
        /// XAML before any object is created.
        /// </summary>
        private void LoadDrawing()
        {
            RuntimeApplication.Current.CheckAccess(new[] { default(RA), RA.DatabaseManager });
            IDatabaseManager databaseManager = RuntimeApplication.Current.DatabaseManager;
            databaseManager.ParseAccessibility(true, true);
            string xaml = databaseManager.ReadVariableValue(RuntimeApplication.Current.ProjectID, ID, false);
            // When nothing is stored, the canvas keeps the strokes it already has.
            if (xaml == null) return;
            using (var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xaml)))
            {
                var schemaContext = System.Windows.Markup.XamlReader.GetWpfSchemaContext();
                var nodes = new System.Xaml.XamlNodeList(schemaContext);
                // The reader is passed the WPF schema context, so the ink types resolve to real
                // CLR types that IsStrokeXamlType can check.
                using (var xamlReader = new System.Xaml.XamlXmlReader(ms, schemaContext))
                {
                    while (xamlReader.Read())
                    {
                        // Only StartObject nodes name a type to instantiate, so they are the only
                        // ones checked; member and value nodes are copied as they are. A single
                        // rejected type aborts the whole load.
                        if (xamlReader.NodeType == System.Xaml.XamlNodeType.StartObject && !IsStrokeXamlType(xamlReader.Type))
                            throw new System.Windows.Markup.XamlParseException(
                                $"Type {xamlReader.Type?.Name} is not allowed in a stored drawing.");
                        nodes.Writer.WriteNode(xamlReader);
                    }
                }
                // The node list is completed only after every node has passed the check, so
                // XamlReader.Load never sees a partly checked document.
                nodes.Writer.Close();
                // The root must be a StrokeCollection; any other allowed root type makes this cast
                // throw.
                var strokes = (StrokeCollection)System.Windows.Markup.XamlReader.Load(nodes.GetReader());
                _drawingCanvas.Strokes = strokes;
            }
        }

        /// <summary>
        /// Accepts a XAML type only if it has a CLR type that is either a primitive or one of
        /// _strokeXamlTypes; a null or unresolved type is rejected.
        /// </summary>
        private static bool IsStrokeXamlType(System.Xaml.XamlType xamlType)
        {
            var type = xamlType?.UnderlyingType;
            return type != null && (type.IsPrimitive || _strokeXamlTypes.Contains(type));
        }


        private void SetEraserMode(bool enable)
        {
            _isEraserMode = enable;
            if (enable)
            {
                // The eraser's diameter is the selected size's index, not its pixel width: size 3
                // gives a 3×3 eraser while ink is 6 px. If no size button is checked, the fallback
                // is 2.
                int eraserSize = _sizeButtons.Find(b => (bool)b.IsChecked)?.Tag as int? ??2;
                _drawingCanvas.EraserShape = new EllipseStylusShape(eraserSize, eraserSize);
                // EraseByPoint cuts strokes at the eraser shape; _drawingCanvas_MouseMove also
                // removes whole strokes near the pointer.
                _drawingCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                _drawingCanvas.Cursor = Cursors.Cross;
            }
            else
            {
                _drawingCanvas.EditingMode = InkCanvasEditingMode.Ink;
                _drawingCanvas.Cursor = Cursors.Pen;
            }
        }

        /// <summary>
        /// While erasing with the left button held down, every stroke within 5 px of the pointer is
        /// removed whole.
        /// </summary>
        private void _drawingCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isEraserMode || e.LeftButton != MouseButtonState.Pressed)
                return;

            Point pos = e.GetPosition(_drawingCanvas);

            // ToList takes a snapshot, so strokes can be removed from the collection while the
            // loop runs.
            foreach (var stroke in _drawingCanvas.Strokes.ToList())
            {
                if (stroke.HitTest(pos, 5))
                {
                    _drawingCanvas.Strokes.Remove(stroke);
                }
            }
        }

        private void _drawingCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isEraserMode) return;

            Point pos = e.GetPosition(_drawingCanvas);
            var hit = _drawingCanvas.Strokes.FirstOrDefault(s => s.HitTest(pos, 10));
            if (hit != null)
            {
                _drawingCanvas.Strokes.Remove(hit);
            }
        }
}
