/*
 * Loads a resource as an Excel workbook with Syncfusion XlsIO, finds the worksheet named by
 * WorkSheet and, on it, the chart named by Chart, converts that chart into an SfChart and places
 * it as the child of the base Border. The named font entries are then looked up in the containing
 * screen view's Styles, and their text setters are copied onto the chart, its header, its legends
 * and both axes. Axis labels instead get a DataTemplate built as XAML text. The workbook is closed
 * in a finally block on every exit, including the early returns.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Text;
using Syncfusion.ExcelChartToImageConverter;
using Syncfusion.UI.Xaml.Charts;
using Syncfusion.XlsIO;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixExcelViewer : ObdenixResourceControl<Border>
    {
        #region Dependency Properties

        /// <summary>
        /// Matched against worksheet names with string ==, an ordinal, case-sensitive comparison,
        /// so "Sheet1" does not find a sheet named "sheet1"; the first equal name wins.
        /// </summary>
        public static readonly DependencyProperty WorkSheetProperty = DependencyProperty.Register(nameof(WorkSheet), typeof(string), typeof(ObdenixExcelViewer), new PropertyMetadata(string.Empty));

        public string WorkSheet
        {
            get => (string)GetValue(WorkSheetProperty);
            set => SetValue(WorkSheetProperty, value);
        }

        /// <summary>
        /// Looked up only among the charts of the worksheet chosen by WorkSheet, with the same
        /// exact comparison.
        /// </summary>
        public static readonly DependencyProperty ChartProperty = DependencyProperty.Register(nameof(Chart), typeof(string), typeof(ObdenixExcelViewer), new PropertyMetadata(string.Empty));

        public string Chart
        {
            get => (string)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }

        public static readonly DependencyProperty RefreshTimeProperty = DependencyProperty.Register(nameof(RefreshTime), typeof(double), typeof(ObdenixExcelViewer), new PropertyMetadata(10.0));

        public double RefreshTime
        {
            get => (double)GetValue(RefreshTimeProperty);
            set => SetValue(RefreshTimeProperty, value);
        }

        /// <summary>
        /// Key into the screen view's Styles; its setters are applied to the chart control itself
        /// and to the header text.
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register(nameof(Font), typeof(string), typeof(ObdenixExcelViewer), new PropertyMetadata(string.Empty));

        public string Font
        {
            get => (string)GetValue(FontProperty);
            set => SetValue(FontProperty, value);
        }

        public static readonly DependencyProperty LegendFontProperty = DependencyProperty.Register(nameof(LegendFont), typeof(string), typeof(ObdenixExcelViewer), new PropertyMetadata(string.Empty));

        public string LegendFont
        {
            get => (string)GetValue(LegendFontProperty);
            set => SetValue(LegendFontProperty, value);
        }

        public static readonly DependencyProperty PrimaryAxisFontProperty = DependencyProperty.Register(nameof(PrimaryAxisFont), typeof(string), typeof(ObdenixExcelViewer), new PropertyMetadata(string.Empty));

        public string PrimaryAxisFont
        {
            get => (string)GetValue(PrimaryAxisFontProperty);
            set => SetValue(PrimaryAxisFontProperty, value);
        }

        /// <summary>
        /// Unlike the other font keys, this one is not applied to a control but written as
        /// attributes into the XAML label template of the primary axis.
        /// </summary>
        public static readonly DependencyProperty PrimaryAxisLabelFontProperty = DependencyProperty.Register(nameof(PrimaryAxisLabelFont), typeof(string), typeof(ObdenixExcelViewer), new PropertyMetadata(string.Empty));

        public string PrimaryAxisLabelFont
        {
            get => (string)GetValue(PrimaryAxisLabelFontProperty);
            set => SetValue(PrimaryAxisLabelFontProperty, value);
        }

        public static readonly DependencyProperty SecondaryAxisFontProperty = DependencyProperty.Register(nameof(SecondaryAxisFont), typeof(string), typeof(ObdenixExcelViewer), new PropertyMetadata(string.Empty));

        public string SecondaryAxisFont
        {
            get => (string)GetValue(SecondaryAxisFontProperty);
            set => SetValue(SecondaryAxisFontProperty, value);
        }

        public static readonly DependencyProperty SecondaryAxisLabelFontProperty = DependencyProperty.Register(nameof(SecondaryAxisLabelFont), typeof(string), typeof(ObdenixExcelViewer), new PropertyMetadata(string.Empty));

        public string SecondaryAxisLabelFont
        {
            get => (string)GetValue(SecondaryAxisLabelFontProperty);
            set => SetValue(SecondaryAxisLabelFontProperty, value);
        }
        #endregion

        #region Lifecycle

        public ObdenixExcelViewer()
        {
            DefaultStyleKey = typeof(ObdenixExcelViewer);
        }

        #endregion
        /// <summary>
        /// Runs when the resource is to be shown. When no worksheet or chart matches, it returns
        /// before touching BaseControl.Child, so whatever chart was shown before stays. A failing
        /// stream, open or cast lets the exception leave the method after the workbook is closed.
        /// </summary>
        protected override async Task UpdateResourceOverrideAsync( Resource resource)
        {
            // Declared outside the try so the finally can reach it; it stays null if Open throws,
            // and the null-conditional Close then does nothing.
            IWorkbook workbook = null; 
            try
            {
                // The using block ends, disposing the stream, before the finally closes the
                // workbook; the chart conversion below runs inside it, while both are still open.
                using ( var stream = await resource.GetStreamAsync())
                {
                    ExcelEngine excelEngine = new ExcelEngine();
                    IApplication application = excelEngine.Excel;
                    // open from stream
                    workbook = application.Workbooks.Open( stream);

                    // Get the work sheet
                    int workSheetIndex = -1;
                    // Keeps the index of the first exact name match; -1 stays as the not-found
                    // marker.
                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                    {
                        if (workbook.Worksheets[i].Name == WorkSheet)
                        {
                            workSheetIndex = i;
                            break;
                        }
                    }

                    // Returning here still runs the finally, so the opened workbook is closed.
                    if (workSheetIndex == -1)
                    {
                        return;
                    }

                    // get the chart
                    var workbookToUse = workbook.Worksheets[workSheetIndex];

                    int chartIndex = -1;
                    for (int i = 0; i < workbookToUse.Charts.Count; i++)
                    {
                        if (workbookToUse.Charts[i].Name == Chart)
                        {
                            chartIndex = i;
                            break;
                        }
                    }

                    // Same early exit as for a missing worksheet; the border keeps its old child.
                    if (chartIndex == -1)
                    {
                        return;
                    }

                    // Convert the chart to a Syncfusion.Xaml chart.
                    ChartToImageConverter imgConv = new ChartToImageConverter();
                    // The conversion runs while the workbook is still open, because the finally
                    // closes it right after this block.
                    SfChart sfChart = imgConv.GetChart(workbookToUse.Charts[chartIndex]);

                    // Replacing the child drops the previous chart from the border; IsTabStop
                    // false keeps keyboard focus from stopping on the chart.
                    BaseControl.Child = sfChart;
                    sfChart.IsTabStop = false;

                    // Apply style to all sub controls of the chart that support the style
                    UpdateStylePropertiesForControl(sfChart, Font);
                    // The header gets styled only if it is a Border whose child is a TextBlock;
                    // any other header makes the cast chain yield null, and the call does nothing.
                    UpdateStylePropertiesForTextBlock(((sfChart.Header as Border)?.Child as TextBlock), Font);

                    // If only one legend is defined, use the same font for the entire legend.
                    if (sfChart.Legend is ChartLegend legend)
                    {
                        UpdateStylePropertiesForControl(legend, LegendFont);
                    }
                    else if (sfChart.Legend is ChartLegendCollection chartLegendCollection)
                    {
                        foreach (ChartLegend singleLegend in chartLegendCollection)
                        {
                            UpdateStylePropertiesForControl(singleLegend, LegendFont);
                        }
                    }

                    // A null axis is passed straight through; the control helper checks for null,
                    // and the label helper returns early.
                    UpdateStylePropertiesForControl(sfChart.PrimaryAxis, PrimaryAxisFont);
                    UpdateStylePropertiesForLabelStyle(sfChart.PrimaryAxis, PrimaryAxisLabelFont);

                    UpdateStylePropertiesForControl(sfChart.SecondaryAxis, SecondaryAxisFont);
                    UpdateStylePropertiesForLabelStyle(sfChart.SecondaryAxis, SecondaryAxisLabelFont);

                    // The size is copied once from the border's current actual size. Before the
                    // border has been laid out these values are 0, and later resizes of the border
                    // are not followed here.
                    sfChart.Width = BaseControl.ActualWidth;
                    sfChart.Height = BaseControl.ActualHeight;
                }
            }
            finally
            {
                workbook?.Close();
            }
        }

        /// <summary>
        /// Copies the five text setters (foreground, size, family, style, weight) of the named
        /// style onto a Control. Other setters, triggers and BasedOn styles are not read, since
        /// Style.Setters holds only the style's own setters. The casts are direct, so a setter
        /// value of another type throws.
        /// </summary>
        private void UpdateStylePropertiesForControl(Control control, string font)
        {
            if (control != null && font.IsNotNullOrEmpty())
            {
                // A null entry or a null Style leaves the control unchanged.
                var style = ContainingScreenView.Styles[font]?.Style;

                if (style != null)
                {
                    foreach (Setter setter in style.Setters.OfType<Setter>())
                    {
                        if (setter.Property == TextBlock.ForegroundProperty)
                        {
                            control.Foreground = (Brush)setter.Value; 
                        }
                        else if (setter.Property == TextBlock.FontSizeProperty)
                        {
                            control.FontSize = (double)setter.Value;
                        }
                        else if (setter.Property == TextBlock.FontFamilyProperty)
                        {
                            control.FontFamily = (FontFamily)setter.Value;
                        }
                        else if (setter.Property == TextBlock.FontStyleProperty)
                        {
                            control.FontStyle = (FontStyle)setter.Value;
                        }
                        else if (setter.Property == TextBlock.FontWeightProperty)
                        {
                            // A numeric weight is taken as an OpenType weight, e.g. 700 gives
                            // Bold. Anything else is turned into a string and parsed, so both a
                            // FontWeight value and the text "Bold" work.
                            if (setter.Value.IsNumericType())
                            {
                                control.FontWeight = FontWeight.FromOpenTypeWeight(Convert.ToInt32(setter.Value)); 
                            }
                            else
                            {
                                control.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(setter.Value.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same setter copying as for controls, needed because the chart header is a TextBlock,
        /// which is not a Control.
        /// </summary>
        private void UpdateStylePropertiesForTextBlock(TextBlock textBlock, string font)
        {
            if (textBlock != null && font.IsNotNullOrEmpty())
            {
                var style = ContainingScreenView.Styles[font]?.Style;

                if (style != null)
                {
                    foreach (Setter setter in style.Setters.OfType<Setter>())
                    {
                        if (setter.Property == TextBlock.ForegroundProperty)
                        {
                            textBlock.Foreground = (Brush)setter.Value;
                        }
                        else if (setter.Property == TextBlock.FontSizeProperty)
                        {
                            textBlock.FontSize = (double)setter.Value;
                        }
                        else if (setter.Property == TextBlock.FontFamilyProperty)
                        {
                            textBlock.FontFamily = (FontFamily)setter.Value;
                        }
                        else if (setter.Property == TextBlock.FontStyleProperty)
                        {
                            textBlock.FontStyle = (FontStyle)setter.Value;
                        }
                        else if (setter.Property == TextBlock.FontWeightProperty)
                        {
                            if (setter.Value.IsNumericType())
                            {
                                textBlock.FontWeight = FontWeight.FromOpenTypeWeight(Convert.ToInt32(setter.Value));
                            }
                            else
                            {
                                textBlock.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(setter.Value.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The template is always replaced once the axis exists. With an empty or unknown labelFont
        /// it holds a TextBlock with only the LabelContent binding, so the labels then render with
        /// default text settings.
        /// </summary>
        private void UpdateStylePropertiesForLabelStyle(ChartAxis chartAxis, string labelFont)
        {
            if (chartAxis == null)
            {
                return;
            }

            // Render the label texts with the same style as all other texts in the chart.
            var tempatePreset = XamlReader.Parse(CreateLabelTemplate(labelFont)) as DataTemplate;
            chartAxis.LabelTemplate = tempatePreset;
        }

        /// <summary>
        /// Builds the label DataTemplate as XAML text so that XamlReader.Parse can turn it into a
        /// template. The text is a Grid holding a TextBlock bound to LabelContent, with one
        /// attribute per recognized setter of the named style, in setter order.
        /// </summary>
        private string CreateLabelTemplate(string labelFont)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">");
            builder.AppendLine("  <Grid>");
            builder.Append("    <TextBlock Text=\"{Binding LabelContent}\" ");

            if (labelFont.IsNotNullOrEmpty())
            {
                var style = ContainingScreenView.Styles[labelFont]?.Style;

                if (style != null)
                {
                    foreach (Setter setter in style.Setters.OfType<Setter>())
                    {
                        if (setter.Property == TextBlock.ForegroundProperty)
                        {
                            // The brush must be a SolidColorBrush, or the cast throws; its color
                            // prints as an ARGB hex string, e.g. red becomes "#FFFF0000".
                            builder.AppendFormat("Foreground=\"{0}\" ", ((SolidColorBrush)setter.Value).Color.ToString());
                        }
                        else if (setter.Property == TextBlock.FontSizeProperty)
                        {
                            // The invariant culture keeps the decimal point, e.g. 12.5 stays
                            // "12.5" rather than "12,5" under a comma-decimal culture, which the
                            // XAML parser would not read as a number.
                            builder.AppendFormat("FontSize=\"{0}\" ", ((double)setter.Value).ToString(CultureInfo.InvariantCulture));
                        }
                        else if (setter.Property == TextBlock.FontFamilyProperty)
                        {
                            // Source gives the family name string, e.g. "Segoe UI".
                            builder.AppendFormat("FontFamily=\"{0}\" ", ((FontFamily)setter.Value).Source);
                        }
                        else if (setter.Property == TextBlock.FontStyleProperty)
                        {
                            builder.AppendFormat("FontStyle=\"{0}\" ", ((FontStyle)setter.Value).ToString());
                        }
                        else if (setter.Property == TextBlock.FontWeightProperty)
                        {
                            // A numeric weight is read as an OpenType weight, as in the control path.
                            var fontWeight = setter.Value.IsNumericType() ? FontWeight.FromOpenTypeWeight(Convert.ToInt32(setter.Value)) : (FontWeight)setter.Value;
                            builder.AppendFormat("FontWeight=\"{0}\" ", fontWeight.ToString());
                        }
                    }
                }
            }
            // Closes the self-closing TextBlock that was left open for the attributes.
            builder.AppendLine("/>");
            builder.AppendLine("  </Grid>");
            builder.AppendLine("</DataTemplate>");
            
            return builder.ToString();
        }
    }
}
