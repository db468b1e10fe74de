/*
 * Lets the user edit the series list and the axis and legend settings of a chart model while a
 * Syncfusion chart shows a live preview. The constructor works on a clone of the model, fills
 * GridObjectsList from its series, and fills GeneralSettingsList with the axis and legend objects
 * found on the model's properties by reflection. Changes to the selected series rebuild the
 * preview through SetPreviewChartSeriesObject. Changes to a settings object only refresh
 * chart-level properties through UpdatePreviewChart, except a TimeAxis change, which rebuilds the
 * series. Adding, pasting and duplicating all go through AddNewSeries. OK writes the list and
 * settings back onto the cloned model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using PropertyInfo = System.Reflection.PropertyInfo;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Controls.Runtime;
using Obdenix.Runtime.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI;
using ChartSeries = Syncfusion.UI.Xaml.Charts.ChartSeries;

namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for EditSfChartSeriesDialog.xaml
/// </summary>
public partial class EditSfChartSeriesDialog : ObdenixWindow, INotifyPropertyChanged
{
    /// <summary>
    /// Clone of the chart passed to the constructor; the preview and OK write their edits here.
    /// </summary>
    internal SfChartInfo ChartObject;

    /// <summary>
    /// Same collection object as ChartObject.Series; OK clears and refills it from GridObjectsList.
    /// </summary>
    internal SfChartSeriesInfoCollection ChartSeries;

    /// <summary>
    /// Series model types whose presence in the list removes the PrimaryAxis and SecondaryAxis
    /// entries from GeneralSettingsList.
    /// </summary>
    internal List<Type> CircularList = new List<Type>() { typeof(SfChartPieSeriesInfo), typeof(SfChartDoughnutSeriesInfo), typeof(SfChartFunnelSeriesInfo), typeof(SfChartPyramidSeriesInfo) };

    /// <summary>
    /// Working list of series shown in ChartSeriesListBox; it becomes ChartSeries only when OK is
    /// pressed.
    /// </summary>
    public ObservableCollection<InfoObject> GridObjectsList
    { get; set; } = new ObservableCollection<InfoObject>();

    public ObservableCollection<ChartSettingItem> GeneralSettingsList
    { get; set; } = new ObservableCollection<ChartSettingItem>();
    /// <summary>
    /// Holds every axis and legend item built in the constructor, so GeneralSettingsList can be
    /// restored after circular series removed entries, and so the PrimaryAxis item can still be
    /// found by name.
    /// </summary>
    private ObservableCollection<ChartSettingItem> _generalSettingsListCopy = new ObservableCollection<ChartSettingItem>();

    public bool BackgroundToggle
    {
        get => _backgroundToggle;
        set
        {
            _backgroundToggle = value;
            OnPropertyChanged();
            // Repaints the preview container each time the toggle is set, including the first set
            // from saved settings in the constructor.
            this.UpdatePreviewBackground();
        }
    }
    private bool _backgroundToggle;

    public InfoObject SelectedInfoObject
    {
        get => _selectedInfoObject;
        set
        {
            // Setting the same object again returns early, so the handler is never attached twice.
            if (ReferenceEquals(_selectedInfoObject, value))
            {
                return;
            }

            if (_selectedInfoObject != null)
            {
                // Detaches from the previous object before switching, so only the current
                // selection can trigger a preview rebuild.
                this.SelectedInfoObject.PropertyChanged -= OnSelectedInfoObjectPropertyChanged;
            }

            _selectedInfoObject = value;

            if (_selectedInfoObject != null)
            {
                this.SelectedInfoObject.PropertyChanged += OnSelectedInfoObjectPropertyChanged;
            }

            OnPropertyChanged();
        }
    }
    private InfoObject _selectedInfoObject;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    internal EditSfChartSeriesDialog(SfChartInfo chartInfo)
    {
        InitializeComponent();
        if (chartInfo == null)
        {
            return;
        }

        // Edits go to this clone; the object passed in is not written to by this class.
        this.ChartObject =  chartInfo.Clone() as SfChartInfo;
        Type type = this.ChartObject?.GetType();
        this.BackgroundToggle = SettingsHelper.ReadBackgroundToggle();
        // Gives a model with no series an empty collection, so the loops and Count checks below
        // and in OnLoaded have something to read.
        this.ChartSeries = this.ChartObject.Series ??= new SfChartSeriesInfoCollection();

        foreach (SfChartSeriesInfo theChartSeries in this.ChartSeries)
        {
            this.GridObjectsList.Add(theChartSeries);
        }

        if (type != null)
        {
            // Only properties typed as axis or legend info become settings; they are ordered by
            // their Display attribute Order, and a property without one sorts last via
            // int.MaxValue.
            var properties = type.GetProperties().Where(prop => prop.PropertyType == typeof(SfChartAxisInfo) || prop.PropertyType == typeof(SfChartLegendInfo)).ToList().OrderBy(x => x.GetCustomAttribute<DisplayAttribute>()?.GetOrder() ?? int.MaxValue);

            foreach (PropertyInfo pi in properties)
            {
                InfoObject value = pi.GetValue(ChartObject) as InfoObject;
                if (value != null)
                {
                    // A TimeAxis change rebuilds all series, because the series depend on that
                    // axis mode. Any other change, except HasChanges, only refreshes chart-level
                    // properties.
                    value.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(SfChartDateTimeCategoryAxisInfo.TimeAxis))
                        {
                            SetPreviewChartSeriesObject();
                        }
                        else if (e.PropertyName != "HasChanges")
                        {
                            UpdatePreviewChart();
                        }
                    };
                    // The Display attribute Name serves as a resource key; a missing attribute or
                    // resource gives an empty label.
                    string str = ResourcesHelper.GetValue(pi.GetCustomAttribute<DisplayAttribute>()?.Name) ?? string.Empty;
                    ChartSettingItem chartSettingItem = new ChartSettingItem(this.GetIconName(pi), str, pi, value);
                    this.GeneralSettingsList.Add(chartSettingItem);
                    // The same item instance goes into both lists, so changing an item's
                    // ItemObject is seen through either list.
                    this._generalSettingsListCopy.Add(chartSettingItem);
                }
            }
        }

        // Checks the loaded series so a chart that already holds a pie, doughnut, funnel or
        // pyramid series opens without axis settings.
        if (this.ChartSeries.Any(s => this.CircularList.Contains(s.GetType())))
        {
            this.GeneralSettingsList.RemoveAll(s => s.ItemProperty.Name == "PrimaryAxis" || s.ItemProperty.Name == "SecondaryAxis");
        }

        // Selects the last series, which also subscribes to its changes through the
        // SelectedInfoObject setter.
        this.SelectedInfoObject = this.GridObjectsList.LastOrDefault();
    }

    /// <summary>
    /// Picks an icon name: first from the property's own AssociatedChartIcon attribute, then from
    /// the attribute on the property's type, and falls back to "pb_chart_bar" when neither gives a
    /// non-blank name.
    /// </summary>
    private string GetIconName(PropertyInfo pi)
    {
        if (pi != null)
        {
            AssociatedChartIconAttribute customAttribute = pi.GetCustomAttribute<AssociatedChartIconAttribute>();
            if (customAttribute != null && customAttribute.IconName.IsNotNullOrWhiteSpace())
                return customAttribute.IconName;
            AssociatedChartIconAttribute propertyTypeAttribute = pi.PropertyType.GetCustomAttribute<AssociatedChartIconAttribute>();
            if (propertyTypeAttribute != null && propertyTypeAttribute.IconName.IsNotNullOrWhiteSpace())
                return propertyTypeAttribute.IconName;
        }

        return "pb_chart_bar";
    }

    /// <summary>
    /// Rebuilds the preview when the selected series changes. Axis and legend senders are skipped
    /// because the handlers attached in the constructor already refresh for them.
    /// </summary>
    private void OnSelectedInfoObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is SfChartAxisInfo || sender is SfChartLegendInfo)
        {
            return;
        }

        this.SetPreviewChartSeriesObject();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // With no series to show, the dialog goes straight to the series type picker instead of
        // building an empty preview.
        if (this.ChartSeries.Count > 0)
        {
            this.SetPreviewChartSeriesObject();
        }
        else
        {
            this.OpenAdvancedChartSelectionDialog();
        }

        // Shows the paste button only if the clipboard holds a series that fits the current list.
        this.UpdatePasteButton();
    }

    /// <summary>
    /// Rebuilds every preview series from GridObjectsList and then reapplies the chart-level model.
    /// Series whose Source does not parse as a DesignerBinding are left out of the preview.
    /// </summary>
    private void SetPreviewChartSeriesObject()
    {
        SfChartInfo chartModel = this.ChartObject;
        if (chartModel == null)
        {
            return;
        }

        this.PreviewChart.Annotations.Clear();
        this.PreviewChart.CleanSeries();

        foreach (SfChartSeriesInfo info in GridObjectsList)
        {
            if (info != null && DesignerBinding.TryParse(info.Source, out DesignerBinding chartBinding))
            {
                // Each series is created inside its own ObjectContext scope, which holds the
                // preview control, model and binding that CreateChartSeriesFromModel runs under.
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set(ObjectContextID.ChartControl, this.PreviewChart);
                    ObjectContext.Set(ObjectContextID.ChartModel, chartModel);
                    ObjectContext.Set(ObjectContextID.ChartBinding, chartBinding);

                    // For the selected series, the chart axis type may follow the X column's data
                    // type; when the first row is selected, the other series instead have their X
                    // binding checked against the chart's axis type.
                    if (ChartSeriesListBox.SelectedItem == info)
                    {
                        this.UpdatePrimaryAxisTypeByDataType(info, chartModel);
                    }
                    else if (ChartSeriesListBox.SelectedIndex == 0)
                    {
                        this.UpdateAxisByAxisType(info, chartModel.PrimaryAxisType);
                    }

                    ChartSeries chartSeries = info.CreateChartSeriesFromModel();
                    this.PreviewChart.Series.Add(chartSeries);
                }
            }
        }

        foreach (ChartSettingItem generalSettingsItem in this.GeneralSettingsList)
        {
            InfoObject infoObject = generalSettingsItem.ItemObject;
            // Writes each settings object back onto the model, picking up any PrimaryAxis replaced
            // by UpdatePrimaryAxisTypeByDataType before UpdateFromModel reads it.
            generalSettingsItem.ItemProperty.SetValue(chartModel, infoObject);
        }

        // Set again outside the per-series scopes so UpdateFromModel and later updates see the
        // model.
        ObjectContext.Set(ObjectContextID.ChartModel, chartModel);
        this.PreviewChart.Width = chartModel.Width;
        this.PreviewChart.Height = chartModel.Height;
        this.PreviewChart.UpdateFromModel(chartModel);

        this.PreviewChart.RecreateSegments();

        // Refresh makes the list re-read display values such as titles that changed while
        // building.
        this.ChartSeriesListBox.Items.Refresh();
    }

    /// <summary>
    /// If the axis type is updated it has to be in sync with y bindingPath
    /// </summary>
    /// <param name="chartSeriesInfo"></param>
    /// <param name="primaryAxisType"></param>
    private void UpdateAxisByAxisType(SfChartSeriesInfo chartSeriesInfo, SfChartAxisInfoTypes primaryAxisType)
    {
        var seriesPrimaryAxisType = this.GetSeriesPrimaryAxisType(chartSeriesInfo);
        if (seriesPrimaryAxisType == null || seriesPrimaryAxisType == primaryAxisType)
        {
            return;
        }

        chartSeriesInfo.XBindingPath = string.Empty;
    }

    /// <summary>
    /// Switches the chart's primary axis to match the X column of the first series in the list, and
    /// only when that series has both a Source and an X binding path. Example: a Number column on a
    /// Category chart sets PrimaryAxisType to Numerical and installs a new numerical axis info. The
    /// matching settings item is updated too, so the write-back loop in SetPreviewChartSeriesObject
    /// keeps the new axis.
    /// </summary>
    private void UpdatePrimaryAxisTypeByDataType(SfChartSeriesInfo chartSeriesInfo, SfChartInfo chartModel)
    {
        if (chartSeriesInfo == null ||
            this.ChartSeriesListBox.SelectedIndex != 0 ||
                string.IsNullOrEmpty(chartSeriesInfo.Source) ||
                    string.IsNullOrEmpty(chartSeriesInfo.XBindingPath))
        {
            return;
        }

        var seriesPrimaryAxisType = this.GetSeriesPrimaryAxisType(chartSeriesInfo);
        if (seriesPrimaryAxisType != null)
        {
            if ((seriesPrimaryAxisType == SfChartAxisInfoTypes.Numerical &&
                 chartModel.PrimaryAxisType != SfChartAxisInfoTypes.Numerical) ||
                (seriesPrimaryAxisType == SfChartAxisInfoTypes.Category &&
                 chartModel.PrimaryAxisType != SfChartAxisInfoTypes.Category))
            {
                chartModel.PrimaryAxisType = seriesPrimaryAxisType.Value;
                chartModel.PrimaryAxis = seriesPrimaryAxisType == SfChartAxisInfoTypes.Numerical
                    ? new SfChartNumericalAxisInfo()
                    : new SfChartDateTimeCategoryAxisInfo();
                ChartSettingItem axisItem = this._generalSettingsListCopy.FirstOrDefault(i => i.ItemProperty.Name == nameof(SfChartInfo.PrimaryAxis));
                if (axisItem != null)
                {
                    axisItem.ItemObject = chartModel.PrimaryAxis;
                }
            }
        }
    }

    /// <summary>
    /// Finds the axis type implied by a series' X column. Source with its first and last characters
    /// stripped names a list element in the current package, so a Source of length 6 gives the 4
    /// characters between them. The column named by XBindingPath is looked up there; Text maps to
    /// Category, Number to Numerical, and anything else or any missing step gives null.
    /// </summary>
    private SfChartAxisInfoTypes? GetSeriesPrimaryAxisType(SfChartSeriesInfo chartSeriesInfo)
    {
        string structureName = chartSeriesInfo.Source?.Substring(1, chartSeriesInfo.Source.Length - 2);
        ListElementInfo listElementInfo = string.IsNullOrEmpty(structureName) ? null : MainWindow.Current.ViewModel.Package?.Data?.Elements[structureName] as ListElementInfo;
        var dataElementColumnType = !string.IsNullOrEmpty(chartSeriesInfo.XBindingPath) ? listElementInfo?.Columns[chartSeriesInfo.XBindingPath]?.DataType : null;
        if (dataElementColumnType != null)
        {
            switch (dataElementColumnType)
            {
                case DataElementInfoTypes.Text:
                    return SfChartAxisInfoTypes.Category;
                case DataElementInfoTypes.Number:
                    return SfChartAxisInfoTypes.Numerical;
                default:
                    break;
            }
        }

        return null;
    }

    private void UpdatePreviewBackground()
    {
        // Checks for the container because the setter can run whenever the toggle is assigned.
        if (this.PreviewContainer != null)
        {
            // True gives a dark grey (45,45,45) backdrop, false gives white.
            this.PreviewContainer.Background = this.BackgroundToggle
                ? new SolidColorBrush(Color.FromRgb(45, 45, 45))
                : new SolidColorBrush(Color.FromRgb(255, 255, 255));
        }
    }

    #region Event Handler

    private void OnChartSeriesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes raised during startup are ignored; OnLoaded does the first build.
        if (!this.IsLoaded)
        {
            return;
        }

        this.SetPreviewChartSeriesObject();
    }

    private void OnChartSeriesListBoxPreviewMouseRightButtonDown(object sender, MouseEventArgs e)
    {
        this.OpenListItemContextMenu(e);
    }

    private void OnChartSeriesListBoxItemMenuButtonClick(object sender, RoutedEventArgs e)
    {
        this.OpenListItemContextMenu(e);
    }

    private void OpenListItemContextMenu(RoutedEventArgs e)
    {
        // Walks up from the clicked element, so a click anywhere inside an entry resolves to its
        // ListBoxItem.
        ListBoxItem clickedListBoxItem = (e.OriginalSource as DependencyObject).GetParentOfTypeOrBaseType<ListBoxItem>();
        if (clickedListBoxItem == null)
        {
            return;
        }

        // Reuses the context menu of the entry's ChartSeriesMenuButton, so right-click and the
        // menu button open the same menu. The entry is selected first so the menu actions apply to
        // it, and the event is marked handled.
        clickedListBoxItem.Run(item =>
        {
            StackPanel stackPanel = item.GetChild<StackPanel>();
            if (stackPanel is not null)
            {
                System.Windows.Controls.ContextMenu menu = null;
                foreach (var child in stackPanel.Children)
                {
                    if (child is ValriMexButton button && button.Name == "ChartSeriesMenuButton")
                    {
                        menu = button.ContextMenu;
                        break;
                    }
                }

                stackPanel.ContextMenu = menu;
                if (menu != null)
                {
                    menu.IsOpen = true;
                }
            }

            item.IsSelected = true;
            e.Handled = true;
        });
    }

    /// <summary>
    /// Menu actions act on the ListBox's selected series, dispatched by the menu item's Tag string.
    /// </summary>
    private void OnChartSeriesListBoxItemMenuItemButtonClick(object sender, RoutedEventArgs e)
    {
        if (this.ChartSeriesListBox.SelectedItem is not SfChartSeriesInfo series)
        {
            return;
        }

        if (sender is MenuItem menuItem)
        {
            string tag = menuItem.Tag as string;
            if (tag != null)
            {
                if (tag == "RENAME")
                {
                    GeneralTextInputDialog dialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_RenameChartSeries"), series.DisplayName, ResourcesHelper.GetValue("_General_ChartSeriesTitle"), false, true) { Owner = this };
                    if (dialog.ShowDialog() == true)
                    {
                        series.Title = dialog.NewValue;
                        this.ChartSeriesListBox.Items.Refresh();
                    }
                }
                else if (tag == "DELETE")
                {
                    // Annotations are cleared before removal so none stay on the preview.
                    this.PreviewChart.Annotations.Clear();
                    this.GridObjectsList.Remove(series);
                    this.ChartSeriesListBox.Items.Refresh();
                    if (this.GridObjectsList.Count > 0)
                    {
                        int selectedIndex = this.ChartSeriesListBox.SelectedIndex;
                        // Moves the selection to the entry before the old index, never below 0.
                        this.ChartSeriesListBox.SelectedIndex = Math.Max(0, selectedIndex -= 1);
                    }
                    else
                    {
                        // With the last series gone, every axis and legend item comes back from
                        // the copy, undoing removals made for circular series.
                        this.GeneralSettingsList.Clear();
                        this.GeneralSettingsList.AddRange(this._generalSettingsListCopy);
                        this.UpdatePasteButton();
                    }
                }
                else if (tag == "COPY")
                {
                    ClipboardHelper.SetChartSeriesElement(series);
                    this.UpdatePasteButton();
                }
                else if (tag == "DUPLICATE")
                {
                    SfChartSeriesInfo clonedElement = series.Clone() as SfChartSeriesInfo;
                    // The clone goes through AddNewSeries like any new series, so colour and
                    // binding rules apply to it as well.
                    this.AddNewSeries(clonedElement);
                }
                else if (tag == "MOVEUP")
                {
                    // Moves the series one place toward the end of GridObjectsList, unless it is
                    // already last, and keeps it selected.
                    int index = this.GridObjectsList.IndexOf(series);
                    if (index < this.GridObjectsList.Count - 1)
                    {
                        this.GridObjectsList.RemoveAt(index);
                        ++index;
                        this.GridObjectsList.Insert(index, series);
                        this.SelectedInfoObject = series;
                    }
                }
                else if (tag == "MOVEDOWN")
                {
                    // Moves the series one place toward the start of GridObjectsList, unless it is
                    // already first, and keeps it selected.
                    int index = this.GridObjectsList.IndexOf(series);
                    if (index > 0)
                    {
                        this.GridObjectsList.RemoveAt(index);
                        --index;
                        this.GridObjectsList.Insert(index, series);
                        this.SelectedInfoObject = series;
                    }
                }
            }
        }
    }

    private void OnChartSeriesMenuItemButtonClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem)
        {
            string tag = menuItem.Tag as string;
            if (tag != null && tag == "PASTE")
            {
                if (this.CheckForSeriesToPaste(true, out var newSeries))
                {
                    this.AddNewSeries(newSeries);
                }
            }
        }
    }

    private void UpdatePasteButton()
    {
        this.PasteChartSeriesButton.Visibility = this.CheckForSeriesToPaste() ? Visibility.Visible : Visibility.Hidden;
    }

    /// <summary>
    /// Silent form used only to decide whether the paste button is visible.
    /// </summary>
    private bool CheckForSeriesToPaste()
    {
        return CheckForSeriesToPaste(false, out _);
    }

    /// <summary>
    /// A paste is accepted only if the clipboard yields a series and, when the list is not empty,
    /// that series is compatible with the first entry. On failure newSeries is null, and a warning
    /// is shown only when asked for.
    /// </summary>
    private bool CheckForSeriesToPaste(bool showMessageOnError, out SfChartSeriesInfo newSeries)
    {
        if (!ClipboardHelper.TryGetChartSeriesElement(out newSeries) || newSeries == null)
        {
            if (showMessageOnError)
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("EditSfChartSeriesDialog_UnableToReadChartSeriesElementFromClipboard_"));
            newSeries = null;
            return false;
        }

        if (ChartSeriesListBox.Items.Count > 0 && !SfChartHelper.AreCompatibleChartSeriesTypes(ChartSeriesListBox.Items[0] as SfChartSeriesInfo, newSeries))
        {
            if (showMessageOnError)
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("EditSfChartSeriesDialog_PastedChartSeriesIsNotCompatible"));
            newSeries = null;
            return false;
        }

        return true;
    }

    private void OnGeneralSettingsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.UpdatePreviewChart();
    }

    /// <summary>
    /// Applies chart-level model properties and font to the preview without recreating the series,
    /// so it is cheaper than SetPreviewChartSeriesObject.
    /// </summary>
    private void UpdatePreviewChart()
    {
        SfChartInfo chartModel = this.ChartObject;
        if (chartModel == null)
        {
            return;
        }

        ObjectContext.Set(ObjectContextID.ChartModel, chartModel);
        this.PreviewChart.Width = chartModel.Width;
        this.PreviewChart.Height = chartModel.Height;
        this.PreviewChart.UpdateFromModel(chartModel);
        this.PreviewChart.SetFontStyle(chartModel.Font);
    }


    private void OnPasteChartSeriesButtonClick(object sender, RoutedEventArgs e)
    {
        if (this.CheckForSeriesToPaste(true, out var newSeries))
        {
            this.AddNewSeries(newSeries);
        }
    }

    private void OnAddChartSeriesButtonClick(object sender, RoutedEventArgs e)
    {
        this.OpenAdvancedChartSelectionDialog();
    }

    private void OpenAdvancedChartSelectionDialog()
    {
        try
        {
            // Passes the picker the current list as a separate collection, so ChartSeries is not
            // touched before OK.
            SfChartSeriesInfoCollection currentSeries = new SfChartSeriesInfoCollection();
            foreach (InfoObject gridObject in GridObjectsList)
            {
                currentSeries.Add(gridObject as SfChartSeriesInfo);
            }

            // The time-axis flag comes from the first date-time category axis in the settings, and
            // is false when no such axis is listed, for example after circular series removed the
            // axes.
            var dateAxis = this.GeneralSettingsList
                .FirstOrDefault(i => i.ItemObject is SfChartDateTimeCategoryAxisInfo)?.ItemObject as SfChartDateTimeCategoryAxisInfo;
            bool timeAxis = dateAxis?.TimeAxis ?? false;

            SelectAdvancedChartDialog selectAdvancedChartDialog =
                new SelectAdvancedChartDialog(currentSeries, timeAxis) { Owner = this };

            if (selectAdvancedChartDialog.ShowDialog() != true)
            {
                return;
            }

            // The picker returns only a type, so the new series is built with its parameterless
            // constructor.
            SfChartSeriesInfo newSeries =
                Activator.CreateInstance(selectAdvancedChartDialog.SelectedSeries.Type) as SfChartSeriesInfo;
            this.AddNewSeries(newSeries);
        }
        catch (Exception ex)
        {
            throw new MessageException("Was not able to open advanced charts series selection dialog. ", ex);
        }
    }

    /// <summary>
    /// Adds a series with a default colour and inherited bindings, selects it, and drops the axis
    /// settings when a circular type is present.
    /// </summary>
    private void AddNewSeries(SfChartSeriesInfo newSeries)
    {
        try
        {
            // A CustomColors value with no '|' separator gets a palette colour picked by list
            // position mod 7. With 9 series already listed, palette entry 2 is used.
            if (newSeries.CustomColors.Split('|').Length == 1)
            {
                string newColor = UI.DesignerTemplates.PackageThemeService.ChartColors.ColorsList[
                    GridObjectsList.Count % 7];
                SfChartHelper.SetLineColor(newSeries, newColor);
            }

            // Only when every listed series is the same type as the new one does it take Source, X
            // binding and, via reflection, a writable YBindingPath from the first series.
            if (GridObjectsList.Count > 0 && GridObjectsList.All(s => s.GetType() == GridObjectsList.First().GetType()) &&
                GridObjectsList.First().GetType() == newSeries.GetType())
            {
                newSeries.Source = (GridObjectsList.First() as SfChartSeriesInfo).Source;
                newSeries.XBindingPath = (GridObjectsList.First() as SfChartSeriesInfo).XBindingPath;

                var yBindingPathOfNewSeries = newSeries.GetType().GetProperty("YBindingPath");
                var yBindingPathOfFirstSeries = GridObjectsList.First().GetType().GetProperty("YBindingPath");
                if (null != yBindingPathOfNewSeries && yBindingPathOfNewSeries.CanWrite)
                    yBindingPathOfNewSeries.SetValue(newSeries, yBindingPathOfFirstSeries.GetValue(GridObjectsList.First()));
            }

            GridObjectsList.Add(newSeries);
            this.SelectedInfoObject = GridObjectsList.LastOrDefault();
            if (GridObjectsList.Any(s => CircularList.Contains(s.GetType())))
            {
                this.GeneralSettingsList.RemoveAll(s => s.ItemProperty.Name == "PrimaryAxis" || s.ItemProperty.Name == "SecondaryAxis");

            }
        }
        catch (Exception ex)
        {
            throw new MessageException("Was not able to open advanced charts series selection dialog. ", ex);
        }
    }
    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Rewrites the model's series collection in list order, dropping any removed entries.
            this.ChartSeries.Clear();
            foreach (InfoObject gridObject in GridObjectsList)
            {
                this.ChartSeries.Add(gridObject as SfChartSeriesInfo);
            }

            // An empty list keeps the dialog open with an error, and DialogResult is left unset.
            if (this.ChartSeries.Count == 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSfChartSeriesDialog_FirstAddAtLeastOneSeriesToTheList_"));
                return;
            }

            ValidationResultCollection validationMessages = new ValidationResultCollection();
            this.ChartSeries.Validate(validationMessages);
            // Validation messages do not block saving; the user can confirm them, and closing the
            // messages dialog any other way keeps this dialog open.
            if (validationMessages.Count > 0)
            {
                MessagesDialog validationDialog = new MessagesDialog(validationMessages) { Owner = this };
                if (validationDialog.ShowDialog() != true)
                {
                    return;
                }
            }

            // The series with an Interior set are collected first and then have Interior set to
            // null, so it is cleared before the model is handed back.
            SfChartSeriesInfo[] source = this.ChartSeries.Where(c => !c.Interior.IsNullOrEmpty()).ToArray();
            foreach (SfChartSeriesInfo sfChartSeriesInfo in source)
            {
                sfChartSeriesInfo.Interior = null;
            }

            // Writes the settings objects onto the model, as in the preview build; axis entries
            // removed for circular series are not written.
            foreach (ChartSettingItem generalSettingsItem in this.GeneralSettingsList)
            {
                InfoObject infoObject = generalSettingsItem.ItemObject;
                generalSettingsItem.ItemProperty.SetValue(this.ChartObject, infoObject);
            }

            SettingsHelper.SaveBackgroundToggle(this.BackgroundToggle);

            // Setting DialogResult to true closes the dialog and tells the caller to read
            // ChartObject.
            this.DialogResult = true;
        }
        catch (Exception ex)
        {
            throw new MessageException("Something went wrong during saving. ", ex);
        }
    }


    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
    }

    #endregion
}
