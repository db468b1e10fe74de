/*
 * Hosts a debug window of sample UI elements: an icon gallery with a delayed text filter, buttons
 * that open each kind of message box and dialog, a list that runs commands on the main window's
 * view model, and a ribbon menu of sample data sources. The constructor builds the menu, loads the
 * auto-save and sets up the gallery. Every gallery section gets a sorted view filtered by the
 * shared `_iconFilter`. Typing stores the text and restarts a one-second timer; its tick regroups
 * the designer icons, refreshes every section view and collapses sections left empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.UI.Dialogs;

/// <summary>
/// Interaction logic for the DebugElementsDialog
/// </summary>
public partial class DebugElementsDialog : ObdenixWindow
{
	/// <summary>
	/// Pairs each gallery section with the view that feeds it, so ApplyIconFilter can refresh the
	/// view and then hide the section when nothing in it matches.
	/// </summary>
	private readonly List<(FrameworkElement Section, ICollectionView View)> _iconGallerySections = new();
	/// <summary>
	/// Designer icons grouped by first letter. The groups are cleared and refilled on each filter
	/// pass, and the collection's change events let the bound IconsItemsControl follow along.
	/// </summary>
	private readonly ObservableCollection<IconLetterGroup> _designerIconGroups = new();
	/// <summary>
	/// Each keystroke restarts this timer, so the filter is applied only once no key has been typed
	/// for one second.
	/// </summary>
	private readonly DispatcherTimer _iconFilterTimer = new() { Interval = TimeSpan.FromSeconds(1) };
	/// <summary>
	/// Filter text read by both FilterIcon and MatchesFilter. Empty or whitespace text matches
	/// every icon.
	/// </summary>
	private string _iconFilter = string.Empty;

	/// <summary>
	/// InitializeComponent runs first because the later calls use elements named in the XAML, such
	/// as DebugSampleDataSourceRibbonMenuButton and IconsItemsControl.
	/// </summary>
	public DebugElementsDialog()
	{
		InitializeComponent();
		CreateDebugSampleDataSourceMenuItems();
		LoadAutoSave();
		InitializeIconGallery();
	}

	/// <summary>
	/// Runs once the visual tree exists, so GetDescendants finds the icons. Each icon whose Tag
	/// holds a name and that has no tooltip yet shows that name as its tooltip.
	/// </summary>
	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		foreach (var icon in this.GetDescendants<ValriMexIcon>())
		{
			if (icon.Tag is string iconName && icon.ToolTip == null)
				icon.ToolTip = iconName;
		}
	}

	/// <summary>
	/// Clicking an icon copies the text of its Tag, the icon name, to the clipboard.
	/// </summary>
	private void Icon_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (sender is not FrameworkElement icon)
			return;

		Clipboard.SetText(icon.Tag.ToString());
	}

	/// <summary>
	/// `_iconFilter` is still empty here, so the first grouping shows all designer icons.
	/// </summary>
	private void InitializeIconGallery()
	{
		IconsItemsControl.ItemsSource = _designerIconGroups;

		RegisterIconSection(ControlIconsSection, ControlIconsItemsControl, ControlIconNames);
		RegisterIconSection(DataSourceIconsSection, DataSourceIconsItemsControl, DataSourceIconNames);
		RegisterIconSection(WindowIconsSection, WindowIconsItemsControl, WindowIconNames);
		RegisterIconSection(ChartIconsSection, ChartIconsItemsControl, ChartIconNames);
		RegisterIconSection(FlagIconsSection, FlagIconsItemsControl, FlagIconNames);
		RegisterIconSection(StatusIconsSection, StatusIconsItemsControl, StatusIconNames);

		_iconFilterTimer.Tick += OnIconFilterTimerTick;
		RebuildDesignerIconGroups();
	}

	/// <summary>
	/// Each section gets its own view over its names array, sorted without regard to case. For
	/// example "arrow", "Zoom", "Bell" show as arrow, Bell, Zoom. FilterIcon then hides names that
	/// do not match.
	/// </summary>
	private void RegisterIconSection(FrameworkElement section, ItemsControl itemsControl, string[] iconNames)
	{
		var view = new ListCollectionView(iconNames)
		{
			CustomSort = Comparer<object>.Create((a, b) => string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase))
		};

		view.Filter = FilterIcon;
		itemsControl.ItemsSource = view;
		_iconGallerySections.Add(new(section, view));
	}

	/// <summary>
	/// Names are filtered and sorted first, and GroupBy keeps that order inside each group. Example
	/// with filter "s": "Search", "pb_icon_stop", "pb_icon_save" give one group "S" holding
	/// pb_icon_save, pb_icon_stop, Search.
	/// </summary>
	private void RebuildDesignerIconGroups()
	{
		_designerIconGroups.Clear();

		var filteredIconNames = DesignerIconNames
			.Where(MatchesFilter)
			.OrderBy(name => name, StringComparer.OrdinalIgnoreCase);

		foreach (var group in filteredIconNames.GroupBy(GetIconInitial).OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase))
		{
			_designerIconGroups.Add(new(group.Key, group.ToList()));
		}
	}

	private bool FilterIcon(object item) =>
		item is string iconName && MatchesFilter(iconName);

	/// <summary>
	/// Case-insensitive substring test. The filter "ar" matches both "Chart" and "arrow".
	/// </summary>
	private bool MatchesFilter(string name) =>
		string.IsNullOrWhiteSpace(_iconFilter) || name.IndexOf(_iconFilter, StringComparison.OrdinalIgnoreCase) >= 0;

	private void IconFilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
	{
		// A sender that is not a TextBox yields an empty filter, which shows everything.
		_iconFilter = (sender as TextBox)?.Text ?? string.Empty;
		_iconFilterTimer.Stop();
		_iconFilterTimer.Start();
	}

	private void OnIconFilterTimerTick(object sender, EventArgs e)
	{
		// Stopping on the first tick makes the timer fire once per pause in typing.
		_iconFilterTimer.Stop();
		ApplyIconFilter();
	}

	private void ApplyIconFilter()
	{
		// The designer groups are rebuilt, while the section views are only refreshed because
		// their filter already reads `_iconFilter`.
		RebuildDesignerIconGroups();

		foreach (var (section, view) in _iconGallerySections)
		{
			view.Refresh();
			// IsEmpty is read after Refresh, so it reflects the count under the new filter.
			section.Visibility = view.IsEmpty ? Visibility.Collapsed : Visibility.Visible;
		}
	}

	private static string GetIconInitial(string name)
	{
		// The prefix test is ordinal and case-sensitive. "pb_icon_save" gives "S", "PB_ICON_x"
		// keeps its full name and gives "P", and the bare prefix leaves nothing, so its key is the
		// empty string.
		var iconName = name.StartsWith("pb_icon_", StringComparison.Ordinal) ? name.Substring("pb_icon_".Length) : name;
		return iconName.Length > 0 ? iconName.Substring(0, 1).ToUpper(CultureInfo.InvariantCulture) : string.Empty;
	}

	private void MessageBoxButtonClick(object sender, RoutedEventArgs e)
	{
		if (sender is not Button button)
			return;

		// The button's Tag picks which sample dialog to show. Results are not used, and an unknown
		// tag does nothing.
		switch (button.Tag as string)
		{
			case "Error":
				MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadTheConnection_"),
					new NotImplementedException());
				break;
			case "Warning":
				MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("_General_ThisDataSourceCannotBeDeletedAsItIsUsedInAStep_"));
				break;
			case "Confirm":
				MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditFunctionScriptStringConstraint_AreYouSureYouWantToDeleteThisConstraint"), MessageBoxButton.YesNo);
				break;
			case "Info":
				MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditFunctionScriptStringConstraint_AreYouSureYouWantToDeleteThisConstraint"));
				break;
			case "CloseApplication":
				new CloseApplicationDialog { Owner = this }.Show();
				break;
			case "GeneralComboBox":
				// Collects the names of elements that have no events, or whose first event's
				// Script satisfies IsNullOrEmpty.
				var elements = ObdenixProject.Package.Data.Elements
					.Where(el => el.Events.Count == 0 || el.Events[0].Script.IsNullOrEmpty())
					.Select(d => d.Name)
					.ToList();
				new GeneralComboBoxDialog(ResourcesHelper.GetValue("_General_PleaseSelectADataSource"), elements) { Owner = this }.Show();
				break;
			case "GeneralTextInput":
				new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_NewTimeserver"), ResourcesHelper.GetValue("_General_NewTimeserver"), ResourcesHelper.GetValue("_General_NewTimeserver"),
					ResourcesHelper.GetValue("_General_TheTimeServerOfTheBoxIsNotAccessible_ThisIsNecessaryForTheCo"), false) { Owner = this }.Show();
				break;
			case "Link":
				new LinkDialog(ResourcesHelper.GetValue("_General_NoConnectionToTheUpdateServerPossible_PleaseCheckYourInterne"), ResourcesHelper.GetValue("_General_Download"),
					ResourcesHelper.GetValue("_General_Download"), Constants.GetUpdateDesignerUri(), LinkDialog.MessageBoxType.Error) { Owner = this }.Show();
				break;
			case "Selection":
				MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouReallyWantToSwitchToDebugMode_DatasourcesWillUseCachedD"),
					new() { { ResourcesHelper.GetValue("_General_Yes"), 1 }, { ResourcesHelper.GetValue("_General_Cancel"), 0 } });
				break;
			case "ThreeButtons":
				var options = new ThreeButtonsDialogOptions {
					Text = ResourcesHelper.GetValue("_General_FatalErrorOccurredDuringProcessing_0_Error_1_2_"),
					Button1 = "Continue",
					Button2 = "Shutdown"
				};
				ThreeButtonsDialog.Call(this, options);
				break;
			case "YesNo":
				MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_AreYouSureYouWantToExitTheObdenixDesigner_AllChangesWillBe"));
				break;
			case "YesNoWithCheckbox":
				// Filled by the out parameter and not read afterwards.
				bool doNotShowAgain = false;
				MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ManageDialog_TheObdenixHasBeenSuccessfullyDeployed_ButNotStarted_r_nDoY"), ResourcesHelper.GetValue("SelectDeviceDialog_DespiteTheSecurityRisk"), out doNotShowAgain);
				break;
		}
	}
	private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// The handler works in the preview phase on the ListBox. It climbs from the clicked visual to
	/// its ListBoxItem and runs the command matching the item's Tag, always with a null parameter.
	/// Clicks outside an item, and tags not listed, run nothing.
	/// </summary>
	private void OnListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		// Find the ListBoxItem that was clicked
		var item = (e.OriginalSource as DependencyObject)?.GetParent<ListBoxItem>();
		if (item != null)
		{
			// Determine which item was clicked using the Tag property
			var action = item.Tag as string;
			var viewModel = MainWindow.Current.ViewModel;
			// The item is selected by hand so the clicked entry shows as selected along with its
			// action.
			item.IsSelected = true;

			switch (action)
			{
				case "DirectDeploy":
					viewModel.DirectDeployCommand.Execute(null);
					break;
				case "OpenFromDesktop":
					viewModel.OpenFromDesktopCommand.Execute(null);
					break;
				case "SaveToDesktop":
					viewModel.SaveToDesktopCommand.Execute(null);
					break;
				case "OpenTempFolder":
					viewModel.OpenTempFolderCommand.Execute(null);
					break;
				case "PackageRESX":
					viewModel.CreateObdenixResxCommand.Execute(null);
					break;
				case "PackageXML":
					viewModel.CreateObdenixXmlCommand.Execute(null);
					break;
				case "PackageJSON":
					viewModel.CreateObdenixJsonCommand.Execute(null);
					break;
				case "ConnectionsJSON":
					viewModel.CreateVisualConnectionsJsonCommand.Execute(null);
					break;
				case "ScriptFunctionsJSON":
					viewModel.CreateScriptFunctionsJsonCommand.Execute(null);
					break;
				case "OpenLog":
					viewModel.OpenLogCommand.Execute(null);
					break;
				case "PreviewProperties":
					viewModel.PreviewPropertiesCommand.Execute(null);
					break;
				case "PreviewPropertiesWPFRT":
					viewModel.PreviewPropertiesWpfCommand.Execute(null);
					break;
				case "OpenFolderWPFRT":
					viewModel.OpenAppDataFolderCommand.Execute(null);
					break;
				case "CleanFolderWPFRT":
					viewModel.CleanAppDataFolderCommand.Execute(null);
					break;
				case "ShowScreenControls":
					viewModel.ShowScreenControlsCommand.Execute(null);
					break;
				case "ShowSelectedControls":
					viewModel.ShowSelectedControlsCommand.Execute(null);
					break;
			}
		}
	}

	/// <summary>
	/// Builds the context menu of the sample data source ribbon button. Each entry carries a header
	/// text and a Tag key, and all entries share one image loaded once. Any exception leaves the
	/// button without this menu.
	/// </summary>
	private void CreateDebugSampleDataSourceMenuItems()
	{
		try
		{
			var imageConverter = new ImageSourceConverter();
			var imageSource = (ImageSource)imageConverter.ConvertFromString("pack://application:,,,/Resources/Images/Icon_Update.png")!;
			var cm = new ContextMenu();

			// Helper closing over `cm` and `imageSource`, so each call adds one item to the same
			// menu.
			Action<string, string> fn = (string header, string tag) =>
			{
				var mi = new MenuItem() { Header = header, Tag = tag };
				mi.Icon = new Image() { Source = imageSource };
				cm.Items.Add(mi);
			};

			fn("Add 'Errors' (List)", "Errors");
			fn("Add 'Warnings' (List)", "Warnings");
			fn("Add 'Messages' (List)", "Messages");
			fn("Add 'Medals' (List)", "Medals");
			fn("Add 'Persons' (List)", "Persons");
			fn("Add 'Products' (List)", "Products");
			fn("Add 'Ranges' (List)", "Ranges");
			fn("Add 'Sales' (List)", "Sales");
			fn("Add 'Stats' (List)", "Stats");
			fn("Add 'Trades' (List)", "Trades");
			fn("Add 'BoxSalesPerDay' (List)", "BoxSalesPerDay");
			fn("Add 'BoxSalesPerMonth' (List)", "BoxSalesPerMonth");
			fn("Add 'MQTT' (MQTT)", "MQTT");
			fn("Add 'Nums' (Lua)", "Nums");
			fn("Add 'Materials' (Lua)", "Materials");
			// The tag "Products2" tells the Lua 'Products' source apart from the list source
			// tagged "Products", so tags stay unique. The entries have no click handler: the
			// sample data sets they would add do not ship with this code.
			fn("Add 'Products' (Lua)", "Products2");
			fn("Add 'States' (CSV)", "StatesCSV");
			fn("Add 'States' (JSON)", "StatesJSON");
			fn("Add 'Presidents' (XML)", "PresidentsXML");
			fn("Add 'Presidents' (JSON)", "PresidentsJSON");
			fn("Add 'SportNews' (RSS)", "SportNews");
			fn("Add 'TagesschauNews' (RSS)", "TagesschauNews");

			// The menu is attached last, so the button gets it only if every earlier step
			// succeeded.
			DebugSampleDataSourceRibbonMenuButton.Menu = cm;
		}
		catch
		{
		}
	}
}
