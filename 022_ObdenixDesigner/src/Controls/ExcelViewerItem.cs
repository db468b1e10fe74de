/*
 * Shows a chart taken from an Excel workbook inside the designer's Border control and keeps its
 * size and fonts in step with the model. UpdateChartAsync loads the resource stream into a
 * Syncfusion workbook. It finds the worksheet and chart by name, converts that chart into a WPF
 * chart and places it in the Border. Model property changes go through UpdateVisualOnModelChanged,
 * which chooses between a full reload, a resize, or re-registering a single font. Each of the six
 * font kinds is registered under its own key while the control is in use and unregistered when it
 * unloads. Axis label fonts are applied by building a XAML DataTemplate string and parsing it.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Syncfusion.ExcelChartToImageConverter;
using Syncfusion.UI.Xaml.Charts;
using Syncfusion.XlsIO;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The hosted chart lives in BaseControl.Child. IResizeAction lets a double-click on a resize
    /// thumb reshape the control.
    /// </summary>
    class ExcelViewerItem : FontBasedDesignerControl<Border, ExcelViewerInfo>, IResizeAction
    {
        static ExcelViewerItem() 
        {
            // Makes WPF look up a default style keyed to this type rather than to the base
            // control's type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExcelViewerItem), new FrameworkPropertyMetadata(typeof(ExcelViewerItem)));
        }

        public ExcelViewerItem()
            : this(new ExcelViewerInfo())
        {
        }

        public ExcelViewerItem               ( ExcelViewerInfo model             )
            : base                           (                model              )
        {
        }

        protected override async void UpdateVisual()
        {
            // The base visual is updated first, so the chart is rebuilt on top of the base
            // control's current state.
            base.UpdateVisual();
            await this.UpdateChartAsync();
        }

        protected override async void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            // Chart and Resource changes reload the whole chart. OverrideDefaults also reloads,
            // because the font overrides are only applied inside UpdateChartAsync. Width and
            // Height only resize the chart already shown. Each font change refreshes that one font
            // and then calls UpdateArea so the chart redraws.
            switch (propertyName)
            {
                case nameof(Model.Chart):
                case nameof(Model.Resource):
                    // Runs before the reload so the display name changes even if the chart cannot
                    // be found.
                    this.UpdateResource();
                    await this.UpdateChartAsync();
                    break;

                case nameof(Model.OverrideDefaults):
                    await this.UpdateChartAsync();
                    break;

                case nameof(Model.Width):
                case nameof(Model.Height):
                    this.UpdateChartSize();
                    break;

                case nameof(Model.Font):
                    this.UpdateMainFont();
                    this.UpdateArea();
                    break;

                case nameof(Model.LegendFont):
                    this.UpdateLegendFont();
                    this.UpdateArea();
                    break;

                case nameof(Model.PrimaryAxisFont):
                    this.UpdatePrimaryAxisFont();
                    this.UpdateArea();
                    break;

                case nameof(Model.PrimaryAxisLabelFont):
                    this.UpdatePrimaryAxisLabelFont();
                    this.UpdateArea();
                    break;

                case nameof(Model.SecondaryAxisFont):
                    this.UpdateSecondaryAxisFont();
                    this.UpdateArea();
                    break;

                case nameof(Model.SecondaryAxisLabelFont):
                    this.UpdateSecondaryAxisLabelFont();
                    this.UpdateArea();
                    break;
            }
        }

        /// <summary>
        /// Errors are shown in a message box instead of being passed to the caller.
        /// </summary>
        protected virtual void UpdateResource()
        {
            try
            {
                if (Model.Resource != null)
                {
                    // Update name displayed in the control tree to match the selected resource
                    ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                }
            }
            catch (Exception ex)
            {
                Helpers.MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }

        /// <summary>
        /// Reopens the workbook on every call. When Resource is null nothing happens and any chart
        /// already shown stays in place. A missing worksheet or chart name also returns without a
        /// message, which likewise leaves the previous chart. Exceptions from the body are reported
        /// through a message box.
        /// </summary>
        protected virtual async Task UpdateChartAsync()
        {
            Stream stream = null;
            IWorkbook? workBook = null;
            ExcelEngine excelEngine = null;
            try
            {
                if (Model.Resource != null)
                {
                    // The stream and the engine are not in using blocks, so that the finally block
                    // can dispose them on every path, including the early returns.
                    stream = await Model.Resource.GetStream(CancellationToken.None, null);
                    excelEngine = new ExcelEngine();
                    {
                        //Instantiate the excel application object.
                        IApplication application = excelEngine.Excel;
                        // The workbook must be closed before the ExcelEngine is disposed; the
                        // finally block closes the workbook first and then disposes the engine.
                        workBook = application.Workbooks.Open(stream);
                        // -1 means no match. Names are compared with ==, so the match is
                        // case-sensitive and the first matching sheet wins.
                        int index = -1;
                        for (int i = 0; i < workBook.Worksheets.Count; i++)
                        {
                            if (workBook.Worksheets[i].Name == Model.WorkSheet)
                            {
                                index = i;
                                break;
                            }
                        }
                        if (index == -1)
                        {
                            return;
                        }

                        IWorksheet worksheet = workBook.Worksheets[index];

                        // For example, with charts named "Sales" and "Costs" and Model.Chart set
                        // to "Costs", the loop stops with chartIndex 1.
                        int chartIndex = -1;
                        // Gets index of the specified chart from the worksheet
                        for (int i = 0; i <= worksheet.Charts.Count - 1; i++)
                            if (worksheet.Charts[i].Name == Model.Chart)
                            {
                                chartIndex = i;
                                break;
                            }
                        if (chartIndex == -1)
                        {
                            return;
                        }
                        else
                        {
                            // The converted chart replaces whatever the Border held before.
                            ChartToImageConverter chartConvert = new ChartToImageConverter();
                            var chart = chartConvert.GetChart(worksheet.Charts[chartIndex]);
                            BaseControl.Child = chart;

                            // Without OverrideDefaults the chart keeps the formatting from the
                            // workbook. With it, each of the six fonts is registered and applied
                            // to the new chart.
                            if (Model.OverrideDefaults)
                            {
                                this.UpdateMainFont();
                                this.UpdateLegendFont();
                                this.UpdatePrimaryAxisFont();
                                this.UpdatePrimaryAxisLabelFont();
                                this.UpdateSecondaryAxisFont();
                                this.UpdateSecondaryAxisLabelFont();
                            }
                            // The size is set before UpdateArea so the redraw uses the model's
                            // dimensions.
                            this.UpdateChartSize();
                            this.UpdateArea();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
            finally
            {
                // These run on every path, including the early returns and after a caught
                // exception. The stream is disposed last, after the workbook that read from it has
                // been closed.
                if(workBook != null)
                {
                    workBook.Close();
                }
                if (excelEngine != null)
                {
                    excelEngine.Dispose();
                }
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Does nothing while the Border holds no SfChart, for example before a chart has loaded.
        /// Any exception from setting the size is swallowed.
        /// </summary>
        protected virtual void UpdateChartSize()
        {
            try
            {
                var chart = BaseControl.Child as SfChart;
                if (chart != null)
                {
                    chart.Width = Model.Width;
                    chart.Height = Model.Height;
                }
            }
            catch
            {
                // nothing, if it doesnt work:
            }
        }

        /// <summary>
        /// Reshapes the control after a resize thumb is double-clicked. Thumb values not listed
        /// below change nothing and skip UpdateBounds.
        /// </summary>
        public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
        {
            bool scaleWidth = false, scaleHeight = false;
            if (thumb == ResizeThumbs.BottomRight ||
                thumb == ResizeThumbs.BottomLeft ||
                thumb == ResizeThumbs.TopRight ||
                thumb == ResizeThumbs.TopLeft)
            {
                scaleWidth = scaleHeight = true;
            }
            else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
            {
                scaleWidth = true;
            }
            else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
            {
                scaleHeight = true;
            }

            if (scaleWidth || scaleHeight)
            {
                if (scaleWidth && scaleHeight)
                {
                    // A corner thumb makes the control square using its larger actual side. For
                    // example, 300 wide by 200 high becomes 300 by 300.
                    Model.Width = Model.Height = Math.Max(BaseControl.ActualWidth, BaseControl.ActualHeight);
                }
                else if (scaleWidth)
                {
                    // A side thumb sets the width to the current actual height. For example, 300
                    // by 200 becomes 200 by 200.
                    Model.Width = BaseControl.ActualHeight;
                }
                else if (scaleHeight)
                {
                    // A top or bottom thumb sets the height to the current actual width.
                    Model.Height = BaseControl.ActualWidth;
                }

                // Called after the model sizes are set so the designer picks up the new bounds.
                this.UpdateBounds();
            }
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Releases all six font registrations made by the Update*Font methods before the base
            // unload runs.
            UnregisterControlWithFontChanges(Model.Font);

            UnregisterControlWithFontChanges(Model.LegendFont);

            UnregisterControlWithFontChanges(Model.PrimaryAxisFont);
            UnregisterControlWithFontChanges(Model.PrimaryAxisLabelFont);

            UnregisterControlWithFontChanges(Model.SecondaryAxisFont);
            UnregisterControlWithFontChanges(Model.SecondaryAxisLabelFont);

            base.OnUnloaded(sender, e);
        }

        protected void UpdateMainFont()
        {
            // Registers the main font under the key "MainFont". The callback styles the chart
            // itself and, when the header is a Border wrapping a TextBlock, that TextBlock too.
            // The null-conditional casts turn the callback into a no-op when no chart is present.
            RegisterControlWithFontChanges(
                "MainFont",
                Model.Font,
                (style) =>
                {
                    (BaseControl.Child as Control)?.UpdateStylePropertiesForControl(style);
                    (((BaseControl.Child as SfChart)?.Header as Border)?.Child as TextBlock)?.UpdateStylePropertiesForTextBlock(style);
                });
        }

        protected void UpdateLegendFont()
        {
            // Only applies when the chart's Legend is a ChartLegend.
            RegisterControlWithFontChanges(
                "LegendFont",
                Model.LegendFont,
                (style) =>
                {
                    ((BaseControl.Child as SfChart)?.Legend as ChartLegend)?.UpdateStylePropertiesForControl(style);
                });
        }

        protected void UpdatePrimaryAxisFont()
        {
            RegisterControlWithFontChanges(
                "PrimaryAxisFont",
                Model.PrimaryAxisFont,
                (style) =>
                {
                    (BaseControl.Child as SfChart)?.PrimaryAxis?.UpdateStylePropertiesForControl(style);
                });
        }

        protected void UpdatePrimaryAxisLabelFont()
        {
            // The label callbacks do not use the style they receive. They rebuild the label
            // template from the model's style name.
            RegisterControlWithFontChanges(
                "PrimaryAxisLabelFont",
                Model.PrimaryAxisLabelFont,
                (style) =>
                {
                    UpdateStylePropertiesForLabelStyle((BaseControl.Child as SfChart)?.PrimaryAxis, Model.PrimaryAxisLabelFont);
                });
        }

        protected void UpdateSecondaryAxisFont()
        {
            RegisterControlWithFontChanges(
                "SecondaryAxisFont",
                Model.SecondaryAxisFont,
                (style) =>
                {
                    (BaseControl.Child as SfChart)?.SecondaryAxis?.UpdateStylePropertiesForControl(style);
                });
        }

        protected void UpdateSecondaryAxisLabelFont()
        {
            RegisterControlWithFontChanges(
                "SecondaryAxisLabelFont",
                Model.SecondaryAxisLabelFont,
                (style) =>
                {
                    UpdateStylePropertiesForLabelStyle((BaseControl.Child as SfChart)?.SecondaryAxis, Model.SecondaryAxisLabelFont);
                });
        }

        /// <summary>
        /// Called when a project style changes. The style name is checked against all six model
        /// font names. When several parts share one style, each of them is refreshed. Styles are
        /// resolved again through GetFontStyle by model name, and UpdateArea runs once at the end.
        /// Nothing happens while no SfChart is shown.
        /// </summary>
        public override void UpdateFont(StyleInfo style)
        {
            this.TryRun(() =>
            {
                var chart = BaseControl.Child as SfChart;
                if (chart != null)
                {
                    if (style.Name == Model.Font)
                    {
                        var updatedStyle = GetFontStyle(Model.Font);
                        chart.UpdateStylePropertiesForControl(updatedStyle);
                        ((chart.Header as Border)?.Child as TextBlock).UpdateStylePropertiesForTextBlock(updatedStyle);
                    }
                    if (style.Name == Model.LegendFont)
                    {
                        var updatedStyle = GetFontStyle(Model.LegendFont);
                        (chart.Legend as ChartLegend).UpdateStylePropertiesForControl(updatedStyle);
                    }
                    if (style.Name == Model.PrimaryAxisFont)
                    {
                        var updatedStyle = GetFontStyle(Model.PrimaryAxisFont);
                        chart.PrimaryAxis.UpdateStylePropertiesForControl(updatedStyle);
                    }
                    if (style.Name == Model.PrimaryAxisLabelFont)
                    {
                        UpdateStylePropertiesForLabelStyle(chart.PrimaryAxis, Model.PrimaryAxisLabelFont);
                    }
                    if (style.Name == Model.SecondaryAxisFont)
                    {
                        var updatedStyle = GetFontStyle(Model.SecondaryAxisFont);
                        chart.SecondaryAxis.UpdateStylePropertiesForControl(updatedStyle);
                    }
                    if (style.Name == Model.SecondaryAxisLabelFont)
                    {
                        UpdateStylePropertiesForLabelStyle(chart.SecondaryAxis, Model.SecondaryAxisLabelFont);
                    }

                    this.UpdateArea();
                }
            });
        }

        /// <summary>
        /// Parses the generated XAML into a DataTemplate and sets it as the axis label template; a
        /// null axis here is ignored.
        /// </summary>
        private void UpdateStylePropertiesForLabelStyle(ChartAxis chartAxis, string labelFont)
        {
            if (chartAxis == null) return;
            DataTemplate template = null;
            // The XAML string is parsed through an XmlReader. If the result is not a DataTemplate,
            // template stays null and the axis label template is cleared.
            using (StringReader sreader = new StringReader(CreateLabelTemplate(labelFont)))
            {
                using (XmlReader xreader = XmlReader.Create(sreader))
                {
                    template = XamlReader.Load(xreader) as DataTemplate;
                }
            }
            chartAxis.LabelTemplate = template;
        }

        /// <summary>
        /// Builds the XAML `&lt;DataTemplate&gt;&lt;Grid&gt;&lt;TextBlock Text="{Binding
        /// LabelContent}" …/&gt;&lt;/Grid&gt;&lt;/DataTemplate&gt;` as a string. The style's
        /// attributes are written onto the TextBlock.
        /// </summary>
        private string CreateLabelTemplate(string labelFont)
        {
            StringBuilder sb = new StringBuilder();
            using (StringWriter sreader = new StringWriter(sb))
            {
                using (XmlTextWriter xreader = new XmlTextWriter(sreader))
                {
                    xreader.WriteStartElement("DataTemplate");
                    // The WPF presentation namespace lets XamlReader resolve DataTemplate, Grid
                    // and TextBlock to WPF types.
                    xreader.WriteAttributeString("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");

                    xreader.WriteStartElement("Grid");
                    xreader.WriteStartElement("TextBlock");
                    // The binding is written as plain markup text and only becomes a binding when
                    // XamlReader parses it.
                    xreader.WriteAttributeString("Text", "{Binding LabelContent}");

                    var package = ObdenixProject.Package;
                    var style = package?.Styles[labelFont];
                    // Has to run while the TextBlock start tag is still open, because attributes
                    // can only be written before its end element. With no package, only the Text
                    // attribute is written.
                    style?.ToXamlAttributes(xreader, "Foreground", "FontFamily", "FontSize", "FontStyle", "FontWeight", "TextDecorations");
                    // The three end elements close TextBlock, Grid and DataTemplate, in that
                    // order.
                    xreader.WriteEndElement();
                    xreader.WriteEndElement();

                    xreader.WriteEndElement();
                }
            }
            // Read after both writers are disposed, so all written XML is already in the builder.
            return sb.ToString();
        }

        /// <summary>
        /// Recomputes the chart layout after size or font changes. Does nothing while no SfChart is
        /// shown.
        /// </summary>
        protected virtual void UpdateArea()
        {
            var chart = BaseControl.Child as SfChart;
            if (chart == null)
            {
                return;
            }
            chart.UpdateArea();
        }


        public override void DefaultAction()
        {
            // Opens a modal dialog on the model, owned by the main window. TryRun wraps any
            // failure.
            this.TryRun(() =>
            {
                ExcelViewerDialog dialog = new ExcelViewerDialog(Model);
                dialog.Owner = MainWindow.Current;
                dialog.ShowDialog();
            });
        }

        public static ControlInfo CreateModel()
        {
            // Factory for a new model with default settings, returned as the general ControlInfo
            // type.
            return new ExcelViewerInfo();
        }
    }
}
