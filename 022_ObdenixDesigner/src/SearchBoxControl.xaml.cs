/*
 * Implements a quick-command search box: when its text box gets focus, it builds a flat list of
 * SearchBoxItem entries and opens its popup. The entries come from the project's data elements,
 * the screen tree, the main window commands, the placeable controls and the data-source and
 * variable creators. As the search string changes, the full list (SearchBoxItems) is scored with a
 * simple fuzzy match, and the survivors are published through FilteredSearchBoxItems, which the
 * list box shows. Arrow keys move the selection; Enter or a click returns focus to the designer
 * and queues the chosen item's Action on the dispatcher. Losing focus hides the popup and empties
 * the list, so every new focus rebuilds it from current project state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer;

public partial class SearchBoxControl : INotifyPropertyChanged
{
    /// <summary>
    /// Raised only for FilteredSearchBoxItems; setting SearchString raises no notification.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Setting this re-filters at once and resets the selection to the top hit. Filtering runs over
    /// SearchBoxItems, so it only yields results after CreateSearchItemsAsync has filled that list.
    /// </summary>
    public string SearchString
    {
        get => _searchString;
        set
        {
            _searchString = value;
            FilterSearchBoxItems(value);
            // The selection is reset before the bounds check, so the check below only needs to
            // confirm that row 0 exists before scrolling to it.
            SearchListBox.SelectedIndex = 0;
            if (FilteredSearchBoxItems.Count > 0 && FilteredSearchBoxItems.Count > SearchListBox.SelectedIndex)
            {
                var firstSearchBoxItem = FilteredSearchBoxItems[SearchListBox.SelectedIndex];
                SearchListBox.ScrollIntoView(firstSearchBoxItem);
            }
        }
    }

    /// <summary>
    /// Replaced wholesale, never edited in place, so each filter pass raises a single
    /// PropertyChanged and the bound list box rebinds to the new collection.
    /// </summary>
    public ObservableCollection<SearchBoxItem> FilteredSearchBoxItems
    {
        get => _filteredSearchBoxItems;
        set
        {
            _filteredSearchBoxItems = value;
            OnPropertyChanged(nameof(FilteredSearchBoxItems));
        }
    }

    /// <summary>
    /// Unfiltered candidates for the current focus session; filled by CreateSearchItemsAsync and
    /// cleared on lost focus.
    /// </summary>
    private ObservableCollection<SearchBoxItem> SearchBoxItems { get; set; } = new();

    /// <summary>
    /// Starts empty so the list box has something to bind to before the first build.
    /// </summary>
    private ObservableCollection<SearchBoxItem> _filteredSearchBoxItems = new();

    private string _searchString = string.Empty;

    /// <summary>
    /// DataContext is set to the control itself before InitializeComponent, so the XAML bindings
    /// resolve against these properties from the start.
    /// </summary>
    public SearchBoxControl()
    {
        DataContext = this;
        InitializeComponent();

        // PreviewKeyDown tunnels, so Up, Down, Enter and Escape reach this handler before the
        // focused text box handles them.
        PreviewKeyDown += OnPreviewKeyDown;
    }

    private void CreateDefaultSearchResults()
    {
    }

    /// <summary>
    /// Runs on a worker thread from CreateSearchItemsAsync and only builds objects; the UI-bound
    /// collections are not touched here. The order of the AddRange calls sets the order of
    /// equal-scoring results, because the later sort is stable.
    /// </summary>
    private List<SearchBoxItem> CreateSearchItemsList(
        MainWindowViewModel vm,
        TreeViewNodeItem screens,
        TreeViewNodeItem dataRoot,
        TreeViewNodeItem variableRoot,
        TreeViewNodeItem resourceRoot)
    {
        List<SearchBoxItem> items = new();

        items.AddRange(AddExistingDatasources());
        items.AddRange(AddCreateVariableListAndDatasource(vm));
        items.AddRange(AddCreateResources(vm, resourceRoot));
        items.AddRange(AddNewDatasources(vm, dataRoot));
        items.AddRange(AddNewVariables(vm, variableRoot));
        items.AddRange(AddNewControls());
        items.AddRange(AddCommandBarItems(vm));
        items.AddRange(AddNewScripts());
        items.AddRange(AddScreens(vm, screens));
        return items;
    }

    /// <summary>
    /// Rebuilds the candidate list in three steps: read the tree roots on the UI thread, build the
    /// items off-thread, then publish the result back on the UI thread.
    /// </summary>
    public async Task CreateSearchItemsAsync()
    {
        // Yielding first lets the caller, such as the focus handler, finish before the rebuild
        // starts.
        await Task.Yield();

        // The view model and tree roots are read here, on the calling thread, and handed to the
        // worker as arguments, so the worker does not read them from MainWindow itself.
        var vm = MainWindow.Current.ViewModel;
        var screens = MainWindow.Current.GetScreenRoot();
        var dataRoot = MainWindow.Current.GetDataRoot();
        var variableRoot = MainWindow.Current.GetVariableRoot();
        var resourceRoot = MainWindow.Current.GetResourceRoot();

        List<SearchBoxItem> newItems = null;
        // Cleared before the build, so the list stays empty rather than stale while the worker
        // runs.
        SearchBoxItems.Clear();

        // ConfigureAwait(true) resumes on the captured context, so the additions below, which
        // raise change notifications to bound UI, happen back on the UI thread.
        await Task.Run(() =>
        {
            newItems = CreateSearchItemsList(vm, screens, dataRoot, variableRoot, resourceRoot);
        }).ConfigureAwait(true);

        SearchBoxItems.AddRange(newItems);
        // From here FilteredSearchBoxItems and SearchBoxItems are the same instance until the
        // first filter pass replaces it. Until then, clearing one clears the other.
        FilteredSearchBoxItems = SearchBoxItems;
        SearchListBox.SelectedIndex = 0;
    }

    /// <summary>
    /// Keyboard navigation over the filtered list; the selected index is the shared cursor for
    /// Enter and for scrolling.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Escape only moves focus to the designer; the popup closes through the text box's
        // lost-focus handler.
        if (e.Key == Key.Escape)
        {
            Close();
        }
        else if (e.Key == Key.Up)
        {
            // Stops at row 0; with index 3, Up selects 2 and scrolls that row into view.
            if (SearchListBox.SelectedIndex > 0)
            {
                SearchListBox.SelectedIndex--;

                var firstSearchBoxItem = FilteredSearchBoxItems[SearchListBox.SelectedIndex];
                SearchListBox.ScrollIntoView(firstSearchBoxItem);
            }
        }
        else if (e.Key == Key.Down)
        {
            // Bounded by the list box's own item count, so Down on the last row does nothing.
            if (SearchListBox.SelectedIndex < SearchListBox.Items.Count - 1)
            {
                SearchListBox.SelectedIndex++;

                var firstSearchBoxItem = FilteredSearchBoxItems[SearchListBox.SelectedIndex];
                SearchListBox.ScrollIntoView(firstSearchBoxItem);
            }
        }
        else if (e.Key == Key.Enter)
        {
            // Guards the indexer when nothing matches the current search.
            if (FilteredSearchBoxItems.Count > 0)
            {
                var index = SearchListBox.SelectedIndex;
                // The item is read before Close, because the focus change in Close runs the
                // lost-focus handler. That handler clears SearchBoxItems, which may be the very
                // collection being indexed.
                var firstSearchBoxItem = FilteredSearchBoxItems[index];
                if (firstSearchBoxItem != null)
                {
                    // Close is called again inside ApplySearch; moving focus to the designer twice
                    // has no further effect here.
                    Close();
                    ApplySearch(firstSearchBoxItem);
                }
            }
        }
    }

    /// <summary>
    /// Moving focus to the designer takes it from the search text box, so SearchTextBox_OnLostFocus
    /// hides the adorner and resets the text and items.
    /// </summary>
    private void Close()
    {
        MainWindow.Current.Designer.Focus();
    }

    /// <summary>
    /// Shared by the Enter key and a mouse press on a list item; a null item, such as a row without
    /// a SearchBoxItem context, is ignored.
    /// </summary>
    private void ApplySearch(SearchBoxItem item)
    {
        if (item == null)
        {
            return;
        }

        // The action is queued, not run inline, so it runs after the current input event and the
        // focus change from Close have been processed.
        Dispatcher.InvokeAsync(() => { item.Action.Invoke(); });

        Close();
    }

    /// <summary>
    /// Returns a coarse match score: 1000 when the needle is a substring, 500 when its characters
    /// appear in order with gaps, and 0 otherwise. For example, "adsc" against "add screen" is no
    /// substring, but it finds a at 0, d at 1, s at 4 and c at 5, giving 500.
    /// </summary>
    private int FuzzySearch(string needle, string haystack, bool ignoreCaseAndTrim = true)
    {
        if (ignoreCaseAndTrim)
        {
            // Lowercasing uses the current culture; trimming means surrounding spaces in the typed
            // text never block a match.
            needle = needle.ToLower().Trim();
            haystack = haystack.ToLower().Trim();
        }

        // An empty needle is contained in every string, so an empty search scores every item 1000
        // and keeps the whole list.
        if (haystack.Contains(needle))
        {
            return 1000;
        }

        var hlen = haystack.Length;
        var nlen = needle.Length;

        // A needle longer than the haystack cannot be a subsequence of it, so the scan is skipped.
        if (nlen > hlen)
        {
            return 0;
        }

        // j is never reset between needle characters, so each match must come after the previous
        // one; "ba" against "ab" finds b at 1 but then has no a left, and returns 0.
        int j = 0;
        for (int i = 0; i < nlen; i++)
        {
            var nch = needle[i];
            var found = false;

            while (j < hlen)
            {
                if (haystack[j++] == nch)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                return 0;
            }
        }

        // All needle characters were found in order; the score does not reflect gap sizes, so
        // every subsequence hit ties at 500.
        return 500;
    }

    /// <summary>
    /// Scores each item by its best field, drops items with no match and sorts the rest by score.
    /// OrderBy is stable, so equal scores keep their build order.
    /// </summary>
    private void FilterSearchBoxItems(string searchString)
    {
        // The fields are the name, every alternate text and the description, when it is not empty.
        // One strong field is enough: a 1000 on any alternate text outranks a 500 on the name.
        var query =
            from item in SearchBoxItems
            let scores = new List<string>() { item.Name }
                .Concat(item.AltTexts)
                .Concat(item.Description.IsNullOrEmpty() ? Array.Empty<string>() : new[] { item.Description })
                .Select(s => FuzzySearch(searchString, s))
            let maxScore = scores.Max()
            where maxScore > 0
            orderby maxScore descending
            select item;

        // A new collection is assigned, not refilled, so SearchBoxItems, which the query
        // enumerates, is never the target of the writes.
        FilteredSearchBoxItems =
            new ObservableCollection<SearchBoxItem>(query);
    }

    /// <summary>
    /// Each focus shows the popup at once and then rebuilds the list, so entries reflect the
    /// project as it is when the box is opened.
    /// </summary>
    private void SearchTextBox_OnGotFocus(object sender, RoutedEventArgs e)
    {
        // Queued on the dispatcher so the focus event completes first. The scroll waits until the
        // rebuild has finished and the index has been reset to 0.
        Dispatcher.InvokeAsync(async () =>
        {
            AdornedControl.ShowAdorner();
            await CreateSearchItemsAsync().ConfigureAwait(true);
            if (FilteredSearchBoxItems.Count > 0 && FilteredSearchBoxItems.Count > SearchListBox.SelectedIndex)
            {
                SearchListBox.ScrollIntoView(FilteredSearchBoxItems[SearchListBox.SelectedIndex]);
            }
        });
    }

    /// <summary>
    /// Resets per-session state: the popup, the typed text and the candidate list. Because of this,
    /// the items must be rebuilt on the next focus.
    /// </summary>
    private void SearchTextBox_OnLostFocus(object sender, RoutedEventArgs e)
    {
        AdornedControl.HideAdorner();
        SearchTextBox.Text = string.Empty;
        SearchBoxItems.Clear();
    }

    /// <summary>
    /// Offers one "edit" entry per existing data element. Variable-like elements (string, boolean,
    /// number) get their type name wrapped in the variable description template; all others show
    /// the bare type name.
    /// </summary>
    private List<SearchBoxItem> AddExistingDatasources()
    {
        List<SearchBoxItem> items = new();

        // ToList takes a snapshot, so the loop walks a fixed copy of the elements.
        foreach (var element in ObdenixProject.Package.Data.Elements.ToList())
        {
            var name = element.Name;
            var type = string.Empty;

            if (element is ObdenixStringElementInfo or ObdenixBooleanElementInfo or ObdenixNumberElementInfo)
            {
                type = ResourcesHelper.GetValue("SearchBoxDialog_0_variable", element.ToTypeName());
            }
            else
            {
                type = element.ToTypeName();
            }

            items.Add(new SearchBoxItem()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_Edit_0", name),
                IconName = element.GetDisplayIcon(),
                Description = type,
                Action = () =>
                {
                    // Resolved when the entry is chosen, not when it is built: if no tree item
                    // with that name exists by then, nothing happens.
                    var vm = MainWindow.Current.ViewModel;
                    var item = MainWindow.Current.GetDataOrVariableOrQueryItem(name);
                    if (item != null)
                    {
                        // Query elements open the query editor; every other element type opens the
                        // data editor.
                        if (element is QueryListElementInfo)
                        {
                            vm.EditQueryCommandExecuted.Invoke(this, new TreeViewItemEventArgs(item));
                        }
                        else
                        {
                            vm.EditDataCommandExecuted.Invoke(this, new TreeViewItemEventArgs(item));
                        }
                    }
                }
            });
        }

        return items;
    }

    private List<SearchBoxItem> AddNewScripts()
    {
        List<SearchBoxItem> items = new();
        return items;
    }

    /// <summary>
    /// One fixed "add screen" entry, plus seven actions for each child of the screen tree root. The
    /// actions receive the tree node, not the ScreenInfo, while the titles are read from ScreenInfo
    /// at build time.
    /// </summary>
    private List<SearchBoxItem> AddScreens(MainWindowViewModel vm, TreeViewNodeItem screens)
    {
        List<SearchBoxItem> items = new();

        items.Add(new SearchBoxItem()
        {
            Name = ResourcesHelper.GetValue("SearchBoxDialog_AddScreen"),
            IconName = "pb_icon_add",
            Description = ResourcesHelper.GetValue("SearchBoxDialog_NewScreen"),
            Action = () => { vm.AddScreenCommand.Execute(null); }
        });

        foreach (object screen in screens.Children)
        {
            // Each child is expected to be a TreeViewNodeItem whose Object is a ScreenInfo; its
            // Title is used in every label below.
            var screenInfo = (screen as TreeViewNodeItem).Object as ScreenInfo;

            items.AddRange(new List<SearchBoxItem>()
            {
                new()
                {
                    Name = ResourcesHelper.GetValue("SearchBoxDialog_Rename_0", screenInfo.Title),
                    IconName = "pb_icon_rename",
                    Description = ResourcesHelper.GetValue("SearchBoxDialog_Screen"),
                    Action = () => { vm.EditScreenNameCommandExecuted.Invoke(this, new TreeViewItemEventArgs(screen)); }
                },
                new()
                {
                    Name = ResourcesHelper.GetValue("SearchBoxDialog_EnableDisable_0", screenInfo.Title),
                    IconName = "pb_icon_shutdown",
                    Description = ResourcesHelper.GetValue("SearchBoxDialog_Screen"),
                    Action = () => { vm.EnableDisableScreenCommandExecuted.Invoke(this, new TreeViewItemEventArgs(screen)); }
                },
                new()
                {
                    Name = ResourcesHelper.GetValue("SearchBoxDialog_Copy_0", screenInfo.Title),
                    IconName = "pb_icon_copy",
                    Description = ResourcesHelper.GetValue("SearchBoxDialog_Screen"),
                    Action = () =>
                    {
                        vm.DuplicateScreenToClipboardCommandExecuted.Invoke(this, new TreeViewItemEventArgs(screen));
                    }
                },
                new()
                {
                    Name = ResourcesHelper.GetValue("SearchBoxDialog_Delete_0", screenInfo.Title),
                    IconName = "pb_icon_bin",
                    Description = ResourcesHelper.GetValue("SearchBoxDialog_Screen"),
                    Action = () => { vm.DeleteScreenCommandExecuted.Invoke(this, new TreeViewItemEventArgs(screen)); }
                },
                new()
                {
                    Name = ResourcesHelper.GetValue("SearchBoxDialog_Duplicate_0", screenInfo.Title),
                    IconName = "pb_icon_duplicate",
                    Description = ResourcesHelper.GetValue("SearchBoxDialog_Screen"),
                    Action = () => { vm.DuplicateScreenCommandExecuted.Invoke(this, new TreeViewItemEventArgs(screen)); }
                },
                new()
                {
                    Name = ResourcesHelper.GetValue("SearchBoxDialog_DuplicateOnlyLockedControlsFor_0", screenInfo.Title),
                    IconName = "pb_icon_duplicate",
                    Description = ResourcesHelper.GetValue("SearchBoxDialog_Screen"),
                    Action = () =>
                    {
                        vm.DuplicateScreenOnlyFixedControlsCommandExecuted.Invoke(this,
                            new TreeViewItemEventArgs(screen));
                    }
                },
                new()
                {
                    Name = ResourcesHelper.GetValue("SearchBoxDialog_EditActivationScriptFor_0", screenInfo.Title),
                    IconName = "pb_icon_script",
                    Description = ResourcesHelper.GetValue("SearchBoxDialog_Screen"),
                    Action = () => { vm.EditActivationScriptCommandExecuted.Invoke(this, new TreeViewItemEventArgs(screen)); }
                }
            });
        }
        return items;
    }

    /// <summary>
    /// Main window commands, sixteen entries in all. None sets Description, so these match only on
    /// their name and any alternate texts.
    /// </summary>
    private List<SearchBoxItem> AddCommandBarItems(MainWindowViewModel vm)
    {
        List<SearchBoxItem> items = new()
        {
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_CreateNewVisualization"),
                IconName = "pb_icon_file_empty",
                Action = () => { vm.NewCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_OpenExistingVisualization"),
                IconName = "pb_icon_folder",
                Action = () => { vm.OpenFromFileCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_SaveAs"),
                IconName = "pb_icon_save_as",
                Action = () => { vm.SaveAsCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ManageObdenixBox"),
                IconName = "pb_icon_product_box",
                Action = () => { vm.ManageCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ManageObdenixEdgeBox"),
                IconName = "pb_icon_product_edge",
                Action = () => { vm.ManageEdgeCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ManageObdenixHub"),
                IconName = "pb_icon_product_hub",
                Action = () => { vm.EditObdenixHubInfoCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_AboutObdenix"),
                IconName = "pb_icon_info",
                Action = () => { vm.AboutCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_UpdateDesigner"),
                IconName = "pb_icon_update",
                Action = () => { vm.UpdateCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_EditProxyAuthenticationSettings"),
                IconName = "pb_icon_web",
                Action = () => { vm.EditProxySettingsCommand.Execute(null); }
            },
            new SearchBoxItem()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ShowProjectInfo"),
                IconName = "pb_icon_info",
                Action = () => { vm.EditManifestCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ManageFlows"),
                IconName = "pb_icon_flows",
                Action = () => { vm.ManageFlowsCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ManageCertificates"),
                IconName = "pb_icon_certificate",
                Action = () => { vm.ManageCertificatesCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ShowConnections"),
                IconName = "pb_icon_connection",
                Action = () => { vm.ShowConnectionManagerCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_Fonts"),
                IconName = "pb_icon_font",
                Action = () => { vm.FontManageCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ProjectColors"),
                IconName = "pb_icon_colors",
                Action = () => { vm.ProjectColorsCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_Preview"),
                IconName = "pb_icon_play",
                Action = () => { vm.PreviewCommand.Execute(null); }
            }
        };

        return items;
    }

    /// <summary>
    /// Builds one "add control" entry for each listed control type, in this order. Each ControlInfo
    /// is created on the worker thread during the list build.
    /// </summary>
    private List<SearchBoxItem> AddNewControls()
    {
        // Entries without a factory add the very instance created here. The step viewer passes a
        // factory, so its model is created when the entry is chosen.
        List<SearchBoxItem> items = new()
        {
            GetSingleControl(new TextBlockInfo()),
            GetSingleControl(new RectangleInfo()),
            GetSingleControl(new LineInfo()),
            GetSingleControl(new IconViewInfo()),
            GetSingleControl(new EllipseInfo()),
            GetSingleControl(new TrianglePathInfo()),
            GetSingleControl(new PentagonPathInfo()),
            GetSingleControl(new OctagonPathInfo()),
            GetSingleControl(new HexagonPathInfo()),
            GetSingleControl(new SfChartInfo()),
            GetSingleControl(new SfLinearGaugeInfo()),
            GetSingleControl(new SfCircularGaugeInfo()),
            GetSingleControl(new SignalBlockInfo()),
            GetSingleControl(new TimelineGridInfo()),
            GetSingleControl(new ExcelViewerInfo()),
            GetSingleControl(new ListView2Info(true)),
            GetSingleControl(new TableGridInfo()),
            GetSingleControl(new TileView2Info(true)),
            GetSingleControl(new TileInfo()),
            GetSingleControl(new ButtonInfo()),
            GetSingleControl(new TextBoxInfo()),
            GetSingleControl(new ComboBoxInfo()),
            GetSingleControl(new SfDatePickerInfo()),
            GetSingleControl(new SfTimePickerInfo()),
            GetSingleControl(new SchedulerInfo()),
            GetSingleControl(new ToggleSwitchInfo()),
            GetSingleControl(new CheckBoxInfo()),
            GetSingleControl(new RadioButtonInfo()),
            GetSingleControl(new SliderInfo()),
            GetSingleControl(new ImageInfo()),
            GetSingleControl(new PDFViewerInfo()),
            GetSingleControl(new VideoInfo()),
            GetSingleControl(new RichTextInfo()),
            GetSingleControl(new DrawingAreaInfo()),
            GetSingleControl(new QRCodeInfo()),
            GetSingleControl(new WebViewInfo()),
            GetSingleControl(new TextTickerInfo()),
            GetSingleControl(new StepViewerInfo(), Controls.StepViewerItem.CreateModel)
        };
        return items;
    }

    /// <summary>
    /// Creation and cleanup commands for data flows and unused items; these four entries carry no
    /// description.
    /// </summary>
    private List<SearchBoxItem> AddCreateVariableListAndDatasource(MainWindowViewModel vm)
    {
        List<SearchBoxItem> items = new()
        {
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_AddDataflow"),
                IconName = "pb_icon_file",
                Action = () => { vm.AddQueryOnTopCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ShowUnusedVariables"),
                IconName = "pb_icon_find_unused",
                Action = () => { vm.ShowUnusedVariablesCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ShowUnusedResources"),
                IconName = "pb_icon_find_unused",
                Action = () => { vm.ShowUnusedResourcesCommand.Execute(null); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_ShowUnusedDataSources"),
                IconName = "pb_icon_find_unused",
                Action = () => { vm.ShowUnusedDataElementsCommand.Execute(null); }
            }
        };

        return items;
    }

    /// <summary>
    /// Resource creators; every command receives the resource tree root as its parameter, so the
    /// new resource goes under that node.
    /// </summary>
    private List<SearchBoxItem> AddCreateResources(MainWindowViewModel vm, TreeViewNodeItem resourceRoot)
    {
        List<SearchBoxItem> items = new()
        {
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_AddLocalResource"),
                IconName = "pb_icon_screen",
                Action = () => { vm.AddResourceCommand.Execute(resourceRoot); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_AddNetworkShareResource"),
                IconName = "pb_datasource_domain",
                Action = () => { vm.AddNetworkShareFileDirectResourceCommand.Execute(resourceRoot); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_AddWebResource"),
                IconName = "pb_icon_web",
                Action = () => { vm.AddUrlResourceCommand.Execute(resourceRoot); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_AddDropboxResource"),
                IconName = "pb_icon_dropbox",
                Description = "Cloud",
                Action = () => { vm.AddDropboxResourceCommand.Execute(resourceRoot); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_AddGoogleDriveResource"),
                Description = "Cloud",
                IconName = "pb_icon_google_drive",
                Action = () => { vm.AddGoogleDriveResourceCommand.Execute(resourceRoot); }
            },
            new()
            {
                Name = ResourcesHelper.GetValue("SearchBoxDialog_AddOffice365Resource"),
                IconName = "pb_icon_microsoft_365",
                Description = "Cloud",
                Action = () => { vm.AddOffice365ResourceCommand.Execute(resourceRoot); }
            },
        };
        return items;
    }

    /// <summary>
    /// A generic "add data source" entry first, then one entry per data-source kind. Each kind's
    /// label comes from a resource key and its icon from a fresh element instance; all commands get
    /// the data tree root.
    /// </summary>
    private List<SearchBoxItem> AddNewDatasources(MainWindowViewModel vm, TreeViewNodeItem dataRoot)
    {
        List<SearchBoxItem> items = new()
        {
            new()
            {
                // The key is translated twice, first inside the argument and then inside
                // CreateAddDatasourceString. When that second lookup returns null, the translated
                // text is passed through unchanged.
                Name = CreateAddDatasourceString(ResourcesHelper.GetValue("MainWindow_AddDataSource")),
                IconName = "pb_icon_add",
                Description = ResourcesHelper.GetValue("SearchBoxDialog_NewDataSource"),
                Action = () => { vm.AddDatasourceCommand.Execute(dataRoot); }
            },

            GetSingleDatasource(new TimeElementInfo(), () => { vm.AddTimeCommand.Execute(dataRoot); },
                "_General_Time"),

            GetSingleDatasource(new FeedListElementInfo(),
                () => { vm.AddFeedDataCommand.Execute(dataRoot); },
                "MainWindow_Feed"),
            GetSingleDatasource(new CsvListElementInfo(),
                () => { vm.AddCSVDataCommand.Execute(dataRoot); },
                "General_Csv"),
            GetSingleDatasource(new NetworkFilesListElementInfo(),
                () => { vm.AddNetworkFilesDataCommand.Execute(dataRoot); },
                "MainWindow_NetworkShareFiles"),
            GetSingleDatasource(new JSonListElementInfo(),
                () => { vm.AddJSonDataCommand.Execute(dataRoot); },
                "General_Json"),
            GetSingleDatasource(new ODataListElementInfo(),
                () => { vm.AddOdataDataCommand.Execute(dataRoot); },
                "General_OData"),
            GetSingleDatasource(new XmlListElementInfo(),
                () => { vm.AddXmlDataCommand.Execute(dataRoot); },
                "General_Xml"),
            GetSingleDatasource(new MailListElementInfo(),
                () => { vm.AddMailDataCommand.Execute(dataRoot); },
                "MainWindow_Mail"),
            GetSingleDatasource(new WebpageListElementInfo(),
                () => { vm.AddWebpageDataCommand.Execute(dataRoot); },
                "MainWindow_WebpageTable"),
            GetSingleDatasource(new MicrosoftCalendarList2ElementInfo(),
                () => { vm.AddMicrosoftCalendarDataCommand.Execute(dataRoot); },
                "MainWindow_MicrosoftCalendar"),
            GetSingleDatasource(new MicrosoftTeamsListElementInfo(),
                () => { vm.AddMicrosoftTeamsDataCommand.Execute(dataRoot); },
                "General_Teams"),
            GetSingleDatasource(new MicrosoftSharepointListElementInfo(),
                () => { vm.AddMicrosoftSharepointDataCommand.Execute(dataRoot); },
                "General_SharepointList"),
            GetSingleDatasource(new MicrosoftOutlookListElementInfo(),
                () => { vm.AddMicrosoftOutlookDataCommand.Execute(dataRoot); },
                "General_Outlook"),
            GetSingleDatasource(new MicrosoftToDoListElementInfo(),
                () => { vm.AddMicrosoftToDoDataCommand.Execute(dataRoot); },
                "General_To_Do"),
            GetSingleDatasource(new SapListElementInfo(),
                () => { vm.AddSapDataCommand.Execute(dataRoot); },
                "General_Sap"),
            GetSingleDatasource(new SqlServerNativeListElementInfo(),
                () => { vm.AddSqlServerNativeDataCommand.Execute(dataRoot); },
                "General_SqlServer"),
            GetSingleDatasource(new OracleListElementInfo(),
                () => { vm.AddOracleServerDataCommand.Execute(dataRoot); },
                "General_OracleServer"),
            GetSingleDatasource(new GenericOdbcListElementInfo(),
                () => { vm.AddOdbcDataCommand.Execute(dataRoot); },
                "General_Odbc"),
            GetSingleDatasource(new ExcelListElementInfo(),
                () => { vm.AddExcelDataCommand.Execute(dataRoot); },
                "General_Excel"),
            GetSingleDatasource(new GoogleSpreadsheetElementInfo(),
                () => { vm.AddGoogleSpreadsheetDataCommand.Execute(dataRoot); },
                "General_GoogleSheet"),
            GetSingleDatasource(new AzureIoTHubListElementInfo(),
                () => { vm.AddAzureIoTHubDataCommand.Execute(dataRoot); },
                "MainWindow_AzureIoTHub"),
            GetSingleDatasource(new AzureEventHubListElementInfo(),
                () => { vm.AddAzureEventHubDataCommand.Execute(dataRoot); },
                "MainWindow_AzureEventHub"),
            GetSingleDatasource(new MqttListElementInfo(),
                () => { vm.AddMQTTDataCommand.Execute(dataRoot); },
                "_General_MQTT"),

            GetSingleDatasource(new OpcUaListElementInfo(),
                () => { vm.AddOpcUADataCommand.Execute(dataRoot); },
                "General_OpcUa"),
            GetSingleDatasource(new ModbusListElementInfo(),
                () => { vm.AddModbusDataCommand.Execute(dataRoot); },
                "General_Modbus"),
            GetSingleDatasource(new S7ListElementInfo(),
                () => { vm.AddS7DataCommand.Execute(dataRoot); },
                "General_SiemensS7"),
            GetSingleDatasource(new MitsubishiListElementInfo(),
                () => { vm.AddMitsubishiDataCommand.Execute(dataRoot); },
                "General_Mitsubishi"),
            GetSingleDatasource(new RockwellListElementInfo(),
                () => { vm.AddRockwellDataCommand.Execute(dataRoot); },
                "General_Rockwell"),
            GetSingleDatasource(new BeckhoffListElementInfo(),
                () => { vm.AddBeckhoffDataCommand.Execute(dataRoot); },
                "General_Beckhoff"),
            GetSingleDatasource(new BacNetListElementInfo(),
                () => { vm.AddBacNetDataCommand.Execute(dataRoot); },
                "General_BacNet"),
            GetSingleDatasource(new EdgeListElementInfo(),
                () => { vm.AddEdgeDataCommand.Execute(dataRoot); },
                "_General_ObdenixEdge"),
            GetSingleDatasource(new ObdenixDsListElementInfo(),
                () => { vm.AddObdenixDataCommand.Execute(dataRoot); },
                "_General_ObdenixBox"),
            GetSingleDatasource(new ObdenixHUBListElementInfo(),
                () => { vm.AddObdenixHUBDataCommand.Execute(dataRoot); },
                "General_ObdenixHubList"),
            GetSingleDatasource(new ObdenixHUBFilesListElementInfo(),
                () => { vm.AddObdenixHUBFilesCommand.Execute(dataRoot); },
                "General_ObdenixHubFiles"),
        };
        return items;
    }

    /// <summary>
    /// Two variable creators, list and single, both placed under the variable tree root.
    /// </summary>
    private List<SearchBoxItem> AddNewVariables(MainWindowViewModel vm, TreeViewNodeItem variableRoot)
    {
        List<SearchBoxItem> items = new()
        {
            new()
            {
                Name = CreateAddDatasourceString(ResourcesHelper.GetValue("SearchBoxDialog_ListVariable")),
                IconName = new ObdenixListElementInfo().GetDisplayIcon(),
                Description = ResourcesHelper.GetValue("SearchBoxDialog_NewVariable"),
                Action = () => { vm.AddListVariableDataCommand.Execute(variableRoot); }
            },
            new()
            {
                Name = CreateAddDatasourceString(ResourcesHelper.GetValue("SearchBoxDialog_SingleVariable")),
                IconName = "pb_icon_variable",
                Description = ResourcesHelper.GetValue("SearchBoxDialog_NewVariable"),
                Action = () => { vm.AddSingleVariableDataCommand.Execute(variableRoot); }
            }
        };

        return items;
    }

    /// <summary>
    /// The label comes from LocalizedDisplayNameAttribute on the concrete type only, since inherit
    /// is false; without the attribute, a null name goes into the "add" template.
    /// </summary>
    private SearchBoxItem GetSingleControl(ControlInfo controlInfo, Func<ControlInfo> factory = null)
    {
        var attr = controlInfo.GetType().GetCustomAttributes(typeof(Localization.LocalizedDisplayNameAttribute), false)
            .Cast<Localization.LocalizedDisplayNameAttribute>().FirstOrDefault();

        return new SearchBoxItem
        {
            Name = CreateAddControlString(attr?.DisplayName),
            IconName = controlInfo.GetDisplayIcon(),
            Description = ResourcesHelper.GetValue("SearchBoxDialog_NewControl"),
            Action = () =>
            {
                // The factory result is null-checked, so a factory may decline to produce a
                // control; the fallback path passes controlInfo unchecked.
                var control = factory is null ? controlInfo : factory();
                if (control is not null)
                    MainWindow.Current.Designer.AddControl(control);
            }
        };
    }

    /// <summary>
    /// The element instance is used only for its icon; the action passed in does the real creation.
    /// </summary>
    private SearchBoxItem GetSingleDatasource(DataElementInfo dataElementInfo, Action action, string name = null)
    {
        return new SearchBoxItem()
        {
            Name = CreateAddDatasourceString(name),
            IconName = dataElementInfo.GetDisplayIcon(),
            Description = ResourcesHelper.GetValue("SearchBoxDialog_NewDataSource"),
            Action = action
        };
    }

    private string CreateAddControlString(string controlName)
    {
        return ResourcesHelper.GetValue("SearchBoxDialog_Add_0", controlName);
    }

    /// <summary>
    /// A name that is a resource key is translated first; if the lookup yields null, the raw text
    /// is used. Either way, the result is wrapped in the "add" template.
    /// </summary>
    private string CreateAddDatasourceString(string datasourceName)
    {
        string translation = ResourcesHelper.GetValue(datasourceName) ?? datasourceName;
        return ResourcesHelper.GetValue("SearchBoxDialog_Add_0", translation);
    }

    /// <summary>
    /// Clicking anywhere in the control other than inside the search text box or the result list
    /// closes the search.
    /// </summary>
    private void SearchBoxDialog_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        // The position is taken relative to the sender but hit-tested against this control, so the
        // two elements are assumed to share coordinates.
        var point = e.GetPosition(sender as UIElement);
        var hitTestResult = VisualTreeHelper.HitTest(this, point);
        if (hitTestResult is null)
        {
            Close();
            return;
        }

        var originalSource = hitTestResult.VisualHit;
        // Ancestor lookups from the hit visual, so a click on any part of a list row or of the
        // text box counts as inside.
        var textBox = originalSource.TryFindParent<TextBox>();
        var listbox = originalSource.TryFindParent<ListBox>();

        if (textBox is null && listbox is null)
        {
            Close();
        }
    }

    /// <summary>
    /// Queued focus on the text box; the resulting GotFocus is what builds the list and shows the
    /// popup.
    /// </summary>
    public void OpenQuickMenu()
    {
        Dispatcher.InvokeAsync(async () =>
        {
            SearchTextBox.Focus();
        });
    }

    private void ListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Wired to list rows: a press runs the row's item immediately, without waiting for the button
    /// to be released.
    /// </summary>
    private void ListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not ListBoxItem lbItem)
        {
            return;
        }

        // A row whose DataContext is not a SearchBoxItem gives null, and ApplySearch ignores it.
        var context = lbItem.DataContext as SearchBoxItem;
        ApplySearch(context);
    }

    /// <summary>
    /// The watermark is shown only while the text box is empty; any typed character hides it.
    /// </summary>
    private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        WatermarkText.Visibility = sender is TextBox textBox && textBox.Text.IsNullOrEmpty() ? Visibility.Visible : Visibility.Collapsed;
    }
}
