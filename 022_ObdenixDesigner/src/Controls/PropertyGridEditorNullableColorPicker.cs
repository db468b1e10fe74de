/*
 * A property grid editor that keeps a colour as a string in Value, holding either a single colour
 * or, when the string contains '|', a linear gradient that ColorHelper parses and serializes.
 * Opening the popup attaches the colour handlers, builds the theme and project palettes and the
 * three gradient brush lists the first time, and reads the angle and opacity back from a gradient
 * Value. Colour picks flow from SelectedColorChanged into Value while the colour section is
 * active. Gradient picks, rotation and GradientOpacity changes rebuild a LinearGradientBrush from
 * _currentAngle and write it to Value and the preview border. ColorsActive and GradientActive are
 * set in opposite pairs and announced through PropertyChanged.
 */
namespace Obdenix.Designer.Controls;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using UI.DesignerTemplates;
using Helpers;

/// <summary>
///     Represents a control that allows the end user to select a color.
/// </summary>
internal class
    PropertyGridEditorNullableColorPicker : PropertyGridEditorColorPicker, System.ComponentModel.INotifyPropertyChanged
{
    #region Properties

    /// <summary>
    ///     Identifies the <see cref="AllowResetDisplayOnResize" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty AllowResetDisplayOnResizeProperty =
        DependencyProperty.Register(nameof(AllowResetDisplayOnResize),
                                    typeof(bool),
                                    typeof(PropertyGridEditorNullableColorPicker),
                                    new PropertyMetadata(true));

    /// <summary>
    ///     Identifies the <see cref="GradientOpacity" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty GradientOpacityProperty =
        DependencyProperty.Register(
            nameof(GradientOpacity),
            typeof(double),
            typeof(PropertyGridEditorNullableColorPicker),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          OnGradientOpacityChanged));

    /// <summary>
    ///     Identifies the <see cref="Value" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value),
                                    typeof(string),
                                    typeof(PropertyGridEditorNullableColorPicker),
                                    new FrameworkPropertyMetadata(string.Empty,
                                                                  FrameworkPropertyMetadataOptions
                                                                     .BindsTwoWayByDefault,
                                                                  OnValuePropertyChanged));


    /// <summary>
    ///     Identifies the <see cref="UseGradient" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty UseGradientProperty =
        DependencyProperty.Register(nameof(UseGradient),
                                    typeof(bool),
                                    typeof(PropertyGridEditorNullableColorPicker),
                                    new FrameworkPropertyMetadata(false,
                                                                  FrameworkPropertyMetadataOptions
                                                                     .BindsTwoWayByDefault));

    /// <summary>
    ///     Identifies the <see cref="UseSimpleAngleSelection" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty UseSimpleAngleSelectionProperty =
        DependencyProperty.Register(nameof(UseSimpleAngleSelection),
                                    typeof(bool),
                                    typeof(PropertyGridEditorNullableColorPicker),
                                    new FrameworkPropertyMetadata(false));

    /// <summary>
    /// True by default, so OnSelectedColorChanged writes picked colours into Value until the
    /// gradient section is chosen.
    /// </summary>
    private bool _colorsActive = true;

    /// <summary>
    /// Set on the first open so the palettes and the brush collections are built once per instance,
    /// and later opens skip that block.
    /// </summary>
    private bool _colorsLoaded;

    /// <summary>
    /// Angle in degrees. The default of 180 matches the brushes built from (1,0) to (0,0). Each
    /// open replaces it with the angle read from a gradient Value.
    /// </summary>
    private double _currentAngle = 180;

    /// <summary>
    /// SelectedColor as it was at the end of Editor_Opened, which Editor_Closed compares against.
    /// </summary>
    private Color? _initialColor;

    private bool _gradientActive;

    /// <summary>
    /// False until the popup first opens, so OnSelectedColorChanged cannot write Value before then.
    /// </summary>
    private bool _canUpdateValue;

    /// <summary>
    /// Template parts looked up in OnApplyTemplate. Either can be null if the template lacks it,
    /// which is why each use is guarded.
    /// </summary>
    protected Button ResetButton { get; set; }
    protected Border PreviewBorder { get; set; }

    /// <summary>
    /// Looked up in the colour canvas template on the first Loaded event in colour mode, then
    /// reused.
    /// </summary>
    private TextBox _hexadecimalTextBox;

    /// <summary>
    /// First child of the _colorCanvasHost grid in the template. It is used without null checks, so
    /// the template must provide it.
    /// </summary>
    private ColorCanvas _colorCanvas { get; set; }

    /// <summary>
    /// Filled once on first open from the current theme style. Selecting an item in one of the
    /// PART_ list boxes applies it as a gradient.
    /// </summary>
    private ObservableCollection<LinearGradientBrush> _fadeBrushes;
    private ObservableCollection<LinearGradientBrush> _gradientBrushes;
    private ObservableCollection<LinearGradientBrush> _backgroundGradientBrushes;

    #endregion

    #region Public Properties

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises change notification for the plain CLR properties below, which are not dependency
    /// properties.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    ///     Gets or sets whether the label should be hidden if the control is to small
    /// </summary>
    public bool AllowResetDisplayOnResize
    {
        get => (bool) GetValue(AllowResetDisplayOnResizeProperty);
        set => SetValue(AllowResetDisplayOnResizeProperty, value);
    }

    /// <summary>
    ///     Gets or sets the opacity of the gradient.
    /// </summary>
    public double GradientOpacity
    {
        get => (double) GetValue(GradientOpacityProperty);
        set => SetValue(GradientOpacityProperty, value);
    }

    /// <summary>
    /// Static metadata callback that forwards to the overridable instance method with typed values.
    /// </summary>
    private static void OnGradientOpacityChanged(DependencyObject d,
                                                 DependencyPropertyChangedEventArgs e)
    {
        ((PropertyGridEditorNullableColorPicker) d).OnGradientOpacityChanged(
            (double) e.OldValue, (double) e.NewValue);
    }

    /// <summary>
    /// Acts only when Value parses to a LinearGradientBrush. A solid colour gives null and returns,
    /// so opacity is kept but not applied until a gradient is picked.
    /// </summary>
    protected virtual void OnGradientOpacityChanged(double oldValue, double newValue)
    {
        var brush = ColorHelper.StringToGradientBrush(Value, false) as LinearGradientBrush;

        if (brush == null)
        {
            return;
        }

        // If the opacity already stored in Value matches within 1e-4, nothing is rewritten.
        // Editor_Opened sets GradientOpacity from Value, and this check stops that from writing
        // Value straight back.
        var existingOpacity = ColorHelper.ExtractOpacityFromString(Value);
        if (Math.Abs(existingOpacity - newValue) < 1e-4)
            return;

        // Rebuilds the gradient with the current angle, and the new opacity is serialized through
        // GradientOpacity.
        SetNewBrushValue(brush);
    }

    public string Value
    {
        get => (string) GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void OnValuePropertyChanged(DependencyObject d,
                                               DependencyPropertyChangedEventArgs e)
    {
        ((PropertyGridEditorNullableColorPicker) d).OnValueChanged((string) e.OldValue,
                                                                   (string) e.NewValue);
    }

    /// <summary>
    /// Keeps SelectedColor and the section flags in step with Value when Value is set from outside
    /// or from inside the control.
    /// </summary>
    protected virtual void OnValueChanged(string oldValue,
                                          string newValue)
    {
        // An unchanged string is ignored. A null old value falls through, since it cannot be
        // compared.
        if (oldValue != null && oldValue.Equals(newValue))
            return;

        // Null is treated as transparent. Color.ToString gives an ARGB hex string without '|', so
        // it takes the solid-colour path.
        if (newValue == null)
        {
            newValue = Brushes.Transparent.Color.ToString();
        }

        // A string without '|' is a single colour, copied into SelectedColor when it parses as a
        // SolidColorBrush.
        if (!newValue.Contains('|'))
        {
            if (ColorHelper.StringToGradientBrush(newValue, true) is SolidColorBrush solidColorBrush)
            {
                SelectedColor = solidColorBrush.Color;
            }

            // While the popup is open the section flags are left alone, so a value written from
            // inside the popup does not switch the visible section.
            if (IsOpen)
                return;

            GradientActive = false;
            ColorsActive = true;
        }
        else
        {
            // Same as the solid branch: while open, a gradient value leaves the current section
            // flags unchanged.
            if (IsOpen)
                return;

            ColorsActive = false;
            GradientActive = true;
        }
    }

    public bool UseGradient
    {
        get => (bool) GetValue(UseGradientProperty);
        set => SetValue(UseGradientProperty, value);
    }

    public bool UseSimpleAngleSelection
    {
        get => (bool) GetValue(UseSimpleAngleSelectionProperty);
        set => SetValue(UseSimpleAngleSelectionProperty, value);
    }

    /// <summary>
    /// Setter has no equality check, so each assignment raises PropertyChanged even when the value
    /// is unchanged.
    /// </summary>
    public bool ColorsActive
    {
        get => _colorsActive;
        set
        {
            _colorsActive = value;
            OnPropertyChanged("ColorsActive");
        }
    }

    public bool GradientActive
    {
        get => _gradientActive;
        set
        {
            _gradientActive = value;
            OnPropertyChanged("GradientActive");
        }
    }

    public ObservableCollection<LinearGradientBrush> FadeBrushes
    {
        get => _fadeBrushes;
        set
        {
            _fadeBrushes = value;
            OnPropertyChanged("FadeBrushes");
        }
    }
    public ObservableCollection<LinearGradientBrush> GradientBrushes
    {
        get => _gradientBrushes;
        set
        {
            _gradientBrushes = value;
            OnPropertyChanged("GradientBrushes");
        }
    }
    public ObservableCollection<LinearGradientBrush> BackgroundGradientBrushes
    {
        get => _backgroundGradientBrushes;
        set
        {
            _backgroundGradientBrushes = value;
            OnPropertyChanged("BackgroundGradientBrushes");
        }
    }
    #endregion

    #region Constructors

    /// <summary>
    ///     Initializes the <see cref="PropertyGridEditorNullableColorPicker" /> type.
    /// </summary>
    static PropertyGridEditorNullableColorPicker()
    {
        // override the style key
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(PropertyGridEditorNullableColorPicker),
            new FrameworkPropertyMetadata(typeof(PropertyGridEditorNullableColorPicker)));
    }

    /// <summary>
    ///     Instantiates a new instance of a <see cref="PropertyGridEditorNullableColorPicker" /> class.
    /// </summary>
    public PropertyGridEditorNullableColorPicker()
    {
        // Clearing the base palettes leaves them empty until Editor_Opened fills them with project
        // colours.
        AvailableColors = null;
        StandardColors = null;

        FadeBrushes = new ObservableCollection<LinearGradientBrush>();
        GradientBrushes = new ObservableCollection<LinearGradientBrush>();
        BackgroundGradientBrushes = new ObservableCollection<LinearGradientBrush>();

        // Attached in the constructor so the name display follows the width from the first layout
        // pass.
        SizeChanged += OnSizeChanged;
    }

    #endregion

    /// <summary>
    /// Only width changes count, and only while AllowResetDisplayOnResize is true. A width of 140
    /// or less hides the colour name: 120 sets DisplayColorAndName to false, 200 sets it to true.
    /// The comparison avoids setting a value that is already current.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!e.WidthChanged || !AllowResetDisplayOnResize) return;

        var hideColorName = e.NewSize.Width <= 140;

        if (DisplayColorAndName != !hideColorName)
        {
            DisplayColorAndName = !hideColorName;
        }
    }

    /// <summary>
    ///     Builds the visual tree for the color picker control when a new template is applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Palette headers come from localized resources by key.
        AvailableColorsHeader = ResourcesHelper.GetValue("_General_ThemeColors");
        StandardColorsHeader = ResourcesHelper.GetValue("_General_OtherColors");

        Opened += Editor_Opened;
        Closed += Editor_Closed;

        ResetButton = GetTemplateChild("ResetButton") as Button;
        PreviewBorder = GetTemplateChild("PreviewBorder") as Border;

        // The template must hold a Grid named _colorCanvasHost whose first child is a ColorCanvas.
        // Otherwise this line or the next throws.
        _colorCanvas = ((Grid) GetTemplateChild("_colorCanvasHost")).Children[0] as ColorCanvas;
        _colorCanvas.SelectedColorChanged += OnColorCanvasSelectedColorChanged;
        _colorCanvas.PreviewKeyDown += OnColorCanvasPreviewKeyDown;

        if (ResetButton != null) ResetButton.Click += OnResetButtonClick;

        // The project colours button runs the main view model's command, so this depends on
        // MainWindow.Current being set.
        if (GetTemplateChild("projectColorsMenuButton") is Button projectcolorsMenuButton)
            projectcolorsMenuButton.Command = MainWindow.Current.ViewModel.ProjectColorsCommand;


        if (GetTemplateChild("ShowColorsSection") is MenuItem colorsSection)
        {
            colorsSection.Click += ShowColorsSectionClick;
        }

        if (GetTemplateChild("ShowGradientSection") is MenuItem gradientSection)
        {
            gradientSection.Click += ShowGradientSectionClick;
        }
        
        // All three gradient list boxes share one handler, which applies the picked brush.
        if (GetTemplateChild("PART_FadeGradientColors") is ListBox fadeGradientItemsControl)
        {
            fadeGradientItemsControl.SelectionChanged += GradientListBoxOnSelectionChanged;
        }
        
        if (GetTemplateChild("PART_GradientColors") is ListBox gradientItemsControl)
        {
            gradientItemsControl.SelectionChanged += GradientListBoxOnSelectionChanged;
        }
        
        if (GetTemplateChild("PART_BackgroundGradientColors") is ListBox backgroundGradientItemsControl)
        {
            backgroundGradientItemsControl.SelectionChanged += GradientListBoxOnSelectionChanged;
        }

        // Rotation buttons are optional template parts of type ValriMexButton.
        if (GetTemplateChild("RotateButton_Left") is ValriMexButton leftButton)
        {
            leftButton.Click += LeftRotateButtonOnClick;
        }

        if (GetTemplateChild("RotateButton_Right") is ValriMexButton rightButton)
        { 
            rightButton.Click += RightRotateButtonOnClick;
        }
    }

    private void LeftRotateButtonOnClick(object sender, RoutedEventArgs e)
    {
        RotateAngle(false);
    }

    private void RightRotateButtonOnClick(object sender, RoutedEventArgs e)
    {
        RotateAngle(true);
    }

    /// <summary>
    /// Simple mode toggles between 180 and 360. Otherwise the angle moves by 90 and wraps into
    /// (0,360]: 360 right gives 450, which becomes 90; 90 left gives 0, which becomes 360. An angle
    /// read from a brush, such as 45, turned left gives -45 and so becomes 360.
    /// </summary>
    private void RotateAngle(bool rotateRight)
    {
        if (UseSimpleAngleSelection)
        {
            if (_currentAngle == 180)
            {
                _currentAngle = 360;
            }
            else
            {
                _currentAngle = 180;
            }
        }
        else
        {
            var rotateAngle = 90;
            if (rotateRight)
            {
                _currentAngle += rotateAngle;
            }
            else
            {
                _currentAngle -= rotateAngle;
            }

            if (_currentAngle <= 0)
            {
                _currentAngle = 360;
            }
            else if (_currentAngle > 360)
            {
                _currentAngle = rotateAngle;
            }
        }

        // The new angle is applied only when Value holds a gradient. With a solid colour it is
        // kept for the next gradient pick.
        var brush = ColorHelper.StringToGradientBrush(Value, false) as LinearGradientBrush;
        if (brush != null)
        {
            SetNewBrushValue(brush);
        }
    }

    /// <summary>
    /// In colour mode, focuses the hex text box and selects its text. This is queued on the
    /// dispatcher so it runs after the current Loaded processing.
    /// </summary>
    private void OnCanvasLoaded(object sender, RoutedEventArgs e)
    {
        if (GradientActive)
            return;

        if (_hexadecimalTextBox is null)
            _hexadecimalTextBox = _colorCanvas.Template.FindName("PART_HexadecimalTextBox",
                                                                 _colorCanvas) as TextBox;

        _hexadecimalTextBox.Dispatcher.BeginInvoke((Action)delegate
        {
            _hexadecimalTextBox.SelectAll();
            _hexadecimalTextBox.Focus();
        });

    }

    /// <summary>
    /// Maps _currentAngle to start and end points on a circle of radius 0.5 around the centre
    /// (0.5,0.5). At 180, cos is -1 and sin is about 0, so the brush runs from (1,0.5) to (0,0.5),
    /// right to left. At 90 it runs from (0.5,0) to (0.5,1), top to bottom.
    /// </summary>
    private void SetNewBrushValue(LinearGradientBrush brush)
    {
        var realStartPoint = brush.StartPoint;
        var realEndPoint = brush.EndPoint;

        // An angle of 0, which Editor_Opened can produce, keeps the source brush's own points.
        if (_currentAngle > 0)
        {
            var radianAngle = _currentAngle * Math.PI / 180;
            var xAngle = Math.Cos(radianAngle);
            var yAngle = Math.Sin(radianAngle);

            realStartPoint = new Point(0.5 - (0.5 * xAngle), 0.5 - (0.5 * yAngle));
            realEndPoint = new Point(0.5 + (0.5 * xAngle), 0.5 + (0.5 * yAngle));
        }

        // New brush and copied stops, so the list's brush is not modified.
        var newLinearGradientBrush = new LinearGradientBrush
        {
            StartPoint = realStartPoint,
            EndPoint = realEndPoint,
            GradientStops = new()
        };

        foreach (GradientStop gradientStop in brush.GradientStops)
        {
            newLinearGradientBrush.GradientStops.Add(new GradientStop(gradientStop.Color,
                                                            gradientStop.Offset));
        }

        // Value stores the stops at full alpha, with the opacity serialized alongside them by
        // ColorHelper.
        Value = ColorHelper.GradientBrushToString(newLinearGradientBrush, GradientOpacity);

        if (PreviewBorder != null)
        {
            // The preview instead bakes the opacity into each stop's alpha: alpha 255 at opacity
            // 0.5 gives 127.5, which Math.Round makes 128.
            var newBorderLinearGradientBrush = new LinearGradientBrush
            {
                StartPoint = realStartPoint,
                EndPoint = realEndPoint,
                GradientStops = new()
            };

            foreach (GradientStop gradientStop in brush.GradientStops)
            {
                var color = gradientStop.Color;
                newBorderLinearGradientBrush.GradientStops.Add(new GradientStop(
                                                                    Color.FromArgb(
                                                                        (byte)Math.Round(color.A *
                                                                         GradientOpacity),
                                                                        color.R, color.G, color.B),
                                                                    gradientStop.Offset));
            }

            PreviewBorder.Background = newBorderLinearGradientBrush;
        }
    }

    /// <summary>
    /// Applies the selected gradient, then clears the selection so the same item can be picked
    /// again. The SelectionChanged raised by UnselectAll has a null SelectedItem and returns early.
    /// </summary>
    private void GradientListBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not  ListBox item) return;
        var brush = item.SelectedItem as LinearGradientBrush;
        if (brush == null) 
            return;
        
        SetNewBrushValue(brush);
        item.UnselectAll();
    }

    /// <summary>
    /// Resets to ColorHelper.DefaultColor. This reaches Value through OnSelectedColorChanged only
    /// while it is attached and the colour section is active.
    /// </summary>
    protected virtual void OnResetButtonClick(object sender, RoutedEventArgs e)
    {
        SelectedColor = ColorHelper.DefaultColor;
    }

    /// <summary>
    /// Enter or Return in a text box inside the canvas pushes its text binding to the source at
    /// once and moves focus to the canvas. Marking the key handled stops further processing of it.
    /// </summary>
    private void OnColorCanvasPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return && e.Key != Key.Enter)
            return;

        if (e.OriginalSource is not TextBox element)
            return;

        element.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        _colorCanvas.Focus();
        e.Handled = true;
    }

    /// <summary>
    /// When both old and new colours are fully transparent but the RGB differs, the alpha is forced
    /// to 255 so the pick is visible. For example, old #00FFFFFF and new #00FF0000 give #FFFF0000.
    /// </summary>
    private void OnColorCanvasSelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
    {
        Color? oldValue = e.OldValue;
        Color? newValue = e.NewValue;

        if (newValue != null && oldValue != null)
        {
            if (newValue.Value.A == 0)
            {
                if (oldValue.Value.A == 0)
                {
                    if (newValue.Value.R != oldValue.Value.R || newValue.Value.G != oldValue.Value.G || newValue.Value.B != oldValue.Value.B)
                    {
                        _colorCanvas.SelectedColor = Color.FromArgb(255, newValue.Value.R, newValue.Value.G, newValue.Value.B);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the picked colour's string into Value, but only in the colour section and once
    /// _canUpdateValue has been set by an open.
    /// </summary>
    private void OnSelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
    {
        if (!ColorsActive)
        {
            return;
        }

        if (!_canUpdateValue)
        {
            return;
        }

        Value = SelectedColor.ToString();
    }

    /// <summary>
    /// Handlers are detached only when a non-null colour different from the one captured on open is
    /// selected.
    /// </summary>
    private void Editor_Closed(object sender, RoutedEventArgs e)
    {
        if (SelectedColor == null || SelectedColor == _initialColor)
            return;

        _colorCanvas.Loaded -= OnCanvasLoaded;
        SelectedColorChanged -= OnSelectedColorChanged;
    }

    /// <summary>
    /// Each open attaches the canvas Loaded and SelectedColorChanged handlers before building
    /// palettes and syncing gradient state from Value.
    /// </summary>
    private async void Editor_Opened(object sender, RoutedEventArgs e)
    {
        _canUpdateValue = true;
        _colorCanvas.Loaded += OnCanvasLoaded;
        SelectedColorChanged += OnSelectedColorChanged;

        if (!_colorsLoaded)
        {
            _colorsLoaded = true;

            // Returns a tuple of the project colour dictionary and a category list, both used
            // below.
            var colorValues = PackageThemeService.ExtractProjectColors(MainWindow.Current.ViewModel.Package);

            FormFadeColorsCollection();
            FormGradientColorsCollection();
            FormBackgroundGradientColorsCollection();

            var ColorIAmUsing = colorValues.projectColors;

            // The indexer requires all eleven theme keys in the project colours. The palette order
            // is the order of the list below, not the variable numbers.
            var themColorValues = ColorIAmUsing["Background1"].Color;
            var themColorValues2 = ColorIAmUsing["Primary"].Color;
            var themColorValues3 = ColorIAmUsing["Signal1"].Color;
            var themColorValues8 = ColorIAmUsing["Background2"].Color;
            var themColorValues7 = ColorIAmUsing["Highlight1"].Color;
            var themColorValues6 = ColorIAmUsing["Signal2"].Color;
            var themColorValues12 = ColorIAmUsing["Background3"].Color;
            var themColorValues11 = ColorIAmUsing["Highlight2"].Color;
            var themColorValues10 = ColorIAmUsing["Signal3"].Color;
            var themColorValues4 = ColorIAmUsing["Foreground"].Color;
            var themColorValues9 = ColorIAmUsing["Highlight3"].Color;

            var themePallette = new List<string>
            {
                themColorValues, themColorValues2, themColorValues3, themColorValues8, themColorValues7, themColorValues6, themColorValues12,themColorValues11, themColorValues10,themColorValues4, themColorValues9
            };


            // Each theme colour string becomes a nameless ColorItem, and Transparent is appended,
            // giving twelve entries.
            AvailableColors = new ObservableCollection<ColorItem>(themePallette.Select(color => new ColorItem((Color?)ColorConverter.ConvertFromString(color), "")));

            AvailableColors.Add(new ColorItem(Colors.Transparent, ""));

            // Category colours that equal any project colour, ignoring case, are left out.
            var customColors = colorValues.categoryList.Where(otherColor =>
                                                                  !colorValues.projectColors.Any(themeColor =>
                                                                                        themeColor.Value.Color.ToLowerInvariant() ==
                                                                                        otherColor.Color.ToLowerInvariant()))
                                          .ToList();

            // Empty entries and gradient strings (those containing '|') are dropped, since only
            // solid colours can be converted here.
            StandardColors = new ObservableCollection<ColorItem>(customColors
                .Where(a => a.Color.IsNotNullOrEmpty())
                .Where(a => a.Color.Contains('|') == false)
                .Select(a => new ColorItem((Color?)ColorConverter.ConvertFromString(a.Color), "")));

            // Pads to 20 entries with null ColorItems: 7 custom colours gives 13 empty slots.
            // Lists of 20 or more are left as they are.
            if (StandardColors.Count < 20)
            {
                var amount = 20 - StandardColors.Count;

                for (var i = 0; i < amount; i++)
                {
                    StandardColors.Add(new ColorItem(null, ""));
                }
            }
        }

        // Runs on every open, so the angle and opacity follow the current Value.
        var brush = ColorHelper.StringToGradientBrush(Value, true);

        if (brush is LinearGradientBrush linearBrush)
        {
            // Recovers the angle from the brush direction. From (1,0.5) to (0,0.5), dy is 0 and dx
            // is -1, so Atan2 gives 180 degrees. A result of -90 becomes 270 after the loop, which
            // normalizes into [0,360).
            var angle = Math.Atan2(linearBrush.EndPoint.Y - linearBrush.StartPoint.Y,
                                   linearBrush.EndPoint.X - linearBrush.StartPoint.X) * 180 / Math.PI;

            while (angle < 0)
            {
                angle += 360;
            }

            _currentAngle = angle;

            // This triggers OnGradientOpacityChanged, which returns early because the value equals
            // what Value already stores.
            GradientOpacity = ColorHelper.ExtractOpacityFromString(Value);
        }

        // The preview shows the brush as parsed from Value.
        if (PreviewBorder != null)
            PreviewBorder.Background = brush;

        _initialColor = SelectedColor;
    }

    /// <summary>
    /// Each fade colour becomes a brush running from opaque at the right to transparent at the
    /// left. For example, a collected #80112233 gives #FF112233 to #00112233.
    /// </summary>
    private void FormFadeColorsCollection()
    {
        // Keep only the last six characters so that just the RGB hex value remains (colors are collected as #AARRGGBB)
        var test = PackageThemeService.GetCurrentThemeStyle().GetFadeColors()
            .Select(str => str[^6..]).ToList();

        foreach (var hexColor in test)
        {
            var brushConverter = new BrushConverter();
            // Setzen Sie die gewünschte Farbe im Hexadezimalformat
            var startColor = (SolidColorBrush)brushConverter.ConvertFrom("#FF" + hexColor);
            var endColor = (SolidColorBrush)brushConverter.ConvertFrom("#00" + hexColor);

            if (startColor != null && endColor != null)
            {
                var gradientBrush = new LinearGradientBrush(startColor.Color ,endColor.Color,new Point(1, 0), new Point(0, 0));

                FadeBrushes.Add(gradientBrush);
            }
        }
    }

    /// <summary>
    /// Builds one right-to-left brush per start and end pair of the theme gradients. A null list
    /// adds nothing, and pairs that do not convert are skipped.
    /// </summary>
    private void FormGradientColorsCollection()
    {
        var linearGradiants = PackageThemeService.GetCurrentThemeStyle().GetGradiants();
        if (linearGradiants == null)
            return;
        
        foreach (var hexColors in linearGradiants)
        {
            var brushConverter = new BrushConverter();

            var startColor = (SolidColorBrush)brushConverter.ConvertFrom(hexColors.startColor);
            var endColor = (SolidColorBrush)brushConverter.ConvertFrom(hexColors.endColor);

            if (startColor != null && endColor != null)
            {
                // Gradients run from the start colour at the right to the end colour at the left, which matches the
                // default 180 degree angle.
                var gradientBrush = new LinearGradientBrush(startColor.Color ,endColor.Color,new Point(1, 0), new Point(0, 0));

                GradientBrushes.Add(gradientBrush);
            }
        }
    }

    /// <summary>
    /// Same construction as FormGradientColorsCollection, using the theme's background gradient
    /// pairs.
    /// </summary>
    private void FormBackgroundGradientColorsCollection()
    {
        var linearGradiants = PackageThemeService.GetCurrentThemeStyle().GetBackgroundGradiants();
        if (linearGradiants == null)
            return;
        
        foreach (var hexColors in linearGradiants)
        {
            var brushConverter = new BrushConverter();

            var startColor = (SolidColorBrush)brushConverter.ConvertFrom(hexColors.startColor);
            var endColor = (SolidColorBrush)brushConverter.ConvertFrom(hexColors.endColor);

            if (startColor != null && endColor != null)
            {
                var gradientBrush = new LinearGradientBrush(startColor.Color ,endColor.Color,new Point(1, 0), new Point(0, 0));

                BackgroundGradientBrushes.Add(gradientBrush);
            }
        }
    }
    
    /// <summary>
    /// Menu switches are not guarded by IsOpen, unlike OnValueChanged, so they change sections
    /// while the popup is open.
    /// </summary>
    private void ShowColorsSectionClick(object sender, RoutedEventArgs e)
    {
        ColorsActive = true;
        GradientActive = false;
    }

    private void ShowGradientSectionClick(object sender, RoutedEventArgs e)
    {
        ColorsActive = false;
        GradientActive = true;
    }
}
