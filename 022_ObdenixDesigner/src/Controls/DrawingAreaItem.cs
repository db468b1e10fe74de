/*
 * Hosts an InkCanvas inside a designer control and builds its toolbar of color, eraser, size,
 * clear and lock toggle buttons in code once the template is applied. InitializeTemplate first
 * takes the named parts from the template and fills the panels with buttons. It then syncs
 * visibility and checked states from the model. UpdateVisualOnModelChanged applies the same rules
 * again whenever a model property changes. The Loaded handlers of both panels call DrawMenu, which
 * puts the size panel beside or below the color panel. Model.Thickness is used as an index into
 * the size buttons, not as a pixel value.
 */
using Obdenix.Designer.DataModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obdenix.Designer.Controls
{
    internal class DrawingAreaItem :DesignerControl<InkCanvas, DrawingAreaInfo>
    {
        #region Private fields
        /// <summary>
        /// Assigned from the template in InitializeTemplate, so these panel and canvas fields are
        /// null until then; every later method assumes the template has been applied.
        /// </summary>
        private  StackPanel _colorButtonsPanel;
        private  StackPanel _sizeButtonsPanel;       
        private  StackPanel _rightUtilityPanel;
        private  InkCanvas  _drawingCanvas;
        /// <summary>
        /// Taken by position from _rightUtilityPanel after AddBottomButtons has filled it, so these
        /// two depend on the order in which that method adds its buttons.
        /// </summary>
        private ToggleButton? _clearButton;
        private ToggleButton? _activateButton;
        /// <summary>
        /// Holds the six color buttons in the order of _colors, followed by the eraser button at
        /// index 6; the whole list is checked or unchecked together when the model color is synced.
        /// </summary>
        private readonly List<ToggleButton> _colorButtons = new();
        /// <summary>
        /// Index i holds the button for _sizes[i], which is what lets Model.Thickness be used
        /// directly as an index.
        /// </summary>
        private readonly List<ToggleButton> _sizeButtons = new();

        private string _color;
        private int _thickness;
        

        /// <summary>
        /// Each entry is parsed by ColorConverter.ConvertFromString, so it must be a hex or named
        /// color. The same string becomes the button's Tag and is compared to Model.Color with
        /// case-sensitive string equality, so "red" would not select the "Red" button.
        /// </summary>
        private readonly List<string> _colors = new()
{
                "#201F1F",
                "#EDEBEB",
                "Red",
                "Green",
                "Blue",
                "Orange"
    };
        /// <summary>
        /// Diameters in device-independent pixels of the dot drawn in each size button;
        /// Model.Thickness picks by position, e.g. Thickness 2 checks the 6-pixel button and any
        /// value outside 0 to 4 throws.
        /// </summary>
        private readonly List<int> _sizes = new()
{
                2,
                4,
                6,
                8,
                10
    };
        #endregion

        #region Ctor
        public DrawingAreaItem(DrawingAreaInfo model)
            : base(model)
        {

        }

        /// <summary>
        /// Gives the control a fresh DrawingAreaInfo with its default values, so it can be created
        /// without a model.
        /// </summary>
        public DrawingAreaItem()
        :this(new DrawingAreaInfo())
        {

        }
        static DrawingAreaItem()
        {
            // Makes WPF look up a default style keyed by this type instead of the base type's; the
            // parts fetched in InitializeTemplate, such as Mover and DrawingCanvas, come from that
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawingAreaItem),
                new FrameworkPropertyMetadata(typeof(DrawingAreaItem)));
        }
        #endregion
        #region Private methods
        #region Controll events
        /// <summary>
        /// Order matters here: the buttons must exist before Children[0] and Children[1] are read,
        /// and the model-driven checks must come after the builders so they override the default
        /// checks those builders set.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // The "as" cast leaves Mover null if the template has no MoveThumb part by that name.
            Mover = GetTemplateChild("Mover") as MoveThumb;

            _colorButtonsPanel = GetTemplateChild("ColorButtonsPanel") as StackPanel;
            _sizeButtonsPanel = GetTemplateChild("SizeButtonsPanel") as StackPanel;
            _rightUtilityPanel = GetTemplateChild("RightUtilityPanel") as StackPanel;
            _drawingCanvas = GetTemplateChild("DrawingCanvas") as InkCanvas;
            BuildColorButtons();
            // Added after the color buttons so the eraser is the last entry in both _colorButtons
            // and the color panel.
            AddEraserButton();
            BuildSizeButtons();
            AddBottomButtons();

            _clearButton = _rightUtilityPanel.Children[0] as ToggleButton;
            _activateButton = _rightUtilityPanel.Children[1] as ToggleButton;
               
            // Each panel raises Loaded on its own, and the handler waits until both have a
            // measured width before laying them out.
            _sizeButtonsPanel.Loaded += PanelsLoaded;
            _colorButtonsPanel.Loaded += PanelsLoaded;
            // Colors, sizes and clear are only shown while the model is active and its matching
            // Show flag is set; the lock button depends on ShowActivate alone, so it stays
            // reachable to reactivate the area.
            _colorButtonsPanel.Visibility = Model.IsActive && Model.ShowColors ? Visibility.Visible : Visibility.Collapsed;
            _sizeButtonsPanel.Visibility = Model.IsActive && Model.ShowThickness ? Visibility.Visible : Visibility.Collapsed;
            _activateButton.Visibility = Model.ShowActivate ? Visibility.Visible : Visibility.Collapsed;
            _clearButton.Visibility = Model.IsActive && Model.ShowClear ? Visibility.Visible : Visibility.Collapsed;

            // If Model.Color matches no Tag, every color button ends up unchecked, including the
            // first one checked by BuildColorButtons; the eraser is checked only when Model.Color
            // equals its marker tag.
            _colorButtons.ForEach(b=>b.IsChecked=(string)b.Tag==Model.Color);
            _sizeButtons.ForEach(b => b.IsChecked = false);
            int a = Model.Thickness;
            // Model.Thickness is an index into _sizeButtons; e.g. 0 checks the 2-pixel button.
            _sizeButtons[a].IsChecked = true;
            // Forces the template to be instantiated so Template.FindName can find LockIcon; if it
            // is not yet applied, FindName finds nothing and setting Text fails.
            _activateButton.ApplyTemplate();
            var lockIcon = (TextBlock)_activateButton.Template.FindName("LockIcon", _activateButton);
            lockIcon.Text = Model.IsActive ? "🔓" : "🔒";
        }

        /// <summary>
        /// Both panels route here, so the first call usually sees a zero width on the other panel
        /// and does nothing; if both are already measured, DrawMenu simply runs twice with the same
        /// result.
        /// </summary>
        private void PanelsLoaded(object sender, RoutedEventArgs e)
        {
            if (_colorButtonsPanel.ActualWidth > 0 && _sizeButtonsPanel.ActualWidth>0)
            {
                DrawMenu();
            }
        }

        #endregion

        #region Buildings buttons
        /// <summary>
        /// With the button sizes used here, seven color buttons are 7 × 40 = 280 wide and five size
        /// buttons are 200 wide, so the sum plus a 5-pixel gap is 485. At Width 400 the size panel
        /// drops below the colors with a top margin equal to the color panel's height. At Width 600
        /// it stays on the same row, pushed right by a left margin of 600 − 200 = 400.
        /// </summary>
        private void DrawMenu()
        {
            if (_sizeButtonsPanel.ActualWidth+_colorButtonsPanel.ActualWidth+5>Width)
            {
                _sizeButtonsPanel.Margin = new Thickness(0,_colorButtonsPanel.ActualHeight,0,0);
                _sizeButtonsPanel.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                _sizeButtonsPanel.Margin = new Thickness(Width - _sizeButtonsPanel.ActualWidth, 0, 0, 0);
            }
        }
        /// <summary>
        /// Each button gets its own circle template filled with its color, and keeps the color
        /// string in Tag for matching against Model.Color. ConvertFromString throws on an entry it
        /// cannot parse.
        /// </summary>
        private void BuildColorButtons()
        {
            foreach (var color in _colors)
            {
                var button = new ToggleButton
                {
                    Width = 30,
                    Height = 30,
                    Margin = new Thickness(5),
                    Tag = color,
                    Background = Brushes.Transparent, /* Default background should be transparent when toggled off*/
                    BorderBrush = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Template = CreateCircleToggleTemplate((Color)ColorConverter.ConvertFromString(color))
                };

                _colorButtons.Add(button);
                _colorButtonsPanel.Children.Add(button);
            }
            // This is only a default; InitializeTemplate immediately re-checks the buttons from
            // Model.Color.
            _colorButtons[0].IsChecked = true;
        }
        /// <summary>
        /// Builds the template from FrameworkElementFactory objects, so the button's own Background
        /// and BorderBrush have no effect; the look comes only from this tree. The trigger setters
        /// reach the border through the name "OuterBorder", so that name and the setter target must
        /// stay identical. Each call creates a new brush for its own color.
        /// </summary>
        private ControlTemplate CreateCircleToggleTemplate(Color fillColor)
        {
            var template = new ControlTemplate(typeof(ToggleButton));

            // Create the circle Border (outer shape)
            var borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.Name = "OuterBorder";
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            borderFactory.SetValue(Border.WidthProperty, 30.0);
            borderFactory.SetValue(Border.HeightProperty, 30.0);
            borderFactory.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(2));

            // Inner Ellipse (filled circle)
            var innerEllipseFactory = new FrameworkElementFactory(typeof(Ellipse));
            innerEllipseFactory.SetValue(Ellipse.FillProperty, new SolidColorBrush(fillColor));
            innerEllipseFactory.SetValue(Ellipse.WidthProperty, 20.0);
            innerEllipseFactory.SetValue(Ellipse.HeightProperty, 20.0);
            innerEllipseFactory.SetValue(Ellipse.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            innerEllipseFactory.SetValue(Ellipse.VerticalAlignmentProperty, VerticalAlignment.Center);

            // Append the Ellipse inside the Border
            borderFactory.AppendChild(innerEllipseFactory);
            template.VisualTree = borderFactory;

            // Trigger: Change border color when checked
            var trigger = new Trigger() { Property = ToggleButton.IsCheckedProperty, Value = true };
            trigger.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black, "OuterBorder"));
            trigger.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(3), "OuterBorder")); /* Thicker outline*/

            template.Triggers.Add(trigger);

            return template;
        }

        /// <summary>
        /// Same layout as the color buttons, with the size stored in Tag as an int and the dot
        /// drawn at that diameter.
        /// </summary>
        private void BuildSizeButtons() 
        {
            foreach (var size in _sizes) 
            {
                var button = new ToggleButton
                {
                    Width = 30,
                    Height = 30,
                    Margin = new Thickness(5),
                    Tag = size,
                    Background = Brushes.Transparent, /* Default background should be transparent when toggled off*/
                    BorderBrush = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Template = CreateSizeToggleTemplate(size)
                };

                _sizeButtons.Add(button);
                _sizeButtonsPanel.Children.Add(button);
            }
            // Index 2 is the 6-pixel button; InitializeTemplate replaces this with the model's
            // thickness index.
            _sizeButtons[2].IsChecked = true;
        }
        /// <summary>
        /// The string Tag keeps the (string)b.Tag casts in the color sync valid for this button
        /// too, since it shares _colorButtons with the colors.
        /// </summary>
        private void AddEraserButton()
        {
            var eraserButton = new ToggleButton
            {
                Width = 30,
                Height = 30,
                Margin = new Thickness(5),
                Template = CreateEraserToggleTemplate(),
                Tag = "__eraser__" /* Mark as eraser*/
            };

            _colorButtons.Add(eraserButton);
            _colorButtonsPanel.Children.Add(eraserButton);
        }

        /// <summary>
        /// Same outer border and checked trigger as the color circles, but it shows a bold red
        /// glyph instead of a filled ellipse.
        /// </summary>
        private ControlTemplate CreateEraserToggleTemplate()
        {
            var template = new ControlTemplate(typeof(ToggleButton));

            var borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.Name = "OuterBorder";
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            borderFactory.SetValue(Border.WidthProperty, 30.0); /* Match color button size*/
            borderFactory.SetValue(Border.HeightProperty, 30.0);
            borderFactory.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            borderFactory.SetValue(Border.BackgroundProperty, Brushes.Transparent);

            /* Eraser icon (no circle)*/
            var iconFactory = new FrameworkElementFactory(typeof(TextBlock));
            iconFactory.SetValue(TextBlock.TextProperty, "✖");
            iconFactory.SetValue(TextBlock.FontSizeProperty, 16.0);
            iconFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            iconFactory.SetValue(TextBlock.ForegroundProperty, Brushes.Red);
            iconFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            iconFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);

            borderFactory.AppendChild(iconFactory);
            template.VisualTree = borderFactory;

            /* Trigger: Change border color when checked*/
            var trigger = new Trigger() { Property = ToggleButton.IsCheckedProperty, Value = true };
            trigger.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black, "OuterBorder"));
            trigger.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(3), "OuterBorder")); /* Thicker border for highlight*/

            template.Triggers.Add(trigger);

            return template;
        }

        /// <summary>
        /// The int from _sizes arrives here widened to double for the Ellipse size. The Grid
        /// centers the dot inside the border's 26-pixel interior, so the 10-pixel dot still leaves
        /// a visible ring.
        /// </summary>
        private ControlTemplate CreateSizeToggleTemplate(double size)
        {
            var template = new ControlTemplate(typeof(ToggleButton));

            /* Outer border (same as color circle style, but without fill)*/
            var borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.Name = "OuterBorder";
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            borderFactory.SetValue(Border.WidthProperty, 30.0); /* Keep same outer size*/
            borderFactory.SetValue(Border.HeightProperty, 30.0);
            borderFactory.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            borderFactory.SetValue(Border.BackgroundProperty, Brushes.Transparent);

            /* Inner filled circle (acts as the clickable size)*/
            var innerCircle = new FrameworkElementFactory(typeof(Grid));
            var innerEllipseFactory = new FrameworkElementFactory(typeof(Ellipse));
            innerEllipseFactory.SetValue(Ellipse.FillProperty, Brushes.Black);
            innerEllipseFactory.SetValue(Ellipse.WidthProperty, size);
            innerEllipseFactory.SetValue(Ellipse.HeightProperty, size);
            innerEllipseFactory.SetValue(Ellipse.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            innerEllipseFactory.SetValue(Ellipse.VerticalAlignmentProperty, VerticalAlignment.Center);

            innerCircle.AppendChild(innerEllipseFactory);
            borderFactory.AppendChild(innerCircle);
            template.VisualTree = borderFactory;

            /* Selection trigger (like in color picker)*/
            var trigger = new Trigger() { Property = ToggleButton.IsCheckedProperty, Value = true };
            trigger.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black, "OuterBorder"));
            trigger.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(3), "OuterBorder"));
            template.Triggers.Add(trigger);

            return template;
        }

        /// <summary>
        /// Adds the clear button first and the activate button second; InitializeTemplate reads
        /// them back by those positions. The activate button gets no handler here, and its icon
        /// follows Model.IsActive.
        /// </summary>
        private void AddBottomButtons()
        {
            var clearButton = new ToggleButton
            {
                Width = 30,
                Height = 30,
                Margin = new Thickness(5),
                Template = CreateClearToggleTemplate()
            };
            // A double-click removes every stroke from the canvas and unchecks the button again,
            // so clearing leaves no toggled state behind; single clicks only flip IsChecked.
            clearButton.MouseDoubleClick += (s, e) =>
            {
                _drawingCanvas.Strokes.Clear();
                clearButton.IsChecked = false;
            };
            _rightUtilityPanel.Children.Add(clearButton);

            var activateButton = new ToggleButton
            {
                Width = 30,
                Height = 30,
                Margin = new Thickness(5),
                Template = CreateActivateToggleTemplate()
            };
            _rightUtilityPanel.Children.Add(activateButton);
           
        }
        /// <summary>
        /// Has no IsChecked trigger, so toggling the clear button does not change how it looks.
        /// </summary>
        private ControlTemplate CreateClearToggleTemplate()
        {
            var template = new ControlTemplate(typeof(ToggleButton));
            var borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.Name = "ClearBorder";
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            borderFactory.SetValue(Border.WidthProperty, 30.0);
            borderFactory.SetValue(Border.HeightProperty, 30.0);
            borderFactory.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            borderFactory.SetValue(Border.BackgroundProperty, Brushes.Transparent);

            // Trash icon for Clear
            var iconFactory = new FrameworkElementFactory(typeof(TextBlock));
            iconFactory.SetValue(TextBlock.TextProperty, "🗑");
            iconFactory.SetValue(TextBlock.FontSizeProperty, 16.0);
            iconFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            iconFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);

            borderFactory.AppendChild(iconFactory);
            template.VisualTree = borderFactory;

            return template;
        }

        /// <summary>
        /// The named LockIcon is what InitializeTemplate and the IsActive case look up with
        /// FindName; the unlocked glyph is only a placeholder until the model state is applied.
        /// </summary>
        private ControlTemplate CreateActivateToggleTemplate()
        {
            var template = new ControlTemplate(typeof(ToggleButton));
            var borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.Name = "ActivateBorder";
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(15));
            borderFactory.SetValue(Border.WidthProperty, 30.0);
            borderFactory.SetValue(Border.HeightProperty, 30.0);
            borderFactory.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
            borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(2));
            borderFactory.SetValue(Border.BackgroundProperty, Brushes.Transparent);

            // Lock icon that can be dynamically changed
            var lockIconFactory = new FrameworkElementFactory(typeof(TextBlock));
            lockIconFactory.Name = "LockIcon"; // Assign name to find and modify later
            lockIconFactory.SetValue(TextBlock.FontSizeProperty, 16.0);
            lockIconFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            lockIconFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            lockIconFactory.SetValue(TextBlock.TextProperty, "🔓"); // Default state (unlocked)

            borderFactory.AppendChild(lockIconFactory);
            template.VisualTree = borderFactory;

            return template;
        }
        #endregion
        #region Model changes
        /// <summary>
        /// Re-applies the same visibility and selection rules as InitializeTemplate for the single
        /// property that changed. The literal case labels must match the property names the model
        /// reports. All the fields used here must already be set by InitializeTemplate.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);
            switch (propertyName)
            {
                case nameof(Model.ShowColors):
                    _colorButtonsPanel.Visibility = Model.IsActive && Model.ShowColors ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case nameof(Model.ShowThickness):
                    _sizeButtonsPanel.Visibility = Model.IsActive && Model.ShowThickness ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case nameof(Model.ShowActivate):
                    _activateButton.Visibility = Model.ShowActivate ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case nameof(Model.ShowClear):
                    _clearButton.Visibility = Model.IsActive && Model.ShowClear ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case "Color":
                    _colorButtons.ForEach(b => b.IsChecked = (string)b.Tag == Model.Color);
                    break;
                case "Thickness":
                    _sizeButtons.ForEach(b => b.IsChecked = false);
                    int a = Model.Thickness;
                    _sizeButtons[a].IsChecked = true;
                    break;
                // DrawMenu uses the panels' current measured widths, which are still zero if the
                // panels have not been laid out yet.
                case "Width":
                    DrawMenu();
                    break;
                // IsActive is part of three visibility conditions, so all three are recomputed
                // here along with the lock glyph.
                case "IsActive":
                    _colorButtonsPanel.Visibility = Model.IsActive && Model.ShowColors ? Visibility.Visible : Visibility.Collapsed;
                    _sizeButtonsPanel.Visibility = Model.IsActive && Model.ShowThickness ? Visibility.Visible : Visibility.Collapsed;
                    _clearButton.Visibility = Model.IsActive && Model.ShowClear ? Visibility.Visible : Visibility.Collapsed;
                    // Relies on the activate button's template having been applied earlier, in
                    // InitializeTemplate.
                    var lockIcon = (TextBlock)_activateButton.Template.FindName("LockIcon", _activateButton);
                    lockIcon.Text = Model.IsActive ? "🔓" : "🔒";
                    break;

            }
        }
        #endregion
        #endregion
        #region Public methods
        /// <summary>
        /// Returns a default DrawingAreaInfo typed as ControlInfo, so a model can be created
        /// without an instance of the control.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            return new DrawingAreaInfo();
        }
        #endregion
    }
}
