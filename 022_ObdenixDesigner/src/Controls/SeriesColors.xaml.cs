/*
 * Code-behind for a series color panel with three boolean switches held as dependency properties.
 * When the template is applied, it sets up a two-way binding that keeps its custom colors editor
 * in step with the chart series.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public partial class SeriesColors
    {
        /// <summary>
        /// Defaults to false, as does ShowSingleColor, while ShowCustomColors defaults to true.
        /// </summary>
        public static readonly DependencyProperty ShowIsGradientProperty = DependencyProperty.Register(nameof(ShowIsGradient),
            typeof(bool),
            typeof(SeriesColors),
            new PropertyMetadata(false));

        public bool ShowIsGradient
        {
            get => (bool)GetValue(ShowIsGradientProperty);
            set => SetValue(ShowIsGradientProperty, value);
        }

        public static readonly DependencyProperty ShowSingleColorProperty = DependencyProperty.Register(nameof(ShowSingleColor),
           typeof(bool),
           typeof(SeriesColors),
           new FrameworkPropertyMetadata(false));
        public bool ShowSingleColor
        {
            get => (bool)GetValue(ShowSingleColorProperty);
            set => SetValue(ShowSingleColorProperty, value);
        }

        public static readonly DependencyProperty ShowCustomColorsProperty = DependencyProperty.Register(nameof(ShowCustomColors),
            typeof(bool),
            typeof(SeriesColors),
            new PropertyMetadata(true));
        public bool ShowCustomColors
        {
            get => (bool)GetValue(ShowCustomColorsProperty);
            set => SetValue(ShowCustomColorsProperty, value);
        }

        public SeriesColors()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (DataContext == null)
                return;
            
            // A context that is not an SfChartSeriesInfo leaves sfI null, so the editor gets no
            // series.
            var sfI = DataContext as SfChartSeriesInfo;
            CustomColorsEditor.SeriesInfo = sfI;
            // The binding names its Source directly, so it reads CustomColors from the series
            // whatever the editor's own DataContext is. PropertyChanged pushes each edit back at
            // once rather than on focus loss.
            var customColorsEditorBinding = new System.Windows.Data.Binding("CustomColors")
            {
                Source = sfI,
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };
            System.Windows.Data.BindingOperations.SetBinding(CustomColorsEditor, ChartsCustomColorsEditor.ValueProperty, customColorsEditorBinding);
        }
    }
}
