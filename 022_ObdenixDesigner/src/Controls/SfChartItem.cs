/*
 * Mirrors a chart model onto a Syncfusion chart control in the designer, rebuilding axes, series
 * and legend from the model's settings. UpdateVisual does a full rebuild, while
 * UpdateVisualOnModelChanged routes a single property name to the matching partial update; nested
 * axis and legend changes arrive as "Axis.Property" names from their PropertyChanged handlers.
 * Each axis kind has its own UpdateAxis overload, and all of them funnel into the ChartAxis
 * overload for fonts, labels, line styles and strip lines. Series are rebuilt one model at a time
 * inside an ObjectContext scope, and the element names their source bindings refer to are recorded
 * so that a change to those package data properties rebuilds the series. Fonts are registered
 * under string ids so that UpdateFont can later reapply a changed style to the right part of the
 * chart.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Controls.Runtime;
using Obdenix.Runtime.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.ExtensionKit;
using Syncfusion.UI.Xaml.Charts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace Obdenix.Designer.Controls
{
    [DisplayName("Advanced Chart")]
    class SfChartItem : FontBasedDesignerControl<ObdenixChart, SfChartInfo>
    {
        /// <summary>
        /// Element names taken from the series source bindings during UpdateSeries.
        /// OnDataPropertyChanged matches incoming property names against this list. It is cleared
        /// together with the chart's series in CleanSeries, so it only reflects the series built
        /// last, and a name is added once even if several series share it.
        /// </summary>
        private readonly IList<string> _bindingElementList;

        /// <summary>
        /// Grid taken from the "MessagePanel" template part in InitializeTemplate. It is shown in
        /// place of the chart when the model has no series.
        /// </summary>
        protected Grid MessagePanel { get; set; }

        /// <summary>
        /// Axis model whose PropertyChanged is currently subscribed. It is kept so the handler can
        /// be detached from the old instance after Model.PrimaryAxis has been replaced.
        /// </summary>
        protected SfChartAxisInfo PrimaryAxis { get; set; }

        protected SfChartAxisInfo SecondaryAxis { get; set; }

        static SfChartItem()
        {
            // Makes WPF look up the default style keyed to this type, whose template supplies the
            // MessagePanel part.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SfChartItem), new FrameworkPropertyMetadata(typeof(SfChartItem)));
        }

        public SfChartItem() : this(new SfChartInfo())
        {
        }

        public SfChartItem(SfChartInfo model) : base(model)
        {
            _bindingElementList = new List<string>();

            // The package data subscription is tied to Loaded and Unloaded, so the data handler is
            // attached only while the control is in the visual tree.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        protected override void UpdateVisual()
        {
            // The axes are built before the series, and both axis updates scan the series models
            // for bar series. Any exception hides the chart control and is logged instead of
            // propagating, so a broken model leaves an empty area rather than failing the
            // designer.
            try 
	        {
                base.UpdateVisual();

                UpdateMainFont();

                UpdatePrimaryAxis();
                UpdateSecondaryAxis();

                // Passing false skips RecreateSegments here. DefaultAction calls it itself after
                // UpdateVisual.
                UpdateSeries(false);

                UpdateLegend();
	        }
	        catch (Exception ex)
	        {
                BaseControl.Visibility = Visibility.Hidden;
                LogHelper.Error(ex);
	        }
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            MessagePanel = GetTemplateChild("MessagePanel") as Grid;
            // Removes the border around the plot area whatever the template sets.
            BaseControl.AreaBorderThickness = new Thickness(0);
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            this.TryRun(() =>
            {
                base.UpdateVisualOnModelChanged(propertyName);

                switch (propertyName)
                {
                    case nameof(Model.Font):
                        UpdateMainFont();
                        break;
                    case nameof(Model.ClipToBounds):
                        UpdateClipToBounds();
                        break;
                    // Nested axis changes arrive here as "PrimaryAxis.<Property>". Only the
                    // HasChanges notification triggers a rebuild; any other nested name falls
                    // through to default and is ignored.
                    case nameof(Model.PrimaryAxis) + "." + "HasChanges":
                        UpdatePrimaryAxis();
                        UpdateArea();
                        break;
                    case nameof(Model.SecondaryAxis) + "." + "HasChanges":
                        UpdateSecondaryAxis();
                        UpdateArea();
                        break;
                    // Only swaps the axis model when its kind no longer fits. The control's axis
                    // is rebuilt in the PrimaryAxis case, which handles replacement of the whole
                    // axis model.
                    case nameof(Model.PrimaryAxisType):
                        UpdatePrimaryAxisType();
                        break;
                    // The handler is moved to the new axis model first, so that later nested
                    // changes on it are heard before the axis is rebuilt from it.
                    case nameof(Model.PrimaryAxis):
                        UpdatePrimaryAxisEventHandler();
                        UpdatePrimaryAxis();
                        UpdateArea();
                        break;
                    case nameof(Model.SecondaryAxisType):
                        UpdateSecondaryAxisType();
                        break;
                    case nameof(Model.SecondaryAxis):
                        UpdateSecondaryAxisEventHandler();
                        UpdateSecondaryAxis();
                        UpdateArea();
                        break;
                    case nameof(Model.Series):
                        UpdateSeries();
                        UpdateArea();
                        break;
                    // Nested legend changes and replacement of the whole legend model take the
                    // same path.
                    case nameof(Model.Legend) + "." + "HasChanges":
                    case nameof(Model.Legend):
                        UpdateLegend();
                        break;
                    default:
                        break;
                }
            });
        }

        protected void UpdateMainFont()
        {
            // Registers under the id "MainFont"; the callback applies the style to the whole chart
            // control.
            RegisterControlWithFontChanges("MainFont", Model.Font, style => XamlHelper.UpdateStylePropertiesForControl(BaseControl, style));
        }

        protected void UpdateClipToBounds()
        {
            BaseControl.ClipToBounds = Model.ClipToBounds;
        }

        protected override void OnShadowDepthChanged(int oldValue, int newValue)
        {
            base.OnShadowDepthChanged(oldValue, newValue);

            // A shadow depth of 0 turns clipping off regardless of the model. Any other depth
            // restores the model's ClipToBounds. Nothing changes before the control is
            // initialized.
            if (IsInitialized)
            {
                if (newValue == 0)
                {
                    BaseControl.ClipToBounds = false;
                }
                else
                {
                    BaseControl.ClipToBounds = Model.ClipToBounds;
                }
            }
        }

        /// <summary>
        /// Replaces the axis model only if its runtime type doesn't fit the chosen axis type, so
        /// existing settings survive when it already fits. For DateTimeCategory any
        /// SfChartCategoryAxisInfo is accepted. Other axis types leave the model as it is.
        /// </summary>
        protected virtual void UpdatePrimaryAxisType()
        {
            if (Model.PrimaryAxisType == SfChartAxisInfoTypes.DateTimeCategory && !(Model.PrimaryAxis is SfChartCategoryAxisInfo))
            {
                Model.PrimaryAxis = new SfChartDateTimeCategoryAxisInfo();
            }
            else if (Model.PrimaryAxisType == SfChartAxisInfoTypes.Numerical && !(Model.PrimaryAxis is SfChartNumericalAxisInfo))
            {
                Model.PrimaryAxis = new SfChartNumericalAxisInfo();
            }
        }

        protected virtual void UpdatePrimaryAxis()
        {
            // Stores the chart model in ObjectContext under ChartModel before any axis is built
            // from it.
            ObjectContext.Set(ObjectContextID.ChartModel, Model);

            // True when any series model implements ISfChartBarSeriesType. A null series list
            // counts as false.
            var containsBarSeries = Model.Series?.Any(s => s is ISfChartBarSeriesType) ?? false;
            if (Model.PrimaryAxisType == SfChartAxisInfoTypes.DateTimeCategory)
            {
                SfChartDateTimeCategoryAxisInfo axisInfo = Model.PrimaryAxis as SfChartDateTimeCategoryAxisInfo;
                // With the DateTimeCategory type, a DateTimeAxis is used only when TimeAxis is
                // set. Otherwise a CategoryAxis is built, provided the model is an
                // SfChartCategoryAxisInfo. In both cases the control's current axis is reused when
                // it already has that type; otherwise a new one replaces it. For example, turning
                // TimeAxis on replaces an existing CategoryAxis with a new DateTimeAxis.
                if (axisInfo != null && axisInfo.TimeAxis)
                {
                    DateTimeAxis axis = BaseControl.PrimaryAxis as DateTimeAxis ?? new DateTimeAxis();
                    BaseControl.PrimaryAxis = UpdateAxis(axis, axisInfo, true, containsBarSeries, "PrimaryAxisFont", "PrimaryAxisLabelFont");
                }
                else
                {
                    SfChartCategoryAxisInfo axisInfo1 = Model.PrimaryAxis as SfChartCategoryAxisInfo;
                    if (axisInfo1 != null)
                    {
                        CategoryAxis axis1 = (BaseControl.PrimaryAxis as CategoryAxis) ?? new CategoryAxis();
                        BaseControl.PrimaryAxis = UpdateAxis(axis1, axisInfo1, true, containsBarSeries, "PrimaryAxisFont", "PrimaryAxisLabelFont");
                    }
                }
            }
            else if (Model.PrimaryAxisType == SfChartAxisInfoTypes.Numerical)
            {
                SfChartNumericalAxisInfo axisInfo = Model.PrimaryAxis as SfChartNumericalAxisInfo;
                if (axisInfo != null)
                {
                    // A new numerical axis is created as ObdenixNumericalAxis. An existing
                    // NumericalAxis of any kind is reused as is.
                    NumericalAxis axis = (BaseControl.PrimaryAxis as NumericalAxis) ?? new ObdenixNumericalAxis();
                    BaseControl.PrimaryAxis = UpdateAxis(axis, axisInfo, true, containsBarSeries, "PrimaryAxisFont", "PrimaryAxisLabelFont");
                }
            }

            // Applied after the branches, whichever axis was built or kept. A false flag gives
            // Hidden rather than Collapsed.
            BaseControl.PrimaryAxis.Visibility = Model.PrimaryAxis.Visibility ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Same check as for the primary axis, except that the DateTimeCategory type creates a
        /// plain SfChartCategoryAxisInfo here.
        /// </summary>
        protected virtual void UpdateSecondaryAxisType()
        {
            if (Model.SecondaryAxisType == SfChartAxisInfoTypes.DateTimeCategory && !(Model.SecondaryAxis is SfChartCategoryAxisInfo))
            {
                Model.SecondaryAxis = new SfChartCategoryAxisInfo();
            }
            else if (Model.SecondaryAxisType == SfChartAxisInfoTypes.Numerical && !(Model.SecondaryAxis is SfChartNumericalAxisInfo))
            {
                Model.SecondaryAxis = new SfChartNumericalAxisInfo();
            }
        }

        protected virtual void UpdateSecondaryAxis()
        {
            ObjectContext.Set(ObjectContextID.ChartModel, Model);

            var containsBarSeries = Model.Series?.Any(s => s is ISfChartBarSeriesType) ?? false;
            // Only the Numerical type builds a control axis here. For any other type the chart's
            // current secondary axis is left in place and only its visibility is updated.
            if (Model.SecondaryAxisType == SfChartAxisInfoTypes.Numerical)
            {
                SfChartNumericalAxisInfo axisInfo = Model.SecondaryAxis as SfChartNumericalAxisInfo;
                if (axisInfo != null)
                {
                    NumericalAxis axis = (BaseControl.SecondaryAxis as NumericalAxis) ?? new ObdenixNumericalAxis();
                    BaseControl.SecondaryAxis = UpdateAxis(axis, axisInfo, false, containsBarSeries, "SecondaryAxisFont", "SecondaryAxisLabelFont");
                }
            }

            BaseControl.SecondaryAxis.Visibility = Model.SecondaryAxis.Visibility ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Each typed overload first checks that both objects are present and that both font ids
        /// are non-empty. It then runs the shared ChartAxis overload and adds its own settings. If
        /// a check fails, the axis comes back untouched, and the caller still assigns it to the
        /// chart.
        /// </summary>
        protected virtual DateTimeAxis UpdateAxis(DateTimeAxis dateTimeAxis, SfChartDateTimeCategoryAxisInfo dateTimeAxisInfo, bool primary, bool containsBarSeries, string axisFontId, string axisLabelFontId)
        {
            if (dateTimeAxis != null && dateTimeAxisInfo != null 
                && axisFontId.IsNotNullOrEmpty() && axisLabelFontId.IsNotNullOrEmpty())
            {
                UpdateAxis((ChartAxis)dateTimeAxis, (SfChartAxisInfo)dateTimeAxisInfo, primary, containsBarSeries, axisFontId, axisLabelFontId);
                // The model's time unit is converted to Syncfusion's DateTimeIntervalType, and the
                // interval is counted in that unit.
                dateTimeAxis.IntervalType = dateTimeAxisInfo.TimeAxisUnit.ToDateTimeIntervalType();
                dateTimeAxis.Interval = dateTimeAxisInfo.TimeAxisInterval;
            }

            return dateTimeAxis;
        }

        /// <summary>
        /// A category axis has no settings beyond the shared ones.
        /// </summary>
        protected virtual CategoryAxis UpdateAxis(CategoryAxis categoryAxis, SfChartCategoryAxisInfo categoryAxisInfo, bool primary, bool containsBarSeries, string axisFontId, string axisLabelFontId)
        {
            if (categoryAxis != null && categoryAxisInfo != null
                && axisFontId.IsNotNullOrEmpty() && axisLabelFontId.IsNotNullOrEmpty())
            {
                UpdateAxis((ChartAxis)categoryAxis, (SfChartAxisInfo)categoryAxisInfo, primary, containsBarSeries, axisFontId, axisLabelFontId);
            }

            return categoryAxis;
        }

        protected virtual NumericalAxis UpdateAxis(NumericalAxis numericalAxis, SfChartNumericalAxisInfo numericalAxisInfo, bool primary, bool containsBarSeries, string axisFontId, string axisLabelFontId)
        {
            if (numericalAxis != null && numericalAxisInfo != null
                && axisFontId.IsNotNullOrEmpty() && axisLabelFontId.IsNotNullOrEmpty())
            {
                UpdateAxis((ChartAxis)numericalAxis, (SfChartAxisInfo)numericalAxisInfo, primary, containsBarSeries, axisFontId, axisLabelFontId);

                // Range and interval are copied as given, with no check that Minimum is below
                // Maximum.
                numericalAxis.Minimum = numericalAxisInfo.Minimum;
                numericalAxis.Maximum = numericalAxisInfo.Maximum;
                numericalAxis.Interval = numericalAxisInfo.Interval;
                numericalAxis.StartRangeFromZero = numericalAxisInfo.StartRangeFromZero;
            }

            return numericalAxis;
        }

        protected virtual void UpdateAxis(ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo, bool primary, bool containsBarSeries, string axisFontId, string axisLabelFontId)
        {
            // An empty font name unregisters the font id, so a later style change no longer
            // touches this axis. The same applies to the label font, which also resets LabelStyle
            // and the label template built for it.
            if (chartAxisInfo.Font.IsNullOrEmpty())
            {
                UnregisterControlWithFontChanges(axisFontId);
            }
            else
            {
                RegisterControlWithFontChanges(axisFontId, chartAxisInfo.Font, style => XamlHelper.UpdateStylePropertiesForControl(chartAxis, style));
            }

            if (chartAxisInfo.LabelFont.IsNullOrWhiteSpace())
            {
                UnregisterControlWithFontChanges(axisLabelFontId);

                chartAxis.LabelStyle = null;
                chartAxis.LabelTemplate = null;
            }
            else
            {
                RegisterControlWithFontChanges(axisLabelFontId, chartAxisInfo.LabelFont, style => UpdateStylePropertiesForLabelStyle(chartAxis, chartAxisInfo, primary, containsBarSeries, style));
            }

            // An empty header becomes null rather than an empty string.
            chartAxis.Header = chartAxisInfo.Header.IsNullOrEmpty() ? null : chartAxisInfo.Header;

            // A missing rotation angle resets to 0 instead of keeping the value a reused axis
            // already had.
            chartAxis.LabelRotationAngle = chartAxisInfo.LabelRotationAngle.HasValue ? chartAxisInfo.LabelRotationAngle.Value : 0.0d;
            chartAxis.LabelsPosition = chartAxisInfo.LabelPosition.ToAxisElementPosition();
            chartAxis.LabelsIntersectAction = chartAxisInfo.LabelIntersectAction.ToAxisLabelsIntersectAction();
            chartAxis.OpposedPosition = chartAxisInfo.OpposedPosition;
            // PlotOffset is written only when set. A reused axis keeps its earlier offset after
            // the model clears it.
            if (chartAxisInfo.PlotOffset.HasValue)
            {
                chartAxis.PlotOffset = chartAxisInfo.PlotOffset.Value;
            }

            // Each line style below is built as a new Style on every update, never edited in
            // place.
            UpdateAxisMajorGridLineStyle(chartAxis, chartAxisInfo);
            UpdateAxisMajorTickLineStyle(chartAxis, chartAxisInfo);
            UpdateAxisLineStyle(chartAxis, chartAxisInfo);
            UpdateAxisStripLines(chartAxis as ChartAxisBase2D, chartAxisInfo);
        }

        /// <summary>
        /// Hidden gridlines are drawn with thickness 0 rather than removed. A negative thickness
        /// becomes 1, so -1 gives 1, while 0 stays 0 and 2.5 stays 2.5. The stroke string is parsed
        /// with BrushConverter, which accepts forms such as "Red" or "#FF0000" and throws on text
        /// it can't parse. The exception goes to the caller.
        /// </summary>
        protected virtual void UpdateAxisMajorGridLineStyle(ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo)
        {
            var style = new Style(typeof(Line));
            if (chartAxisInfo.ShowGridLines)
            {
                if (chartAxisInfo.GridlinesStroke.IsNotNullOrEmpty())
                {
                    var converter = new BrushConverter();
                    style.Setters.Add(new Setter(Shape.StrokeProperty, (Brush)converter.ConvertFromString(chartAxisInfo.GridlinesStroke)));
                }

                style.Setters.Add(new Setter(Shape.StrokeThicknessProperty, chartAxisInfo.GridlinesStrokeThickness < 0 ? 1 : chartAxisInfo.GridlinesStrokeThickness));
            }
            else
            {
                style.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 0.0d));
            }

            chartAxis.MajorGridLineStyle = style;
        }

        /// <summary>
        /// Tick lines and the axis line below read the same LineStroke and LineStrokeThickness, so
        /// they always look alike.
        /// </summary>
        protected virtual void UpdateAxisMajorTickLineStyle(ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo)
        {
            var style = new Style(typeof(Line));
            if (chartAxisInfo.LineStroke.IsNotNullOrEmpty())
            {
                var converter = new BrushConverter();
                style.Setters.Add(new Setter(Shape.StrokeProperty, (Brush)converter.ConvertFromString(chartAxisInfo.LineStroke)));
            }

            style.Setters.Add(new Setter(Shape.StrokeThicknessProperty, chartAxisInfo.LineStrokeThickness < 0 ? 1 : chartAxisInfo.LineStrokeThickness));

            chartAxis.MajorTickLineStyle = style;
        }

        protected virtual void UpdateAxisLineStyle(ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo)
        {
            var style = new Style(typeof(Line));
            if (chartAxisInfo.LineStroke.IsNotNullOrEmpty())
            {
                var converter = new BrushConverter();
                style.Setters.Add(new Setter(Shape.StrokeProperty, (Brush)converter.ConvertFromString(chartAxisInfo.LineStroke)));
            }

            style.Setters.Add(new Setter(Shape.StrokeThicknessProperty, chartAxisInfo.LineStrokeThickness < 0 ? 1 : chartAxisInfo.LineStrokeThickness));

            chartAxis.AxisLineStyle = style;
        }

        /// <summary>
        /// Builds the label template from XAML text produced by the axis model. The package and the
        /// primary flag are stored in a scope around the generation. The text is parsed through
        /// XmlReader and XamlReader.Load. A result that isn't a DataTemplate becomes null, which
        /// clears the axis's label template.
        /// </summary>
        protected virtual void UpdateAxisLabelTemplate(ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo, bool primary, bool containsBarSeries)
        {
            using (ObjectContext.BeginScope(true))
            {
                ObjectContext.Set(ObdenixProject.Package);
                ObjectContext.Set(ObjectContextID.ChartAxisPrimary, primary);

                StringReader sr = new StringReader(chartAxisInfo.CreateLabelTemplate());
                DataTemplate dataTemplate = null;
                using (XmlReader xmlReader = XmlReader.Create(sr))
                {
                    dataTemplate = System.Windows.Markup.XamlReader.Load(xmlReader) as DataTemplate;
                }

                chartAxis.LabelTemplate = dataTemplate;
            }
        }

        /// <summary>
        /// Strip lines are replaced only when the model lists at least one. A null or empty list
        /// leaves previously added strip lines on the axis. An axis that isn't a ChartAxisBase2D
        /// arrives here as null and is skipped.
        /// </summary>
        protected virtual void UpdateAxisStripLines(ChartAxisBase2D chartAxis, SfChartAxisInfo chartAxisInfo)
        {
            if (chartAxis != null && chartAxisInfo != null)
            {
                if (chartAxisInfo.StripLines?.Count > 0)
                {
                    var converter = new BrushConverter();

                    chartAxis.StripLines.Clear();
                    foreach (var item in chartAxisInfo.StripLines)
                    {
                        var chartStripLine = new ChartStripLine();

                        chartStripLine.Start = item.Start;
                        chartStripLine.Width = item.Width;

                        // Background, label, angle, repeat and border values are set only when the
                        // model provides them, leaving Syncfusion's defaults otherwise.
                        if (!item.Background.IsNullOrEmpty())
                        {
                            chartStripLine.Background = (Brush)converter.ConvertFromString(item.Background);
                        }

                        if (!item.Label.IsNullOrEmpty())
                        {
                            chartStripLine.Label = item.Label;
                        }

                        if (item.LabelAngle.HasValue)
                        {
                            chartStripLine.LabelAngle = item.LabelAngle.Value;
                        }

                        // The model's alignment values are cast by number, so they must line up
                        // numerically with WPF's VerticalAlignment and HorizontalAlignment
                        // members.
                        chartStripLine.LabelVerticalAlignment = (VerticalAlignment)item.LabelVerticalAlignment;
                        chartStripLine.LabelHorizontalAlignment = (HorizontalAlignment)item.LabelHorizontalAlignment;

                        // The strip line is added to the collection before its repeat and border
                        // values are assigned; those are set on the already attached object.
                        chartAxis.StripLines.Add(chartStripLine);

                        if (item.RepeatEvery.HasValue)
                        {
                            chartStripLine.RepeatEvery = item.RepeatEvery.Value;
                        }

                        if (item.RepeatUntil.HasValue)
                        {
                            chartStripLine.RepeatUntil = item.RepeatUntil.Value;
                        }

                        if (item.BorderThickness.HasValue)
                        {
                            chartStripLine.BorderThickness = new Thickness(item.BorderThickness.Value);
                        }

                        if (!item.BorderBrush.IsNullOrEmpty())
                        {
                            chartStripLine.BorderBrush = (Brush)converter.ConvertFromString(item.BorderBrush);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the handler from the previously tracked axis model and attaches it to the
        /// current one. This prevents a second subscription and stops events from a replaced model.
        /// If the model has no primary axis, PrimaryAxis stays null.
        /// </summary>
        protected virtual void UpdatePrimaryAxisEventHandler()
        {
            if (PrimaryAxis != null)
            {
                PrimaryAxis.PropertyChanged -= OnPrimaryAxisPropertyChanged;
            }

            PrimaryAxis = null;
            if (Model.PrimaryAxis != null)
            {
                PrimaryAxis = Model.PrimaryAxis;
                Model.PrimaryAxis.PropertyChanged += OnPrimaryAxisPropertyChanged;
            }
        }

        protected virtual void UpdateSecondaryAxisEventHandler()
        {
            if (SecondaryAxis != null)
            {
                SecondaryAxis.PropertyChanged -= OnSecondaryAxisPropertyChanged;
            }

            SecondaryAxis = null;
            if (Model.SecondaryAxis != null)
            {
                SecondaryAxis = Model.SecondaryAxis;
                Model.SecondaryAxis.PropertyChanged += OnSecondaryAxisPropertyChanged;
            }
        }

        /// <summary>
        /// A null model does nothing. Otherwise the chart's series and the binding element list are
        /// cleared first, so every call rebuilds the series from scratch.
        /// </summary>
        protected virtual void UpdateSeries(bool recreateSegments = true)
        {
            if (Model == null)
            {
                return;
            }

            CleanSeries();

            // With zero series the chart is hidden behind the message panel, yet sample columns
            // are still loaded into it below.
            if (Model.Series.Count <= 0)
            {
                BaseControl.Visibility = Visibility.Hidden;
                MessagePanel.Visibility = Visibility.Visible;
            }
            else
            {
                BaseControl.Visibility = Visibility.Visible;
                MessagePanel.Visibility = Visibility.Collapsed;
            }

            if (Model?.Series?.Count == 0)
            {
                foreach (var item in CreateSampleSeries())
                {
                    BaseControl.Series.Add(item);
                }
            }
            else
            {
                // Raised before the series are built, once per rebuild that has real series.
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);

                foreach (SfChartSeriesInfo item in Model.Series)
                {
                    DesignerBinding? binding = null;
                    // If the source text parses, the binding is passed into the series scope;
                    // otherwise binding stays null. The element name is recorded at most once
                    // across all series.
                    if (DesignerBinding.TryParse(item.Source, out DesignerBinding b))
                    {
                        binding = b;
                    }

                    if (b.ElementName is not null && !_bindingElementList.Contains(b.ElementName))
                    {
                        _bindingElementList.Add(b.ElementName);
                    }

                    ChartSeries chartSeries = null;
                    // Each series is built in its own scope holding this control, the model and
                    // the binding, where CreateChartSeriesFromModel runs.
                    using (ObjectContext.BeginScope(false))
                    {
                        ObjectContext.Set(ObjectContextID.ChartControl, this);
                        ObjectContext.Set(ObjectContextID.ChartModel, Model);
                        ObjectContext.Set(ObjectContextID.ChartBinding, binding);

                        chartSeries = item.CreateChartSeriesFromModel();
                        
                        // A series model that yields no series stops the loop. UpdateSeriesList
                        // has already cleared everything by then, so no partial chart remains.
                        if (!UpdateSeriesList(chartSeries)) 
                        {
                            break;
                        }
                    }
                }

                if (recreateSegments)
                {
                    BaseControl.RecreateSegments();
                }
            }
        }

        /// <summary>
        /// Adds a built series and returns true. On null it clears the chart's series, the element
        /// list and also Model.Series, so all series models are discarded. It then shows a warning
        /// and returns false, which ends the caller's loop.
        /// </summary>
        protected bool UpdateSeriesList(ChartSeries chartSeries)
        {
            if (chartSeries != null)
            {
                BaseControl.Series.Add(chartSeries);
                return true;
            }
            else 
            {
                CleanSeries();
                Model.Series.Clear();

                MessageBoxHelper.ShowWarning(MainWindow.Current, ResourcesHelper.GetValue("SfChartItem_AnErrorOccurredDuringProcessingSeriesData_UnableToAddSeriesT", "\n\n"));
                return false;
            }   
        }

        protected void UpdateLegend()
        {
            var converter = new BrushConverter();
            // The legend is built only when ShowLegend is set, reusing the chart's current
            // ChartLegend if there is one. Non-positive sizes clamp to 0: an IconWidth of -3 gives
            // 0, while 8 stays 8. Empty brush strings give null brushes.
            if (Model.Legend.ShowLegend)
            {
                var legendInfo = Model.Legend;
                if (legendInfo != null)
                {
                    var legend = BaseControl.Legend as ChartLegend ?? new ChartLegend();

                    if (!legendInfo.Font.IsNullOrEmpty())
                    {
                        // Registered only when a font name is set; the callback styles this legend
                        // instance.
                        RegisterControlWithFontChanges("LegendFont", legendInfo.Font, style => XamlHelper.UpdateStylePropertiesForControl(legend, style));
                    }

                    legend.IconWidth = legendInfo.IconWidth > 0 ? legendInfo.IconWidth : 0.0d;
                    legend.IconHeight = legendInfo.IconHeight > 0 ? legendInfo.IconHeight : 0.0d;
                    legend.Background = legendInfo.Background.IsNullOrEmpty() ? null : (Brush)converter.ConvertFromString(legendInfo.Background);
                    legend.Margin = legendInfo.Margin > 0 ? new Thickness(legendInfo.Margin) : new Thickness(0.0d);
                    legend.CornerRadius = legendInfo.CornerRadius > 0 ? new CornerRadius(legendInfo.CornerRadius) : new CornerRadius(0.0d);
                    legend.BorderBrush = legendInfo.BorderBrush.IsNullOrEmpty() ? null : (Brush)converter.ConvertFromString(legendInfo.BorderBrush);
                    legend.BorderThickness = legendInfo.BorderThickness > 0 ? new Thickness(legendInfo.BorderThickness) : new Thickness(0.0);

                    BaseControl.Legend = legend;
                    return;
                }
            }

            // Reached when ShowLegend is off or the legend model is null, and removes the legend
            // from the chart.
            BaseControl.Legend = null;
        }

        protected virtual void UpdateArea()
        {
            BaseControl.UpdateArea();
        }

        /// <summary>
        /// Receives a changed style and compares its name with every font name in the model. Every
        /// part that uses that name is refreshed, so two axes sharing a font are both updated.
        /// Label fonts are refreshed by rebuilding the label template. The area is refreshed at the
        /// end even if nothing matched.
        /// </summary>
        public override void UpdateFont(StyleInfo style)
        {
            this.TryRun(() =>
            {
                var containsBarSeries = Model.Series?.Any(s => s is ISfChartBarSeriesType) ?? false;
                if (style.Name == Model.Font)
                {
                    XamlHelper.UpdateStylePropertiesForControl(BaseControl, GetFontStyle(Model.Font));
                }

                if (style.Name == Model.PrimaryAxis.Font)
                {
                    XamlHelper.UpdateStylePropertiesForControl(BaseControl.PrimaryAxis, GetFontStyle(Model.PrimaryAxis.Font));
                }
                if (style.Name == Model.PrimaryAxis.LabelFont)
                {
                    UpdateStylePropertiesForLabelStyle(BaseControl.PrimaryAxis, Model.PrimaryAxis, true, containsBarSeries, GetFontStyle(Model.PrimaryAxis.LabelFont));
                }

                if (style.Name == Model.SecondaryAxis.Font)
                {
                    XamlHelper.UpdateStylePropertiesForControl(BaseControl.SecondaryAxis, GetFontStyle(Model.SecondaryAxis.Font));
                }
                if (style.Name == Model.SecondaryAxis.LabelFont)
                {
                    UpdateStylePropertiesForLabelStyle(BaseControl.SecondaryAxis, Model.SecondaryAxis, false, containsBarSeries, GetFontStyle(Model.SecondaryAxis.LabelFont));
                }

                if (style.Name == Model.Legend.Font)
                {
                    XamlHelper.UpdateStylePropertiesForControl(BaseControl.Legend as ChartLegend, GetFontStyle(Model.Legend.Font));
                }

                UpdateArea();
            });
        }

        /// <summary>
        /// Hooks package data changes only when the DataContext is a MainWindowViewModel.
        /// OnUnloaded detaches in the same way.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainWindowViewModel viewModel)
            {
                viewModel.Package.Data.PropertyChanged += OnDataPropertyChanged;
            }
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainWindowViewModel viewModel)
            {
                viewModel.Package.Data.PropertyChanged -= OnDataPropertyChanged;
            }
        }

        /// <summary>
        /// Rebuilds the series only when the changed data property is one of the element names
        /// recorded from series bindings. For example, a series bound to element "Level" is rebuilt
        /// when "Level" changes, and changes to any other property are ignored.
        /// </summary>
        protected virtual void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((_bindingElementList?.Count ?? 0) > 0 && _bindingElementList.Contains(e.PropertyName))
            {
                UpdateSeries();
                UpdateArea();
            }
        }

        /// <summary>
        /// Opens the series editor with the package and model stored in scope. On OK, annotations
        /// are cleared, then the series and preview toggle are copied back, and each general
        /// setting is written onto the model by reflection through ItemProperty.SetValue. An empty
        /// settings list returns early, before the axis type, axis rebuild and full redraw run. Any
        /// exception from the dialog or the apply steps is shown in an error box.
        /// </summary>
        public override void DefaultAction()
        {
            using (ObjectContext.BeginScope(false))
            {
                ObjectContext.Set(ObdenixProject.Package);
                ObjectContext.Set(ObjectContextID.ChartModel, Model);

                try
                {
                    EditSfChartSeriesDialog dialog = new EditSfChartSeriesDialog(Model) { Owner = MainWindow.Current };

                    if (dialog.ShowDialog() == true)
                    {
                        BaseControl.Annotations.Clear();

                        Model.Series = dialog.ChartSeries;
                        Model.PreviewBackgroundToggle = dialog.ChartObject.PreviewBackgroundToggle;

                        var list = dialog.GeneralSettingsList;
                        if (list.Count <= 0)
                        {
                            return;
                        }

                        foreach (var item in list)
                        {
                            var sfChartBaseType = item.ItemObject;
                            item.ItemProperty.SetValue(Model, sfChartBaseType);
                        }

                        // The axis type is set after the copied settings. The handler and primary
                        // axis are rebuilt, then the whole chart is redrawn, and RecreateSegments
                        // follows because UpdateVisual skips it.
                        Model.PrimaryAxisType = dialog.ChartObject.PrimaryAxisType;

                        UpdatePrimaryAxisEventHandler();
                        UpdatePrimaryAxis();

                        UpdateVisual();

                        BaseControl.RecreateSegments();
                    }
                }
                catch (Exception e)
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, e);
                }
            }
        }

        /// <summary>
        /// Before the model is swapped, the legend and axis handlers are removed from the outgoing
        /// model. OnModelChanged attaches them to the incoming one and resets the tracked axes, so
        /// each nested model holds one subscription.
        /// </summary>
        protected override void OnModelChanging(ModelChangingEventArgs e)
        {
            this.TryRun(() =>
            {
                base.OnModelChanging(e);
                if (Model != null)
                {
                    Model.Legend.PropertyChanged -= OnLegendPropertyChanged;
                    Model.PrimaryAxis.PropertyChanged -= OnPrimaryAxisPropertyChanged;
                    Model.SecondaryAxis.PropertyChanged -= OnSecondaryAxisPropertyChanged;
                }
            });
        }

        protected override void OnModelChanged(ModelChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                base.OnModelChanged(e);
                if (Model != null)
                {
                    PrimaryAxis = Model.PrimaryAxis;
                    SecondaryAxis = Model.SecondaryAxis;

                    Model.Legend.PropertyChanged += OnLegendPropertyChanged;
                    Model.PrimaryAxis.PropertyChanged += OnPrimaryAxisPropertyChanged;
                    Model.SecondaryAxis.PropertyChanged += OnSecondaryAxisPropertyChanged;
                }
            });
        }

        /// <summary>
        /// Forwards nested changes with a prefix, for example HasChanges becomes
        /// "Legend.HasChanges", so UpdateVisualOnModelChanged can route them.
        /// </summary>
        protected virtual void OnLegendPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateVisualOnModelChanged($"{nameof(Model.Legend)}.{e.PropertyName}");
        }

        protected virtual void OnPrimaryAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateVisualOnModelChanged($"{nameof(Model.PrimaryAxis)}.{e.PropertyName}");
        }

        protected virtual void OnSecondaryAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateVisualOnModelChanged($"{nameof(Model.SecondaryAxis)}.{e.PropertyName}");
        }

        public static ControlInfo CreateModel()
        {
            return new SfChartInfo();
        }

        /// <summary>
        /// Placeholder data for a chart without series: two column series with two categories each.
        /// The first is sorted by Y descending, so ContentTypes at 12 comes before Features at 6.
        /// The second keeps its order: Features 23, then ContentTypes 15.
        /// </summary>
        protected virtual IEnumerable<ChartSeries> CreateSampleSeries()
        {
            var data1 = new List<SampleData>()
            {
                new SampleData() { Category = "Features", Number = 6 },
                new SampleData() { Category = "ContentTypes", Number = 12 },
            };

            var data2 = new List<SampleData>()
            {
                new SampleData() { Category = "Features", Number = 23 },
                new SampleData() { Category = "ContentTypes", Number = 15 },
            };

            var series1 = new ColumnSeries()
            {
                XBindingPath = "Category",
                YBindingPath = "Number",
                ItemsSource = data1,
                Label = "Errors",
                LegendIcon = SfChartSeriesInfoLegendIconTypes.Rectangle.ToChartLegendIcon(),
                IsSortData = true,
                SortBy = SfChartSeriesInfoSortingAxisTypes.Y.ToSortingAxis(),
                SortDirection = SfChartSeriesInfoDirectionTypes.Descending.ToDirection(),
            };
            var series2 = new ColumnSeries()
            {
                XBindingPath = "Category",
                YBindingPath = "Number",
                ItemsSource = data2,
                Label = "Warnings",
                LegendIcon = SfChartSeriesInfoLegendIconTypes.Circle.ToChartLegendIcon(),
            };

            return new ColumnSeries[] { series1, series2 };
        }

        /// <summary>
        /// A label font change is handled by rebuilding the axis label template rather than by
        /// applying the style directly.
        /// </summary>
        private void UpdateStylePropertiesForLabelStyle(ChartAxis chartAxis, SfChartAxisInfo chartAxisInfo, bool primary, bool containsBarSeries, Style style)
        {
            UpdateAxisLabelTemplate(chartAxis, chartAxisInfo, primary, containsBarSeries);
        }

        /// <summary>
        /// Serializes the model to indented XAML inside a scope flagged "XAMLCodeGen4WPF" and
        /// writes it to a temporary text file, which is then opened. GetTempFileName creates an
        /// empty .tmp file, and swapping the extension gives a separate path that AppendAllText
        /// creates.
        /// </summary>
        private void CreateXamlCode()
        {
            this.TryRun(() =>
            {
                using (var sw = new StringWriter())
                using (XmlTextWriter xw = new XmlTextWriter(sw)
                {
                    Formatting = Formatting.Indented
                })
                {
                    using (ObjectContext.BeginScope(false))
                    {
                        ObjectContext.Set(ObdenixProject.Package);
                        ObjectContext.Set("XAMLCodeGen4WPF", true);

                        Model.ToXaml(xw);
                    }

                    string xml = sw.ToString();
                    var tempXamlCodePath = System.IO.Path.GetTempFileName().Replace(".tmp", ".txt");
                    File.AppendAllText(tempXamlCodePath, xml);
                    Common.Helpers.ProcessHelper.OpenPath(tempXamlCodePath);
                }
            });
        }

        /// <summary>
        /// The chart's series and the recorded binding element names are always cleared together,
        /// so the list matches the series that exist.
        /// </summary>
        private void CleanSeries()
        {
            BaseControl.CleanSeries();
            _bindingElementList.Clear();
        }

        /// <summary>
        /// Row type for the sample series. Its property names match the XBindingPath and
        /// YBindingPath strings used there.
        /// </summary>
        public class SampleData
        {
            public string Category { get; set; }

            public int Number { get; set; }
        }
    }
}
