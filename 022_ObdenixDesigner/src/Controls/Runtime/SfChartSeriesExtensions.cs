/*
 * Extension methods for chart series that do three jobs. They push gradient flags and palette
 * brushes onto the segments of series implementing IObdenixSegmentHandling. They turn threshold
 * definitions into segment colours, horizontal LineAnnotation objects tagged with a Guid code, and
 * per-segment threshold strings. They also handle ItemsSource values that are
 * Collection<ObjectElementInfo>. For such a source, MayRedirectBindingForSpecialSource saves the
 * series' original binding paths in an attached value and moves the binding.
 * TryConvertSpecialSource reads those saved paths back to read each source item, so the redirect
 * has to have run for the names to be right. DeleteAnnotationsForCode removes the annotations that
 * CreateAnnotationsForCode added, matching them by the same Guid tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime
{
	internal static class SfChartSeriesExtensions
	{
		/// <summary>
		/// Only segments implementing IObdenixGradientHandling are changed; a null series or one
		/// without IObdenixSegmentHandling is left alone.
		/// </summary>
		public static void SetSegmentIsGradient(this ChartSeries chartSeries, bool isGradient)
		{
			if (chartSeries != null)
			{
				IObdenixSegmentHandling segmentHandling = chartSeries as IObdenixSegmentHandling;
				if (segmentHandling != null)
				{
					ObservableCollection<ChartSegment> segments = segmentHandling.ChartSegments;
					for (int i = 0; i < segments.Count; i++)
					{
						IObdenixGradientHandling gradientHandling = segments[i] as IObdenixGradientHandling;
						if (gradientHandling != null)
						{
							gradientHandling.IsGradient = isGradient;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reapplies palette brushes by segment position: segment i gets ColorModel.GetBrush(i).
		/// Nothing changes when Palette is None or ColorModel is null.
		/// </summary>
		public static void ResetSegmentInterior(this ChartSeries chartSeries)
		{
			if (chartSeries != null)
			{
				IObdenixSegmentHandling segmentHandling = chartSeries as IObdenixSegmentHandling;
				if (segmentHandling != null)
				{
					if (chartSeries.Palette != ChartColorPalette.None)
					{
						if (chartSeries.ColorModel != null)
						{
							ObservableCollection<ChartSegment> segments = segmentHandling.ChartSegments;
							for (int i = 0; i < segments.Count; i++)
							{
								segments[i].Interior = chartSeries.ColorModel.GetBrush(i);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes every annotation on the chart area whose Tag is a Guid equal to code. A null
		/// series or Guid.Empty does nothing, so annotations tagged with Guid.Empty are never
		/// removed here.
		/// </summary>
		public static void DeleteAnnotationsForCode(this ChartSeries chartSeries, Guid code)
		{
			if (chartSeries != null)
			{
				if (code != Guid.Empty)
				{
					List<Annotation> annotationsToRemove = new List<Annotation>();

					// Matches are collected first and removed afterwards, because removing items
					// from Annotations while the query is still enumerating it would invalidate
					// the enumeration.
					foreach (Annotation annotation in chartSeries.Area.Annotations.Where(a =>
					{
						object tag = a.Tag;
						if (tag is Guid)
						{
							Guid annotationCode = (Guid)tag;
							return annotationCode == code;
						}

						return false;
					}))
					{
						annotationsToRemove.Add(annotation);
					}

					foreach (Annotation annotation in annotationsToRemove)
					{
						chartSeries.Area.Annotations.Remove(annotation);
					}
				}
			}
		}

		/// <summary>
		/// For each segment of type TSegmentType, every threshold is evaluated against the
		/// segment's YData. Segments that meet a condition take that threshold's SegmentBrush.
		/// Thresholds that come out with one value across all segments are drawn as one line
		/// annotation. The others are written per segment as a threshold string. Nothing happens
		/// for a null series, Guid.Empty, a series without IObdenixSegmentHandling, an empty
		/// threshold collection, missing project data, or a source element that is not a
		/// ListElementInfo.
		/// </summary>
		public static void CreateAnnotationsForCode<TSegmentType>(this ChartSeries chartSeries, ThresholdValueDefinitionCollection thresholdValues, Guid code, string source)
			where TSegmentType : ChartSegment, IObdenixRoundedCornerSegment
		{
			if (chartSeries != null)
			{
				if (code != Guid.Empty)
				{
					IObdenixSegmentHandling segmentHandling = chartSeries as IObdenixSegmentHandling;
					if (segmentHandling != null)
					{
						if (thresholdValues != null && thresholdValues.Count > 0)
						{
							DataInfo data = ObdenixProject.Package.Data;
							if (data != null)
							{
								ListElementInfo sourceInfo = data.Elements[source] as ListElementInfo;
								if (sourceInfo != null)
								{
									ObservableCollection<ChartSegment> segments = segmentHandling.ChartSegments;
									// Counts only TSegmentType segments and selects the source
									// list item for bound threshold values. Segment n is paired
									// with sourceInfo.Items[n], so segment order must follow item
									// order.
									int index = 0;
									Dictionary<ThresholdValueDefinition, List<double>> thresholdValuesAsDouble = new Dictionary<ThresholdValueDefinition, List<double>>();
									// These bounds start outside the usual index range and only
									// widen. With five segments at XData 0 to 4, accurateXMin
									// stays -1 and accurateXMax stays 5, so a line spans from -1
									// to 5.
									double accurateXMin = -1;
									double accurateXMax = segments.Count;
									Dictionary<TSegmentType, Dictionary<ThresholdValueDefinition, double>> segmentYValues = new Dictionary<TSegmentType, Dictionary<ThresholdValueDefinition, double>>();

									foreach (TSegmentType segment in segments.OfType<TSegmentType>())
									{
										foreach (ThresholdValueDefinition thresholdValue in thresholdValues)
										{
											// A literal number is parsed with the invariant
											// culture, so "2.5" works and "2,5" does not. Text
											// that is not a number is tried as a binding to a
											// number property of the current list item. Any other
											// case leaves the value at 0, and 0 is still compared
											// and recorded.
											if (!double.TryParse(thresholdValue.ValueOrBinding, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double value))
											{
												value = 0;
												DesignerBinding binding;
												if (DesignerBinding.TryParse(thresholdValue.ValueOrBinding, out binding))
												{
													DataElementInfo element = sourceInfo.Items[index].Properties[binding.ElementName];
													if (element != null)
													{
														ObdenixNumberElementInfo number = element as ObdenixNumberElementInfo;
														if (number != null)
														{
															value = (double)number.Value;
														}
														else
														{
															NumberElementInfo number2 = element as NumberElementInfo;
															if (number2 != null)
															{
																value = (double)number2.Value;
															}
														}
													}
												}
											}

											List<double> valuesList;
											if (!thresholdValuesAsDouble.TryGetValue(thresholdValue, out valuesList))
											{
												thresholdValuesAsDouble.Add(thresholdValue, valuesList = new List<double>());
											}

											// Collects the distinct values each threshold takes
											// over all segments. A constant "50" yields {50},
											// while a binding whose value differs per item yields
											// several entries.
											if (!valuesList.Contains(value))
											{
												valuesList.Add(value);
											}

											if (segment.XData < accurateXMin)
											{
												accurateXMin = segment.XData;
											}

											if (segment.XData > accurateXMax)
											{
												accurateXMax = segment.XData;
											}

											// Thresholds are checked in collection order, so when
											// several conditions hold, the last one met sets the
											// segment's brush.
											if (thresholdValue.IsConditionFulfilled(value, segment.YData))
											{
												segment.Interior = thresholdValue.SegmentBrush;
											}

											Dictionary<ThresholdValueDefinition, double> valuesDictionary;
											if (!segmentYValues.TryGetValue(segment, out valuesDictionary))
											{
												segmentYValues.Add(segment, valuesDictionary = new Dictionary<ThresholdValueDefinition, double>());
											}

											// Dictionary.Add throws if the same definition appears
											// twice in thresholdValues for one segment.
											valuesDictionary.Add(thresholdValue, value);
										}

										index++;
									}

									// A threshold with exactly one distinct value is the same for
									// every segment, so it becomes one horizontal line. With no
									// matching segments the dictionary is empty and no lines are
									// made.
									KeyValuePair<ThresholdValueDefinition, List<double>>[] linesToCreate = thresholdValuesAsDouble.Where(kvp => kvp.Value.Count == 1).ToArray();
									if (linesToCreate.Length > 0)
									{
										foreach (KeyValuePair<ThresholdValueDefinition, List<double>> kvp in linesToCreate)
										{
											if (kvp.Key.ShowLine)
											{
												double lineValue = kvp.Value[0];
												System.Windows.Media.SolidColorBrush stroke = kvp.Key.LineBrush;
												double strokeThickness = kvp.Key.LineThickness;
												// The Tag set to code is what
												// DeleteAnnotationsForCode matches on. A negative
												// LineThickness is clamped to 0.
												chartSeries.Area.Annotations.Add(new LineAnnotation()
												{
													Tag = code,
													X1 = accurateXMin,
													X2 = accurateXMax,
													Y1 = lineValue,
													Y2 = lineValue,
													Stroke = stroke,
													StrokeThickness = Math.Max(0, strokeThickness)
												});
											}
										}
									}

									// Definitions already drawn as a single line; the per-segment
									// pass below leaves them out.
									List<ThresholdValueDefinition> singleDefinitions = linesToCreate.Select((kvp) => kvp.Key).ToList();

									// Segments implementing IObdenixThresholdValueSegment get a
									// copy of each visible, varying threshold. CloneWithValue
									// gives each copy that segment's own value. ThresholdValues is
									// assigned only when at least one copy was added; otherwise
									// its earlier value stays.
									foreach (KeyValuePair<TSegmentType, Dictionary<ThresholdValueDefinition, double>> segmentValues in segmentYValues)
									{
										IObdenixThresholdValueSegment thresholdValueSegment = segmentValues.Key as IObdenixThresholdValueSegment;
										if (thresholdValueSegment != null)
										{
											ThresholdValueDefinitionCollection valuesCollection = new ThresholdValueDefinitionCollection();
											IEnumerable<KeyValuePair<ThresholdValueDefinition, double>> valuesForSegment = segmentValues.Value;
											int valueCount = 0;
											foreach (KeyValuePair<ThresholdValueDefinition, double> kvp in valuesForSegment)
											{
												ThresholdValueDefinition definition = kvp.Key;
												if (definition.ShowLine)
												{
													if (!singleDefinitions.Contains(definition))
													{
														ThresholdValueDefinition definition2 = definition.CloneWithValue(kvp.Value);
														valuesCollection.Add(definition2);
														valueCount++;
													}
												}
											}

											if (valueCount > 0)
											{
												thresholdValueSegment.ThresholdValues = valuesCollection.ToStringRepresentation();
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// When the new source is a Collection&lt;ObjectElementInfo&gt; and ItemsSource is bound,
		/// the original binding paths are saved, the series is pointed at the data point
		/// properties, and the binding is moved to the Obdenix items source property. Returns
		/// false otherwise so the caller handles the source normally.
		/// </summary>
		public static bool MayRedirectBindingForSpecialSource(this XyDataSeries chartSeries, System.Collections.IEnumerable source)
		{
			if (IsSpecialSource(source))
			{
				BindingExpression itemSourceBindingExpression = chartSeries?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
				if (itemSourceBindingExpression != null)
				{
					// The original paths are stored before being overwritten, because
					// TryConvertSpecialSource reads them back to fetch values from each source
					// item. The array order, X then Y, must match the order in which the data
					// point's SetValues takes them.
					ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
					chartSeries.XBindingPath = nameof(XyDataSeriesDataPoint.XValue);
					chartSeries.YBindingPath = nameof(XyDataSeriesDataPoint.YValue);
					// The ItemsSource binding is copied onto the Obdenix items source property;
					// the series' own paths now name XValue and YValue on the converted data
					// points.
					Rebind(chartSeries, itemSourceBindingExpression);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same redirect as the XyDataSeries overload, with paths pointing at
		/// PolarRadarSeriesDataPoint.
		/// </summary>
		public static bool MayRedirectBindingForSpecialSource(this PolarRadarSeriesBase chartSeries, System.Collections.IEnumerable source)
		{
			if (IsSpecialSource(source))
			{
				BindingExpression itemSourceBindingExpression = chartSeries?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
				if (itemSourceBindingExpression != null)
				{
					ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
					chartSeries.XBindingPath = nameof(PolarRadarSeriesDataPoint.XValue);
					chartSeries.YBindingPath = nameof(PolarRadarSeriesDataPoint.YValue);
					Rebind(chartSeries, itemSourceBindingExpression);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same redirect, with paths pointing at AccumulationSeriesDataPoint.
		/// </summary>
		public static bool MayRedirectBindingForSpecialSource(this AccumulationSeriesBase chartSeries, System.Collections.IEnumerable source)
		{
			if (IsSpecialSource(source))
			{
				BindingExpression itemSourceBindingExpression = chartSeries?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
				if (itemSourceBindingExpression != null)
				{
					ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
					chartSeries.XBindingPath = nameof(AccumulationSeriesDataPoint.XValue);
					chartSeries.YBindingPath = nameof(AccumulationSeriesDataPoint.YValue);
					Rebind(chartSeries, itemSourceBindingExpression);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same redirect, with paths pointing at HistogramSeriesDataPoint.
		/// </summary>
		public static bool MayRedirectBindingForSpecialSource(this HistogramSeries chartSeries, System.Collections.IEnumerable source)
		{
			if (IsSpecialSource(source))
			{
				BindingExpression itemSourceBindingExpression = chartSeries?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
				if (itemSourceBindingExpression != null)
				{
					ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
					chartSeries.XBindingPath = nameof(HistogramSeriesDataPoint.XValue);
					chartSeries.YBindingPath = nameof(HistogramSeriesDataPoint.YValue);
					Rebind(chartSeries, itemSourceBindingExpression);
					return true;
				}
			}

			return false;
		}

		public static bool MayRedirectBindingForSpecialSource(this BubbleSeries chartSeries, System.Collections.IEnumerable source)
		{
			if (IsSpecialSource(source))
			{
				BindingExpression itemSourceBindingExpression = chartSeries?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
				if (itemSourceBindingExpression != null)
				{
					// Bubble series save a third path, Size, and later read it into SizeValue, so
					// the array has three entries in the order X, Y, Size.
					ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath, chartSeries.Size });
					chartSeries.XBindingPath = nameof(BubbleSeriesDataPoint.XValue);
					chartSeries.YBindingPath = nameof(BubbleSeriesDataPoint.YValue);
					chartSeries.Size = nameof(BubbleSeriesDataPoint.SizeValue);
					Rebind(chartSeries, itemSourceBindingExpression);
					return true;
				}
			}

			return false;
		}

		public static bool MayRedirectBindingForSpecialSource(this RangeSeriesBase chartSeries, System.Collections.IEnumerable source)
		{
			if (IsSpecialSource(source))
			{
				BindingExpression itemSourceBindingExpression = chartSeries?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
				if (itemSourceBindingExpression != null)
				{
					// Range series save X, High and Low in that order; there is no Y path.
					ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.High, chartSeries.Low });
					chartSeries.XBindingPath = nameof(RangeSeriesDataPoint.XValue);
					chartSeries.High = nameof(RangeSeriesDataPoint.HighValue);
					chartSeries.Low = nameof(RangeSeriesDataPoint.LowValue);
					Rebind(chartSeries, itemSourceBindingExpression);
					return true;
				}
			}

			return false;
		}

		public static bool MayRedirectBindingForSpecialSource(this FinancialSeriesBase chartSeries, System.Collections.IEnumerable source)
		{
			if (IsSpecialSource(source))
			{
				BindingExpression itemSourceBindingExpression = chartSeries?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
				if (itemSourceBindingExpression != null)
				{
					// Financial series save five paths: X, Open, High, Low and Close, in the order
					// FinancialSeriesDataPoint receives them.
					ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.Open, chartSeries.High, chartSeries.Low, chartSeries.Close });
					chartSeries.XBindingPath = nameof(FinancialSeriesDataPoint.XValue);
					chartSeries.Open = nameof(FinancialSeriesDataPoint.OpenValue);
					chartSeries.High = nameof(FinancialSeriesDataPoint.HighValue);
					chartSeries.Low = nameof(FinancialSeriesDataPoint.LowValue);
					chartSeries.Close = nameof(FinancialSeriesDataPoint.CloseValue);
					Rebind(chartSeries, itemSourceBindingExpression);
					return true;
				}
			}

			return false;
		}

		public static bool MayRedirectBindingForSpecialSource(this XyDataSeries3D chartSeries, System.Collections.IEnumerable source)
		{
			if (IsSpecialSource(source))
			{
				BindingExpression itemSourceBindingExpression = chartSeries?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
				if (itemSourceBindingExpression != null)
				{
					ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
					chartSeries.XBindingPath = nameof(XyDataSeriesDataPoint.XValue);
					chartSeries.YBindingPath = nameof(XyDataSeriesDataPoint.YValue);
					Rebind(chartSeries, itemSourceBindingExpression);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The 3D circular overload reuses XyDataSeriesDataPoint names for its X and Y paths.
		/// </summary>
		public static bool MayRedirectBindingForSpecialSource(this CircularSeriesBase3D chartSeries, System.Collections.IEnumerable source)
		{
			if (IsSpecialSource(source))
			{
				BindingExpression itemSourceBindingExpression = chartSeries?.GetBindingExpression(ChartSeriesBase.ItemsSourceProperty);
				if (itemSourceBindingExpression != null)
				{
					ObdenixXaml.SetObdenixChartSeriesBindingPaths(chartSeries, new string[] { chartSeries.XBindingPath, chartSeries.YBindingPath });
					chartSeries.XBindingPath = nameof(XyDataSeriesDataPoint.XValue);
					chartSeries.YBindingPath = nameof(XyDataSeriesDataPoint.YValue);
					Rebind(chartSeries, itemSourceBindingExpression);
					return true;
				}
			}

			return false;
		}

		public static bool TryConvertSpecialSource(this XyDataSeries chartSeries, System.Collections.IEnumerable source, out System.Collections.IEnumerable convertedSource)
		{
			// ToDataPointList always returns a list, so for a special source and a non-null series
			// this returns true, even when the list is empty. A null series or an ordinary source
			// yields null and false.
			convertedSource = IsSpecialSource(source) ? chartSeries?.ToDataPointList<XyDataSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
			return convertedSource != null;
		}

		public static bool TryConvertSpecialSource(this PolarRadarSeriesBase chartSeries, System.Collections.IEnumerable source, out System.Collections.IEnumerable convertedSource)
		{
			convertedSource = IsSpecialSource(source) ? chartSeries?.ToDataPointList<PolarRadarSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
			return convertedSource != null;
		}

		public static bool TryConvertSpecialSource(this AccumulationSeriesBase chartSeries, System.Collections.IEnumerable source, out System.Collections.IEnumerable convertedSource)
		{
			convertedSource = IsSpecialSource(source) ? chartSeries?.ToDataPointList<AccumulationSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
			return convertedSource != null;
		}

		public static bool TryConvertSpecialSource(this HistogramSeries chartSeries, System.Collections.IEnumerable source, out System.Collections.IEnumerable convertedSource)
		{
			convertedSource = IsSpecialSource(source) ? chartSeries?.ToDataPointList<HistogramSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
			return convertedSource != null;
		}

		public static bool TryConvertSpecialSource(this BubbleSeries chartSeries, System.Collections.IEnumerable source, out System.Collections.IEnumerable convertedSource)
		{
			convertedSource = IsSpecialSource(source) ? chartSeries?.ToDataPointList<BubbleSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
			return convertedSource != null;
		}

		public static bool TryConvertSpecialSource(this RangeSeriesBase chartSeries, System.Collections.IEnumerable source, out System.Collections.IEnumerable convertedSource)
		{
			convertedSource = IsSpecialSource(source) ? chartSeries?.ToDataPointList<RangeSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
			return convertedSource != null;
		}

		public static bool TryConvertSpecialSource(this FinancialSeriesBase chartSeries, System.Collections.IEnumerable source, out System.Collections.IEnumerable convertedSource)
		{
			convertedSource = IsSpecialSource(source) ? chartSeries?.ToDataPointList<FinancialSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
			return convertedSource != null;
		}

		public static bool TryConvertSpecialSource(this XyDataSeries3D chartSeries, System.Collections.IEnumerable source, out System.Collections.IEnumerable convertedSource)
		{
			convertedSource = IsSpecialSource(source) ? chartSeries?.ToDataPointList<XyDataSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
			return convertedSource != null;
		}

		public static bool TryConvertSpecialSource(this CircularSeriesBase3D chartSeries, System.Collections.IEnumerable source, out System.Collections.IEnumerable convertedSource)
		{
			convertedSource = IsSpecialSource(source) ? chartSeries?.ToDataPointList<XyDataSeriesDataPoint>(source, ObdenixXaml.GetObdenixChartSeriesBindingPaths(chartSeries)) : null;
			return convertedSource != null;
		}

		/// <summary>
		/// Builds one T per source item from the named properties. Reading stops at the first item
		/// whose values cannot all be read, so only the leading items are kept. If the third item
		/// lacks a property, the list holds two points.
		/// </summary>
		public static System.Collections.IEnumerable ToDataPointList<T>(this ChartSeriesBase chartSeries, System.Collections.IEnumerable source, string[] propertyNames)
			where T : ChartSeriesDataPoint, new()
		{
			List<T> collection = new List<T>();

			foreach (object sourceItem in source)
			{
				object[] propertyValues;
				if (!TryGetValuesFromCustomPropertyProvider(sourceItem, propertyNames, out propertyValues))
				{
					break;
				}

				T dataPoint = new T();
				dataPoint.SetValues(propertyValues);
				collection.Add(dataPoint);
			}

			return collection;
		}

		/// <summary>
		/// Also true for types deriving from Collection&lt;ObjectElementInfo&gt;, such as
		/// ObservableCollection&lt;ObjectElementInfo&gt;.
		/// </summary>
		private static bool IsSpecialSource(System.Collections.IEnumerable source)
		{
			return source is Collection<ObjectElementInfo>;
		}

		/// <summary>
		/// The new binding reuses the old path and the object the old expression resolved against,
		/// and is one-way. The series' ItemsSource binding itself is not cleared here.
		/// </summary>
		private static void Rebind(ChartSeriesBase chartSeries, BindingExpression bindingExpression)
		{
			Binding newBinding = new Binding(bindingExpression.ParentBinding.Path.Path)
			{
				Source = bindingExpression.DataItem,
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};

			BindingOperations.SetBinding(chartSeries, ObdenixXaml.ObdenixChartSeriesItemsSourceProperty, newBinding);
		}

		/// <summary>
		/// Succeeds only when the item implements ICustomTypeDescriptor and every name is non-blank
		/// and found among its properties. A null or empty name array, a blank name, or an unknown
		/// name gives false and a null array.
		/// </summary>
		private static bool TryGetValuesFromCustomPropertyProvider(object instance, string[] propertyNames, out object[] propertyValues)
		{
			if (instance is System.ComponentModel.ICustomTypeDescriptor provider)
			{
				if ((propertyNames?.Length ?? 0) > 0)
				{
					propertyValues = new object[propertyNames.Length];
					int propertiesLoaded = 0;
					for (; propertiesLoaded < propertyNames.Length; propertiesLoaded++)
					{
						string propertyName = propertyNames[propertiesLoaded];
						if (propertyName.IsNullOrWhiteSpace())
						{
							break;
						}

						System.ComponentModel.PropertyDescriptor property = provider.GetProperties()[propertyName];
						if (property == null)
						{
							break;
						}

						object value = property?.GetValue(instance);

						// For properties of type double, a value that is not a double, or is
						// positive or negative infinity, becomes NaN.
						if (property.PropertyType == typeof(double))
						{
							if ((value is double) == false || double.IsInfinity((double)value))
							{
								value = double.NaN;
							}
						}

						propertyValues[propertiesLoaded] = value;
					}

					// The loop stops at the first failure, so the count reaches the array length
					// only when every name was read.
					if (propertiesLoaded == propertyNames.Length)
					{
						return true;
					}
				}
			}

			propertyValues = null;
			return false;
		}
	}
}
