/*
 * Draws a horizontal timeline inside the templated grid named MainGrid: a row of coloured blocks
 * with an optional row of labels beneath it. UpdateSource takes the rows from the bound list, or
 * builds demo rows when the Tag has no columns or there is no source. It then reads the
 * value-to-colour mapping from JSON and passes both to BuildTimelineGrid. In Duration mode each
 * row's integer duration becomes a star column weight. In Timestamp mode rows are sorted by their
 * parsed time, can be split around start and end limits, and the gaps between consecutive times
 * become scaled weights. Blocks and labels share one column string so each label lines up with its
 * block, and any failed check or exception replaces the content with an empty-state image and a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.UI.DesignerTemplates;

namespace Obdenix.Designer.Controls
{
	/// <summary>
	/// Rebuilds its whole visual content on every UpdateSource call, so nothing drawn is kept
	/// between builds.
	/// </summary>
	internal class TimelineGrid : TemplateControl
	{
		/// <summary>
		/// Holds the binding that supplies the rows. UpdateSource casts the value to Binding and
		/// reads a ListElementInfo from its Source.
		/// </summary>
		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.Register("Source", typeof(object), typeof(TimelineGrid),
				new PropertyMetadata(null, OnSourcePropertyChanged));

		/// <summary>
		/// Used as the Margin of every caption TextBlock, so the default leaves 10 units to the
		/// right of each label and 5 above and below.
		/// </summary>
		public static readonly DependencyProperty CellPaddingProperty =
			DependencyProperty.Register(nameof(CellPadding), typeof(Thickness), typeof(TimelineGrid),
				new PropertyMetadata(new Thickness(0, 5, 10, 5)));

		public static readonly DependencyProperty ShowLabelProperty =
			DependencyProperty.Register(nameof(ShowLabel), typeof(bool), typeof(TimelineGrid),
				new PropertyMetadata(true));

		/// <summary>
		/// When true in Timestamp mode, BuildTimelineGrid adds an extra entry for the current time
		/// read through TimeSource.
		/// </summary>
		public static readonly DependencyProperty ShowCurrentTimeProperty =
			DependencyProperty.Register(nameof(ShowCurrentTime), typeof(bool), typeof(TimelineGrid),
				new PropertyMetadata(false));

		/// <summary>
		/// A binding path resolved through BindingHelper whose source must be a TimeElementInfo. It
		/// is required whenever ShowCurrentTime is on in Timestamp mode.
		/// </summary>
		public static readonly DependencyProperty TimeSourceProperty =
			DependencyProperty.Register(nameof(TimeSource), typeof(string), typeof(TimelineGrid),
				new PropertyMetadata(null));

		/// <summary>
		/// Background of the rounded border behind the blocks. It shows wherever no block is drawn,
		/// and it is also the colour given to the current-time entry.
		/// </summary>
		public static readonly DependencyProperty EmptyColorProperty =
			DependencyProperty.Register($"{nameof(EmptyColor)}", typeof(SolidColorBrush), typeof(TimelineGrid),
				new PropertyMetadata(Brushes.LightGray));

		public static readonly DependencyProperty LabelOrientationProperty =
			DependencyProperty.Register($"{nameof(LabelOrientation)}", typeof(TimelineLabelOrientation), typeof(TimelineGrid),
				new PropertyMetadata(TimelineLabelOrientation.Horizontal));

		public static readonly DependencyProperty LabelAlignmentProperty =
			DependencyProperty.Register($"{nameof(LabelAlignment)}", typeof(TimelineLabelAlignment), typeof(TimelineGrid),
				new PropertyMetadata(TimelineLabelAlignment.Left));

		public static readonly DependencyProperty FontProperty =
			DependencyProperty.Register(nameof(Font), typeof(string), typeof(TimelineGrid));

		/// <summary>
		/// JSON array of TimelineGridValueToColorMapping entries. A row's colour value that matches
		/// an entry's DataValue, ignoring case, is replaced by that entry's Color.
		/// </summary>
		public static readonly DependencyProperty ValueToColorMappingProperty =
			DependencyProperty.Register(nameof(ValueToColorMapping), typeof(string), typeof(TimelineGrid));

		/// <summary>
		/// Brush used by AddBorderToGrid when a colour string is empty or BrushConverter cannot
		/// turn it into a SolidColorBrush.
		/// </summary>
		public static readonly DependencyProperty MappingFallbackColorProperty =
			DependencyProperty.Register(nameof(MappingFallbackColor), typeof(SolidColorBrush), typeof(TimelineGrid),
				new PropertyMetadata(Brushes.White));

		public static readonly DependencyProperty InputTypeProperty =
			DependencyProperty.Register(nameof(InputType), typeof(TimelineType), typeof(TimelineGrid));

		/// <summary>
		/// Exact DateTime format, read with the invariant culture, that timestamps and limit
		/// strings must match. VisualFormat is only used to format label text.
		/// </summary>
		public static readonly DependencyProperty DataFormatProperty =
			DependencyProperty.Register(nameof(DataFormat), typeof(string), typeof(TimelineGrid));

		public static readonly DependencyProperty VisualFormatProperty =
			DependencyProperty.Register(nameof(VisualFormat), typeof(string), typeof(TimelineGrid));

		public static readonly DependencyProperty LimitTimelineProperty =
			DependencyProperty.Register(nameof(LimitTimeline), typeof(bool), typeof(TimelineGrid));

		/// <summary>
		/// Either a binding path (its ObdenixStringElementInfo value is parsed) or, when
		/// BindingHelper finds no binding, a literal date in DataFormat. EndLimit works the same
		/// way.
		/// </summary>
		public static readonly DependencyProperty StartLimitProperty =
			DependencyProperty.Register(nameof(StartLimit), typeof(string), typeof(TimelineGrid));

		public static readonly DependencyProperty EndLimitProperty =
			DependencyProperty.Register(nameof(EndLimit), typeof(string), typeof(TimelineGrid));

		/// <summary>
		/// Corner radius of the background border. That border also serves as the opacity mask, so
		/// the blocks get the same rounded corners.
		/// </summary>
		public static readonly DependencyProperty BorderRadiusProperty =
			DependencyProperty.Register(nameof(BorderRadius), typeof(int), typeof(TimelineGrid));

		/// <summary>
		/// Name of the property holding each row's value: an integer duration in Duration mode, a
		/// DataFormat timestamp in Timestamp mode.
		/// </summary>
		public static readonly DependencyProperty ColumnNameDurationProperty =
			DependencyProperty.Register(nameof(ColumnNameDuration), typeof(string), typeof(TimelineGrid));

		public static readonly DependencyProperty ColumnNameCaptionProperty =
			DependencyProperty.Register(nameof(ColumnNameCaption), typeof(string), typeof(TimelineGrid));

		public static readonly DependencyProperty ColumnNameColorProperty =
			DependencyProperty.Register(nameof(ColumnNameColor), typeof(string), typeof(TimelineGrid));

		public static readonly DependencyProperty RefreshTimeProperty = DependencyProperty.Register(nameof(RefreshTime),
			typeof(int), typeof(TimelineGrid), new PropertyMetadata(0));

		/// <summary>
		/// Shared converter that turns colour strings such as "#FFFF0000" or named colours into
		/// brushes for the blocks and the empty state.
		/// </summary>
		private BrushConverter brushConverter = new BrushConverter();

		public TimelineGrid()
		{
			// Points the control at its default style, whose template must contain the MainGrid
			// part.
			DefaultStyleKey = typeof(TimelineGrid);
			FontWeight = FontWeights.SemiBold;
			Font = DefaultFonts.Default;
			// Default property names that the sizing and colouring code looks up on each row,
			// matching the demo rows' "Caption" and "Color".
			ColumnNameCaption = "Caption";
			ColumnNameColor = "Color";
			ColumnNameDuration = "Duration";
		}

		public object Source
		{
			get => GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TimelineGrid) d).OnSourceChanged(e.OldValue, e.NewValue);
		}

		/// <summary>
		/// Before the template is applied the change is ignored. InitializeTemplate later builds
		/// from the current Source, so no value is lost.
		/// </summary>
		protected virtual void OnSourceChanged(object oldValue, object newValue)
		{
			if (TemplateApplied)
				UpdateSource(newValue);
		}

		public Thickness CellPadding
		{
			get => (Thickness) GetValue(CellPaddingProperty);
			set => SetValue(CellPaddingProperty, value);
		}

		public bool ShowLabel
		{
			get => (bool) GetValue(ShowLabelProperty);
			set => SetValue(ShowLabelProperty, value);
		}

		public bool ShowCurrentTime
		{
			get => (bool) GetValue(ShowCurrentTimeProperty);
			set => SetValue(ShowCurrentTimeProperty, value);
		}
		
		public string TimeSource
		{
			get => (string) GetValue(TimeSourceProperty);
			set => SetValue(TimeSourceProperty, value);
		}

		public SolidColorBrush EmptyColor
		{
			get => (SolidColorBrush) GetValue(EmptyColorProperty);
			set => SetValue(EmptyColorProperty, value);
		}

		public TimelineLabelOrientation LabelOrientation
		{
			get => (TimelineLabelOrientation) GetValue(LabelOrientationProperty);
			set => SetValue(LabelOrientationProperty, value);
		}

		public TimelineLabelAlignment LabelAlignment
		{
			get => (TimelineLabelAlignment) GetValue(LabelAlignmentProperty);
			set => SetValue(LabelAlignmentProperty, value);
		}

		public string Font
		{
			get => (string) GetValue(FontProperty);
			set => SetValue(FontProperty, value);
		}

		public string ValueToColorMapping
		{
			get => (string) GetValue(ValueToColorMappingProperty);
			set => SetValue(ValueToColorMappingProperty, value);
		}

		public SolidColorBrush MappingFallbackColor
		{
			get => (SolidColorBrush) GetValue(MappingFallbackColorProperty);
			set => SetValue(MappingFallbackColorProperty, value);
		}

		public TimelineType InputType
		{
			get => (TimelineType) GetValue(InputTypeProperty);
			set => SetValue(InputTypeProperty, value);
		}

		public string DataFormat
		{
			get => (string) GetValue(DataFormatProperty);
			set => SetValue(DataFormatProperty, value);
		}

		public string VisualFormat
		{
			get => (string) GetValue(VisualFormatProperty);
			set => SetValue(VisualFormatProperty, value);
		}

		public bool LimitTimeline
		{
			get => (bool) GetValue(LimitTimelineProperty);
			set => SetValue(LimitTimelineProperty, value);
		}

		public string StartLimit
		{
			get => (string) GetValue(StartLimitProperty);
			set => SetValue(StartLimitProperty, value);
		}

		public string EndLimit
		{
			get => (string) GetValue(EndLimitProperty);
			set => SetValue(EndLimitProperty, value);
		}

		public int BorderRadius
		{
			get => (int) GetValue(BorderRadiusProperty);
			set => SetValue(BorderRadiusProperty, value);
		}

		public string ColumnNameDuration
		{
			get => (string) GetValue(ColumnNameDurationProperty);
			set => SetValue(ColumnNameDurationProperty, value);
		}

		public string ColumnNameCaption
		{
			get => (string) GetValue(ColumnNameCaptionProperty);
			set => SetValue(ColumnNameCaptionProperty, value);
		}

		public string ColumnNameColor
		{
			get => (string) GetValue(ColumnNameColorProperty);
			set => SetValue(ColumnNameColorProperty, value);
		}

		public int RefreshTime
		{
			get => (int) GetValue(RefreshTimeProperty);
			set => SetValue(RefreshTimeProperty, value);
		}

		protected ExtendedGrid MainGrid { get; set; }

		/// <summary>
		/// Runs once the template exists. It finds MainGrid, reports a missing part through a
		/// message box, and then performs the first build.
		/// </summary>
		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();

			MainGrid = GetTemplateChild("MainGrid") as ExtendedGrid;

			if (MainGrid == null)
				MessageBoxHelper.ShowError(null, ResourcesHelper.GetValue("_General__0_IsNULL_", "MainGrid"));

			UpdateSource(Source);
		}

		/// <summary>
		/// Entry point for every rebuild: it makes sure MainGrid exists, clears it, picks real or
		/// demo rows, and hands off to BuildTimelineGrid.
		/// </summary>
		protected void UpdateSource(object source)
		{
			if (MainGrid == null)
			{
				// Called from Update before the template is applied, the template is forced here
				// so that MainGrid can be found.
				if (!TemplateApplied)
					ApplyTemplate();

				MainGrid = GetTemplateChild("MainGrid") as ExtendedGrid;
			}

			// Removes the previous build's background, block grid and label grid so that children
			// do not pile up.
			if (MainGrid.Children.Count > 0)
				MainGrid.Children.Clear();

			// The Tag's ListElementInfo only decides whether real data is used: without it, or
			// with no columns, demo rows are shown even if a source is bound.
			var listElement = Tag as ListElementInfo;

			var objectElementInfos = new ObjectElementInfoCollection();

			// if there is real data, use this, otherwise use demo data
			if (source != null)
			{
				// The source is expected to be a Binding. Its rows come from the ListElementInfo's
				// Items, while any other binding source leaves the collection empty.
				var listElementInfo = (((Binding) source).Source as ListElementInfo);
				if (listElementInfo != null)
				{
					var dataList = listElementInfo.Items;
					objectElementInfos = dataList;
				}
			}

			if (listElement == null || listElement.Columns.Count == 0 || source == null)
			{
				// Demo rows depend on InputType, DataFormat and ColumnNameDuration, so they follow
				// the control's current settings.
				objectElementInfos = GetDemoDataSource();

				// Writing the default mapping back into the property keeps it for later builds. It
				// maps the names Red, Green, Blue and DarkGray used by the demo rows to the
				// matching colours.
				if (ValueToColorMapping.IsNullOrEmpty() || ValueToColorMapping.Length < 1)
				{
					var serialized = new ObservableCollection<TimelineGridValueToColorMapping>
					{
						new TimelineGridValueToColorMapping
						{
							Color = Colors.Red,
							DataValue = "Red"
						},
						new TimelineGridValueToColorMapping
						{
							Color = Colors.Green,
							DataValue = "Green"
						},
						new TimelineGridValueToColorMapping
						{
							Color = Colors.Blue,
							DataValue = "Blue"
						},
						new TimelineGridValueToColorMapping
						{
							Color = Colors.DarkGray,
							DataValue = "DarkGray"
						}
					};

					ValueToColorMapping = JsonConvert.SerializeObject(serialized);
				}
			}

			try
			{
				var valueToColorMapping = new ObservableCollection<TimelineGridValueToColorMapping>();
				if (!string.IsNullOrWhiteSpace(ValueToColorMapping))
				{
					// Invalid JSON throws here. The catch below then shows the exception text
					// instead of the timeline.
					valueToColorMapping = JsonConvert.DeserializeObject<ObservableCollection<TimelineGridValueToColorMapping>>(ValueToColorMapping);
				}

				BuildTimelineGrid(listElement, objectElementInfos, valueToColorMapping);
			}
			catch (Exception e)
			{
				// Any exception from parsing, style lookup or layout building ends up here, so a
				// faulty configuration shows its message in the grid rather than failing the
				// designer.
				SetGridToNonDataState("An error occured:\r\n" + e);
			}
		}

		/// <summary>
		/// Builds seven sample rows for the current InputType. The duration value is stored under
		/// ColumnNameDuration, while the colour and caption always use the names "Color" and
		/// "Caption".
		/// </summary>
		private ObjectElementInfoCollection GetDemoDataSource()
		{
			var simulation = new ObjectElementInfoCollection();

			// Durations 10, 30, 2, 5, 30, 80 and 5 add up to 162. BuildTimelineGrid turns them
			// into the column string "10*,30*,2*,5*,30*,80*,5*".
			if (InputType == TimelineType.Duration)
			{
				var row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Red"));
				row.AddOrIgnore(new NumberElementInfo(ColumnNameDuration, 10));
				row.AddOrIgnore(new StringElementInfo("Caption", "6:00"));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Green"));
				row.AddOrIgnore(new NumberElementInfo(ColumnNameDuration, 30));
				row.AddOrIgnore(new StringElementInfo("Caption", "8:00"));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Red"));
				row.AddOrIgnore(new NumberElementInfo(ColumnNameDuration, 2));
				row.AddOrIgnore(new StringElementInfo("Caption", "8:15"));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Green"));
				row.AddOrIgnore(new NumberElementInfo(ColumnNameDuration, 5));
				row.AddOrIgnore(new StringElementInfo("Caption", "12:00"));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "DarkGray"));
				row.AddOrIgnore(new NumberElementInfo(ColumnNameDuration, 30));
				row.AddOrIgnore(new StringElementInfo("Caption", "14:00"));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Green"));
				row.AddOrIgnore(new NumberElementInfo(ColumnNameDuration, 80));
				row.AddOrIgnore(new StringElementInfo("Caption", "16:00"));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Red"));
				row.AddOrIgnore(new NumberElementInfo(ColumnNameDuration, 5));
				row.AddOrIgnore(new StringElementInfo("Caption", "18:00"));
				simulation.Add(row);

				// The demo rows use ColumnNameDuration for their duration column, so the name
				// set on the control is kept.
			}
			else
			{
				// Timestamps are today's date at 10:00, 11:30, 12:30, 13:00, 14:00, 14:45 and
				// 15:30, formatted with DataFormat so that the later ParseExact calls read them
				// back.
				var datetwo = DateTime.Now;

				var row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Red"));
				row.AddOrIgnore(new StringElementInfo(ColumnNameDuration, new DateTime(datetwo.Year, datetwo.Month, datetwo.Day, 10, 0, 0).ToString(DataFormat)));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Green"));
				row.AddOrIgnore(new StringElementInfo(ColumnNameDuration, new DateTime(datetwo.Year, datetwo.Month, datetwo.Day, 11, 30, 0).ToString(DataFormat)));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Red"));
				row.AddOrIgnore(new StringElementInfo(ColumnNameDuration, new DateTime(datetwo.Year, datetwo.Month, datetwo.Day, 12, 30, 0).ToString(DataFormat)));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Green"));
				row.AddOrIgnore(new StringElementInfo(ColumnNameDuration, new DateTime(datetwo.Year, datetwo.Month, datetwo.Day, 13, 0, 0).ToString(DataFormat)));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "DarkGray"));
				row.AddOrIgnore(new StringElementInfo(ColumnNameDuration, new DateTime(datetwo.Year, datetwo.Month, datetwo.Day, 14, 0, 0).ToString(DataFormat)));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Green"));
				row.AddOrIgnore(new StringElementInfo(ColumnNameDuration, new DateTime(datetwo.Year, datetwo.Month, datetwo.Day, 14, 45, 0).ToString(DataFormat)));
				simulation.Add(row);

				row = new ObjectElementInfo();
				row.AddOrIgnore(new StringElementInfo("Color", "Red"));
				row.AddOrIgnore(new StringElementInfo(ColumnNameDuration, new DateTime(datetwo.Year, datetwo.Month, datetwo.Day, 15, 30, 0).ToString(DataFormat)));
				simulation.Add(row);
			}

			return simulation;
		}

		/// <summary>
		/// This method is called when the Timeline Grid has not data to show! The background and an explanation will be set.
		/// </summary>
		/// <param name="message"></param>
		private void SetGridToNonDataState(string message)
		{
			// Resets MainGrid to a single cell so the message border fills the whole control,
			// whatever layout the last build used.
			MainGrid.Columns = "*";
			MainGrid.Rows = "*";
			MainGrid.Children.Clear();

			var border = new Border
			{
				Background = (SolidColorBrush) brushConverter.ConvertFromString(PackageThemeService.GetCurrentThemeStyle().Background3),
				CornerRadius = new CornerRadius(10)
			};

			BitmapImage logo = new BitmapImage(new Uri("/Resources/Images/EmptyState/EmptyState_TimelineControl.png",
				UriKind.Relative));

			Image image = new Image
			{
				Source = logo,
				Stretch = Stretch.Uniform,
				VerticalAlignment = VerticalAlignment.Center,
				MaxHeight = 400
			};

			// The image collapses when it is squeezed below 60 units, which leaves the message
			// readable in small controls.
			image.SizeChanged += Image_SizeChanged;

			var textBlock = new TextBlock
			{
				Text = message,
				Foreground = (SolidColorBrush) brushConverter.ConvertFromString(PackageThemeService.GetCurrentThemeStyle().Foreground),
				FontSize = 18,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Center,
				TextWrapping = TextWrapping.Wrap,
				Margin = new Thickness(25, 20, 25, 15),
				TextAlignment = TextAlignment.Center
			};

			var innerGrid = new Grid
			{
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Center,
			};

			// The image row takes the remaining height and the message row sizes to its text, so
			// the text is never cut off by the image.
			innerGrid.RowDefinitions.Add(new RowDefinition()
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			innerGrid.RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto // GridLength.Auto is for the height of row related to the content
			});

			Grid.SetRow(image, 0);
			Grid.SetRow(textBlock, 1);
			innerGrid.Children.Add(image);
			innerGrid.Children.Add(textBlock);

			border.Child = innerGrid;
			Grid.SetColumn(border, 0);
			Grid.SetRow(border, 0);

			MainGrid.Children.Add(border);
		}

		/// <summary>
		/// This method handles the SizeChange of an image displayed on an EmptyState of the TimelineGrid
		/// </summary>
		private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var image = sender as Image;
			if (image == null)
				return;

			// A width or height under 60 collapses the image. Once it is laid out larger again, a
			// later SizeChanged shows it again.
			if (image.ActualWidth < 60 || image.ActualHeight < 60)
			{
				image.Visibility = Visibility.Collapsed;
			}
			else
			{
				image.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Sorts the specified list depending on the format and the duration/timestamp
		/// </summary>
		private List<ObjectElementInfo> SortByDate(List<ObjectElementInfo> query, string format)
		{
			// An empty list is returned unchanged. This function is called on before, after and
			// within lists that can each be empty.
			if (query.Count < 1)
			{
				return query;
			}

			//sort it
			Expression<Func<ObjectElementInfo, DateTime>> orderByExpression = t => DateTime.ParseExact(t.Properties[ColumnNameDuration].Value.ToString(), format, CultureInfo.InvariantCulture);
			return query.AsQueryable().OrderBy(orderByExpression).ToList();
		}

		/// <summary>
		/// This method add a color block to the Timeline Grid
		/// </summary>
		private void AddBorderToGrid(ExtendedGrid timelineGrid, int columnIndex, string color)
		{
			// Each block fills one column of row 0 in the block grid. Its width comes only from
			// that column's star weight.
			Border border = new Border();

			try
			{
				if (!color.IsNullOrEmpty())
				{
					// Mapped colours arrive as Color.ToString() strings such as "#FF008000", and
					// unmapped values are tried as colour names. Anything BrushConverter rejects,
					// or anything that is not a SolidColorBrush, falls back to
					// MappingFallbackColor.
					border.Background = (SolidColorBrush) brushConverter.ConvertFromString(color);
				}
				else
				{
					border.Background = MappingFallbackColor;
				}
			}
			catch
			{
				border.Background = MappingFallbackColor;
			}

			Grid.SetColumn(border, columnIndex);
			Grid.SetRow(border, 0);

			timelineGrid.Children.Add(border);
		}

		/// <summary>
		/// This method add a label to the Timeline Grid
		/// </summary>
		private void AddLabelToGrid(ExtendedGrid timelineGrid, ExtendedGrid labelsGrid, int columnIndex, string caption, TimelineLabelAlignment labelAlignment, TimelineLabelOrientation labelOrientation)
		{
			// create the border and display the caption
			var captionStyle = ObdenixProject.Package.Styles
				.Where(f => f.Name == Font)
				.First()
				.ToStyle();

			Border captionBorder = new Border();
			TextBlock captionTextBlock = new TextBlock
			{
				Text = caption,
				Margin = CellPadding,
				Style = captionStyle
			};
			captionBorder.Child = captionTextBlock;

			// Rotated turns the text 45 degrees and the two vertical modes turn it 90.
			// LayoutTransform is used so the rotated size is what layout, and the width check in
			// HideLabelWithoutEnoughSpace, see.
			switch (labelOrientation)
			{
				case TimelineLabelOrientation.Horizontal:
					captionBorder.VerticalAlignment = VerticalAlignment.Top;
					captionBorder.Child = captionTextBlock;
					break;
				case TimelineLabelOrientation.Rotated:
					captionBorder.VerticalAlignment = VerticalAlignment.Top;
					RotateTransform rotateTransform = new RotateTransform(45);
					TransformGroup rotateTransformGroup = new TransformGroup();
					rotateTransformGroup.Children.Add(rotateTransform);
					captionTextBlock.LayoutTransform = rotateTransformGroup;
					captionBorder.Child = captionTextBlock;
					break;
				case TimelineLabelOrientation.Vertical:
					captionBorder.VerticalAlignment = VerticalAlignment.Top;
					RotateTransform rotateTransform2 = new RotateTransform(90);
					TransformGroup rotateTransformGroup2 = new TransformGroup();
					rotateTransformGroup2.Children.Add(rotateTransform2);
					captionTextBlock.LayoutTransform = rotateTransformGroup2;
					captionBorder.Child = captionTextBlock;
					break;
				case TimelineLabelOrientation.VerticalCenter:
					captionBorder.VerticalAlignment = VerticalAlignment.Center;
					RotateTransform rotateTransform3 = new RotateTransform(90);
					TransformGroup rotateTransformGroup3 = new TransformGroup();
					rotateTransformGroup3.Children.Add(rotateTransform3);
					captionTextBlock.LayoutTransform = rotateTransformGroup3;
					captionBorder.Child = captionTextBlock;
					break;
			}

			// Timestamp labels are always passed Left or Right here, while Duration labels use the
			// LabelAlignment property.
			switch (labelAlignment)
			{
				case TimelineLabelAlignment.Center:
					captionBorder.HorizontalAlignment = HorizontalAlignment.Center;
					break;
				case TimelineLabelAlignment.Left:
					captionBorder.HorizontalAlignment = HorizontalAlignment.Left;
					break;
				case TimelineLabelAlignment.Right:
					captionBorder.HorizontalAlignment = HorizontalAlignment.Right;
					break;
				default:
					break;
			}

			Grid.SetRow(captionBorder, 0);

			// After each layout pass, the label is checked against the width of its column and
			// hidden if it does not fit.
			captionBorder.SizeChanged += (sender, e) =>
			{
				var captionBorder = sender as Border;
				HideLabelWithoutEnoughSpace(captionBorder);
			};

			// VerticalCenter labels are placed inside the coloured block of their column, not in
			// the label row below.
			if (labelOrientation == TimelineLabelOrientation.VerticalCenter)
			{
				Border columnBorder = null;
				// search if a border to hold labels already exists in this column
				foreach (var child in timelineGrid.Children)
				{
					var border = child as Border;
					var borderColumn = Grid.GetColumn(border);
					if (borderColumn == columnIndex)
					{
						columnBorder = border;
					}
				}

				if (columnBorder == null)
				{
					return;
				}

				Grid grid;
				if (columnBorder.Child == null)
				{
					grid = new Grid();
					Grid.SetColumn(grid, columnIndex);
					Grid.SetColumn(captionBorder, 0);
					columnBorder.Child = grid;
				}
				else
				{
					grid = columnBorder.Child as Grid;
				}

				// The block is removed and added again after its child grid is attached, which
				// also moves it to the end of the block grid's children.
				timelineGrid.Children.Remove(columnBorder);

				grid.Children.Add(captionBorder);
				columnBorder.Child = grid;
				timelineGrid.Children.Add(columnBorder);

				return;
			}

			// Other orientations collect the labels of one column in a single Grid inside the
			// label row. This lets a start label and an end label share a column and be checked
			// together for overlap.
			Grid columnLabels = null;
			// search if labels grid to hold labels already exists in this column
			foreach (var child in labelsGrid.Children)
			{
				var columnLabelsGrid = child as Grid;
				var columLabelIndex = Grid.GetColumn(columnLabelsGrid);
				if (columLabelIndex == columnIndex)
				{
					columnLabels = columnLabelsGrid;
				}
			}

			if (columnLabels == null)
			{
				Grid grid = new Grid();
				Grid.SetColumn(grid, columnIndex);
				Grid.SetColumn(captionBorder, 0);
				columnLabels = grid;
			}
			else
			{
				// The existing column grid is taken out and added back after the new label is
				// appended, so it is not added to the label row twice.
				labelsGrid.Children.Remove(columnLabels);
			}

			columnLabels.Children.Add(captionBorder);
			labelsGrid.Children.Add(columnLabels);
		}

		/// <summary>
		/// This method builds the Timeline Grid
		/// </summary>
		private void BuildTimelineGrid(ListElementInfo listElement, ObjectElementInfoCollection source, ObservableCollection<TimelineGridValueToColorMapping> valueToColorMapping)
		{
			// Collects one "weight*," entry per column. The trailing comma is trimmed before the
			// string is given to the grids.
			string gridColumnsString = string.Empty;

			/* ############# checks ############# */

			//is the connected data source empty
			if (source.Count == 0)
			{
				SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_NoDataInConnectedDataSource"));
				return;
			}

			//is the selected start time property empty
			if (source[0].Properties[ColumnNameDuration] == null)
			{
				SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_PleaseProvideValidSource"));
				return;
			}

			//is the source color property empty
			if (source[0].Properties[ColumnNameColor] == null)
			{
				SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_PleaseProvideValidColorMapping"));
				return;
			}

			//should the caption property be valid
			if (source[0].Properties[ColumnNameCaption] == null && InputType == TimelineType.Duration)
			{
				SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_PleaseProvideValidCaptionColumn"));
				return;
			}

			// test for duration
			if (source[0].Properties[ColumnNameDuration] != null && InputType == TimelineType.Timestamp)
			{
				try
				{
					// The first row's timestamp is parsed with DataFormat to catch a mismatched
					// format early. A null or invalid format makes TryParseExact throw, which
					// gives a separate message.
					var date = DateTime.TryParseExact(source[0].Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result);
					if (!date)
					{
						SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_PleaseProvideDateFormatThatMatchesData"));
						return;
					}
				}
				catch (Exception)
				{
					SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_PleaseProvideValidDateFormat"));
					return;
				}
			}

			/* ############# end ############# */

			int totalDuration = 0;
			// Timestamp rows are split into entries before the start limit (B), after the end
			// limit (A) and within the limits (W). Without limits, W holds every row, and the
			// drawing loop below only walks W.
			List<ObjectElementInfo> objectsBTimelineBorder = new List<ObjectElementInfo>();
			List<ObjectElementInfo> objectsATimelineBorder = new List<ObjectElementInfo>();
			List<ObjectElementInfo> objectsWTimelineBorder = new List<ObjectElementInfo>();

			DateTime limitStart = new DateTime();
			DateTime limitEnd = new DateTime();

			if (InputType == TimelineType.Duration)
			{
				// In Duration mode, W keeps only rows whose duration parses as an integer. This
				// keeps W in step with the columns added by the loop below.
				objectsWTimelineBorder = source.Where(ds => Int32.TryParse(ds.Properties[ColumnNameDuration].Value.ToString(), out _)).ToList();

				foreach (var ds in source)
				{
					int intDs;
					// A duration that is not an integer adds no column, and it gets no colour block
					// or label either.
					if (Int32.TryParse(ds.Properties[ColumnNameDuration].Value.ToString(), out intDs))
					{
						gridColumnsString += $"{intDs}*,";
						totalDuration += intDs;
					}
				}
			}
			else if (InputType == TimelineType.Timestamp)
			{
				DateTime currentTime = new DateTime();
				string currentTimeDataValue = string.Empty;
				string currentTimeVisualValue = string.Empty;
				if (ShowCurrentTime)
				{
					if (TimeSource.IsNullOrEmpty())
					{
						SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_PleaseProvideTimeSourceToShowTheCurrentTime"));
						return;
					}

					// The current time is parsed with the time source's own TimeFormat, then
					// written out again in DataFormat so it can be sorted and parsed like the data
					// rows.
					var time = (TimeElementInfo) BindingHelper.GetBinding(TimeSource).Source;
					var tString = (string) time.Value;
					var tFormat = time.TimeFormat;

					try
					{
						currentTime = DateTime.ParseExact(tString, tFormat, CultureInfo.InvariantCulture);
					}
					catch (Exception)
					{
						SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_PleaseMakeSureTimeSourceDateFormatMatchesTimelineSourceFormat"));
						return;
					}

					currentTimeDataValue = currentTime.ToString(DataFormat);
					currentTimeVisualValue = currentTime.ToString(VisualFormat);
				}

				if (LimitTimeline)
				{
					try
					{
						var limitFromSource = BindingHelper.GetBinding(StartLimit);
						if (limitFromSource != null)
						{
							// Limits read through a binding must come from an
							// ObdenixStringElementInfo whose ValueOfType is in DataFormat. Any
							// parse failure ends in the limits message.
							limitStart = DateTime.ParseExact(((ObdenixStringElementInfo) limitFromSource.Source).ValueOfType, DataFormat, CultureInfo.InvariantCulture);
						}
						else
						{
							limitStart = DateTime.ParseExact(StartLimit, DataFormat, CultureInfo.InvariantCulture);
						}

						var endLimitFromSource = BindingHelper.GetBinding(EndLimit);
						if (endLimitFromSource != null)
						{
							limitEnd = DateTime.ParseExact(((ObdenixStringElementInfo) endLimitFromSource.Source).ValueOfType, DataFormat, CultureInfo.InvariantCulture);
						}
						else
						{
							limitEnd = DateTime.ParseExact(EndLimit, DataFormat, CultureInfo.InvariantCulture);
						}
					}
					catch (FormatException)
					{
						SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_PleaseProvideStartEndLimitsThatMatchDateFormat"));
						return;
					}

					// combine timeline to be a section A<-->B (Tag 1) and everything that falls out of this timeframe (other tags)
					foreach (var ds in source)
					{
						// A time exactly on the start limit goes to B and one exactly on the end
						// limit goes to A, so W only holds times strictly between the limits.
						var useDate = DateTime.ParseExact(ds.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture);

						if (useDate <= limitStart)
						{
							objectsBTimelineBorder.Add(ds);
						}
						else if (useDate >= limitEnd)
						{
							objectsATimelineBorder.Add(ds);
						}
						else
						{
							objectsWTimelineBorder.Add(ds);
						}
					}

					// At least one entry must fall inside the limits, because the drawing loop
					// needs a first inside point to end the start column.
					if (objectsWTimelineBorder.Count < 1)
					{
						SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_NoDataWithinLimits"));
						return;
					}

					objectsATimelineBorder = SortByDate(objectsATimelineBorder, DataFormat);
					objectsBTimelineBorder = SortByDate(objectsBTimelineBorder, DataFormat);
					objectsWTimelineBorder = SortByDate(objectsWTimelineBorder, DataFormat);

					// The current time joins B or A (then re-sorted) when it is outside the
					// limits. Inside the limits it is appended to W only when it is later than the
					// last W entry, so W stays sorted, and otherwise it is not shown.
					if (ShowCurrentTime)
					{
						var current = new ObjectElementInfo();
						current.Properties.Add(new StringElementInfo()
						{
							Name = ColumnNameDuration,
							Value = currentTimeDataValue
						});
						current.Properties.Add(new StringElementInfo()
						{
							Name = ColumnNameColor,
							Value = EmptyColor?.ToString() ?? Brushes.LightGray.ToString()
						});
						current.Properties.Add(new StringElementInfo()
						{
							Name = ColumnNameCaption,
							Value = currentTimeVisualValue
						});

						if (currentTime <= limitStart)
						{
							objectsBTimelineBorder.Add(current);
							objectsBTimelineBorder = SortByDate(objectsBTimelineBorder, DataFormat);
						}
						else if (currentTime >= limitEnd)
						{
							objectsATimelineBorder.Add(current);
							objectsATimelineBorder = SortByDate(objectsATimelineBorder, DataFormat);
						}
						else if (currentTime > DateTime.ParseExact(objectsWTimelineBorder.Last().Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture))
						{
							objectsWTimelineBorder.Add(current);
						}
					}
				}
				else
				{
					// Without limits, every row is drawn. The current time is appended only when
					// it lies after the last data point, so it extends the line to "now".
					objectsWTimelineBorder = source.ToList();
					objectsWTimelineBorder = SortByDate(objectsWTimelineBorder, DataFormat);
					if (ShowCurrentTime && objectsWTimelineBorder.Count > 0 && currentTime > DateTime.ParseExact(objectsWTimelineBorder.Last().Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture))
					{
						var current = new ObjectElementInfo();
						current.Properties.Add(new StringElementInfo()
						{
							Name = ColumnNameDuration,
							Value = currentTimeDataValue
						});
						current.Properties.Add(new StringElementInfo()
						{
							Name = ColumnNameColor,
							Value = EmptyColor
						});
						current.Properties.Add(new StringElementInfo()
						{
							Name = ColumnNameCaption,
							Value = currentTimeVisualValue
						});
						objectsWTimelineBorder.Add(current);
					}
				}

				// With limits, the list of boundaries is start, each W time, then end, giving
				// W.Count + 1 gaps. Without limits there are W.Count - 1 gaps, and a single row
				// gives none, which leads to the no-data message.
				List<DateTime> connSeconds = new List<DateTime>();
				if (LimitTimeline)
				{
					connSeconds.Add(limitStart);
					foreach (var sc in objectsWTimelineBorder)
					{
						DateTime useDate = DateTime.ParseExact(sc.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture);
						connSeconds.Add(useDate);
					}

					connSeconds.Add(limitEnd);
				}
				else
				{
					foreach (var sc in objectsWTimelineBorder)
					{
						DateTime useDate = DateTime.ParseExact(sc.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture);
						connSeconds.Add(useDate);
					}
				}

				long realTotalSeconds = 0;
				List<long> afterTotalSeconds = new List<long>();
				// Each gap in whole seconds becomes one column. For limits 10:00 to 16:00 with
				// points at 11:00 and 13:00, the gaps are 3600, 7200 and 10800 seconds, 21600 in
				// total.
				for (int i = 1; i < connSeconds.Count; i++)
				{
					TimeSpan timeBetweenTwoTags = connSeconds[i] - connSeconds[i - 1];
					long seconds = (long) timeBetweenTwoTags.TotalSeconds;
					afterTotalSeconds.Add(seconds);
					realTotalSeconds += seconds;
				}

				foreach (var ll in afterTotalSeconds)
				{
					// Weights are scaled so the total stays near 1000 star units. In the example,
					// combSeconds is 21 and the columns become "171*,342*,514*". Below 1000 total
					// seconds, the divisor is 1 and raw seconds are used, and a gap shorter than
					// combSeconds gets weight 0 and so no width.
					long combSeconds = Math.Max(1, realTotalSeconds / 1000);
					int Duration = (int) (ll / combSeconds);
					gridColumnsString += $"{Duration}*,";
					totalDuration += Duration;
				}
			}

			// Also catches an all-zero total, for example Duration rows that sum to 0, or
			// timestamps that are all equal.
			if (String.IsNullOrWhiteSpace(gridColumnsString) || totalDuration == 0)
			{
				SetGridToNonDataState(ResourcesHelper.GetValue("TimelineGrid_DataState_NoDataInConnectedDataSource"));
				return;
			}

			MainGrid.Columns = "*";
			// Row 0 holds the background and the blocks and row 1 holds the labels, sized to their
			// content.
			MainGrid.Rows = "*,Auto";

			gridColumnsString = gridColumnsString.Substring(0, gridColumnsString.Length - 1);

			// This border is both the visible background and, below, the opacity mask of the block
			// grid, so the blocks are clipped to its rounded corners.
			Border emptyBorder = new Border
			{
				Background = EmptyColor ?? Brushes.LightGray,
				CornerRadius = new CornerRadius(BorderRadius)
			};

			ExtendedGrid timelineGrid = new ExtendedGrid
			{
				Columns = gridColumnsString,
				Rows = "*"
			};

			// Using the same column string as the blocks makes label column N exactly as wide as
			// block column N.
			ExtendedGrid labelsGrid = new ExtendedGrid
			{
				Columns = gridColumnsString,
				Rows = "Auto"
			};

			int columnIndex = 0;

			var captionStyle = ObdenixProject.Package.Styles
				.Where(f => f.Name == Font)
				.First()
				.ToStyle();

			/* ############# splitted ############# */
			if (InputType == TimelineType.Timestamp)
			{
				// With limits, column 0 runs from the start limit to the first inside point. It
				// stays empty, so the background shows, when nothing lies before the start limit.
				if (LimitTimeline && objectsBTimelineBorder.Count < 1)
				{
					if (ShowLabel)
					{
						string visualStartTime = limitStart.ToString(VisualFormat);
						AddLabelToGrid(timelineGrid, labelsGrid, columnIndex, visualStartTime, TimelineLabelAlignment.Left, LabelOrientation);
					}

					columnIndex = 1;
				}
				else if (LimitTimeline && objectsBTimelineBorder.Count > 0)
				{
					// When entries exist before the start limit, column 0 takes the colour of the
					// latest of them, because B is sorted and its last entry is the state in force
					// at the start limit. The first matching mapping entry is used.
					string firstColor = objectsBTimelineBorder.Last().Properties[ColumnNameColor].Value.ToString();
					foreach (var c in valueToColorMapping)
					{
						if (c.DataValue.Equals(firstColor, StringComparison.OrdinalIgnoreCase))
						{
							firstColor = c.Color.ToString();
							break;
						}
					}

					AddBorderToGrid(timelineGrid, columnIndex, firstColor);

					// display caption
					if (ShowLabel)
					{
						string visualStartTime = limitStart.ToString(VisualFormat);
						AddLabelToGrid(timelineGrid, labelsGrid, columnIndex, visualStartTime, TimelineLabelAlignment.Left, LabelOrientation);
					}

					columnIndex = 1;
				}
			}

			/* ############# normal timeline ############# */
			for (var i = 0; i < objectsWTimelineBorder.Count; i++)
			{
				ObjectElementInfo duration = objectsWTimelineBorder[i];

				string propertyValueColor = string.Empty;
				string propertyValueCaption = string.Empty;

				if (InputType == TimelineType.Timestamp)
				{
					if (LimitTimeline)
					{
						propertyValueColor = duration.Properties[ColumnNameColor].Value.ToString();
						var date = DateTime.ParseExact(duration.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture);
						propertyValueCaption = date.ToString(VisualFormat);
					}
					else
					{
						// Without limits, the last point only closes the previous column and has
						// no column of its own, so it gets no colour and no block.
						if (i != objectsWTimelineBorder.Count - 1)
						{
							propertyValueColor = duration.Properties[ColumnNameColor].Value.ToString();
						}

						propertyValueCaption = DateTime.ParseExact(duration.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture).ToString(VisualFormat);
					}
				}
				else if (InputType == TimelineType.Duration)
				{
					propertyValueCaption = duration.Properties[ColumnNameCaption].Value.ToString();
					propertyValueColor = duration.Properties[ColumnNameColor].Value.ToString();
				}

				// Every mapping entry is compared in turn. After a replacement, later entries are
				// compared against the replaced colour string, not against the original value.
				foreach (var c in valueToColorMapping)
				{
					if (c.DataValue.Equals(propertyValueColor, StringComparison.OrdinalIgnoreCase))
					{
						propertyValueColor = c.Color.ToString();
					}
				}

				if (InputType == TimelineType.Timestamp)
				{
					if (i != objectsWTimelineBorder.Count - 1)
					{
						AddBorderToGrid(timelineGrid, columnIndex, propertyValueColor);
					}

					// With limits there is one more column than there are kept points. The last
					// point's column runs to the end limit and takes that point's colour when an
					// entry follows the end limit, or is transparent when there is no such entry.
					if (LimitTimeline && i == objectsWTimelineBorder.Count - 1 && objectsATimelineBorder.Count < 1)
					{
						AddBorderToGrid(timelineGrid, columnIndex, Brushes.Transparent.Color.ToString());
					}
					else if (LimitTimeline && i == objectsWTimelineBorder.Count - 1 && objectsATimelineBorder.Count > 0)
					{
						propertyValueColor = duration.Properties[ColumnNameColor].Value.ToString();
						foreach (var c in valueToColorMapping)
						{
							if (c.DataValue.Equals(propertyValueColor, StringComparison.OrdinalIgnoreCase))
							{
								propertyValueColor = c.Color.ToString();
							}
						}

						AddBorderToGrid(timelineGrid, columnIndex, propertyValueColor);
					}
				}
				else
				{
					AddBorderToGrid(timelineGrid, columnIndex, propertyValueColor);
				}

				if (ShowLabel)
				{
					// Without limits, the last point's time labels the right edge of the last
					// drawn column, since it has no column of its own.
					if (!LimitTimeline && InputType == TimelineType.Timestamp && i == objectsWTimelineBorder.Count - 1)
					{
						AddLabelToGrid(timelineGrid, labelsGrid, columnIndex - 1, propertyValueCaption, TimelineLabelAlignment.Right, LabelOrientation);
					}
					else if (InputType == TimelineType.Timestamp)
					{
						AddLabelToGrid(timelineGrid, labelsGrid, columnIndex, propertyValueCaption, TimelineLabelAlignment.Left, LabelOrientation);
					}
					else
					{
						AddLabelToGrid(timelineGrid, labelsGrid, columnIndex, propertyValueCaption, LabelAlignment, LabelOrientation);
					}
				}

				columnIndex += 1;
			}

			// The end limit labels the right edge of the last column, which shares a label grid
			// with that column's start label. HideLabelWithoutEnoughSpace then checks the pair
			// together.
			if (InputType == TimelineType.Timestamp && ShowLabel && LimitTimeline)
			{
				string visualEndTime = limitEnd.ToString(VisualFormat);
				AddLabelToGrid(timelineGrid, labelsGrid, columnIndex - 1, visualEndTime, TimelineLabelAlignment.Right, LabelOrientation);
			}

			// The VisualBrush draws emptyBorder's rounded shape as the mask, so blocks at either
			// end get its corner radius.
			timelineGrid.OpacityMask = new VisualBrush
			{
				Visual = emptyBorder
			};

			Grid.SetColumn(emptyBorder, 0);
			Grid.SetRow(emptyBorder, 0);

			Grid.SetColumn(timelineGrid, 0);
			Grid.SetRow(timelineGrid, 0);

			Grid.SetColumn(labelsGrid, 0);
			Grid.SetRow(labelsGrid, 1);

			// Order matters: the background is added first so the masked blocks are drawn on top
			// of it, and the labels take the second row.
			MainGrid.Children.Add(emptyBorder);
			MainGrid.Children.Add(timelineGrid);
			MainGrid.Children.Add(labelsGrid);
		}

		/// <summary>
		/// This method will hide a label if there is not enough space in the selected X axis to show the label
		/// </summary>
		/// <param name="captionBorder"></param>
		private void HideLabelWithoutEnoughSpace(Border captionBorder)
		{
			// With two or more labels in one column grid, only the first two are compared. For
			// example, a 60 by 20 text rotated 45 degrees is about 56.6 wide, since 80 times cos
			// 45 is 56.6.
			if (((Grid) captionBorder.Parent).Children.Count > 1)
			{
				var height = ((Grid) captionBorder.Parent).ActualWidth;
				var caption = ((Border) ((Grid) captionBorder.Parent).Children[0]).Child as TextBlock; // getting caption label from captionBorder
				var captionTwo = ((Border) ((Grid) captionBorder.Parent).Children[1]).Child as TextBlock; // getting caption label from captionBorder

				var geom = new RectangleGeometry(new Rect(0, 0, caption.ActualWidth, caption.ActualHeight));
				geom.Transform = caption.LayoutTransform;

				Rect bounds = geom.Bounds;
				double captionBoundsWidth = bounds.Width;

				var geomTwo = new RectangleGeometry(new Rect(0, 0, captionTwo.ActualWidth, captionTwo.ActualHeight));
				geomTwo.Transform = captionTwo.LayoutTransform;

				Rect boundsTwo = geomTwo.Bounds;
				double captionBoundsTwoWidth = boundsTwo.Width;

				// If both fit side by side nothing changes. If only the second fits, the first is
				// hidden so the second stays readable. Otherwise both are hidden.
				if (captionBoundsWidth + captionBoundsTwoWidth < height) /* no Problem */
				{
					return;
				}
				else if (captionBoundsTwoWidth < height) /* Problem with first label */
				{
					caption.Visibility = Visibility.Hidden;
				}
				else /* Problem with first and second label */
				{
					caption.Visibility = Visibility.Hidden;
					captionTwo.Visibility = Visibility.Hidden;
				}
			}
			else
			{
				var height = captionBorder.ActualWidth;
				var caption = captionBorder.Child as TextBlock; // getting caption label from captionBorder
				var geom = new RectangleGeometry(new Rect(0, 0, caption.ActualWidth, caption.ActualHeight));
				geom.Transform = caption.LayoutTransform;
				// A single label is compared with its own border's width. Hidden keeps the label's
				// space in layout. A rebuild through UpdateSource creates fresh, visible labels.
				if (geom.Bounds.Width > height)
				{
					caption.Visibility = Visibility.Hidden;
				}
			}
		}

		/// <summary>
		/// Public way to rebuild from the current Source, for example after the data or a setting
		/// has changed without a Source change.
		/// </summary>
		public void Update()
		{
			UpdateSource(Source);
		}
	}
}
