/*
 * Abstract WPF base control for a design surface bound to a RootInfo model; it acts as the main
 * designer when that model is a ScreenInfo. It declares bubbling routed events and dependency
 * properties for selection and screen size, and it finds named template parts and attaches mouse
 * handlers once the template is applied. It stores the chosen snapping mode in a separate setting
 * for main and non-main designers through SettingsHelper. It builds context menus for the empty
 * surface and for a multiple selection, and both read the shared SelectedItems list through
 * SelectedControlModels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;

namespace Obdenix.Designer.Controls;

internal abstract partial class Designer : DataBoundControl<RootInfo>
{
	private readonly Dictionary<DesignerControl, double> _cursorDragHiddenControls = new Dictionary<DesignerControl, double>();

	/// <summary>
	/// Cache for ContainingWindow, filled on first successful lookup.
	/// </summary>
	private Window _containingWindow;

	private bool _cursorDragToggledResizeAdorners;

	protected TreeViewNodeItem CurrentScreenRootNode;

	/// <summary>
	/// Every event here uses the Bubble strategy, so when a designer raises it the event travels up
	/// through its ancestors, and handlers there can observe it without a reference to the
	/// designer. The CLR events below only forward to AddHandler and RemoveHandler.
	/// </summary>
	public static readonly RoutedEvent ControlGroupAddedEvent = EventManager.RegisterRoutedEvent("ControlGroupAdded", RoutingStrategy.Bubble, typeof(ControlGroupAddedEventHandler), typeof(Designer));

	public static readonly RoutedEvent ControlGroupRemovedEvent = EventManager.RegisterRoutedEvent("ControlGroupRemoved", RoutingStrategy.Bubble, typeof(ControlGroupRemovedEventHandler), typeof(Designer));

	public static readonly RoutedEvent ControlAddedEvent = EventManager.RegisterRoutedEvent("ControlAdded", RoutingStrategy.Bubble, typeof(ControlAddedEventHandler), typeof(Designer));

	public static readonly RoutedEvent ControlRemovedEvent = EventManager.RegisterRoutedEvent("ControlRemoved", RoutingStrategy.Bubble, typeof(ControlRemovedEventHandler), typeof(Designer));

	public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Designer));

	public static readonly RoutedEvent ControlOrGroupSelectionChangedEvent = EventManager.RegisterRoutedEvent("ControlOrGroupSelectionChanged", RoutingStrategy.Bubble, typeof(ControlOrGroupSelectionChangedEventHandler), typeof(Designer));

	public static readonly RoutedEvent ControlOrGroupSelectionClearedEvent = EventManager.RegisterRoutedEvent("ControlOrGroupSelectionCleared", RoutingStrategy.Bubble, typeof(ControlOrGroupSelectionClearedEventHandler), typeof(Designer));

	public static readonly RoutedEvent ScreenNameChangedEvent = EventManager.RegisterRoutedEvent("ScreenNameChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Designer));

	public static readonly RoutedEvent ControlNameChangedEvent = EventManager.RegisterRoutedEvent("ControlNameChanged", RoutingStrategy.Bubble, typeof(ControlNameChangedEventHandler), typeof(Designer));

	public static readonly RoutedEvent DisplayNameChangedEvent = EventManager.RegisterRoutedEvent("DisplayNameChanged", RoutingStrategy.Bubble, typeof(DisplayNameChangedEventHandler), typeof(Designer));

	/// <summary>
	/// Holds a single item and is separate from the SelectedItems list; the code here never keeps
	/// the two in step.
	/// </summary>
	public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(ISelectable), typeof(Designer), new PropertyMetadata(null));

	/// <summary>
	/// Screen size falls back to 1280 by 720 until a caller or binding sets it.
	/// </summary>
	public static readonly DependencyProperty ScreenWidthProperty = DependencyProperty.Register("ScreenWidth", typeof(double), typeof(Designer), new PropertyMetadata(1280.0));

	public static readonly DependencyProperty ScreenHeightProperty = DependencyProperty.Register("ScreenHeight", typeof(double), typeof(Designer), new PropertyMetadata(720.0));

	/// <summary>
	/// The ContainingWindow CLR property below does not read this dependency property; it resolves
	/// the window through the parent chain instead.
	/// </summary>
	public static readonly DependencyProperty ContainingWindowProperty = DependencyProperty.Register("ContainingWindow", typeof(Window), typeof(Designer), new PropertyMetadata(null));

	private ICommand _setSnapping;

	protected int CurrentScreenNodeIndex = -1;

	/// <summary>
	/// Shared selection list. SelectedControlModels, the group context menu, style pasting and the
	/// component menu items all read from it.
	/// </summary>
	public List<ISelectable> SelectedItems { get; } = new List<ISelectable>();

	/// <summary>
	/// Each event wrapper below has the same shape, which lets XAML and code attach handlers to the
	/// routed event by name.
	/// </summary>
	public event ControlGroupAddedEventHandler ControlGroupAdded
	{
		add
		{
			AddHandler(ControlGroupAddedEvent, value);
		}
		remove
		{
			RemoveHandler(ControlGroupAddedEvent, value);
		}
	}

	public event ControlGroupRemovedEventHandler ControlGroupRemoved
	{
		add
		{
			AddHandler(ControlGroupRemovedEvent, value);
		}
		remove
		{
			RemoveHandler(ControlGroupRemovedEvent, value);
		}
	}

	public event ControlAddedEventHandler ControlAdded
	{
		add
		{
			AddHandler(ControlAddedEvent, value);
		}
		remove
		{
			RemoveHandler(ControlAddedEvent, value);
		}
	}

	public event ControlRemovedEventHandler ControlRemoved
	{
		add
		{
			AddHandler(ControlRemovedEvent, value);
		}
		remove
		{
			RemoveHandler(ControlRemovedEvent, value);
		}
	}

	public event RoutedEventHandler SelectionChanged
	{
		add
		{
			AddHandler(SelectionChangedEvent, value);
		}
		remove
		{
			RemoveHandler(SelectionChangedEvent, value);
		}
	}

	public event ControlOrGroupSelectionChangedEventHandler ControlOrGroupSelectionChanged
	{
		add
		{
			AddHandler(ControlOrGroupSelectionChangedEvent, value);
		}
		remove
		{
			RemoveHandler(ControlOrGroupSelectionChangedEvent, value);
		}
	}

	public event ControlOrGroupSelectionClearedEventHandler ControlOrGroupSelectionCleared
	{
		add
		{
			AddHandler(ControlOrGroupSelectionClearedEvent, value);
		}
		remove
		{
			RemoveHandler(ControlOrGroupSelectionClearedEvent, value);
		}
	}

	public event RoutedEventHandler ScreenNameChanged
	{
		add
		{
			AddHandler(ScreenNameChangedEvent, value);
		}
		remove
		{
			RemoveHandler(ScreenNameChangedEvent, value);
		}
	}

	public event ControlNameChangedEventHandler ControlNameChanged
	{
		add
		{
			AddHandler(ControlNameChangedEvent, value);
		}
		remove
		{
			RemoveHandler(ControlNameChangedEvent, value);
		}
	}

	public event DisplayNameChangedEventHandler DisplayNameChanged
	{
		add
		{
			AddHandler(DisplayNameChangedEvent, value);
		}
		remove
		{
			RemoveHandler(DisplayNameChangedEvent, value);
		}
	}

	public ISelectable SelectedItem
	{
		get
		{
			return (ISelectable)GetValue(SelectedItemProperty);
		}
		set
		{
			SetValue(SelectedItemProperty, value);
		}
	}

	public double ScreenWidth
	{
		get
		{
			return (double)GetValue(ScreenWidthProperty);
		}
		set
		{
			SetValue(ScreenWidthProperty, value);
		}
	}

	public double ScreenHeight
	{
		get
		{
			return (double)GetValue(ScreenHeightProperty);
		}
		set
		{
			SetValue(ScreenHeightProperty, value);
		}
	}

	/// <summary>
	/// Walks up the parent chain once for a Window or derived type and caches it. If the lookup
	/// returns null, nothing is cached, so the next access searches again, for example after the
	/// control has been added to a window.
	/// </summary>
	public Window ContainingWindow => _containingWindow ?? (_containingWindow = this.GetParentOfTypeOrBaseType<Window>());

	/// <summary>
	/// Falls back to 1.0 (unscaled) before the template supplies a ZoomAndPanControl, or when it
	/// has none.
	/// </summary>
	public double ContentScale => ZoomAndPanControl?.ContentScale ?? 1.0;

	/// <summary>
	/// Only ScreenInfo models count as main designers; any other RootInfo, a TemplateInfo included,
	/// does not.
	/// </summary>
	public bool IsMainDesigner => Model is ScreenInfo;

	public bool SupportsControlGroups => IsMainDesigner || Model is TemplateInfo;

	/// <summary>
	/// Reads the setting that matches the designer kind, which is the same split that
	/// ChangeSnapping uses when it writes.
	/// </summary>
	public SnappingOptions CurrentSnappingOption
	{
		get
		{
			if (!IsMainDesigner)
			{
				return SettingsHelper.ReadSelectedSnappingOptionForTemplate();
			}
			return SettingsHelper.ReadSelectedSnappingOption();
		}
	}

	public bool IsControlDragInProgress { get; set; }

	public bool IsBulkSelecting { get; private set; }

	public SelectionLayer SelectionLayer { get; }

	/// <summary>
	/// Items that are not DesignerControl, or whose Model is not a ControlInfo, map to null and are
	/// filtered out. For example, two selected controls plus one other selectable give two models.
	/// The query is lazy and reads SelectedItems at the time it is enumerated, so callers take a
	/// snapshot with ToArray.
	/// </summary>
	public IEnumerable<ControlInfo> SelectedControlModels
	{
		get
		{
			IEnumerable<ISelectable> source = SelectedItems;
			Func<ISelectable, ControlInfo> selector = (ISelectable c) => (c as DesignerControl)?.Model as ControlInfo;
			Func<ControlInfo, bool> predicate = (ControlInfo c) => c != null;
			return source.Select(selector).Where(predicate);
		}
	}

	protected ResizeGroupAdorner GroupResizeAdorner { get; set; }

	protected MarginGroupAdorner GroupMarginAdorner { get; set; }

	protected HighlightGroupAdorner GroupHighlightAdorner { get; set; }

	protected HighlightSourceAdorner SourceHighlightAdorner { get; set; }

	protected ScrollViewer ScrollViewer { get; set; }

	protected TextBlock SizeLabel { get; set; }

	protected Grid BackgroundGrid { get; set; }

	protected Border DesignerBorder { get; set; }

	protected DesignerSurface Surface { get; set; }

	public ZoomAndPanControl ZoomAndPanControl { get; set; }

	/// <summary>
	/// The command is created on first access and reused; its parameter reaches ChangeSnapping
	/// unchanged.
	/// </summary>
	public ICommand SetSnapping => _setSnapping ?? (_setSnapping = new RelayCommand(ChangeSnapping));

	static Designer()
	{
		// Makes the theme look up the default style keyed by the Designer type, which supplies the
		// template parts that InitializeTemplate expects.
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Designer), new FrameworkPropertyMetadata(typeof(Designer)));
	}

	public Designer(RootInfo model)
		: base(model)
	{
		this.GetParent<Window>();
		// The selection layer is given this designer and created before any template exists.
		SelectionLayer = new SelectionLayer(this);
	}

	/// <summary>
	/// A parameter that is not a SnappingOptions, null included, is ignored. Any value other than
	/// SnapToGrid or ShowHelperLines, an undefined enum value included, is saved as
	/// FreePositioning. Each write goes to the main or the template setting according to
	/// IsMainDesigner.
	/// </summary>
	public void ChangeSnapping(object snapping)
	{
		if (!(snapping is SnappingOptions))
		{
			return;
		}
		switch ((SnappingOptions)snapping)
		{
		case SnappingOptions.SnapToGrid:
			if (IsMainDesigner)
			{
				SettingsHelper.SaveSelectedSnappingOption(SnappingOptions.SnapToGrid);
			}
			else
			{
				SettingsHelper.SaveSelectedSnappingOptionForTemplate(SnappingOptions.SnapToGrid);
			}
			break;
		case SnappingOptions.ShowHelperLines:
			if (IsMainDesigner)
			{
				SettingsHelper.SaveSelectedSnappingOption(SnappingOptions.ShowHelperLines);
			}
			else
			{
				SettingsHelper.SaveSelectedSnappingOptionForTemplate(SnappingOptions.ShowHelperLines);
			}
			break;
		default:
			if (IsMainDesigner)
			{
				SettingsHelper.SaveSelectedSnappingOption(SnappingOptions.FreePositioning);
			}
			else
			{
				SettingsHelper.SaveSelectedSnappingOptionForTemplate(SnappingOptions.FreePositioning);
			}
			break;
		}
	}

	protected override void InitializeTemplate()
	{
		base.InitializeTemplate();
		// The "as" casts give null for a part that is missing or of the wrong type. The template
		// is expected to contain a ScrollViewer named "ScrollViewer", because its handlers are
		// attached below without a null check.
		ScrollViewer = GetTemplateChild("ScrollViewer") as ScrollViewer;
		SizeLabel = GetTemplateChild("SizeLabel") as TextBlock;
		BackgroundGrid = GetTemplateChild("BackgroundGrid") as Grid;
		DesignerBorder = GetTemplateChild("DesignerBorder") as Border;
		Surface = GetTemplateChild("Surface") as DesignerSurface;
		ZoomAndPanControl = GetTemplateChild("ZoomAndPanControl") as ZoomAndPanControl;
		if (DesignerBorder != null)
		{
			// Recomputes the corner radius whenever the border is resized, because its value
			// depends on the current size.
			DesignerBorder.SizeChanged += delegate
			{
				UpdateCornerRadius();
			};
		}
		ScrollViewer.PreviewMouseWheel += OnScrollViewerPreviewMouseWheel;
		ScrollViewer.PreviewMouseLeftButtonDown += OnScrollViewerPreviewMouseLeftButtonDown;
		// The preview (tunneling) event reaches the designer before its child controls see the
		// right-button release.
		PreviewMouseRightButtonUp += OnMouseRightButtonUp;
	}

	/// <summary>
	/// Usable only after the template has been applied, because Surface comes from it.
	/// </summary>
	public void SetTheme(string themeName)
	{
		Surface.UpdateEmptyStateImageSource(themeName);
	}

	/// <summary>
	/// Builds a new menu on every call. Paste uses ApplicationCommands.Paste with this designer as
	/// its CommandTarget, so it is routed to the designer's command bindings instead of the focused
	/// element.
	/// </summary>
	protected virtual ContextMenu CreateOrUpdateMainContextMenu()
	{
		ContextMenu contextMenu = new ContextMenu();
		MenuItem menuItem = new MenuItem
		{
			Name = "Paste",
			Header = ResourcesHelper.GetValue("_General_Paste"),
			Icon = "pb_icon_paste",
			Command = ApplicationCommands.Paste,
			CommandTarget = this
		};
		contextMenu.Items.Add(menuItem);
		MenuItem snappingOptionsItem = new MenuItem
		{
			Name = "SnappingOptions",
			Header = ResourcesHelper.GetValue("MainWindow_SnappingOptions"),
			Icon = "pb_icon_snapping_options"
		};
		contextMenu.Items.Add(snappingOptionsItem);
		MenuItem snapToGridItem = new MenuItem
		{
			Name = "SnapToGrid",
			Header = ResourcesHelper.GetValue("MainWindow_SnapToGrid"),
			ToolTip = ResourcesHelper.GetValue("MainWindow_PositionAllTheControlsInAGrid")
		};
		// The checked item mirrors the setting for this designer kind, so the menu shows the
		// stored mode.
		bool isChecked = (IsMainDesigner ? (SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) : (SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid));
		snapToGridItem.IsChecked = isChecked;
		// All three snapping items share the SetSnapping command and differ only in their
		// CommandParameter.
		snapToGridItem.Command = SetSnapping;
		snapToGridItem.CommandParameter = SnappingOptions.SnapToGrid;
		menuItem = snapToGridItem;
		snappingOptionsItem.Items.Add(menuItem);
		MenuItem showHelperLinesItem = new MenuItem
		{
			Name = "ShowHelperLines",
			Header = ResourcesHelper.GetValue("MainWindow_ShowHelperLines"),
			ToolTip = ResourcesHelper.GetValue("MainWindow_ShowHelperLinesAndAlignToOtherControls_")
		};
		isChecked = (IsMainDesigner ? (SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.ShowHelperLines) : (SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.ShowHelperLines));
		showHelperLinesItem.IsChecked = isChecked;
		showHelperLinesItem.Command = SetSnapping;
		showHelperLinesItem.CommandParameter = SnappingOptions.ShowHelperLines;
		menuItem = showHelperLinesItem;
		snappingOptionsItem.Items.Add(menuItem);
		MenuItem freePositioningItem = new MenuItem
		{
			Name = "FreePositioning",
			Header = ResourcesHelper.GetValue("MainWindow_FreePositioning"),
			ToolTip = ResourcesHelper.GetValue("MainWindow_FreePositioningWithoutAnyLimitation")
		};
		isChecked = (IsMainDesigner ? (SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.FreePositioning) : (SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.FreePositioning));
		freePositioningItem.IsChecked = isChecked;
		freePositioningItem.Command = SetSnapping;
		freePositioningItem.CommandParameter = SnappingOptions.FreePositioning;
		menuItem = freePositioningItem;
		snappingOptionsItem.Items.Add(menuItem);
		return contextMenu;
	}

	/// <summary>
	/// Returns null when there is no multiple selection, so a single item gets no group menu from
	/// here. For example, with two items selected where one is locked, Copy, Delete, Frame and the
	/// four ordering items are disabled, and the lock item reads "Unlock".
	/// </summary>
	protected virtual ContextMenu CreateOrUpdateGroupContextMenu()
	{
		if (!IsMultipleSelection())
		{
			return null;
		}
		var (isAnyLocked, isAnyVisible, isAnyFrozen, isAnyUnfrozen) = GetFixedAndVisibilityInfoForMultipleSelection();
		ContextMenu contextMenu = new ContextMenu();
		contextMenu.Items.Add(CreateGroupContextMenuItem("Copy", !isAnyLocked && isAnyVisible));
		contextMenu.Items.Add(CreateGroupContextMenuItem("Delete", !isAnyLocked && isAnyVisible));
		contextMenu.Items.Add(new Separator());
		// The label flips on whether any item is visible, and the item is enabled only when no
		// selected item is unfrozen.
		contextMenu.Items.Add(CreateGroupContextMenuItem(isAnyVisible ? "Hide" : "Show", !isAnyUnfrozen));
		contextMenu.Items.Add(CreateGroupContextMenuItem(isAnyLocked ? "Unlock" : "Lock", !isAnyFrozen));
		contextMenu.Items.Add(new Separator());
		// If any selected control belongs to a component instance, Group, Ungroup and Frame are
		// disabled and CreateComponentFromSelection is left out.
		bool containsComponentControls = SelectedControlModels.ToArray().Any((ControlInfo m) => ComponentHelper.GetInstanceForControl(m) != null);
		contextMenu.Items.Add(CreateGroupContextMenuItem("Group", !isAnyFrozen && !isAnyUnfrozen && !containsComponentControls));
		contextMenu.Items.Add(CreateGroupContextMenuItem("Ungroup", !isAnyFrozen && !isAnyUnfrozen && !containsComponentControls));
		if (!containsComponentControls)
		{
			contextMenu.Items.Add(CreateGroupContextMenuItem("CreateComponentFromSelection", !isAnyFrozen && !isAnyUnfrozen));
		}
		contextMenu.Items.Add(CreateGroupContextMenuItem("Frame", !isAnyLocked && isAnyVisible && !containsComponentControls));
		AddComponentContextMenuItems(contextMenu);
		contextMenu.Items.Add(new Separator());
		contextMenu.Items.Add(CreateGroupContextMenuItem("BringToFront", !isAnyLocked));
		contextMenu.Items.Add(CreateGroupContextMenuItem("BringForward", !isAnyLocked));
		contextMenu.Items.Add(CreateGroupContextMenuItem("SendBackward", !isAnyLocked));
		contextMenu.Items.Add(CreateGroupContextMenuItem("SendToBack", !isAnyLocked));
		// Offered only when the clipboard style can be applied to every selected control model.
		if (CanPasteStyleToSelection())
		{
			contextMenu.Items.Add(new Separator());
			contextMenu.Items.Add(CreateGroupContextMenuItem("PasteStyle", isEnabled: true));
		}
		return contextMenu;
	}

	public bool CanPasteStyleToSelection()
	{
		// Takes a snapshot of the current selection before checking it against the clipboard.
		ControlInfo[] controls = SelectedControlModels.ToArray();
		return ClipboardHelper.CanPasteStyleToAll(controls);
	}

	/// <summary>
	/// Adds component actions only when every selected control belongs to one component instance,
	/// matched by InstanceId. The loop stops at the first control that has no instance or a
	/// different one. For example, with A and B in instance 5 and C in none, the method returns
	/// without adding anything.
	/// </summary>
	private void AddComponentContextMenuItems(ContextMenu contextMenu)
	{
		ControlInfo[] selectedControls = SelectedControlModels.ToArray();
		if (selectedControls.Length == 0)
		{
			return;
		}
		ComponentInstanceInfo componentInstanceInfo = null;
		ControlGroupInfo componentGroup = null;
		bool allInSameInstance = true;
		foreach (ControlInfo model in selectedControls)
		{
			ComponentInstanceInfo instanceForControl = ComponentHelper.GetInstanceForControl(model);
			if (instanceForControl == null)
			{
				allInSameInstance = false;
				break;
			}
			if (componentInstanceInfo == null)
			{
				componentInstanceInfo = instanceForControl;
			}
			else if (componentInstanceInfo.InstanceId != instanceForControl.InstanceId)
			{
				allInSameInstance = false;
				break;
			}
		}
		// Guards against both a mixed selection and a selection in which no instance was found.
		if (!allInSameInstance || componentInstanceInfo == null)
		{
			return;
		}
		// Only screen models are searched for the group linked to the instance. For any other
		// model componentGroup stays null and the method returns.
		if (Model is ScreenInfo screenInfo)
		{
			componentGroup = screenInfo.Groups.GetAll().FirstOrDefault((ControlGroupInfo g) => g.ComponentInstanceId == componentInstanceInfo.InstanceId);
		}
		if (componentGroup == null)
		{
			return;
		}
		// This node wraps the component group and is passed as the CommandParameter to each
		// command added below.
		TreeViewNodeItem item = new TreeViewNodeItem(componentGroup.Name, TreeViewNodeItemTypes.ComponentInstance)
		{
			Object = componentGroup
		};
		// The separator is added before the master checks, so for a master instance it ends the
		// menu with no items after it.
		contextMenu.Items.Add(new Separator());
		// All three items share the same non-master condition, so a master instance gets none of
		// them; their commands come from the main window's view model and target
		// MainWindow.Current.
		if (!ComponentHelper.IsMasterInstance(componentInstanceInfo))
		{
			MenuItem resetToMasterItem = new MenuItem
			{
				Name = "ResetToMaster"
			};
			// Unlike the other menus, the header is set through LocalizationManager from a
			// resource key rather than read once with ResourcesHelper.GetValue.
			LocalizationManager.SetResourceValue(LocalizationManager.Property(resetToMasterItem, HeaderedItemsControl.HeaderProperty), "_General_ResetToMaster");
			resetToMasterItem.Icon = "pb_icon_component_master";
			resetToMasterItem.Command = MainWindow.Current.ViewModel.ResetComponentToMasterCommand;
			resetToMasterItem.CommandTarget = MainWindow.Current;
			resetToMasterItem.CommandParameter = item;
			contextMenu.Items.Add(resetToMasterItem);
		}
		if (!ComponentHelper.IsMasterInstance(componentInstanceInfo))
		{
			MenuItem detachItem = new MenuItem
			{
				Name = "DetachComponent"
			};
			LocalizationManager.SetResourceValue(LocalizationManager.Property(detachItem, HeaderedItemsControl.HeaderProperty), "_General_DetachFromComponent");
			detachItem.Icon = "pb_icon_component_detach";
			detachItem.Command = MainWindow.Current.ViewModel.DetachComponentCommand;
			detachItem.CommandTarget = MainWindow.Current;
			detachItem.CommandParameter = item;
			contextMenu.Items.Add(detachItem);
		}
		if (!ComponentHelper.IsMasterInstance(componentInstanceInfo))
		{
			MenuItem setAsMasterItem = new MenuItem
			{
				Name = "SetAsMaster"
			};
			LocalizationManager.SetResourceValue(LocalizationManager.Property(setAsMasterItem, HeaderedItemsControl.HeaderProperty), "_General_SetAsMaster");
			setAsMasterItem.Icon = "pb_icon_component_master";
			setAsMasterItem.Command = MainWindow.Current.ViewModel.SetAsMasterComponentCommand;
			setAsMasterItem.CommandTarget = MainWindow.Current;
			setAsMasterItem.CommandParameter = item;
			contextMenu.Items.Add(setAsMasterItem);
		}
	}
}
