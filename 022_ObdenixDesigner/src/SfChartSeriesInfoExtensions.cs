using System;
using System.IO;
using System.Text;
using System.Xml;

using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.ComponentModel;

using Syncfusion.UI.Xaml.Charts;

using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Controls.Runtime;
using Obdenix.Runtime.Controls;

using System.Collections.Generic;
using Obdenix.Designer.DataModels;


namespace Obdenix.Designer
{
	/// <summary>
	/// <see cref="Syncfusion.UI.Xaml.Charts.ChartSeries"/> class extensions.
	/// </summary>
	internal static class SfChartSeriesInfoExtensions
	{
		/// <summary>
		/// Create the specified <see cref="Syncfusion.UI.Xaml.Charts.ChartSeries"/> instance based on the related model,
		/// such as <see cref="Obdenix.Designer.DataModels.SfChartSeriesInfo"/> instance.
		/// </summary>
		/// <param name="serie">The specified model instance</param>
		/// <returns>The new created chart series</returns>
		public static ChartSeries CreateChartSeriesFromModel(this SfChartSeriesInfo serie)
		{
			// Returns null for a null model, for a model type with no branch below, and when
			// either configuration step reports failure. The first matching type test wins, so a
			// derived info type has to be tested above any info type it derives from.
			if (serie != null)
			{
				// variable declaration
				var converter = new BrushConverter();
				// One binding is shared by every series built here. When it is null, or does not
				// name a list element, UpdateSeriesBaseData falls back to sample data.
				var binding = ObjectContext.Get<DesignerBinding>(ObjectContextID.ChartBinding, null);

				/* Bar */
				if (serie is SfChartThresholdBarSeriesInfo thresholdBarSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixThresholdBarSeries();
					// Because of the short circuit, UpdateSeriesBaseData runs only when TryRun
					// returns true.
					if (serie.TryRun(() =>
					{
						chartSeries.ThresholdValues = thresholdBarSeriesInfo.ThresholdValues;
						chartSeries.ShowThresholdLine = thresholdBarSeriesInfo.ShowThresholdLine;
						if (!thresholdBarSeriesInfo.ThresholdLineBrush.IsNullOrEmpty())
						{
							// A value that passes the guard but is only whitespace clears the
							// brush to null instead of being parsed. Text that is not a valid
							// brush makes ConvertFromString throw.
							chartSeries.ThresholdLineBrush = string.IsNullOrWhiteSpace(thresholdBarSeriesInfo.ThresholdLineBrush) ? null : (Brush)converter.ConvertFromString(thresholdBarSeriesInfo.ThresholdLineBrush);
						}
						if (thresholdBarSeriesInfo.ThresholdLineThickness.HasValue)
						{
							chartSeries.ThresholdLineThickness = thresholdBarSeriesInfo.ThresholdLineThickness.Value;
						}
					}) && UpdateSeriesBaseData(chartSeries, thresholdBarSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartThresholdColumnSeriesInfo thresholdColumnSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixThresholdColumnSeries();
					if (serie.TryRun(() =>
					{
						chartSeries.ThresholdValues = thresholdColumnSeriesInfo.ThresholdValues;
						chartSeries.ShowThresholdLine = thresholdColumnSeriesInfo.ShowThresholdLine;
						if (!thresholdColumnSeriesInfo.ThresholdLineBrush.IsNullOrEmpty())
						{
							chartSeries.ThresholdLineBrush = string.IsNullOrWhiteSpace(thresholdColumnSeriesInfo.ThresholdLineBrush) ? null : (Brush)converter.ConvertFromString(thresholdColumnSeriesInfo.ThresholdLineBrush);
						}
						if (thresholdColumnSeriesInfo.ThresholdLineThickness.HasValue)
						{
							chartSeries.ThresholdLineThickness = thresholdColumnSeriesInfo.ThresholdLineThickness.Value;
						}
					}) && UpdateSeriesBaseData(chartSeries, thresholdColumnSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartBarSeriesInfo barSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixBarSeries();
					if (serie.TryRun(() =>
					{
						DesignerBinding designerBinding;
						// Source must parse as a DesignerBinding. Otherwise the exception aborts
						// the configuration inside the TryRun delegate.
						if (!DesignerBinding.TryParse(barSeriesInfo.Source, out designerBinding))
						{
							throw new InvalidOperationException("Chart binding is not vaild.");
						}
						chartSeries.Source = designerBinding.ElementName;
						chartSeries.ThresholdValues = barSeriesInfo.ThresholdValues;
						// A radius of zero or less keeps the default segment shape, so position
						// and template are set only together with the radius.
						if (barSeriesInfo.CornerRadius > 0)
						{
							chartSeries.CornerRadius = barSeriesInfo.CornerRadius;
							chartSeries.RoundedCornersPosition = barSeriesInfo.RoundedCornersPosition.ToRoundedCornersPosition();
							// The template XAML carries its own namespace and no key, so it can be
							// loaded on its own.
							chartSeries.CustomTemplate = DataTemplateHelper.CreateTemplate(serie.CreateCustomTemplateWithRoundedCornerSegment());
						}
					}) && UpdateSeriesBaseData(chartSeries, barSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartColumnSeriesInfo columnSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixColumnSeries();
					if (serie.TryRun(() =>
					{
						DesignerBinding designerBinding;
						if (!DesignerBinding.TryParse(columnSeriesInfo.Source, out designerBinding))
						{
							throw new InvalidOperationException("Chart binding is not vaild.");
						}
						chartSeries.Source = designerBinding.ElementName;
						chartSeries.ThresholdValues = columnSeriesInfo.ThresholdValues;
						if (columnSeriesInfo.CornerRadius > 0)
						{
							chartSeries.CornerRadius = columnSeriesInfo.CornerRadius;
							chartSeries.RoundedCornersPosition = columnSeriesInfo.RoundedCornersPosition.ToRoundedCornersPosition();
							chartSeries.CustomTemplate = DataTemplateHelper.CreateTemplate(serie.CreateCustomTemplateWithRoundedCornerSegment());
						}
					}) && UpdateSeriesBaseData(chartSeries, columnSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}

				/* Line */
				else if (serie is SfChartLineSeriesInfo lineSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixLineSeries();
					// This writes into the model, not only into the new series, so the info object
					// keeps Interior equal to Stroke afterwards. ChartSeries.Interior is later
					// built from Interior, which makes the line draw with the stroke brush. A
					// blank Stroke leaves Interior unchanged.
					if (!lineSeriesInfo.Stroke.IsNullOrWhiteSpace() && lineSeriesInfo.Stroke != lineSeriesInfo.Interior)	// NOTE that we always set the same brush to the specified series for drawing a line.
					{
						lineSeriesInfo.Interior = lineSeriesInfo.Stroke;
					}
					if (UpdateSeriesBaseData(chartSeries, lineSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartSplineSeriesInfo splineSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixSplineSeries();
					// The spline model is overwritten the same way: Interior takes the Stroke
					// value in the info object itself.
					if (!splineSeriesInfo.Stroke.IsNullOrWhiteSpace() && splineSeriesInfo.Stroke != splineSeriesInfo.Interior)	// NOTE that we always set the same brush to the specified series for drawing a line.
					{
						splineSeriesInfo.Interior = splineSeriesInfo.Stroke;
					}
					if (UpdateSeriesBaseData(chartSeries, splineSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}

				/* Scatter */
				else if (serie is SfChartBubbleSeriesInfo bubbleSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixBubbleSeries();
					if (serie.TryRun(() =>
					{
						// SizePath is a binding path into the items, not a fixed size.
						chartSeries.Size = bubbleSeriesInfo.SizePath;
						chartSeries.ShowZeroBubbles = bubbleSeriesInfo.ShowZeroBubbles;
						if (bubbleSeriesInfo.MinimumRadius.HasValue)
						{
							chartSeries.MinimumRadius = bubbleSeriesInfo.MinimumRadius.Value;
						}
						if (bubbleSeriesInfo.MaximumRadius.HasValue)
						{
							chartSeries.MaximumRadius = bubbleSeriesInfo.MaximumRadius.Value;
						}
					})
					&& UpdateSeriesBaseData(chartSeries, bubbleSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartScatterSeriesInfo scatterSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixScatterSeries();
					if (serie.TryRun(() =>
					{
						// A non-positive width or height keeps the library default for that
						// dimension.
						if (scatterSeriesInfo.ScatterWidth > 0)
						{
							chartSeries.ScatterWidth = scatterSeriesInfo.ScatterWidth;
						}
						if (scatterSeriesInfo.ScatterHeight > 0)
						{
							chartSeries.ScatterHeight = scatterSeriesInfo.ScatterHeight;
						}
					})
					&& UpdateSeriesBaseData(chartSeries, scatterSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}

				/* Area */
				else if (serie is SfChartAreaSeriesInfo areaSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixAreaSeries();
					if (serie.TryRun(() =>
					{
						chartSeries.IsClosed = areaSeriesInfo.IsClosed;
					})
					&& UpdateSeriesBaseData(chartSeries, areaSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartSplineAreaSeriesInfo splineAreaSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixSplineAreaSeries();
					if (UpdateSeriesBaseData(chartSeries, splineAreaSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartStepAreaSeriesInfo stepAreaSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixStepAreaSeries();
					if (UpdateSeriesBaseData(chartSeries, stepAreaSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}

				/* Circular: Pie & Doughnut */
				else if (serie is SfChartPieSeriesInfo pieSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixPieSeries();
					if (serie.TryRun(() =>
					{
						// config coefficient
						if (pieSeriesInfo.Coefficient.HasValue)
						{
							// adjust the value according to the recomended requirement
							var newValue = SfChartHelper.AdjustCoefficientValue(pieSeriesInfo.Coefficient.Value);
							// The helper adjusts the model's coefficient before it is applied to
							// the pie.
							chartSeries.PieCoefficient = newValue;
						}
					})
					&& UpdateSeriesBaseData(chartSeries, pieSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartDoughnutSeriesInfo doughnutSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixDoughnutSeries();
					if (serie.TryRun(() =>
					{
						// config coefficient
						if (doughnutSeriesInfo.Coefficient.HasValue)
						{
							// adjust the value according to the recomended requirement
							var newValue = SfChartHelper.AdjustCoefficientValue(doughnutSeriesInfo.Coefficient.Value);
							chartSeries.DoughnutCoefficient = newValue;
						}
						// config size
						if (doughnutSeriesInfo.Size.HasValue)
						{
							chartSeries.DoughnutSize = doughnutSeriesInfo.Size.Value;
						}
					})
					&& UpdateSeriesBaseData(chartSeries, doughnutSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}

				/* Stacking Bar & Column */
				else if (serie is SfChartStackingBarSeriesInfo stackingBarSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixStackingBarSeries();
					// These assignments run outside TryRun and before UpdateSeriesBaseData's try
					// block, so an exception here reaches the caller of this method.
					if (stackingBarSeriesInfo.CornerRadius > 0)
					{
						chartSeries.CornerRadius = stackingBarSeriesInfo.CornerRadius;
						chartSeries.RoundedCornersPosition = stackingBarSeriesInfo.RoundedCornersPosition.ToRoundedCornersPosition();
						chartSeries.CustomTemplate = DataTemplateHelper.CreateTemplate(serie.CreateCustomTemplateWithRoundedCornerSegment());
					}
					if (UpdateSeriesBaseData(chartSeries, stackingBarSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartStackingBar100SeriesInfo stackingBar100SeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixStackingBar100Series();
					// These assignments sit outside any try block here, as in the stacking bar
					// branch.
					if (stackingBar100SeriesInfo.CornerRadius > 0)
					{
						chartSeries.CornerRadius = stackingBar100SeriesInfo.CornerRadius;
						chartSeries.RoundedCornersPosition = stackingBar100SeriesInfo.RoundedCornersPosition.ToRoundedCornersPosition();
						chartSeries.CustomTemplate = DataTemplateHelper.CreateTemplate(serie.CreateCustomTemplateWithRoundedCornerSegment());
					}
					if (UpdateSeriesBaseData(chartSeries, stackingBar100SeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartStackingColumnSeriesInfo stackingColumnSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixStackingColumnSeries();
					// These assignments sit outside any try block here, as in the stacking bar
					// branch.
					if (stackingColumnSeriesInfo.CornerRadius > 0)
					{
						chartSeries.CornerRadius = stackingColumnSeriesInfo.CornerRadius;
						chartSeries.RoundedCornersPosition = stackingColumnSeriesInfo.RoundedCornersPosition.ToRoundedCornersPosition();
						chartSeries.CustomTemplate = DataTemplateHelper.CreateTemplate(serie.CreateCustomTemplateWithRoundedCornerSegment());
					}
					if (UpdateSeriesBaseData(chartSeries, stackingColumnSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartStackingColumn100SeriesInfo stackingColumn100SeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixStackingColumn100Series();
					// These assignments sit outside any try block here, as in the stacking bar
					// branch.
					if (stackingColumn100SeriesInfo.CornerRadius > 0)
					{
						chartSeries.CornerRadius = stackingColumn100SeriesInfo.CornerRadius;
						chartSeries.RoundedCornersPosition = stackingColumn100SeriesInfo.RoundedCornersPosition.ToRoundedCornersPosition();
						chartSeries.CustomTemplate = DataTemplateHelper.CreateTemplate(serie.CreateCustomTemplateWithRoundedCornerSegment());
					}
					if (UpdateSeriesBaseData(chartSeries, stackingColumn100SeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}

				/* Stacking Area */
				else if (serie is SfChartStackingAreaSeriesInfo stackingAreaSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixStackingAreaSeries();
					if (UpdateSeriesBaseData(chartSeries, stackingAreaSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartStackingArea100SeriesInfo stackingArea100SeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixStackingArea100Series();
					if (UpdateSeriesBaseData(chartSeries, stackingArea100SeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}

				/* Range */
				else if (serie is SfChartRangeColumnSeriesInfo rangeColumnSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixRangeColumnSeries();
					// These assignments sit outside any try block here, as in the stacking bar
					// branch.
					if (rangeColumnSeriesInfo.CornerRadius > 0)
					{
						chartSeries.CornerRadius = rangeColumnSeriesInfo.CornerRadius;
						chartSeries.RoundedCornersPosition = rangeColumnSeriesInfo.RoundedCornersPosition.ToRoundedCornersPosition();
						chartSeries.CustomTemplate = DataTemplateHelper.CreateTemplate(rangeColumnSeriesInfo.CreateCustomTemplateWithRoundedCornerSegment());
					}
					if (UpdateSeriesBaseData(chartSeries, rangeColumnSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartRangeAreaSeriesInfo rangeAreaSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixRangeAreaSeries();
					if (UpdateSeriesBaseData(chartSeries, rangeAreaSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}

				/* Financial */
				else if (serie is SfChartHiLoOpenCloseSeriesInfo hiLoOpenCloseSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixHiLoOpenCloseSeries();
					if (UpdateSeriesBaseData(chartSeries, hiLoOpenCloseSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartCandleSeriesInfo candleSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixCandleSeries();
					if (UpdateSeriesBaseData(chartSeries, candleSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}

				/* Triangular: Pyramid & Funnel */
				else if (serie is SfChartPyramidSeriesInfo pyramidSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixPyramidSeries();
					if (serie.TryRun(() =>
					{
						// config funnel mode
						chartSeries.PyramidMode = pyramidSeriesInfo.Mode.ToChartPyramidMode();
					})
					&& UpdateSeriesBaseData(chartSeries, pyramidSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
				else if (serie is SfChartFunnelSeriesInfo funnelSeriesInfo)
				{
					// create and config the designate series instance
					var chartSeries = new ObdenixFunnelSeries();
					if (serie.TryRun(() =>
					{
						// config funnel mode
						chartSeries.FunnelMode = funnelSeriesInfo.Mode.ToChartFunnelMode();
						// config MinWidth
						if (funnelSeriesInfo.MinWidth.HasValue)
						{
							chartSeries.MinWidth = funnelSeriesInfo.MinWidth.Value;
						}
					})
					&& UpdateSeriesBaseData(chartSeries, funnelSeriesInfo, binding))
					{
						// return result
						return chartSeries;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Write xml elements.
		/// </summary>
		/// <param name="serie">The specified series info object.</param>
		/// <param name="writer">The specified xml writer instance.</param>
		/// <param name="templateKey">If not supply, it would be "RoundedCornersTemplateKey" by default.</param>
		/// <param name="addXamlNamespace">Indicating whether add xaml namespace to the template root xml element, false by default.</param>
		public static void WriteXmlElementsForCustomTemplateWithRoundedCorners(this SfChartSeriesInfo serie, XmlTextWriter writer, string templateKey = null, bool addXamlNamespace = false)
		{
			// The root gets either the xmlns attribute or x:Key, never both. The keyed form
			// depends on an enclosing document to declare both namespaces.
			writer.WriteStartElement("DataTemplate");
			if (addXamlNamespace)
			{
				writer.WriteAttributeString("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
			}
			else
			{
				writer.WriteAttributeString("x:Key", templateKey ?? "RoundedCornersTemplateKey");
			}
			{
				// A Canvas is used so that Canvas.Left and Canvas.Top can place the border at
				// RectX and RectY.
				writer.WriteStartElement("Canvas");
				{
					// The names bound here must exist on the data context the chart gives each
					// segment. A WPF binding to a missing name fails silently and leaves the
					// default value.
					writer.WriteStartElement("Border");
					writer.WriteAttributeString("BorderBrush", "{Binding Stroke}");
					writer.WriteAttributeString("BorderThickness", "{Binding StrokeThickness}");
					writer.WriteAttributeString("Background", "{Binding Interior}");
					writer.WriteAttributeString("CornerRadius", "{Binding CornerRadius}");
					writer.WriteAttributeString("Width", "{Binding Width}");
					writer.WriteAttributeString("Height", "{Binding Height}");
					writer.WriteAttributeString("Canvas.Left", "{Binding RectX}");
					writer.WriteAttributeString("Canvas.Top", "{Binding RectY}");
					writer.WriteEndElement();
				}
				{
					// The threshold line draws only from the ThresholdLine and Line properties of
					// the segment. Segments without them show no line.
					writer.WriteStartElement("Line");
					writer.WriteAttributeString("Stroke", "{Binding ThresholdLineStroke}");
					writer.WriteAttributeString("StrokeThickness", "{Binding ThresholdLineStrokeThickness}");
					writer.WriteAttributeString("X1", "{Binding LineX1}");
					writer.WriteAttributeString("Y1", "{Binding LineY1}");
					writer.WriteAttributeString("X2", "{Binding LineX2}");
					writer.WriteAttributeString("Y2", "{Binding LineY2}");
					writer.WriteAttributeString("Visibility", "{Binding LineVisibility}");
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Create the custom template xaml with rounded corners.
		/// </summary>
		/// <param name="serie">The specified series info object.</param>
		public static string CreateCustomTemplateWithRoundedCornerSegment(this SfChartSeriesInfo serie)
		{
			if (serie != null)
			{
				var sb = new StringBuilder();
				using (var sw = new StringWriter(sb))
				using (var writer = new XmlTextWriter(sw))
				{
					// Passing a null key and true gives a standalone template with xmlns and no
					// x:Key.
					serie.WriteXmlElementsForCustomTemplateWithRoundedCorners(writer, null, true);
				}
				// The StringBuilder is read only after both writers are disposed, so the output it
				// holds has been flushed.
				return sb.ToString();
			}
			return null;
		}

		#region Private Methods

		/// <summary>
		/// Update the specified <see cref="Syncfusion.UI.Xaml.Charts.XyDataSeries"/> instance base properties values with the specified <see cref="Obdenix.Designer.DataModels.SfChartXyDataSeriesInfo"/> instance.
		/// </summary>
		/// <param name="chartSeries">The specified cartesian series instance</param>
		/// <param name="chartSeriesInfo">The specified cartesian series properties model instance</param>
		/// <param name="binding">The specified binding designer control instance</param>
		/// <returns>Indicating whether the updation is successful or not.</returns>
		private static bool UpdateSeriesBaseData(XyDataSeries chartSeries, SfChartXyDataSeriesInfo chartSeriesInfo, DesignerBinding binding)
		{
			// The overloads form one chain, picked by the compile-time types at the call site.
			// Here the order is XyDataSeries, then CartesianSeries, then AdornmentSeries, then
			// ChartSeries. Each level catches, logs and returns false, so a failure at any level
			// rejects the whole series.
			try
			{
				// for XyDataSeries
				chartSeries.YBindingPath = chartSeriesInfo.YBindingPath;

				// for CartesianSeries
				return UpdateSeriesBaseData(chartSeries as CartesianSeries, chartSeriesInfo, binding);
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Update the specified <see cref="Syncfusion.UI.Xaml.Charts.TriangularSeriesBase"/> instance base properties values with the specified <see cref="Obdenix.Designer.DataModels.SfChartTriangularSeriesInfo"/> instance.
		/// </summary>
		/// <param name="chartSeries">The specified triangular series instance</param>
		/// <param name="chartSeriesInfo">The specified triangular series properties model instance</param>
		/// <param name="binding">The specified binding designer control instance</param>
		/// <returns>Indicating whether the updation is successful or not.</returns>
		private static bool UpdateSeriesBaseData(TriangularSeriesBase chartSeries, SfChartTriangularSeriesInfo chartSeriesInfo, DesignerBinding binding)
		{
			try
			{
				// for TriangularSeriesBase
				if (chartSeriesInfo.GapRatio.HasValue)
				{
					// A gap ratio or explode offset without a value keeps the library default.
					chartSeries.GapRatio = chartSeriesInfo.GapRatio.Value;
				}

				// for ExplodeOffset
				if (chartSeriesInfo.ExplodeOffset.HasValue)
				{
					chartSeries.ExplodeOffset = chartSeriesInfo.ExplodeOffset.Value;
				}

				// for AccumulationSeriesBase
				return UpdateSeriesBaseData((AccumulationSeriesBase)chartSeries, (SfChartAccumulationSeriesInfo)chartSeriesInfo, binding);
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Update the specified <see cref="Syncfusion.UI.Xaml.Charts.CircularSeriesBase"/> instance base properties values with the specified <see cref="Obdenix.Designer.DataModels.SfChartCircularSeriesInfo"/> instance.
		/// </summary>
		/// <param name="chartSeries">The specified circular series instance</param>
		/// <param name="chartSeriesInfo">The specified circular series properties model instance</param>
		/// <param name="binding">The specified binding designer control instance</param>
		/// <returns>Indicating whether the updation is successful or not.</returns>
		private static bool UpdateSeriesBaseData(CircularSeriesBase chartSeries, SfChartCircularSeriesInfo chartSeriesInfo, DesignerBinding binding)
		{
			try
			{
				// for CircularSeriesBase
				if (chartSeriesInfo.StartAngle.HasValue)
				{
					chartSeries.StartAngle = chartSeriesInfo.StartAngle.Value;
				}
				if (chartSeriesInfo.EndAngle.HasValue)
				{
					chartSeries.EndAngle = chartSeriesInfo.EndAngle.Value;
				}
				if (chartSeriesInfo.ExplodeRadius.HasValue)
				{
					chartSeries.ExplodeRadius = chartSeriesInfo.ExplodeRadius.Value;
				}
				chartSeries.EnableSmartLabels = chartSeriesInfo.EnableSmartLabels;
				chartSeries.ConnectorType = chartSeriesInfo.ConnectorType.ToConnectorMode();
				chartSeries.LabelPosition = chartSeriesInfo.LabelPosition.ToLabelPosition();

				// for AccumulationSeriesBase
				return UpdateSeriesBaseData((AccumulationSeriesBase)chartSeries, (SfChartAccumulationSeriesInfo)chartSeriesInfo, binding);
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Update the specified <see cref="Syncfusion.UI.Xaml.Charts.RangeSeriesBase"/> instance base properties values with the specified <see cref="Obdenix.Designer.DataModels.SfChartRangeSeriesInfo"/> instance.
		/// </summary>
		/// <param name="chartSeries">The specified range series instance</param>
		/// <param name="chartSeriesInfo">The specified range series properties model instance</param>
		/// <param name="binding">The specified binding designer control instance</param>
		/// <returns>Indicating whether the updation is successful or not.</returns>
		private static bool UpdateSeriesBaseData(RangeSeriesBase chartSeries, SfChartRangeSeriesInfo chartSeriesInfo, DesignerBinding binding)
		{
			try
			{
				// for RangeSeriesBase
				chartSeries.Low = chartSeriesInfo.LowBindingPath;
				chartSeries.High = chartSeriesInfo.HighBindingPath;

				// for CartesianSeries
				return UpdateSeriesBaseData((CartesianSeries)chartSeries, (SfChartCartesianSeriesInfo)chartSeriesInfo, binding);
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Update the specified <see cref="Syncfusion.UI.Xaml.Charts.FinancialSeriesBase"/> instance base properties values with the specified <see cref="Obdenix.Designer.DataModels.SfChartFinancialSeriesInfo"/> instance.
		/// </summary>
		/// <param name="chartSeries">The specified financial series instance</param>
		/// <param name="chartSeriesInfo">The specified financial series properties model instance</param>
		/// <param name="binding">The specified binding designer control instance</param>
		/// <returns>Indicating whether the updation is successful or not.</returns>
		private static bool UpdateSeriesBaseData(FinancialSeriesBase chartSeries, SfChartFinancialSeriesInfo chartSeriesInfo, DesignerBinding binding)
		{
			try
			{
				// for FinancialSeriesBase
				chartSeries.Open = chartSeriesInfo.OpenBindingPath;
				chartSeries.High = chartSeriesInfo.HighBindingPath;
				chartSeries.Low = chartSeriesInfo.LowBindingPath;
				chartSeries.Close = chartSeriesInfo.CloseBindingPath;
				var converter = new BrushConverter();
				// A bull or bear colour is set only when it is non-empty. An invalid colour string
				// throws and rejects the series.
				if (!chartSeriesInfo.BullFillColor.IsNullOrEmpty())
				{
					chartSeries.BullFillColor = (Brush)converter.ConvertFromString(chartSeriesInfo.BullFillColor);
				}
				if (!chartSeriesInfo.BearFillColor.IsNullOrEmpty())
				{
					chartSeries.BearFillColor = (Brush)converter.ConvertFromString(chartSeriesInfo.BearFillColor);
				}
				chartSeries.ComparisonMode = chartSeriesInfo.ComparisonMode.ToFinancialPrice();

				// for CartesianSeries
				return UpdateSeriesBaseData((CartesianSeries)chartSeries, (SfChartCartesianSeriesInfo)chartSeriesInfo, binding);
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Update the specified <see cref="Syncfusion.UI.Xaml.Charts.CartesianSeries"/> instance base properties values with the specified <see cref="Obdenix.Designer.DataModels.SfChartCartesianSeriesInfo"/> instance.
		/// </summary>
		/// <param name="chartSeries">The specified cartesian series instance</param>
		/// <param name="chartSeriesInfo">The specified cartesian series properties model instance</param>
		/// <param name="binding">The specified binding designer control instance</param>
		/// <returns>Indicating whether the updation is successful or not.</returns>
		private static bool UpdateSeriesBaseData(CartesianSeries chartSeries, SfChartCartesianSeriesInfo chartSeriesInfo, DesignerBinding binding)
		{
			try
			{
				// for CartesianSeries
				chartSeries.IsTransposed = chartSeriesInfo.IsTransposed;

				#region Trendlines
				// apply entire trendlines if available
				if (chartSeriesInfo?.TrendLines?.Count > 0)
				{
					var converter = new BrushConverter();
					foreach (var trendLine in chartSeriesInfo.TrendLines)
					{
						var item = new Trendline();
						if (!trendLine.Label.IsNullOrEmpty())
						{
							item.Label = trendLine.Label;
						}
						if (!trendLine.Stroke.IsNullOrEmpty())
						{
							item.Stroke = (Brush)converter.ConvertFromString(trendLine.Stroke);
						}
						if (trendLine.StrokeThickness.HasValue)
						{
							item.StrokeThickness = trendLine.StrokeThickness.Value;
						}
						item.Type = trendLine.Type.ToTrendlineType();
						// When ShowOnLegend is false, the trendline is collapsed from the legend
						// rather than hidden.
						item.VisibilityOnLegend = trendLine.ShowOnLegend ? Visibility.Visible : Visibility.Collapsed;
						item.LegendIcon = trendLine.LegendIcon.ToChartLegendIcon();
						// Add appends. Every series reaching here was just created, so trendlines
						// are not doubled.
						chartSeries.Trendlines.Add(item);
					}
				}
				#endregion

				// for AdornmentSeries
				return UpdateSeriesBaseData(chartSeries, (SfChartSeriesInfo)chartSeriesInfo, binding);
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Update the specified <see cref="Syncfusion.UI.Xaml.Charts.AccumulationSeriesBase"/> instance base properties values with the specified <see cref="Obdenix.Designer.DataModels.SfChartAccumulationSeriesInfo"/> instance.
		/// </summary>
		/// <param name="chartSeries">The specified accumulation series instance</param>
		/// <param name="chartSeriesInfo">The specified accumulation series properties model instance</param>
		/// <param name="binding">The specified binding designer control instance</param>
		/// <returns>Indicating whether the updation is successful or not.</returns>
		private static bool UpdateSeriesBaseData(AccumulationSeriesBase chartSeries, SfChartAccumulationSeriesInfo chartSeriesInfo, DesignerBinding binding)
		{
			try
			{
				// for AccumulationSeriesBase
				chartSeries.YBindingPath = chartSeriesInfo.YBindingPath;
				chartSeries.ExplodeAll = chartSeriesInfo.ExplodeAll;
				if (chartSeriesInfo.ExplodeIndex.HasValue)
				{
					chartSeries.ExplodeIndex = chartSeriesInfo.ExplodeIndex.Value;
				}

				// for AdornmentSeries
				return UpdateSeriesBaseData((AdornmentSeries)chartSeries, (SfChartSeriesInfo)chartSeriesInfo, binding);
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Update the specified <see cref="Syncfusion.UI.Xaml.Charts.AdornmentSeries"/> instance base properties values with the specified <see cref="Obdenix.Designer.DataModels.SfChartSeriesInfo"/> instance.
		/// </summary>
		/// <param name="chartSeries">The specified adornment series instance</param>
		/// <param name="chartSeriesInfo">The specified adornment series properties model instance</param>
		/// <param name="binding">The specified binding designer control instance</param>
		/// <returns>Indicating whether the updation is successful or not.</returns>
		private static bool UpdateSeriesBaseData(AdornmentSeries chartSeries, SfChartSeriesInfo chartSeriesInfo, DesignerBinding binding)
		{
			try
			{
				#region Adornments Label & Marker
				// create adornment object
				if (chartSeriesInfo.ShowLabel || chartSeriesInfo.ShowMarker)
				{
					var adornmentInfo = new ChartAdornmentInfo();

					if (chartSeriesInfo.ShowLabel)
					{
						// for label
						adornmentInfo.ShowLabel = true;
						adornmentInfo.LabelRotationAngle = chartSeriesInfo.LabelOptions.LabelRotationAngle;
						adornmentInfo.AdornmentsPosition = chartSeriesInfo.LabelOptions.AdornmentsPosition.ToAdornmentsPosition();
						// for FunnelSeries only
						if (chartSeriesInfo is SfChartFunnelSeriesInfo)
						{
							// NOTE that only Default is supported
							chartSeriesInfo.LabelOptions.LabelPosition = SfChartAdornmentLabelInfoLabelPositions.Default;
						}
						adornmentInfo.LabelPosition = chartSeriesInfo.LabelOptions.LabelPosition.ToAdornmentsLabelPosition();
						// convert xaml string to data binding (deseialize)
						using (var textReader = new StringReader(chartSeriesInfo.LabelOptions.CreateLabelTemplate()))
						using (var reader = XmlReader.Create(textReader))
						{
							// A root element that is not a DataTemplate gives null here, while
							// malformed XAML throws and rejects the series.
							adornmentInfo.LabelTemplate = XamlReader.Load(reader) as DataTemplate;
						}
						// for connector line
						if (chartSeriesInfo.LabelOptions.ShowConnectorLine)
						{
							adornmentInfo.ShowConnectorLine = true;
							adornmentInfo.ConnectorHeight = chartSeriesInfo.LabelOptions.ConnectorHeight;
							// convert xaml string to data binding (deseialize)
							using (var textReader = new StringReader(chartSeriesInfo.LabelOptions.CreateConnectorLineStyle()))
							using (var reader = XmlReader.Create(textReader))
							{
								// Here too, a root that is not a Style yields null.
								adornmentInfo.ConnectorLineStyle = XamlReader.Load(reader) as Style;
							}
						}
					}

					if (chartSeriesInfo.ShowMarker)
					{
						// for makers
						adornmentInfo.ShowMarker = true;
						adornmentInfo.Symbol = chartSeriesInfo.MarkerOptions.Symbol.ToChartSymbol();
						var converter = new BrushConverter();
						if (!chartSeriesInfo.MarkerOptions.SymbolInterior.IsNullOrEmpty())
						{
							adornmentInfo.SymbolInterior = string.IsNullOrWhiteSpace(chartSeriesInfo.MarkerOptions.SymbolInterior) ? null : (Brush)converter.ConvertFromString(chartSeriesInfo.MarkerOptions.SymbolInterior);
						}
						if (!chartSeriesInfo.MarkerOptions.SymbolStroke.IsNullOrEmpty())
						{
							adornmentInfo.SymbolStroke = string.IsNullOrWhiteSpace(chartSeriesInfo.MarkerOptions.SymbolStroke) ? null : (Brush)converter.ConvertFromString(chartSeriesInfo.MarkerOptions.SymbolStroke);
						}
						// A width or height of zero or less keeps the library symbol size.
						if(chartSeriesInfo.MarkerOptions.SymbolWidth > 0)
						{
							adornmentInfo.SymbolWidth = chartSeriesInfo.MarkerOptions.SymbolWidth;
						}
						if (chartSeriesInfo.MarkerOptions.SymbolHeight > 0)
						{
							adornmentInfo.SymbolHeight = chartSeriesInfo.MarkerOptions.SymbolHeight;
						}
					}

					// apply to the chart series
					chartSeries.AdornmentsInfo = adornmentInfo;
				}
				#endregion

				// for ChartSeries
				return UpdateSeriesBaseData((ChartSeries)chartSeries, chartSeriesInfo, binding);
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Update the specified <see cref="Syncfusion.UI.Xaml.Charts.ChartSeries"/> instance base properties values with the specified <see cref="Obdenix.Designer.DataModels.SfChartSeriesInfo"/> instance.
		/// </summary>
		/// <param name="chartSeries">The specified chart series instance</param>
		/// <param name="chartSeriesInfo">The specified chart series properties model instance</param>
		/// <param name="binding">The specified binding designer control instance</param>
		/// <returns>Indicating whether the updation is successful or not.</returns>
		private static bool UpdateSeriesBaseData(ChartSeries chartSeries, SfChartSeriesInfo chartSeriesInfo, DesignerBinding binding)
		{
			try
			{
				#region Local Variables

				// get control
				var control = ObjectContext.Get<object>(ObjectContextID.ChartControl, null);
				// get model and state
				var chart = ObjectContext.Get<SfChartInfo>(ObjectContextID.ChartModel, null);
				bool isEmptyBinding = false;
				#endregion

				#region Binding
				chartSeries.XBindingPath = chartSeriesInfo.XBindingPath;
				// An entry that is not an IListElement is handled like a missing binding and gets
				// sample data.
				var elements = ObdenixProject.Package.Data.Elements;
				// process binding
				if (binding != null && elements[binding.ElementName] is IListElement listElement)
				{
					#region IsDateTimeCategoryBinding
					bool dateTimeFormat = false;
					string dateInputFormat = string.Empty;
					string dateColumn = string.Empty;
					string valueColumn = string.Empty;
					// chart comes from ObjectContext with a null default. If it is missing while a
					// list binding resolved, this dereference throws and the catch rejects the
					// series.
					if (chart.PrimaryAxis is SfChartDateTimeCategoryAxisInfo dateTimeCategoryAxis)
					{
						// is SfChartDateTimeCategoryAxisInfo
						if (chartSeriesInfo is SfChartXyDataSeriesInfo xyDataSeriesInfo && chartSeriesInfo is ISfChartDateTimeCategorySupport dateTimeCategorySupport)
						{
							// is X/Y Coordinate
							dateTimeFormat = dateTimeCategoryAxis.TimeAxis;
							dateInputFormat = dateTimeCategoryAxis.InputFormat;
							dateColumn = xyDataSeriesInfo.XBindingPath;
							valueColumn = xyDataSeriesInfo.YBindingPath;
						}
					}
					#endregion
					// All four settings must be present. If any is blank, binding falls back to
					// Value.
					if (dateTimeFormat && !dateInputFormat.IsNullOrWhiteSpace() && !dateColumn.IsNullOrWhiteSpace() && !valueColumn.IsNullOrWhiteSpace())
					{
						// use dateTimeFormat config
						var bgdSource = listElement.Items;
						var dateTimeSource = new DateTimeSource(bgdSource, dateColumn, dateInputFormat, valueColumn, dateColumn);
						var binder = new Binding();
						binder.Source = dateTimeSource;
						// Path "." binds ItemsSource to the DateTimeSource object itself.
						binder.Path = new PropertyPath(".");
						chartSeries.SetBinding(ChartSeriesBase.ItemsSourceProperty, binder);
					}
					else
					{
						// not IsDateTimeCategoryBinding
						// NOTE Binding to the Value property directly.
						var binder = new Binding();
						binder.Source = listElement;
						// Value is bound rather than read once, so ItemsSource follows later
						// changes to Value.
						binder.Path = new PropertyPath("Value");
						chartSeries.SetBinding(ChartSeriesBase.ItemsSourceProperty, binder);
					}
				}
				else
				{
					isEmptyBinding = true;
				}
				#endregion

				#region Label
				if (!chartSeriesInfo.Label.IsNullOrEmpty())
				{
					chartSeries.Label = chartSeriesInfo.Label;
				}
				#endregion

				#region Legend
				chartSeries.LegendIcon = chartSeriesInfo.LegendIcon.ToChartLegendIcon();
				#endregion

				#region EnableAnimation & AnimationDuration
				// Animation settings are applied only when enabled, and the duration is in
				// milliseconds: 1500 becomes 1.5 seconds.
				if (chartSeriesInfo.EnableAnimation)
				{
					chartSeries.EnableAnimation = chartSeriesInfo.EnableAnimation;
					chartSeries.AnimationDuration = TimeSpan.FromMilliseconds(chartSeriesInfo.AnimationDuration);
				}
				#endregion

				#region IsSortData
				// Sort key and direction are applied only when sorting is enabled.
				if (chartSeriesInfo.IsSortData)
				{
					chartSeries.IsSortData = chartSeriesInfo.IsSortData;
					chartSeries.SortBy = chartSeriesInfo.SortBy.ToSortingAxis();
					chartSeries.SortDirection = chartSeriesInfo.SortDirection.ToDirection();
				}
				#endregion

				#region IsGradient
				// SfChart.Silverlight and SfChart.WPF only provide the IsGradient property for ColumnSeries, BarSeries, StackingBarSeries, RangeColumnSeries, StackingColumnSeries, StackingColumn100Series, StackingBar100Series.
				if (chartSeriesInfo is ISfChartSeriesGradientSupport gradientSet && gradientSet.IsGradient)
				{
					// The gradient is set only when both the model and the series support it.
					if (chartSeries is IObdenixGradientHandling gradientSeries)
					{
						gradientSeries.IsGradient = gradientSet.IsGradient;
					}
				}
				#endregion

				#region Interior, Stroke & StrokeThickness
				var converter = new BrushConverter();
				// A blank Interior or Stroke assigns null. An invalid brush string throws and
				// rejects the whole series.
				chartSeries.Interior = string.IsNullOrWhiteSpace(chartSeriesInfo.Interior) ? null : (Brush)converter.ConvertFromString(chartSeriesInfo.Interior);
				chartSeries.Stroke = string.IsNullOrWhiteSpace(chartSeriesInfo.Stroke) ? null : (Brush)converter.ConvertFromString(chartSeriesInfo.Stroke);
				if (chartSeriesInfo.StrokeThickness.HasValue)
				{
					chartSeries.StrokeThickness = chartSeriesInfo.StrokeThickness.Value;
				}
				#endregion

				#region Palette, IColorModel Model, CustomBrushes
				// If CustomColors parses to zero entries, neither branch assigns Palette. The
				// series then keeps the library default, not a palette mapped from the model.
				if (chartSeriesInfo.Palette == SfChartSeriesInfoColorPaletteTypes.Custom && !chartSeriesInfo.CustomColors.IsNullOrEmpty()) // SfChartPalettes.CustomBrushes
																																			 // is Custom Palette
				{
					var colorStringMap = SfChartHelper.ParseAndConvertCustomColorsToColorStringMap(chartSeriesInfo.CustomColors);
					if (colorStringMap.Count > 0)
					{
						// sync with official recommendations
						// https://help.syncfusion.com/wpf/charts/appearance-customization#custom-colors

						// force to update
						chartSeries.Palette = ChartColorPalette.Custom;

						var model = new ChartColorModel();
						foreach (var colorString in colorStringMap)
						{
							model.CustomBrushes.Add((Brush)converter.ConvertFromString(colorString));
						}
						chartSeries.ColorModel = model;
					}
				}
				else
				{
					// is Standard Palette
					chartSeries.Palette = chartSeriesInfo.Palette.ToChartColorPalette();
				}
				#endregion

				#region SegmentSpacing
				if (chartSeriesInfo is ISfChartSeriesSegmentSpacingSupport spacingInfo && chartSeries is ISegmentSpacing segmentSpacingInstance)
				{
					if (spacingInfo.SegmentSpacing == SfChartSeriesInfoSegmentSpacingUnits.Default)
					{
						// Any other unit is converted to a fraction, for example Default gives
						// 0.2.
						ChartSeriesBase.SetSpacing(chartSeries, 0.2);	// NOTE The default value for segment spacing is 0.2 (20%) if not explicitly set.
					}
					else
					{
						ChartSeriesBase.SetSpacing(chartSeries, spacingInfo.SegmentSpacing.ToDoubleValue());
					}
				}
				#endregion

				#region Binding
				// This block must stay after the assignments above. It overwrites the XBindingPath
				// set earlier, and also the YBindingPath that the outer overloads set before
				// calling down here. Sample data therefore always reads Category and Number.
				if (isEmptyBinding)
				{
					// handle sample data
					if (chart is SimpleChartInfo && control is SimpleChartItem chartControl)
					{
						// unify the processing as SfChart
						chartSeries.XBindingPath = nameof(Obdenix.Designer.Controls.SfChartItem.SampleData.Category);
						// YBindingPath is set separately per base type because XyDataSeries and
						// AccumulationSeriesBase each declare their own property.
						if (chartSeries is XyDataSeries valuedChartSeries)
						{
							valuedChartSeries.YBindingPath = nameof(Obdenix.Designer.Controls.SfChartItem.SampleData.Number);
						}
						else if (chartSeries is AccumulationSeriesBase accumulationChartSeries)
						{
							accumulationChartSeries.YBindingPath = nameof(Obdenix.Designer.Controls.SfChartItem.SampleData.Number);
						}

						// create sample data
						chartSeries.ItemsSource = chartControl.CreateSampleData();
						// update sample series based on the related control's currently AvailableSeries collection
						chartControl.UpdateSampleSeries(chartSeries);
					}
					else if (control is Syncfusion.UI.Xaml.Charts.SfChart)
					{
						// A plain SfChart gets five fixed points totalling 4806. Category 4, at
						// 1878, is about 39% of that total in a pie.
						chartSeries.XBindingPath = nameof(Obdenix.Designer.Controls.SfChartItem.SampleData.Category);
						if (chartSeries is XyDataSeries valuedChartSeries)
						{
							valuedChartSeries.YBindingPath = nameof(Obdenix.Designer.Controls.SfChartItem.SampleData.Number);
						}
						else if (chartSeries is AccumulationSeriesBase accumulationChartSeries)
						{
							accumulationChartSeries.YBindingPath = nameof(Obdenix.Designer.Controls.SfChartItem.SampleData.Number);
						}

						// create sample data
						chartSeries.ItemsSource = new List<Obdenix.Designer.Controls.SfChartItem.SampleData>
						{
							new Obdenix.Designer.Controls.SfChartItem.SampleData { Category = "Category 1", Number = 652 },
							new Obdenix.Designer.Controls.SfChartItem.SampleData { Category = "Category 2", Number = 1214 },
							new Obdenix.Designer.Controls.SfChartItem.SampleData { Category = "Category 3", Number = 317 },
							new Obdenix.Designer.Controls.SfChartItem.SampleData { Category = "Category 4", Number = 1878 },
							new Obdenix.Designer.Controls.SfChartItem.SampleData { Category = "Category 5", Number = 745 }
						};
					}
					else
					{
						// error message
						LogHelper.Error($"Type mismatch for chart sample data.");
						// return, skip following step
						return false;
					}
				}
				#endregion

				// return result
				return true;
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				return false;
			}
		}
		#endregion
	}
}
