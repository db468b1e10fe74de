/*
 * Edits a chart's custom colours as an ordered list and keeps that list in step with a single
 * pipe-separated string in the Value dependency property. On load the string is parsed into
 * CustomColorBinding items. When a series uses a non-custom palette, that palette's colours are
 * used in place of the string, and the series is switched to the custom palette. Every list change
 * raises ListChanged, and the handler rebuilds Value from the list, so the list is the source and
 * Value follows it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ChartsCustomColorsEditor.xaml
    /// </summary>
    public partial class ChartsCustomColorsEditor : UserControl, INotifyPropertyChanged
    {
        public event EventHandler? ValueChanged;

        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// The CLR wrapper for Value is private, but the dependency property is public, so it can
        /// still be bound from XAML.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(string), typeof(ChartsCustomColorsEditor), new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ShowSingleColorProperty = DependencyProperty.Register(
            nameof(ShowSingleColor), typeof(bool), typeof(ChartsCustomColorsEditor), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Represents the selected colors as a single string value.
        /// </summary>
        private string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Set by the object constructor when it is given an SfChartSeriesInfo; its palette decides
        /// whether the stored colours are kept or replaced.
        /// </summary>
        public SfChartSeriesInfo? SeriesInfo { get; set; }

        public bool ShowSingleColor
        {
            get => (bool)GetValue(ShowSingleColorProperty);
            set => SetValue(ShowSingleColorProperty, value);
        }

        /// <summary>
        /// The constructor attaches the ListChanged handler to this instance.
        /// </summary>
        private BindingList<CustomColorBinding> _selectedColors = new BindingList<CustomColorBinding>();

        public BindingList<CustomColorBinding> SelectedColors
        {
            get => _selectedColors;
            set
            {
                _selectedColors = value;
                OnPropertyChanged(nameof(SelectedColors));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartsCustomColorsEditor"/> class.
        /// </summary>
        public ChartsCustomColorsEditor()
        {
            InitializeComponent();

            Loaded += OnLoaded;

            SelectedColors.ListChanged += SelectedColorsOnListChanged;
        }

        public ChartsCustomColorsEditor(object seriesInfo) : this()
        {
            if (seriesInfo is SfChartSeriesInfo sfChartSeries)
            {
                SeriesInfo = sfChartSeries;
            }
        }

        /// <summary>
        /// Initializes whenever the parent component is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt on every Loaded event, so loading the control again re-reads
            // Value.
            FormSelectedColorsList();
        }

        /// <summary>
        /// Form list of selected colors depending on <see cref="Value"/> property values.
        /// </summary>
        private void FormSelectedColorsList()
        {
            // An empty Value leaves the current list and the series palette as they are.
            if (Value.IsNullOrEmpty()) return;

            SfChartSeriesInfo? sfChartSeries = null;
            if (SeriesInfo != null)
            {
                sfChartSeries = SeriesInfo;
            }

            var colorBindingList = new BindingList<CustomColorBinding>();
            var colorList = SfChartHelper.ParseAndConvertCustomColorsToColorStringMap(Value);

            // Without SeriesInfo the stored colours are used as they are.
            if (sfChartSeries != null && sfChartSeries.Palette != SfChartSeriesInfoColorPaletteTypes.Custom)
            {
                // For a series on a preset palette, the parsed colours are discarded and that
                // palette's colours are used instead.
                var paletteColorsAsStringValues = SfChartHelper.GetPaletteColorsAsStringValues(sfChartSeries.Palette);
                colorList.Clear();

                foreach (var palette in paletteColorsAsStringValues)
                {
                    colorList.Add(palette);
                }
            }

            foreach (var color in colorList)
            {
                // Each item gets the shared set of available colours, and the recent colours as
                // they are read at this moment.
                colorBindingList.Add(new CustomColorBinding()
                {
                    Color = color,
                    AvailableColors = ColorHelper.CustomAvaliableColors,
                    RecentColors = ColorHelper.GetRecentColors()
                });
            }

            if (SeriesInfo != null)
            {
                // After loading, the series is on the custom palette, so the next load keeps the
                // colours from Value instead of the preset.
                SeriesInfo.Palette = SfChartSeriesInfoColorPaletteTypes.Custom;
            }

            // Clear raises a ListChanged reset, so Value is rewritten from the empty list before
            // the new items are added.
            SelectedColors.Clear();
            SelectedColors.AddRange(colorBindingList, false);
        }

        /// <summary>
        /// Initializes when new color should be added to list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddNewColorButton_Click(object sender, RoutedEventArgs e)
        {
            // Theme colours are reused in a cycle of seven based on list length: with 9 colours,
            // the new one takes entry 9 % 7 = 2. A null entry falls back to the fixed colour.
            SelectedColors.Add(new CustomColorBinding()
            {
                Color = PackageThemeService.ChartColors.ColorsList[SelectedColors.Count % 7] ?? "#FF00717F",
                AvailableColors = ColorHelper.CustomAvaliableColors,
                RecentColors = ColorHelper.GetRecentColors()
            });

            // Scrolls the list view so the new last item is visible.
            DraggableListView.ScrollIntoView(SelectedColors.Last());

        }

        private void RemoveColorFromListButtonClick(object sender, RoutedEventArgs e)
        {
            // The item is taken from the clicked button's DataContext; any other sender or context
            // is ignored.
            var colorBinding = (sender as ValriMexButton)?.DataContext as CustomColorBinding;
            if (colorBinding == null) return;

            SelectedColors.Remove(colorBinding);
        }

        private void SelectedColorsOnListChanged(object? sender, ListChangedEventArgs e)
        {
            UpdateEditorValue();
        }

        private void UpdateEditorValue()
        {
            Value = SelectedColorsToStringConversion();
        }

        /// <summary>
        /// Convert the selected colors to a single string value.
        /// </summary>
        /// <returns>A single string value that contains the selected colors</returns>
        private string SelectedColorsToStringConversion()
        {
            var stringValue = new StringBuilder();

            foreach (var colorBinding in SelectedColors)
            {
                // Append(object) uses CustomColorBinding.ToString, which returns its Color.
                stringValue.Append(colorBinding).Append("|");
            }
            // TrimEnd removes every trailing pipe. Colours A and B give "A|B", and empty colours
            // at the end drop out as well, so A followed by an empty colour gives "A".
            return stringValue.ToString().TrimEnd('|');
        }
    }
}
