/*
 * Builds a WPF dialog that lists every place a named data source is used: controls grouped by
 * screen, scripts, queries, data elements, flows, and conditional formatting on screens and
 * controls. The constructor stores the supplied collections, replacing each null with an empty
 * one, and makes the window its own DataContext so the markup can read DataSource and Description.
 * OnLoaded then fills one panel per category with rows made of an icon and a link button whose Tag
 * holds the referenced item. Clicking a link takes the main window to that item and closes this
 * dialog, unless Ctrl alone was held at click time. After a successful flow edit with Ctrl held,
 * the flow list is reloaded from the package and its panel is rebuilt.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PIC = System.Globalization.CultureInfo;
using RES = Obdenix.ResourcesHelper;


namespace Obdenix.Designer
{
    /// <summary>
    /// Interaktionslogik für ShowReferencesDialog.xaml
    /// </summary>
    public partial class ShowReferencesDialog : Controls.ObdenixWindow, IComponentConnector
    {
        /// <summary>
        /// Maps each screen to its controls that use the source. AddControls writes one header per
        /// key, then one row per control, in the dictionary's enumeration order.
        /// </summary>
        private Dictionary<ScreenInfo, List<ControlInfo>> _screenControlsMap;
        private List<ScriptInfo> _scripts;
        private List<QueryListElementInfo> _queries;
        private List<DataElementInfo> _dataSources;
        /// <summary>
        /// This is the only list replaced after construction. OnLinkButtonClickForFlow reloads it
        /// after a successful edit.
        /// </summary>
        private List<FlowInfo> _flows;
        /// <summary>
        /// Screens and controls whose conditional formatting uses the source. Both go into
        /// ConditionalFormattingPanel and share one click handler, which tells them apart by the
        /// type of the Tag.
        /// </summary>
        private List<ScreenInfo> _conditionalFormattingScreens;
        private List<ControlInfo> _conditionalFormattingControls;

        /// <summary>
        /// The title for the data source
        /// </summary>
        public string DataSource { get; set; }


        /// <summary>
        /// A short description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Every collection parameter is optional, and null becomes an empty collection so the Add
        /// methods can enumerate without checks. An empty collection just leaves its panel without
        /// rows. dataSource is both the displayed title and, later, the key used to find the data
        /// element when flows are refreshed.
        /// </summary>
        internal ShowReferencesDialog(
            string dataSource,
            Dictionary<ScreenInfo, List<ControlInfo>> screenControlsMap = null,
            List<ScriptInfo> scripts = null,
            List<QueryListElementInfo> queries = null,
            List<DataElementInfo> dataSources = null,
            List<FlowInfo> flows = null,
            List<ScreenInfo> conditionalFormattingScreens = null,
            List<ControlInfo> conditionalFormattingControls = null)
        {
            // This creates the named panels from the markup, which the Add methods fill later in
            // OnLoaded.
            InitializeComponent();
            _screenControlsMap = screenControlsMap ?? new Dictionary<ScreenInfo, List<ControlInfo>>();
            _scripts = scripts ?? new List<ScriptInfo>();
            _queries = queries ?? new List<QueryListElementInfo>();
            _dataSources = dataSources ?? new List<DataElementInfo>();
            _flows = flows ?? new List<FlowInfo>();
            _conditionalFormattingScreens = conditionalFormattingScreens ?? new List<ScreenInfo>();
            _conditionalFormattingControls = conditionalFormattingControls ?? new List<ControlInfo>();
            DataSource = dataSource;
            // The localized resource text is formatted with the data source name as its argument.
            Description = RES.GetValue("General_SectionReferencesDesc_0", dataSource);
            DataContext = this;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Each Add method only appends children to its own panel. That is why the flow refresh
            // clears FlowsPanel before calling AddFlows again.
            WindowExtensions.TryRun(this, () =>
            {
                AddControls();
                AddScripts();
                AddQueries();
                AddDataSources();
                AddFlows();
                AddConditionalFormatting();
            });
        }


        /// <summary>
        /// Do Something when the Ok button is clicked.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AddControls()
        {
            // Counts the headers written so far. Every header after the first gets a margin of 8
            // above and below, while the first stays flush with the top of the panel.
            var first = 0;
            // TryFindResource gives null for a missing key, and the as cast keeps it null. A null
            // Style leaves the element with its default look.
            var headerStyle = Application.Current.TryFindResource("H3TextBlock") as Style;
            var buttonStyle = Application.Current.TryFindResource("LinkButton") as Style;

            foreach (var item in _screenControlsMap)
            {
                var screen = item.Key;
                var controlList = item.Value;

                var header = new TextBlock
                {
                    Text = RES.GetValue("ScreenInfo_Screen") + " (" + screen.Title + ")",
                    Style = headerStyle
                };
                if (first > 0)
                    header.Margin = new Thickness(0, 8, 0, 8);

                first++;
                this.ControlPanel.Children.Add(header);

                foreach (var control in controlList)
                {
                    var container = new StackPanel { Orientation = Orientation.Horizontal };
                    // Control rows build a plain 16x16 Image from a resource URI. Script, query
                    // and data rows use DisplayImageOrIcon instead.
                    var iconImageSource = GetIconImageSource(GetIconUriStringForControl(control.GetDisplayIcon()));
                    container.Children.Add(new Image { Source = iconImageSource, Width = 16, Height = 16 });

                    var button = new Button
                    {
                        Content = control.GetDisplayName(),
                        Margin = new Thickness(5, 0, 0, 0),
                        Tag = new Tuple<ScreenInfo, ControlInfo>(screen, control),
                        Style = buttonStyle
                    };
                    button.Click += OnLinkButtonClickForControl;
                    container.Children.Add(button);

                    this.ControlPanel.Children.Add(container);
                }
            }
        }

        private void AddScripts()
        {
            var buttonStyle = Application.Current.TryFindResource("LinkButton") as Style;

            foreach (var item in _scripts)
            {
                var container = new StackPanel { Orientation = Orientation.Horizontal };
                // The script icon is a full resource path chosen by script type, and the label
                // comes from the script's owner where one exists.
                container.Children.Add(new DisplayImageOrIcon { Source = GetIconUriStringForScript(item) });

                var button = new Button
                {
                    Content = GetDisplayNameForScript(item),
                    Margin = new Thickness(5, 0, 0, 0),
                    Tag = item,
                    Style = buttonStyle
                };
                button.Click += OnLinkButtonClickForScript;
                container.Children.Add(button);

                this.ScriptPanel.Children.Add(container);
            }
        }

        private void AddQueries()
        {
            var buttonStyle = Application.Current.TryFindResource("LinkButton") as Style;

            foreach (var item in _queries)
            {
                var container = new StackPanel { Orientation = Orientation.Horizontal };
                // Whatever GetDisplayIcon returns is handed to DisplayImageOrIcon unchanged.
                container.Children.Add(new DisplayImageOrIcon { Source = item.GetDisplayIcon() });

                var button = new Button
                {
                    Content = item.Name,
                    Margin = new Thickness(5, 0, 0, 0),
                    Tag = item,
                    Style = buttonStyle
                };
                button.Click += OnLinkButtonClickForQuery;
                container.Children.Add(button);

                this.QueryPanel.Children.Add(container);
            }
        }

        private void AddDataSources()
        {
            var buttonStyle = Application.Current.TryFindResource("LinkButton") as Style;

            foreach (var item in _dataSources)
            {
                var container = new StackPanel { Orientation = Orientation.Horizontal };
                container.Children.Add(new DisplayImageOrIcon { Source = item.GetDisplayIcon() });

                var button = new Button
                {
                    Content = item.Name,
                    Margin = new Thickness(5, 0, 0, 0),
                    Tag = item,
                    Style = buttonStyle
                };
                button.Click += OnLinkButtonClickForDataSource;
                container.Children.Add(button);

                this.DataSourcePanel.Children.Add(container);
            }
        }

        private void AddFlows()
        {
            var buttonStyle = Application.Current.TryFindResource("LinkButton") as Style;

            foreach (var item in _flows)
            {
                var container = new StackPanel { Orientation = Orientation.Horizontal };
                // Every flow row uses the same fixed icon name instead of an icon taken from the
                // item.
                container.Children.Add(new DisplayImageOrIcon { Source = "pb_icon_flows" });

                var button = new Button
                {
                    Content = item.Name,
                    Margin = new Thickness(5, 0, 0, 0),
                    Tag = item,
                    Style = buttonStyle
                };
                button.Click += OnLinkButtonClickForFlow;
                container.Children.Add(button);

                this.FlowsPanel.Children.Add(container);
            }
        }

        private void AddConditionalFormatting()
        {
            var buttonStyle = Application.Current.TryFindResource("LinkButton") as Style;

            foreach (var item in _conditionalFormattingScreens)
            {
                var container = new StackPanel { Orientation = Orientation.Horizontal };
                // Screens use the fixed screen icon. Controls below get their own icon, built the
                // same way as in AddControls.
                container.Children.Add(new DisplayImageOrIcon { Source = "pb_icon_screen" });

                var button = new Button
                {
                    Content = item.Title,
                    Margin = new Thickness(5, 0, 0, 0),
                    Tag = item,
                    Style = buttonStyle
                };
                button.Click += OnLinkButtonClickForConditionalFormatting;
                container.Children.Add(button);

                this.ConditionalFormattingPanel.Children.Add(container);
            }

            // The Tag here is the bare ControlInfo, not a screen-control tuple, so the shared
            // handler can match it by type.
            foreach (var control in _conditionalFormattingControls)
            {
                var container = new StackPanel { Orientation = Orientation.Horizontal };
                var iconImageSource = GetIconImageSource(GetIconUriStringForControl(control.GetDisplayIcon()));
                container.Children.Add(new Image { Source = iconImageSource, Width = 16, Height = 16 });

                var button = new Button
                {
                    Content = control.GetDisplayName(),
                    Margin = new Thickness(5, 0, 0, 0),
                    Tag = control,
                    Style = buttonStyle
                };
                button.Click += OnLinkButtonClickForConditionalFormatting;
                container.Children.Add(button);

                this.ConditionalFormattingPanel.Children.Add(container);
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one never hides the dialog. It only changes the
        /// designer's current screen and selection, then closes unless Ctrl was held.
        /// </summary>
        private void OnLinkButtonClickForControl(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                if (element.Tag is Tuple<ScreenInfo, ControlInfo> stuff)
                {
                    // Hold down CONTROL to keep this window open after navigation is completed.
                    bool keepOpen = Keyboard.Modifiers == ModifierKeys.Control;

                    var screen = stuff.Item1; ;
                    var control = stuff.Item2; ;

                    var mainWindow = MainWindow.Current;
                    // If the target screen is already the current one, the tree is left as it is
                    // and only the control selection changes.
                    if (mainWindow.ViewModel.Package.Screens[mainWindow.ViewModel.CurrentScreenIndex] != screen)
                    {
                        // The old screen is unhighlighted and its node collapsed before switching.
                        // After SetDesignerScreen, the same GetCurrentScreenNode call returns the
                        // new screen's node, which is then expanded and highlighted.
                        mainWindow.GetScreenRoot().Unhighlight();
                        mainWindow.Designer.GetCurrentScreenNode().IsExpanded = false;

                        mainWindow.SetDesignerScreen(screen);

                        var newNode = mainWindow.Designer.GetCurrentScreenNode();
                        newNode.IsExpanded = true;
                        if (!newNode.IsHighlighted)
                            newNode.IsHighlighted = true;
                    }

                    // SelectOnly is given the control, which replaces any existing selection with
                    // that one control.
                    mainWindow.Designer.SelectOnly(control);

                    if (keepOpen)
                        return;

                    Close();
                }
            }
        }

        private void OnLinkButtonClickForScript(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                if (element.Tag is ScriptInfo script)
                {
                    // Hold down CONTROL to keep this window open after navigation is completed.
                    bool keepOpen = Keyboard.Modifiers == ModifierKeys.Control;

                    var mainWindow = MainWindow.Current;
                    // The script tree item is found by the script object itself. Queries and data
                    // elements are found by their Name.
                    var selItem = mainWindow.GetScriptItem(script) as TreeViewLeafItem;

                    // The dialog is hidden before the editor is opened. Afterward it is either
                    // shown again, when Ctrl was held, or closed.
                    Hide();

                    mainWindow.EditScript(selItem);

                    if (keepOpen)
                    {
                        Show();
                        return;
                    }

                    Close();
                }
            }

        }

        private void OnLinkButtonClickForQuery(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                if (element.Tag is QueryListElementInfo query)
                {
                    // Hold down CONTROL to keep this window open after navigation is completed.
                    bool keepOpen = Keyboard.Modifiers == ModifierKeys.Control;

                    var mainWindow = MainWindow.Current;
                    // The query tree item is found by name, and the as cast gives null if the item
                    // is not a TreeViewNodeItem.
                    var selItem = mainWindow.GetQueryItem(query.Name) as TreeViewNodeItem;

                    Hide();

                    mainWindow.EditQuery(selItem);

                    if (keepOpen)
                    {
                        Show();
                        return;
                    }

                    Close();
                }
            }
        }

        private void OnLinkButtonClickForDataSource(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                if (element.Tag is ListElementInfo dataSource)
                {
                    // Hold down CONTROL to keep this window open after navigation is completed.
                    bool keepOpen = Keyboard.Modifiers == ModifierKeys.Control;

                    var mainWindow = MainWindow.Current;
                    // The data tree item is found by the element's Name, then handed to EditData
                    // while this dialog is hidden.
                    var selItem = mainWindow.GetDataItem(dataSource.Name) as TreeViewNodeItem;

                    Hide();

                    mainWindow.EditData(selItem);

                    if (keepOpen)
                    {
                        Show();
                        return;
                    }

                    Close();
                }
            }
        }

        private void OnLinkButtonClickForFlow(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                if (element.Tag is FlowInfo flow)
                {
                    // Hold down CONTROL to keep this window open after navigation is completed.
                    bool keepOpen = Keyboard.Modifiers == ModifierKeys.Control;

                    Hide();

                    var package = ObdenixProject.Package;
                    // The flow manager receives the package's full flow list, with the clicked
                    // flow as its starting item. Its owner is this dialog, even though the dialog
                    // is hidden at that point.
                    var dialog = new ManageFlowsDialog(package.Flows, flow) { Owner = this };
                    bool success = false;
                    // The package's Flows are replaced with the dialog's edited list only when
                    // ShowDialog returns true. Cancelling leaves the package and success
                    // unchanged.
                    if (dialog.ShowDialog() == true)
                    {
                        package.Flows = dialog.Flows;
                        success = true;
                    }

                    // Without Ctrl the dialog closes, so a refresh would be wasted. With Ctrl
                    // held, the flow list is refreshed only after a successful edit, because the
                    // edit may have added or removed uses of the source. Other panels are not
                    // refreshed.
                    if (keepOpen)
                    {
                        if (success)
                        {
                            // Elements is indexed by the DataSource string, so DataSource has to
                            // be a key in package.Data.Elements for the refresh to find its
                            // element.
                            var dataElement = package.Data.Elements[DataSource];
                            _flows = package.GetFlowsUsingDataElement(dataElement);
                            // The panel is cleared first because AddFlows only appends. Without
                            // clearing, old rows would stay next to the new ones.
                            FlowsPanel.Children.Clear();
                            AddFlows();
                        }
                        Show();
                        return;
                    }

                    Close();
                }
            }
        }

        /// <summary>
        /// Screen and control rows share this handler and are told apart by the Tag's type. The
        /// dialog is hidden before the type test, so a Tag of neither type still hides it and then
        /// reshows or closes it.
        /// </summary>
        private void OnLinkButtonClickForConditionalFormatting(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // Hold down CONTROL to keep this window open after navigation is completed.
                bool keepOpen = Keyboard.Modifiers == ModifierKeys.Control;

                var mainWindow = MainWindow.Current;

                Hide();

                if (element.Tag is ControlInfo control)
                {
                    mainWindow.Designer.OpenConditionalFormattingDialog(control);
                }
                else if (element.Tag is ScreenInfo screen)
                {
                    mainWindow.Designer.OpenConditionalFormattingDialog(screen);
                }

                if (keepOpen)
                {
                    Show();
                    return;
                }

                Close();
            }
        }

        private string GetIconUriStringForControl(string iconName)
        {
            // Example: "button" gives ".../Toolbox/Icons/button.png", and null falls back to
            // pb_control_icon. A name starting with a slash, such as "/x", first yields
            // "Icons//x.png", which Replace collapses to "Icons/x.png".
            return $"/Obdenix.Designer;component/Resources/Images/Toolbox/Icons/{iconName ?? "pb_control_icon"}.png".Replace("//", "/");
        }

        private string GetIconUriStringForScript(ScriptInfo script)
        {
            // The type tests run in order and the first match wins. Any script type not listed
            // gets the generic controls.png icon.
            if (script is TimerScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/timer.png";
            }
            else if (script is FunctionScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/global_function.png";
            }
            else if (script is GlobalEventScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/global_event.png";
            }
            else if (script is ActivationScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/screen_activation.png";
            }
            else if (script is DataEventScriptInfo)
            {
                return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/data_refresh.png";
            }

            return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/controls.png";
        }

        private string GetDisplayNameForScript(ScriptInfo script)
        {
            // An activation script is labelled with the title of the screen whose ActivationScript
            // is that object. A data event script is labelled with the name of the first data
            // element whose Events contain it. If no owner is found, or the owner's title or name
            // is null, the script's own Name is used.
            if (script is ActivationScriptInfo)
            {
                var screen = ObdenixProject.Package.Screens.FirstOrDefault(s => s.ActivationScript == script);
                return screen?.Title ?? script.Name;
            }
            else if (script is DataEventScriptInfo)
            {
                var data = ObdenixProject.Package.Data.Elements.FirstOrDefault(e => e.Events.Any(ev => ev == script));
                return data?.Name ?? script.Name;
            }

            return script.Name;
        }

        private ImageSource GetIconImageSource(string uriString)
        {
            var image = new BitmapImage();
            // A BitmapImage must have its properties set between BeginInit and EndInit, so
            // UriSource is assigned inside that pair. RelativeOrAbsolute accepts the
            // component-relative paths built by GetIconUriStringForControl.
            image.BeginInit();
            image.UriSource = new Uri(uriString, UriKind.RelativeOrAbsolute);
            image.EndInit();
            return image;
        }

    }
}
