/*
 * Renders a tabular preview of a list data source inside a templated grid. Whenever the source
 * collection changes or the visual refreshes, UpdateSource clears the template's MainGrid and
 * rebuilds it cell by cell. Tag must hold the ListElementInfo describing the columns. A JSON
 * column list in ColumnsDefinition drives captions, widths, fonts, formats and alignment;
 * otherwise the ListElementInfo column names are used directly. Both paths cap output at MaxRows
 * rows and MaxPreviewColumns columns, wrap each cell in a Border whose corners and edges depend on
 * its position, and then pin the header row while the outer ScrollOwner scrolls.
 */
using Newtonsoft.Json;
using Obdenix.Common.Exceptions;
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
	class TableGrid : TemplateControl
	{
		#region Source

		/// <summary>
		/// Hides the inherited Source with a dependency property of its own, so that assignments
		/// reach OnSourceChanged.
		/// </summary>
		public new readonly static DependencyProperty SourceProperty =
			DependencyProperty.Register("Source", typeof(object), typeof(TableGrid), new PropertyMetadata(null, OnSourcePropertyChanged));

		public new object Source
		{
			get { return GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TableGrid)d).OnSourceChanged(e.OldValue, e.NewValue);
		}

		/// <summary>
		/// Moves the CollectionChanged subscription from the old collection to the new one, so
		/// edits to a previously assigned collection no longer trigger rebuilds; this method does
		/// not rebuild the grid itself.
		/// </summary>
		protected virtual void OnSourceChanged(object oldValue, object newValue)
		{
			if (oldValue is INotifyCollectionChanged incc1)
			{
				incc1.CollectionChanged -= OnSourceCollectionChanged;
			}

			if (newValue is INotifyCollectionChanged incc2)
			{
				incc2.CollectionChanged += OnSourceCollectionChanged;
			}
		}

		/// <summary>
		/// Rebuilds from the sender, which is the collection that raised the event; before the
		/// template is applied there is no MainGrid to fill, so the event is ignored.
		/// </summary>
		protected virtual void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (TemplateApplied)
			{
				UpdateSource(sender);
			}
		}

		#endregion
		#region MaxRows

		/// <summary>
		/// Upper bound on the data rows drawn, default 40; the header row is not counted against
		/// it.
		/// </summary>
		public readonly static DependencyProperty MaxRowsProperty =
			DependencyProperty.Register("MaxRows", typeof(int), typeof(TableGrid), new PropertyMetadata(40));

		public int MaxRows
		{
			get { return (int)GetValue(MaxRowsProperty); }
			set { SetValue(MaxRowsProperty, value); }
		}

		#endregion
		#region ShowHeader

		public readonly static DependencyProperty ShowHeaderProperty =
			DependencyProperty.Register("ShowHeader", typeof(bool), typeof(TableGrid), new PropertyMetadata(true));

		public bool ShowHeader
		{
			get { return (bool)GetValue(ShowHeaderProperty); }
			set { SetValue(ShowHeaderProperty, value); }
		}

		#endregion
		#region ShowBorder

		public readonly static DependencyProperty ShowBorderProperty =
			DependencyProperty.Register("ShowBorder", typeof(bool), typeof(TableGrid), new PropertyMetadata(false));

		public bool ShowBorder
		{
			get { return (bool)GetValue(ShowBorderProperty); }
			set { SetValue(ShowBorderProperty, value); }
		}

		#endregion
		#region ShowVerticalLines

		public readonly static DependencyProperty ShowVerticalLinesProperty =
			DependencyProperty.Register("ShowVerticalLines", typeof(bool), typeof(TableGrid), new PropertyMetadata(false));

		public bool ShowVerticalLines
		{
			get { return (bool)GetValue(ShowVerticalLinesProperty); }
			set { SetValue(ShowVerticalLinesProperty, value); }
		}

		#endregion
		#region ShowHorizontalLines

		public readonly static DependencyProperty ShowHorizontalLinesProperty =
			DependencyProperty.Register("ShowHorizontalLines", typeof(bool), typeof(TableGrid), new PropertyMetadata(false));

		public bool ShowHorizontalLines
		{
			get { return (bool)GetValue(ShowHorizontalLinesProperty); }
			set { SetValue(ShowHorizontalLinesProperty, value); }
		}

		#endregion
		#region CornerRadius

		public readonly static DependencyProperty CornerRadiusProperty =
			DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(TableGrid), new PropertyMetadata(default(CornerRadius)));

		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		#endregion
		#region BorderSize
		/// <summary>
		/// Width used for every drawn edge of a cell, for the outer frame and inner lines alike.
		/// </summary>
		public readonly static DependencyProperty BorderSizeProperty =
			DependencyProperty.Register("BorderSize", typeof(double), typeof(TableGrid), new PropertyMetadata(1.0d));

		public double BorderSize
		{
			get { return (double)GetValue(BorderSizeProperty); }
			set { SetValue(BorderSizeProperty, value); }
		}

		#endregion
		#region CellPadding

		/// <summary>
		/// Applied as the Margin of each cell's TextBlock, inside its Border.
		/// </summary>
		public readonly static DependencyProperty CellPaddingProperty =
			DependencyProperty.Register("CellPadding", typeof(Thickness), typeof(TableGrid), new PropertyMetadata(new Thickness(10, 5, 10, 5)));

		public Thickness CellPadding
		{
			get { return (Thickness)GetValue(CellPaddingProperty); }
			set { SetValue(CellPaddingProperty, value); }
		}

		#endregion
		#region HeaderBackground

		public readonly static DependencyProperty HeaderBackgroundProperty =
			DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(TableGrid));

		public Brush HeaderBackground
		{
			get { return (Brush)GetValue(HeaderBackgroundProperty); }
			set { SetValue(HeaderBackgroundProperty, value); }
		}

		#endregion
		#region HeaderFont

		public readonly static DependencyProperty HeaderFontProperty =
			DependencyProperty.Register("HeaderFont", typeof(Style), typeof(TableGrid));

		public Style HeaderFont
		{
			get { return (Style)GetValue(HeaderFontProperty); }
			set { SetValue(HeaderFontProperty, value); }
		}

		#endregion
		#region BodyFont

		public readonly static DependencyProperty BodyFontProperty =
			DependencyProperty.Register("BodyFont", typeof(Style), typeof(TableGrid));

		public Style BodyFont
		{
			get { return (Style)GetValue(BodyFontProperty); }
			set { SetValue(BodyFontProperty, value); }
		}

		#endregion
		#region BodyBackground

		public readonly static DependencyProperty BodyBackgroundProperty =
			DependencyProperty.Register("BodyBackground", typeof(Brush), typeof(TableGrid));

		public Brush BodyBackground
		{
			get { return (Brush)GetValue(BodyBackgroundProperty); }
			set { SetValue(BodyBackgroundProperty, value); }
		}

		#endregion
		#region ColumnsDefinition

		/// <summary>
		/// A JSON array of TableGridColumn objects; empty or whitespace selects the column layout
		/// taken from the ListElementInfo instead.
		/// </summary>
		public readonly static DependencyProperty ColumnsDefinitionProperty =
			DependencyProperty.Register("ColumnsDefinition", typeof(string), typeof(TableGrid));

		public string ColumnsDefinition
		{
			get { return (string)GetValue(ColumnsDefinitionProperty); }
			set { SetValue(ColumnsDefinitionProperty, value); }
		}

		#endregion

		/// <summary>
		/// Die MainGrid als Primärelement innerhalb des TableGrid-Templates.
		/// </summary>
		protected ExtendedGrid MainGrid { get; set; }

		/// <summary>
		/// Die max. Anzahl von Columns, die im Designer dargestellt werden sollen.
		/// </summary>
		/// <remarks>Muß zwischen Player und Designer synchron gehalten werden.</remarks>
		private int MaxPreviewColumns { get; } = 20;

		/// <summary>
		/// Header borders from the latest rebuild, cleared at the start of each one;
		/// ApplyStickyHeader attaches the scroll transform to them.
		/// </summary>
		private readonly List<Border> _headerBorders = new List<Border>();

		/// <summary>
		/// The horizontal scroll owner of inner grid.
		/// </summary>
		public ScrollViewer ScrollOwner { get; set; }

		/// <summary>
		/// Indicates whether the table has a vertical scrollbar for its content.
		/// </summary>
		public bool Scrollable { get; set; }

		/// <summary>
		/// Created once and shared by all header borders; its Y follows ScrollOwner.VerticalOffset.
		/// </summary>
		private TranslateTransform _headerTransform;
		/// <summary>
		/// Cached after the first successful lookup in the ScrollOwner template.
		/// </summary>
		private ScrollBar _verticalScrollBar;

		/// <summary>
		/// The brush, thickness and weight set here are local values, so they take precedence over
		/// setters in the style selected through DefaultStyleKey.
		/// </summary>
		public TableGrid()
		{
			DefaultStyleKey = typeof(TableGrid);
			BorderBrush = new SolidColorBrush(Colors.LightGray);
			BorderThickness = new Thickness(1);
			FontWeight = FontWeights.SemiBold;
			HeaderBackground = new SolidColorBrush(Colors.WhiteSmoke);
		}

		/// <summary>
		/// Only reports a missing MainGrid; UpdateSource looks it up again while it is still null.
		/// </summary>
		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();
			MainGrid = GetTemplateChild("MainGrid") as ExtendedGrid;

			if (MainGrid == null)
				MessageBoxHelper.ShowError(null, ResourcesHelper.GetValue("_General__0_IsNULL_", "MainGrid"));
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();
			UpdateSource(Source);
		}

		/// <summary>
		/// Entry point for every rebuild. MainGrid is fetched lazily, applying the template first
		/// if needed, and cleared before a layout is chosen. If Tag holds no ListElementInfo, the
		/// element has no columns, or the source is not an ObjectElementInfoCollection, the no-data
		/// message is shown instead of a table.
		/// </summary>
		protected void UpdateSource(object source)
		{
			try
			{
				if (MainGrid == null)
				{
					if (!TemplateApplied)
					{
						ApplyTemplate();
					}
					MainGrid = GetTemplateChild("MainGrid") as ExtendedGrid;
				}

				if (MainGrid.Children.Count > 0)
					MainGrid.Children.Clear();

				ListElementInfo listElement = Tag as ListElementInfo;
				if (listElement == null || listElement.Columns.Count == 0 || source == null || !(source is ObjectElementInfoCollection elements))
				{
					SetGridToNonDataState(ResourcesHelper.GetValue("TableGrid_ThereIsNoDataAvailable"));
				}
				else
				{
					try
					{
						// Cells draw their own edges, so the control's own border is turned off
						// once data is shown.
						BorderThickness = new Thickness(0d);

						ObservableCollection<TableGridColumn> columns = new ObservableCollection<TableGridColumn>();
						if (!string.IsNullOrWhiteSpace(ColumnsDefinition))
						{
							// A definition that parses to zero columns also falls back to the
							// ListElementInfo layout.
							columns = JsonConvert.DeserializeObject<ObservableCollection<TableGridColumn>>(ColumnsDefinition);
						}

						if (columns.Count == 0)
						{
							//--------------------------------------------------------------------------------
							// bestehende Implementierung
							//--------------------------------------------------------------------------------
							AdjustGridToDatasource(listElement, elements);
						}
						else
						{
							//--------------------------------------------------------------------------------
							// neue Implementierung
							//--------------------------------------------------------------------------------
							AdjustGridToColumnsDefinition(listElement, elements, columns);
						}
					}
					catch (Exception e)
					{
						// Errors while building, including an unknown ControlType, are shown
						// inside the grid together with the exception text rather than as a
						// dialog.
						SetGridToNonDataState(ResourcesHelper.GetValue("TableGrid_AnErrorOccurred_0_") + "\r\n" + e);
					}
				}
			}
			catch (Exception exc)
			{
				// Catches failures outside the layout step, such as a MainGrid still null after
				// the template lookup, and shows them in a message box.
				MessageBoxHelper.ShowError(MainWindow.Current, exc);
			}
		}

		/// <summary>
		/// Collapses the grid to a single star cell and centres a wrapped message in it, replacing
		/// any cells that were there.
		/// </summary>
		private void SetGridToNonDataState(string message)
		{
			MainGrid.Columns = "*";
			MainGrid.Rows = "*";
			MainGrid.Children.Clear();

			var info = new TextBlock
			{
				FontSize = 30,
				Text = message,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Center,
				TextWrapping = TextWrapping.Wrap
			};

			Grid.SetColumn(info, 0);
			Grid.SetRow(info, 0);
			MainGrid.Children.Add(info);
		}

		/// <summary>
		/// Layout without a column definition: every column gets an equal star width and shows the
		/// element property whose name equals the column name.
		/// </summary>
		private void AdjustGridToDatasource(ListElementInfo listElement, ObjectElementInfoCollection source)
		{
			_headerBorders.Clear();

			if (listElement.Columns.Count == 1)
			{
				MainGrid.Columns = "*";
			}
			else
			{
				// For 3 columns, new string(',', 2) is ",,", the Replace turns it into "*,*," and
				// the appended star gives "*,*,*". Above 20 columns, only 20 stars are produced.
				MainGrid.Columns = new string(',', Math.Min(MaxPreviewColumns, listElement.Columns.Count) - 1).Replace(",", "*,") + "*";
			}

			// Min(MaxRows, count) commas make one more comma-separated slot than there are data
			// rows; that slot is used by the header at row 0 when ShowHeader is set. For example,
			// 3 items give ",,,".
			MainGrid.Rows = new string(',', Math.Min(MaxRows, source.Count));

			#region Anzeige spaltenweise, row by row

			int i = 0;
			int j = 0;

			if (ShowHeader)
			{
				foreach (var column in listElement.Columns)
				{
					if (i >= MaxPreviewColumns)
					{
						break;
					}

					var textBlock = new TextBlock { Text = column.Name, Margin = CellPadding, Style = HeaderFont };
					var border = new Border { BorderBrush = BorderBrush, Background = HeaderBackground, Child = textBlock };

					bool considerRounded = true;
					// The header counts as the last row when no data rows follow, so it then also
					// receives the bottom corners and the bottom edge.
					bool isLast = Math.Min(MaxRows, source.Count) == 0;
					bool isFirstColumn = i == 0;
					bool isLastColumn = i == listElement.Columns.Count - 1;

					if (isFirstColumn || isLastColumn)
					{
						// Only the outer columns can be rounded; with a single column and no data,
						// the header gets all four corners of CornerRadius.
						border.CornerRadius = new CornerRadius(
							considerRounded && isFirstColumn ? CornerRadius.TopLeft : 0,
							considerRounded && isLastColumn ? CornerRadius.TopRight : 0,
							isLast && isLastColumn ? CornerRadius.BottomRight : 0,
							isLast && isFirstColumn ? CornerRadius.BottomLeft : 0);
					}

					// The left edge goes only on the first column and the top edge only on the top
					// row. The right edge goes on the last column for the frame, or on inner
					// columns for vertical lines. The bottom edge goes on the last row for the
					// frame, or on other rows for horizontal lines. Each inner line is therefore
					// drawn once, on the right or bottom of the preceding cell.
					border.BorderThickness = new Thickness(
						isFirstColumn && ShowBorder ? BorderSize : 0,
						considerRounded && ShowBorder ? BorderSize : 0,
						isLastColumn && ShowBorder || !isLastColumn && ShowVerticalLines ? BorderSize : 0,
						isLast && ShowBorder || !isLast && ShowHorizontalLines ? BorderSize : 0);

					Grid.SetColumn(border, i++);
					Grid.SetRow(border, 0);
					MainGrid.Children.Add(border);
					_headerBorders.Add(border);
				}
			}

			foreach (var element in source)
			{
				if (j >= MaxRows)
				{
					break;
				}

				i = 0;
				foreach (var column in listElement.Columns)
				{
					if (i >= MaxPreviewColumns)
					{
						break;
					}

					// A missing or null property value renders as an empty string.
					var value = element.Properties[column.Name]?.Value ?? string.Empty;
					var textBlock = new TextBlock { Text = value.ToString(), Margin = CellPadding, Style = BodyFont };
					var border = new Border { Child = textBlock, BorderBrush = BorderBrush };


					// The first data row is the top of the table only when no header row is shown.
					bool considerRounded = !ShowHeader && j == 0;
					bool isLast = j == Math.Min(MaxRows, source.Count) - 1;
					bool isFirstColumn = i == 0;
					bool isLastColumn = i == listElement.Columns.Count - 1;
					if (isFirstColumn || isLastColumn)
					{
						border.CornerRadius = new CornerRadius(
							considerRounded && isFirstColumn ? CornerRadius.TopLeft : 0,
							considerRounded && isLastColumn ? CornerRadius.TopRight : 0,
							isLast && isLastColumn ? CornerRadius.BottomRight : 0,
							isLast && isFirstColumn ? CornerRadius.BottomLeft : 0);
					}

					border.BorderThickness = new Thickness(
						isFirstColumn && ShowBorder ? BorderSize : 0,
						considerRounded && ShowBorder ? BorderSize : 0,
						isLastColumn && ShowBorder || !isLastColumn && ShowVerticalLines ? BorderSize : 0,
						isLast && ShowBorder || !isLast && ShowHorizontalLines ? BorderSize : 0);

					border.Background = BodyBackground;

					Grid.SetColumn(border, i++);
					// Data rows are shifted down one grid row when the header occupies row 0.
					Grid.SetRow(border, j + (ShowHeader ? 1 : 0));
					MainGrid.Children.Add(border);
				}
				++j;
			}
			#endregion

			// Runs after the cells exist because it works on the header borders just collected.
			ApplyStickyHeader();
		}

		/// <summary>
		/// Die Tabellen-Struktur hängt von den benutzerdefinierten Columns ab.
		/// </summary>
		/// <param name="listElement"></param>
		/// <param name="source"></param>
		/// <param name="columns"></param>
		/// <remarks>Anzeige spaltenweise, row by row.</remarks>
		private void AdjustGridToColumnsDefinition(ListElementInfo listElement, ObjectElementInfoCollection source, ObservableCollection<TableGridColumn> columns)
		{
			// Follows the same position and edge rules as AdjustGridToDatasource, but captions,
			// widths, alignment, fonts and formats come from the parsed definition, and values are
			// read by DataElementName.
			_headerBorders.Clear();

			// Gridstruktur festlegen (Anzahl rows and columns)
			SetGridDimensions(columns, source);

			int i = 0;
			int j = 0;

			// Cells are collected here and added to MainGrid only at the end, so an exception
			// midway leaves none of this run's cells in the grid.
			List<UIElement> children = new List<UIElement>();

			// falls Header-Zeile angezeigt werden soll
			if (ShowHeader)
			{
				foreach (var columnDef in columns)
				{
					if (i >= MaxPreviewColumns)
					{
						break;
					}

					var textBlock = new TextBlock { Text = columnDef.Caption, Margin = CellPadding, Style = HeaderFont };
					// Alignment matching is exact and case-sensitive; only "Right" and "Center"
					// change it, and anything else keeps the TextBlock default.
					if (!string.IsNullOrWhiteSpace(columnDef.Aligment) && columnDef.Aligment.Equals("Right"))
					{
						textBlock.HorizontalAlignment = HorizontalAlignment.Right;
					}
					else if (!string.IsNullOrWhiteSpace(columnDef.Aligment) && columnDef.Aligment.Equals("Center"))
					{
						textBlock.HorizontalAlignment = HorizontalAlignment.Center;
					}
					var border = new Border { BorderBrush = BorderBrush, Background = HeaderBackground, Child = textBlock };

					bool considerRounded = true;
					bool isLast = Math.Min(MaxRows, source.Count) == 0;
					bool isFirstColumn = i == 0;
					bool isLastColumn = i == columns.Count - 1;

					if (isFirstColumn || isLastColumn)
					{
						border.CornerRadius = new CornerRadius(
							considerRounded && isFirstColumn ? CornerRadius.TopLeft : 0,
							considerRounded && isLastColumn ? CornerRadius.TopRight : 0,
							isLast && isLastColumn ? CornerRadius.BottomRight : 0,
							isLast && isFirstColumn ? CornerRadius.BottomLeft : 0);
					}

					border.BorderThickness = new Thickness(
						isFirstColumn && ShowBorder ? BorderSize : 0,
						considerRounded && ShowBorder ? BorderSize : 0,
						isLastColumn && ShowBorder || !isLastColumn && ShowVerticalLines ? BorderSize : 0,
						isLast && ShowBorder || !isLast && ShowHorizontalLines ? BorderSize : 0);

					Grid.SetColumn(border, i++);
					Grid.SetRow(border, 0);
					children.Add(border);
					_headerBorders.Add(border);
				}
			}

			// Table-Rows und -Cells
			foreach (var element in source)
			{
				if (j >= MaxRows)
				{
					break;
				}

				i = 0;
				foreach (var columnDef in columns)
				{
					if (i >= MaxPreviewColumns)
					{
						break;
					}

					// die Border braucht es auf alle Fälle, weil BorderThickness und BorderBrush gesetzt werden sollen (siehe unten weiter)
					var border = new Border { BorderBrush = BorderBrush };

					/*
						Column.Element ist der reine Ziel-Ausdruck (etwa TableDaten.AgentName oder TableDaten.IPAddress).
						Die Columns-Eigenschaft ist lediglich der Trigger, um auf einer Value-Ebene z.B. die Farbe zu setzen (bedingte Formatierung).
						Die Columns-Eigenschaft macht ansonsten keinen Sinn, sobald man das Element über Columns.Element erfassen kann. Analog den Chart-Elementen.
						Die Columns-Elcments sollten immer gleich strukturiert sein und anhand der vorhandenen Werte content- und styletyp-fähig sein.
					*/

					if (columnDef.ControlType.Equals("TextBlock"))
					{
						// TextBlock is the only control type handled. An empty Font selects
						// BodyFont; otherwise the named project style is converted, and a null
						// lookup result gives a null Style.
						var textBlock = new TextBlock { Margin = CellPadding };
						// TextBlock.Text
						if (string.IsNullOrEmpty(columnDef.Font))
						{
							// Body-Font (falls nichts anderes angegeben ist)
							textBlock.Style = BodyFont;
						}
						else
						{
							// benutzerdefinierter Font
							textBlock.Style = ObdenixProject.Package.Styles[columnDef.Font]?.ToStyle();
						}
						if (string.IsNullOrWhiteSpace(columnDef.Format))
						{
							textBlock.Text = element.Properties[columnDef.DataElementName]?.Value?.ToString();
						}
						else
						{
							var dataElementInfo = element.Properties[columnDef.DataElementName];
							if (dataElementInfo is NumberElementInfo)
							{
								textBlock.Text = FormatEngine.Convert(Convert.ToDouble(dataElementInfo.Value, CultureInfo.InvariantCulture), columnDef.Format);
							}
							else if (dataElementInfo is StringElementInfo)
							{
								textBlock.Text = FormatEngine.Convert((string)dataElementInfo.Value, columnDef.Format);
							}
							else
							{
								textBlock.Text = dataElementInfo?.Value?.ToString();
							}

						}
						if (!string.IsNullOrWhiteSpace(columnDef.Aligment) && columnDef.Aligment.Equals("Right"))
						{
							textBlock.HorizontalAlignment = HorizontalAlignment.Right;
						}
						else if (!string.IsNullOrWhiteSpace(columnDef.Aligment) && columnDef.Aligment.Equals("Center"))
						{
							textBlock.HorizontalAlignment = HorizontalAlignment.Center;
						}
						border.Child = textBlock;
					}
					else
					{
						// The MessageException is caught by UpdateSource, which shows the
						// localized message in place of the table.
						throw new MessageException(ResourcesHelper.GetValue("TableGrid_ControlType_0_Unknown", columnDef.ControlType));
					}


					// Borders
					bool considerRounded = !ShowHeader && j == 0;
					// isLast uses the capped row count, so with 100 items and MaxRows 40, row j =
					// 39 closes the table and receives the bottom frame.
					bool isLast = j == Math.Min(MaxRows, source.Count) - 1;
					bool isFirstColumn = i == 0;
					bool isLastColumn = i == columns.Count - 1;
					if (isFirstColumn || isLastColumn)
					{
						border.CornerRadius = new CornerRadius(
							considerRounded && isFirstColumn ? CornerRadius.TopLeft : 0,
							considerRounded && isLastColumn ? CornerRadius.TopRight : 0,
							isLast && isLastColumn ? CornerRadius.BottomRight : 0,
							isLast && isFirstColumn ? CornerRadius.BottomLeft : 0);
					}

					border.BorderThickness = new Thickness(
						isFirstColumn && ShowBorder ? BorderSize : 0,
						considerRounded && ShowBorder ? BorderSize : 0,
						isLastColumn && ShowBorder || !isLastColumn && ShowVerticalLines ? BorderSize : 0,
						isLast && ShowBorder || !isLast && ShowHorizontalLines ? BorderSize : 0);

					border.Background = BodyBackground;

					Grid.SetColumn(border, i++);
					Grid.SetRow(border, j + (ShowHeader ? 1 : 0));
					children.Add(border);
				}
				++j;
			}

			// Grid fertigstellen
			MainGrid.Children.Clear();
			foreach (UIElement uiElement in children)
			{
				MainGrid.Children.Add(uiElement);
			}

			ApplyStickyHeader();
		}

		/// <summary>
		/// Sticky-Header: When scrolling, any visible scrollbar will start below the header.
		/// </summary>
		private void ApplyStickyHeader()
		{
			// Pinning needs a scrollable table, a header row and the outer ScrollViewer; otherwise
			// the header scrolls with the content.
			if (!Scrollable || !ShowHeader || ScrollOwner == null)
			{
				return;
			}

			if (_headerTransform == null)
			{
				_headerTransform = new TranslateTransform();
				// Y equals the scroll offset, so when the content scrolls up by N pixels the
				// header moves down by N and stays at the top of the viewport. The binding is made
				// once, to the ScrollOwner present at that time.
				BindingOperations.SetBinding(
					_headerTransform,
					TranslateTransform.YProperty,
					new Binding(nameof(ScrollOwner.VerticalOffset))
					{
						Source = ScrollOwner
					});
			}

			foreach (Border header in _headerBorders)
			{
				header.RenderTransform = _headerTransform;
				// Z-index 1 draws the header over the body cells scrolling beneath it. A header
				// without a background falls back to the control's Background so those cells do
				// not show through.
				Panel.SetZIndex(header, 1);
				header.Background ??= Background;
			}

			InsetVerticalScrollBarBelowHeader();
		}

		private void InsetVerticalScrollBarBelowHeader()
		{
			// Header borders share row 0 and stretch to it by default, so the first one's height
			// stands for the header row.
			var headerBordersFirst = _headerBorders.FirstOrDefault();
			if (headerBordersFirst == null)
			{
				return;
			}

			if (_verticalScrollBar == null)
			{
				// The template must be applied before FindName can return the named part; a
				// ScrollViewer template without PART_VerticalScrollBar makes the inset a no-op.
				ScrollOwner.ApplyTemplate();
				_verticalScrollBar = ScrollOwner.Template?.FindName("PART_VerticalScrollBar", ScrollOwner) as ScrollBar;
			}

			if (_verticalScrollBar == null)
			{
				return;
			}
			UpdateVerticalScrollBarInset(headerBordersFirst);
			// Removing before adding keeps a single subscription when the same border is processed
			// again, so each later header resize updates the inset once.
			headerBordersFirst.SizeChanged -= OnHeaderSizeChanged;
			headerBordersFirst.SizeChanged += OnHeaderSizeChanged;
		}

		private void OnHeaderSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (sender is FrameworkElement headerElement)
			{
				UpdateVerticalScrollBarInset(headerElement);
			}
		}

		private void UpdateVerticalScrollBarInset(FrameworkElement header)
		{
			if (_verticalScrollBar != null)
			{
				// A top margin equal to the header height makes the scrollbar track start under
				// the pinned header.
				_verticalScrollBar.Margin = new Thickness(0, header.ActualHeight, 0, 0);
			}
		}

		/// <summary>
		/// Column widths are each definition's Width joined with commas; for example, widths "100",
		/// "*" and "2*" give "100,*,2*". With one or no definition, the column is forced to "*" and
		/// its Width is ignored.
		/// </summary>
		private void SetGridDimensions(ObservableCollection<TableGridColumn> columns, ObjectElementInfoCollection source)
		{
			StringBuilder sb = new StringBuilder();
			if (columns.Count <= 1)
			{
				MainGrid.Columns = "*";
			}
			else
			{
				int i = 0;
				foreach (TableGridColumn columnDef in columns)
				{
					if (i >= MaxPreviewColumns)
					{
						break;
					}
					sb.Append(columnDef.Width + ",");
					i++;
				}

				// Drops the trailing comma appended after the last width.
				MainGrid.Columns = sb.ToString(0, sb.Length - 1);
			}

			MainGrid.Rows = new string(',', Math.Min(MaxRows, source.Count));
		}

		/// <summary>
		/// Public trigger for a full rebuild from the current Source; UpdateSource applies the
		/// template first when needed.
		/// </summary>
		public void Update()
		{
			UpdateSource(Source);
		}
	}
}
