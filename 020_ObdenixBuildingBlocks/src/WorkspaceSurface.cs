/*
 * A templated WPF control hosting a Workspace inside a ScrollViewer, adding zoom, middle-button
 * panning, a trashcan panel and migration of saved block XML. Zoom is clamped to MinimalZoom
 * through MaximalZoom, applied as a scale matrix on the Workspace, shown briefly in an info box
 * and announced through the bubbling ZoomChanged routed event. InitializeTemplate must run first:
 * it fetches the named template parts and wires the ScrollViewer mouse handlers, and methods
 * without a TemplateApplied check assume those parts exist. The static migrations rewrite block
 * elements before loading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Point = System.Windows.Point;
namespace Obdenix.BuildingBlocks;

public class WorkspaceSurface : TemplatedControl
{
	/// <summary>
	/// ZoomTo clamps every requested level into the range set by these two constants.
	/// </summary>
	public const double MinimalZoom = 0.6;

	public const double MaximalZoom = 3.0;

	/// <summary>
	/// Step used by ZoomIn and ZoomOut; the wheel handler adds the same 0.2 as a literal.
	/// </summary>
	public const double ZoomAddStep = 0.2;

	/// <summary>
	/// Default for both the SurfaceWidth and SurfaceHeight dependency properties.
	/// </summary>
	public const double SurfaceSize = 9000.0;

	public static readonly DependencyProperty SurfaceWidthProperty = DependencyProperty.Register("SurfaceWidth", typeof(double), typeof(WorkspaceSurface), new FrameworkPropertyMetadata(SurfaceSize));

	public static readonly DependencyProperty SurfaceHeightProperty = DependencyProperty.Register("SurfaceHeight", typeof(double), typeof(WorkspaceSurface), new FrameworkPropertyMetadata(SurfaceSize));

	public static readonly RoutedEvent ZoomChangedEvent = EventManager.RegisterRoutedEvent("ZoomChanged", RoutingStrategy.Bubble, typeof(ZoomChangedEventHandler), typeof(WorkspaceSurface));

	/// <summary>
	/// Block types whose FOLDER value input MigrateHubFolderValueInputToState moves into the state
	/// attribute.
	/// </summary>
	private static readonly HashSet<string> HubFolderBlockTypes = new HashSet<string> { "pb_obdenixhub_savebase64", "pb_store_screen_video_control_in_hub", "pb_store_screen_control_group_in_hub" };

	/// <summary>
	/// Non-null only while a middle-button drag is active; it is the pointer position at the press,
	/// relative to the ScrollViewer.
	/// </summary>
	private Point? _middleButtonPressedPosition;

	/// <summary>
	/// Scroll offsets captured at the press; panning is computed from them plus the pointer delta.
	/// </summary>
	private double _verticalOffset;

	private double _horizontalOffset;

	public double SurfaceWidth
	{
		get
		{
			return (double)GetValue(SurfaceWidthProperty);
		}
		set
		{
			SetValue(SurfaceWidthProperty, value);
		}
	}

	public double SurfaceHeight
	{
		get
		{
			return (double)GetValue(SurfaceHeightProperty);
		}
		set
		{
			SetValue(SurfaceHeightProperty, value);
		}
	}

	/// <summary>
	/// The CLR event is named ScaleChanged but wraps ZoomChangedEvent.
	/// </summary>
	public event ZoomChangedEventHandler ScaleChanged
	{
		add
		{
			AddHandler(ZoomChangedEvent, value);
		}
		remove
		{
			RemoveHandler(ZoomChangedEvent, value);
		}
	}

	protected void RaiseScaleChanged(double oldZoom, double newZoom)
	{
		OnZoomChanged(new ZoomChangedEventArgs(ZoomChangedEvent, this, oldZoom, newZoom));
	}

	/// <summary>
	/// Override point for zoom changes; the base raises the routed event, so an override that skips
	/// base stops it bubbling.
	/// </summary>
	protected virtual void OnZoomChanged(ZoomChangedEventArgs e)
	{
		RaiseEvent(e);
	}

	public Trashcan Trashcan { get; protected set; }

	public Workspace Workspace { get; protected set; }

	public TrashcanView TrashcanView { get; set; }

	protected Grid LayoutRoot { get; set; }

	protected ScrollViewer ScrollViewer { get; set; }

	protected Border ZoomLevelInfoBox { get; set; }

	protected TextBlock ZoomLevelText { get; set; }

	protected EmptyStatePanel EmptyStatePanel { get; set; }

	/// <summary>
	/// Setting this directly changes neither the transform nor the event; ZoomTo updates all three.
	/// </summary>
	public double ZoomLevel { get; set; } = 1.0;

	protected System.Windows.Threading.DispatcherTimer ZoomLevelInfoBoxTimer { get; set; }

	public WorkspaceSurface()
	{
		base.DefaultStyleKey = typeof(WorkspaceSurface);
	}

	/// <summary>
	/// Parts are looked up by name and cast with as, so a missing or mistyped part becomes null; a
	/// missing ScrollViewer makes the handler wiring below throw.
	/// </summary>
	protected override void InitializeTemplate()
	{
		base.InitializeTemplate();
		Trashcan = GetTemplateChild("Trashcan") as Trashcan;
		Workspace = GetTemplateChild("Workspace") as Workspace;
		LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;
		ScrollViewer = GetTemplateChild("ScrollViewer") as ScrollViewer;
		ZoomLevelInfoBox = GetTemplateChild("ZoomLevelInfoBox") as Border;
		ZoomLevelText = GetTemplateChild("ZoomLevelText") as TextBlock;
		TrashcanView = GetTemplateChild("TrashcanView") as TrashcanView;
		EmptyStatePanel = GetTemplateChild("EmptyStatePanel") as EmptyStatePanel;
		ScrollViewer.PreviewMouseDown += OnScrollViewerPreviewMouseDown;
		ScrollViewer.PreviewMouseUp += OnScrollViewerPreviewMouseUp;
		ScrollViewer.MouseMove += OnScrollViewerMouseMove;
		ScrollViewer.MouseLeave += OnScrollViewerMouseLeave;
		ScrollViewer.PreviewMouseWheel += OnScrollViewerPreviewMouseWheel;
	}

	protected override void UpdateVisual()
	{
		base.UpdateVisual();
	}

	/// <summary>
	/// Each layout child that is not a Block is checked in turn, with its descendants, and the
	/// first match is returned.
	/// </summary>
	public T GetControl<T>() where T : Control
	{
		if (TemplateApplied)
		{
			foreach (FrameworkElement child in LayoutRoot.Children.NotOfTypeOrBaseType<Block, FrameworkElement>())
			{
				if (child is T val)
				{
					return val ?? default(T);
				}
				T found = child.GetDescendantsBasedOn<T>().FirstOrDefault();
				if (found != null)
				{
					return found;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Converts the visible area to workspace units: a 1200 by 800 viewport at zoom 2.0 gives 600
	/// by 400.
	/// </summary>
	public Size GetViewportSize()
	{
		return new Size(ScrollViewer.ViewportWidth / ZoomLevel, ScrollViewer.ViewportHeight / ZoomLevel);
	}

	/// <summary>
	/// Scroll offsets divided by zoom, e.g. a horizontal offset of 900 at zoom 1.5 gives 600.
	/// </summary>
	public Point GetOffsetPoint()
	{
		return new Point(ScrollViewer.HorizontalOffset / ZoomLevel, ScrollViewer.VerticalOffset / ZoomLevel);
	}

	public void ScrollToHome()
	{
		ScrollViewer.ScrollToHome();
	}

	public void ShowEmptyState()
	{
		if (TemplateApplied)
		{
			EmptyStatePanel.Visibility = Visibility.Visible;
		}
	}

	public void HideEmptyState()
	{
		if (TemplateApplied)
		{
			EmptyStatePanel.Visibility = Visibility.Collapsed;
		}
	}

	public void ShowTrashcanView()
	{
		// Opens only when the trashcan holds removed blocks.
		if (TemplateApplied && Trashcan.ContainsRemovedBlocks())
		{
			// For a nonnegative width the third is always the smaller term, so a 1000-pixel viewer
			// gives a panel 333 wide.
			double w = Math.Round(Math.Min(ScrollViewer.ActualWidth / 3.0, ScrollViewer.ActualWidth * 0.9));
			double h = ScrollViewer.ActualHeight;
			TrashcanView.Show(w, h);
		}
	}

	public void DuckAwayTrashcanView()
	{
		if (TemplateApplied)
		{
			TrashcanView.DuckAway();
		}
	}

	public void HideTrashcanView()
	{
		if (TemplateApplied)
		{
			TrashcanView.Hide();
		}
	}

	public void ClearTrashcanView()
	{
		if (TemplateApplied)
		{
			TrashcanView.Clear();
		}
	}

	public bool IsTrashcanViewActive()
	{
		if (TemplateApplied)
		{
			return TrashcanView.IsActive();
		}
		return false;
	}

	public void ZoomReset()
	{
		ZoomTo(1.0);
	}

	public void ZoomToMinimum()
	{
		ZoomTo(MinimalZoom);
	}

	public void ZoomToMaximum()
	{
		ZoomTo(MaximalZoom);
	}

	public void ZoomIn(double x = 0.0, double y = 0.0)
	{
		ZoomTo(ZoomLevel + ZoomAddStep);
	}

	public void ZoomOut(double x = 0.0, double y = 0.0)
	{
		ZoomTo(ZoomLevel - ZoomAddStep);
	}

	/// <summary>
	/// Clamps first: 2.9 plus 0.2 becomes 3.0. The scale starts from this control's own
	/// RenderTransform matrix and is set on the Workspace as a new MatrixTransform; the old level
	/// is kept so the event carries both values, and it is raised even when clamping leaves the
	/// level unchanged.
	/// </summary>
	public void ZoomTo(double newZoomLevel, double x = 0.0, double y = 0.0, bool showInfoBox = true)
	{
		newZoomLevel = Math.Min(Math.Max(newZoomLevel, MinimalZoom), MaximalZoom);
		Matrix value = base.RenderTransform.Value;
		value.ScaleAt(newZoomLevel, newZoomLevel, x, y);
		Workspace.RenderTransform = new MatrixTransform(value);
		double oldZoom = ZoomLevel;
		ZoomLevel = newZoomLevel;
		if (showInfoBox)
		{
			ShowZoomLevelInfoBox();
		}
		RaiseScaleChanged(oldZoom, newZoomLevel);
	}

	protected void ShowZoomLevelInfoBox()
	{
		// The timer is created lazily; if one is running it is stopped so the countdown restarts
		// and the box stays up for a full 1250 ms after the latest change.
		if (ZoomLevelInfoBoxTimer == null)
		{
			ZoomLevelInfoBoxTimer = new System.Windows.Threading.DispatcherTimer();
			ZoomLevelInfoBoxTimer.Tick += OnZoomLevelInfoBoxTimerTick;
			ZoomLevelInfoBoxTimer.Interval = TimeSpan.FromMilliseconds(1250.0);
		}
		else
		{
			ZoomLevelInfoBoxTimer.Stop();
		}
		// Shown as a whole percentage, e.g. 1.2 becomes 120%.
		ZoomLevelText.Text = $"{Math.Round(ZoomLevel * 100.0)}%";
		ZoomLevelInfoBox.Visibility = Visibility.Visible;
		ZoomLevelInfoBoxTimer.Start();
	}

	protected virtual void OnZoomLevelInfoBoxTimerTick(object sender, EventArgs e)
	{
		ZoomLevelInfoBoxTimer.Stop();
		// Dropping the timer makes the next call create a fresh one.
		ZoomLevelInfoBoxTimer = null;
		ZoomLevelInfoBox.Visibility = Visibility.Collapsed;
	}

	/// <summary>
	/// Without modifiers the ScrollViewer scrolls normally. Ctrl+Shift resets zoom, Ctrl zooms
	/// about the origin, and Alt zooms about the pointer position relative to this control; other
	/// combinations such as Shift alone fall through. Setting Handled keeps the ScrollViewer from
	/// also scrolling.
	/// </summary>
	protected virtual void OnScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
	{
		ModifierKeys modifiers = Keyboard.Modifiers;
		if (modifiers == ModifierKeys.None)
		{
			return;
		}
		if (modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
		{
			e.Handled = true;
			ZoomReset();
			return;
		}
		if (modifiers == ModifierKeys.Control)
		{
			e.Handled = true;
			ZoomTo(ZoomLevel + ((e.Delta > 0) ? 0.2 : (-0.2)));
			return;
		}
		if (modifiers == ModifierKeys.Alt)
		{
			e.Handled = true;
			Point position = e.GetPosition(this);
			double x = position.X;
			double y = position.Y;
			ZoomTo(ZoomLevel + ((e.Delta > 0) ? 0.2 : (-0.2)), x, y);
		}
	}

	protected virtual void OnScrollViewerPreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		// A middle press records the anchor and current offsets and shows the move cursor,
		// starting a drag.
		if (e.MiddleButton == MouseButtonState.Pressed)
		{
			_middleButtonPressedPosition = e.GetPosition(ScrollViewer);
			_verticalOffset = ScrollViewer.VerticalOffset;
			_horizontalOffset = ScrollViewer.HorizontalOffset;
			ScrollViewer.MouseMove += OnScrollViewerMouseMove;
			base.Cursor = Cursors.SizeAll;
		}
		// Left clicks outside a drag toggle the trashcan view: a click inside the trashcan's
		// bounds opens it, any other click closes it.
		if (!_middleButtonPressedPosition.HasValue && e.LeftButton == MouseButtonState.Pressed)
		{
			Point position = e.GetPosition(ScrollViewer);
			if (Trashcan.GetBoundsRelativeTo(ScrollViewer).Contains(position))
			{
				if (!IsTrashcanViewActive())
				{
					ShowTrashcanView();
				}
			}
			else if (IsTrashcanViewActive())
			{
				HideTrashcanView();
			}
		}
	}

	protected virtual void OnScrollViewerPreviewMouseUp(object sender, MouseButtonEventArgs e)
	{
		if (e.MiddleButton == MouseButtonState.Released)
		{
			ReleaseMiddleButtonDrag();
		}
	}

	protected virtual void OnScrollViewerMouseMove(object sender, MouseEventArgs e)
	{
		try
		{
			if (_middleButtonPressedPosition.HasValue)
			{
				Point position = e.GetPosition(ScrollViewer);
				double deltaY = position.Y - _middleButtonPressedPosition.Value.Y;
				double deltaX = position.X - _middleButtonPressedPosition.Value.X;
				// Offsets move opposite to the pointer so the content follows it, floored at zero:
				// start offset 500 and a pointer moved down 120 gives 380.
				double verticalOffset = Math.Max(_verticalOffset + -deltaY, 0.0);
				double horizontalOffset = Math.Max(_horizontalOffset + -deltaX, 0.0);
				ScrollViewer.ScrollToVerticalOffset(verticalOffset);
				ScrollViewer.ScrollToHorizontalOffset(horizontalOffset);
			}
		}
		catch (Exception error)
		{
			// Errors during panning are logged, not propagated.
			LogHelper.Error(error);
		}
	}

	protected virtual void OnScrollViewerMouseLeave(object sender, MouseEventArgs e)
	{
		// Ends the drag on leave, since a release outside the viewer would not reach its mouse-up
		// handler.
		ReleaseMiddleButtonDrag();
	}

	protected virtual void ReleaseMiddleButtonDrag()
	{
		// Acts only while a drag is active, so repeated calls do nothing.
		if (_middleButtonPressedPosition.HasValue)
		{
			ScrollViewer.MouseMove -= OnScrollViewerMouseMove;
			base.Cursor = Cursors.Arrow;
			_middleButtonPressedPosition = null;
			_verticalOffset = 0.0;
			_horizontalOffset = 0.0;
		}
	}

	public virtual string UpdateXmlBeforeLoading(string xml)
	{
		string text = xml;
		try
		{
			text.IsNotNullOrEmpty();
			return text;
		}
		catch (Exception error)
		{
			LogHelper.Error(error);
		}
		return xml;
	}

	/// <summary>
	/// Virtual hook that applies the static migrations; overrides can add more.
	/// </summary>
	public virtual XElement UpdateBlockXmlElementBeforeLoading(XElement element)
	{
		return MigrateBlockXmlElement(element);
	}

	/// <summary>
	/// The migrations of UpdateBlockXmlElementBeforeLoading; they need no surface, so saved scripts
	/// can be migrated without an editor.
	/// </summary>
	protected static XElement MigrateBlockXmlElement(XElement element)
	{
		try
		{
			// The type attribute must be present and non-blank before a block is matched against
			// the hub types.
			if (element.TryGetAttributeValueIfNotEmptyOrWhiteSpace("type", out var blockType) && WorkspaceSurface.HubFolderBlockTypes.Contains(blockType))
			{
				WorkspaceSurface.MigrateHubFolderValueInputToState(element);
			}
			// Joins separate DATE and TIME fields into a single DATETIME field. The parsed TIME
			// text gives the result, taking its date from the DATE field when it holds only a time
			// of day, and the DATE field is renamed to keep it.
			if (element.TryGetAttributeValueIfNotEmptyOrWhiteSpace("type", out var dateBlockType) && dateBlockType == "date_createlua")
			{
				XElement dateField = null;
				XElement timeField = null;
				foreach (XElement item in element.Elements().Where((XElement e) => e.Name.LocalName.Equals("field", StringComparison.InvariantCulture)))
				{
					if (item.TryGetAttributeValueIfNotEmptyOrWhiteSpace("name", out var fieldName) && fieldName == "DATE")
					{
						dateField = item;
					}
					else if (item.TryGetAttributeValueIfNotEmptyOrWhiteSpace("name", out fieldName) && fieldName == "TIME")
					{
						timeField = item;
					}
				}
				DateTime date = DateTime.MinValue;
				// NoCurrentDateDefault makes a time-only TIME text parse with date 0001-01-01
				// instead of today, which is how a plain time of day is detected; only then is the
				// DATE text parsed. If either field is missing or either parse fails, the element
				// is left unchanged.
				if (dateField != null && timeField != null && DateTime.TryParse(timeField.Value, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var time) && (time.Date != DateTime.MinValue.Date || DateTime.TryParse(dateField.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)))
				{
					// TIME 14:30 with a parsed DATE yields that date at 14:30:00; a TIME text that
					// already holds a full date and time is used as it is.
					dateField.Value = ((time.Date == DateTime.MinValue.Date) ? (date.Date + time.TimeOfDay) : time).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					dateField.Attribute("name").Value = "DATETIME";
					timeField.Remove();
				}
			}
		}
		catch (Exception error)
		{
			// Errors are logged and the element is still returned, possibly partly migrated.
			LogHelper.Error(error);
		}
		return element;
	}

	private static void MigrateHubFolderValueInputToState(XElement blockElement)
	{
		// Only the first value element named FOLDER is handled.
		XElement folderInput = blockElement.Elements().FirstOrDefault((XElement e) => e.Name.LocalName.Equals("value", StringComparison.InvariantCulture) && e.TryGetAttributeValueIfNotEmptyOrWhiteSpace("name", out var inputName) && inputName == "FOLDER");
		if (folderInput == null)
		{
			return;
		}
		string folder = null;
		XElement textBlock = folderInput.Elements().FirstOrDefault((XElement e) => e.Name.LocalName.Equals("block", StringComparison.InvariantCulture));
		if (textBlock != null && textBlock.TryGetAttributeValueIfNotEmptyOrWhiteSpace("type", out var blockType) && (blockType == "text" || blockType == "text_2"))
		{
			XElement textField = textBlock.Elements().FirstOrDefault((XElement e) => e.Name.LocalName.Equals("field", StringComparison.InvariantCulture) && e.TryGetAttributeValueIfNotEmptyOrWhiteSpace("name", out var fieldName) && fieldName == "TEXT");
			if (textField != null)
			{
				folder = textField.Value;
			}
		}
		// The input is removed whatever block it held; only the TEXT field of a text or text_2
		// block survives, moved into state.
		folderInput.Remove();
		if (folder != null)
		{
			// State uses the same format as BlockState.EncodeValues: Base64 of UTF-8 JSON of a
			// string map. Unreadable or JSON-null state is replaced by an empty map, and any
			// existing FOLDER entry is overwritten.
			XAttribute stateAttribute = blockElement.Attribute("state");
			Dictionary<string, string> state = new Dictionary<string, string>();
			if (stateAttribute != null && !string.IsNullOrWhiteSpace(stateAttribute.Value))
			{
				try
				{
					state = JsonConvert.DeserializeObject<Dictionary<string, string>>(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(stateAttribute.Value))) ?? new Dictionary<string, string>();
				}
				catch
				{
					state = new Dictionary<string, string>();
				}
			}
			state["FOLDER"] = folder;
			string encodedState = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(state)));
			blockElement.SetAttributeValue("state", encodedState);
		}
	}
}
