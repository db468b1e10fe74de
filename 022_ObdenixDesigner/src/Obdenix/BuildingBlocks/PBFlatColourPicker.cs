/*
 * A flat-styled colour picker built on the Xceed ColorPicker. It fills its palettes from the
 * current project's theme colours and keeps keyboard entry in the colour canvas responsive.
 * OnApplyTemplate must run first: it looks up the named template parts and hooks the canvas
 * events, the custom popup placement and the Opened handler that the other members rely on. When
 * the popup first opens, it builds the theme and other-colour palettes once. On every opening it
 * then focuses the hex text box after a short delay.
 */
using Obdenix.ExtensionKit;
using Obdenix.Designer;
using Obdenix.Designer.UI.DesignerTemplates;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using TextBox = System.Windows.Controls.TextBox;
using Xceed.Wpf.Toolkit;
using System.Windows.Media;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Core;
using static Obdenix.Designer.UI.DesignerTemplates.PackageThemeService;

namespace Obdenix.BuildingBlocks {
    public class PBFlatColourPicker : Xceed.Wpf.Toolkit.ColorPicker {
        /// <summary>
        /// When neither a style nor a caller sets the arrow brush, it defaults to OrangeRed.
        /// </summary>
        public static readonly DependencyProperty ArrowBrushProperty = DependencyProperty.Register("ArrowBrush", typeof(Brush), typeof(PBFlatColourPicker), new FrameworkPropertyMetadata(Brushes.OrangeRed));



        public Brush ArrowBrush {
            get { return (Brush)GetValue(ArrowBrushProperty); }
            set { SetValue(ArrowBrushProperty, value); }
        }

        /// <summary>
        /// This box sits inside the ColorCanvas template rather than this control's template, so
        /// OnPopupOpened looks it up on demand and keeps it here.
        /// </summary>
        protected TextBox HexadecimalTextBox {
            get; set;
        }

        protected Grid ColorCanvasHost {
            get; set;
        }

        protected Xceed.Wpf.Toolkit.ColorCanvas ColorCanvas {
            get; set;
        }

        protected Border Highlight {
            get; set;
        }
        protected Popup Popup {
            get; set;
        }
        /// <summary>
        /// Set on the first popup opening and never reset, so the palettes are built only once for
        /// each picker instance.
        /// </summary>
        protected bool ColorsLoaded {
            get; set;
        }

        public PBFlatColourPicker() {
            // Makes WPF apply the default style keyed by this type instead of the ColorPicker
            // style.
            DefaultStyleKey = typeof(PBFlatColourPicker);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // The template must provide a Grid named ColorCanvasHost whose first child is a
            // ColorCanvas, because the next lines use both without null checks.
            ColorCanvasHost = GetTemplateChild("ColorCanvasHost") as Grid;
            ColorCanvas = ColorCanvasHost.Children[0] as Xceed.Wpf.Toolkit.ColorCanvas;
            ColorCanvas.SelectedColorChanged += OnColorCanvasSelectedColorChanged;
            ColorCanvas.PreviewKeyDown += OnColorCanvasPreviewKeyDown;

            Highlight = GetTemplateChild("Highlight") as Border;
            Popup = GetTemplateChild("PART_ColorPickerPalettePopup") as Popup;
            // The popup's position now comes from PlacePopup, which centres it below the picker.
            Popup.CustomPopupPlacementCallback = PlacePopup;
            AvailableColorsHeader = ResourcesHelper.GetValue("_General_ThemeColors");
            StandardColorsHeader = ResourcesHelper.GetValue("_General_OtherColors");
            Opened += OnPopupOpened;
        }

        /// <summary>
        /// Only Enter or Return typed inside a TextBox of the canvas is handled. The typed text is
        /// pushed to its binding source at once, focus moves to the canvas, and the key is marked
        /// handled.
        /// </summary>
        private void OnColorCanvasPreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key != Key.Enter && e.Key != Key.Return) {
                return;
            }

            var textBox = e.OriginalSource as TextBox;
            if (textBox == null) {
                return;
            }

            var exp = textBox.GetBindingExpression(TextBox.TextProperty);
            exp?.UpdateSource();
            ColorCanvas.Focus();
            e.Handled = true;
        }


        /// <summary>
        /// Keeps a fully transparent colour from staying invisible when only its hue changes. For
        /// example, #00000000 followed by #00FF0000 is replaced with #FFFF0000. The assignment
        /// raises this event again, but the new alpha is 255, so the check stops there.
        /// </summary>
        private void OnColorCanvasSelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e) {

            var oldValue = e.OldValue;
            var newValue = e.NewValue;
            if (newValue.HasValue && oldValue.HasValue) {

                if (newValue.Value.A == 0) {
                    if (oldValue.Value.A == 0) {
                        if (newValue.Value.R != oldValue.Value.R || newValue.Value.G != oldValue.Value.G || newValue.Value.B != oldValue.Value.B) {
                            ColorCanvas.SelectedColor = Color.FromArgb(255, newValue.Value.R, newValue.Value.G, newValue.Value.B);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a single placement just below the target, centred horizontally. For a 200-wide
        /// popup on a 120-wide target, diffWidth is 40 and x is -40 plus offset.X. A 100-wide popup
        /// gets x = 10 plus offset.X.
        /// </summary>
        private CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset) {
            if (popupSize.Width > targetSize.Width) {
                var diffWidth = (popupSize.Width - targetSize.Width) / 2;
                var p = new Point(-diffWidth + offset.X, targetSize.Height + offset.Y);
                return new[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
            } else {
                var diffWidth = (targetSize.Width - popupSize.Width) / 2;
                var p = new Point(diffWidth + offset.X, targetSize.Height + offset.Y);
                return new[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
            }
        }

        /// <summary>
        /// Shows the hover border. This requires the Highlight template part.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e) {
            Highlight.Visibility = Visibility.Visible;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e) {
            Highlight.Visibility = Visibility.Hidden;
            base.OnMouseLeave(e);
        }

        private async void OnPopupOpened(object sender, RoutedEventArgs e) {

            // project theme colors
            if (!this.ColorsLoaded) {
                this.ColorsLoaded = true;
                (List<ProjectColorItem>, Dictionary<string, ProjectColorItem>, List<ColorProperty>) colorValues = PackageThemeService.ExtractProjectColors(MainWindow.Current.ViewModel.Package);
                // Item2 is keyed by colour role. Each of the eleven keys read below must exist, or
                // the indexer throws.
                var _defaultColors = colorValues.Item2;


                // The list order sets the order of the theme palette.
                var themeColors = new List<string>()
{
                _defaultColors["Background1"].Color, //background1
                _defaultColors["Primary"].Color,     //Primary
                _defaultColors["Signal1"].Color,      //Signal1
                _defaultColors["Background2"].Color, //background2
                _defaultColors["Highlight1"].Color,  //Highlight 1
                _defaultColors["Signal2"].Color,      //Signal2
                _defaultColors["Background3"].Color,  //background3
                _defaultColors["Highlight2"].Color,  //Highlight 2
                _defaultColors["Signal3"].Color,       //signal3
                _defaultColors["Foreground"].Color,  //foreground
                _defaultColors["Highlight3"].Color  //Highlight3
};

                // Each string is parsed with ColorConverter. The collection initializer appends
                // Transparent after the eleven theme colours, giving twelve entries.
                AvailableColors = new ObservableCollection<ColorItem>(themeColors.Select(color => new ColorItem(ColorConverter.ConvertFromString(color) as Color?, String.Empty)))
                {
                    new ColorItem(Colors.Transparent, String.Empty)
                };
                // Drops any project colour whose string matches a theme colour, ignoring case, so
                // no colour appears in both palettes. The comparison is on text, so "#FF0000"
                // matches "#ff0000" but not "Red".
                var allColors = new List<ProjectColorItem>(colorValues.Item1.Where(otherColor => !_defaultColors.Any(themeColor => themeColor.Value.Color.ToLowerInvariant() == otherColor.Color.ToLowerInvariant())));

                StandardColors = new ObservableCollection<ColorItem>(allColors.Select(a => new ColorItem(ColorConverter.ConvertFromString(a.Color) as Color?, String.Empty)));
                // Pads the other-colours palette to 20 entries with empty items. For example, 13
                // remaining colours get 7 empty items, and lists of 20 or more are left as they
                // are.
                if (StandardColors.Count < 20) {
                    var c = 20 - StandardColors.Count;
                    for (int i = 0; i < c; i++) {
                        StandardColors.Add(new ColorItem(null, String.Empty));
                    }
                }
            }
            // Guarantees there is a selection to show when the popup opens.
            if (SelectedColor == null) { SelectedColor = Colors.OrangeRed; }

            // The lookup and focus run on the UI thread via Dispatcher.Invoke after a 100 ms delay
            // on the thread pool. The task is discarded and not awaited.
            _ = Task.Run(async () => {
                await Task.Delay(100);
                this.Dispatcher.Invoke(() => {
                    if (HexadecimalTextBox == null) {
                        HexadecimalTextBox = ColorCanvas.Template.FindName("PART_HexadecimalTextBox", ColorCanvas) as TextBox;
                    }
                    // Selecting all the text lets the next keystrokes replace the whole hex value.
                    HexadecimalTextBox.SelectAll();
                    HexadecimalTextBox.Focus();
                });
            });
        }
    }
}
