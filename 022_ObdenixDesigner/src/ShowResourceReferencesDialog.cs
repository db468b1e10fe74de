/*
 * Builds a dialog that lists every place in the open package that uses one resource: controls and
 * screen backgrounds grouped by screen, scripts, styles, data sources, and conditional-formatting
 * screens and controls. The constructor stores the reference lists the caller supplies, using an
 * empty list for any it omits. OnLoaded then turns each list into rows of a small icon plus a
 * link-styled button in the matching panel. Each button carries the referenced object in its Tag,
 * and the click handlers read that Tag to move the main window's designer or open the matching
 * editor. Holding Shift while clicking keeps the dialog open afterwards; otherwise it closes.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace Obdenix.Designer;

public partial class ShowResourceReferencesDialog : ObdenixWindow
{
    /// <summary>
    /// Maps each screen to the controls on it that reference the resource; screen headers appear in
    /// this dictionary's enumeration order.
    /// </summary>
    Dictionary<ScreenInfo, List<ControlInfo>> _screenControlsMap;
    /// <summary>
    /// Only checked for screens that are keys of the map, so a screen listed here without a map
    /// entry gets no background row.
    /// </summary>
    List<ScreenInfo> _screenBackgrounds;
    List<ScriptInfo> _scripts;
    List<StyleInfo> _styles;
    List<DataElementInfo> _dataSources;
    /// <summary>
    /// Rendered with the conditional-formatting controls in one panel, screens first.
    /// </summary>
    List<ScreenInfo> _conditionalFormattingScreens;
    List<ControlInfo> _conditionalFormattingControls;

    /// <summary>
    /// Reached by XAML bindings because the constructor makes the dialog its own DataContext.
    /// </summary>
    public string Description { get; set; }

    internal ShowResourceReferencesDialog(ResourceInfo resource,
        Dictionary<ScreenInfo, List<ControlInfo>> screenControlsMap = null,
        List<ScreenInfo> screenBackgrounds = null, List<ScriptInfo> scripts = null,
        List<StyleInfo> styles = null, List<DataElementInfo> dataSources = null,
        List<ScreenInfo> conditionalFormattingScreens = null,
        List<ControlInfo> conditionalFormattingControls = null)
    {
        this.InitializeComponent();

        // Null arguments become empty collections, so callers pass only the categories they found
        // and every Add method can enumerate without null checks.
        this._screenControlsMap = screenControlsMap ?? new Dictionary<ScreenInfo, List<ControlInfo>>();
        this._screenBackgrounds = screenBackgrounds ?? new List<ScreenInfo>();
        this._scripts = scripts ?? new List<ScriptInfo>();
        this._styles = styles ?? new List<StyleInfo>();
        this._dataSources = dataSources ?? new List<DataElementInfo>();
        this._conditionalFormattingScreens = conditionalFormattingScreens ?? new List<ScreenInfo>();
        this._conditionalFormattingControls = conditionalFormattingControls ?? new List<ControlInfo>();

        // The resource's file name is formatted into a localized text; resource must not be null.
        this.Description = ResourcesHelper.GetValue("General_SectionResourceReferencesDesc_0", resource.FileName);
        this.DataContext = this;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Each builder fills its own panel, so their order does not change the layout; if one
        // throws, the later ones in this lambda do not run.
        this.TryRun(() =>
        {
            this.AddControls();
            this.AddScripts();
            this.AddStyles();
            this.AddDataSources();
            this.AddConditionalFormatting();
        });
    }

    /// <summary>
    /// The OK button only closes the dialog and does nothing else.
    /// </summary>
    private void OnOKButtonClick(object sender, RoutedEventArgs e) => this.Close();

    private void AddControls()
    {
        // Counts emitted headers so that only headers after the first get vertical spacing.
        var index = 0;
        // TryFindResource gives null when the key is missing, and the as-cast then leaves the
        // header and buttons with their default styles.
        var headerStyle = Application.Current.TryFindResource("H3TextBlock") as Style;
        var linkStyle = Application.Current.TryFindResource("LinkButton") as Style;

        foreach (var kvp in this._screenControlsMap)
        {
            var screen = kvp.Key;
            var controlList = kvp.Value;
            var screenHeader = new TextBlock() { Text = ResourcesHelper.GetValue("ScreenInfo_Screen") + " (" + screen.Title + ")" };

            screenHeader.Style = headerStyle;

            // Example: the first screen header keeps its default margin; the second and later ones
            // get 8 above and 8 below to separate the groups.
            if (index > 0)
                screenHeader.Margin = new Thickness(0, 8, 0, 8);

            index++;

            this.ControlPanel.Children.Add(screenHeader);

            // The background row is placed directly under the screen header, before that screen's
            // control rows.
            if (this._screenBackgrounds.Contains(screen))
            {
                StackPanel backgroundPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                var image = new Image()
                {
                    Source = this.GetIconImageSource(this.GetIconUriStringForControl("pb_control_image")),
                    Width = 16,
                    Height = 16
                };

                backgroundPanel.Children.Add(image);

                // The Tag is the screen alone rather than a tuple, so the shared click handler
                // switches to the screen and clears the selection instead of selecting a control.
                var backgroundButton = new Button
                {
                    Content = ResourcesHelper.GetValue("_General_Background"),
                    Margin = new Thickness(5, 0, 0, 0),
                    Tag = screen,
                    Style = linkStyle
                };

                backgroundButton.Click += this.OnLinkButtonClickForControl;

                backgroundPanel.Children.Add(backgroundButton);
                this.ControlPanel.Children.Add(backgroundPanel);
            }

            foreach (var control in controlList)
            {
                var panel = new StackPanel { Orientation = Orientation.Horizontal };
                var image = new Image()
                {
                    Source = this.GetIconImageSource(this.GetIconUriStringForControl(control.GetDisplayIcon())),
                    Width = 16,
                    Height = 16
                };

                panel.Children.Add(image);

                var controlButton = new Button
                {
                    Content = control.GetDisplayName(true, false, true),
                    Margin = new Thickness(5, 0, 0, 0),
                    Tag = new Tuple<ScreenInfo, ControlInfo>(screen, control),
                    Style = linkStyle
                };

                controlButton.Click += this.OnLinkButtonClickForControl;

                panel.Children.Add(controlButton);
                this.ControlPanel.Children.Add(panel);
            }
        }
    }

    /// <summary>
    /// Adds one row per script to ScriptPanel; the icon depends on the script's type and the label
    /// on its owning screen or data element.
    /// </summary>
    private void AddScripts()
    {
        var linkStyle = Application.Current.TryFindResource("LinkButton") as Style;

        foreach (var script in this._scripts)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };

            // Unlike control rows, which build a BitmapImage, script rows pass the URI string to
            // DisplayImageOrIcon.
            panel.Children.Add(new DisplayImageOrIcon() { Source = this.GetIconUriStringForScript(script) });

            var button = new Button
            {
                Content = this.GetDisplayNameForScript(script),
                Margin = new Thickness(5, 0, 0, 0),
                Tag = script,
                Style = linkStyle
            };

            button.Click += this.OnLinkButtonClickForScript;

            panel.Children.Add(button);
            this.ScriptPanel.Children.Add(panel);
        }
    }

    private void AddStyles()
    {
        var linkStyle = Application.Current.TryFindResource("LinkButton") as Style;

        foreach (var style in this._styles)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };

            // Every style row uses the same fixed icon name, whatever the style.
            panel.Children.Add(new DisplayImageOrIcon() { Source = "pb_icon_font" });

            var button = new Button
            {
                Content = style.Name,
                Margin = new Thickness(5, 0, 0, 0),
                Tag = style,
                Style = linkStyle
            };

            button.Click += this.OnLinkButtonClickForStyle;

            panel.Children.Add(button);
            this.StylePanel.Children.Add(panel);
        }
    }

    /// <summary>
    /// Adds one row per referencing data element to DataSourcePanel, labelled by the element's
    /// name.
    /// </summary>
    private void AddDataSources()
    {
        var linkStyle = Application.Current.TryFindResource("LinkButton") as Style;

        foreach (var dataSource in this._dataSources)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var source = dataSource.GetDisplayIcon();

            panel.Children.Add(new DisplayImageOrIcon() { Source = dataSource.GetDisplayIcon() });

            var button = new Button
            {
                Content = dataSource.Name,
                Margin = new Thickness(5, 0, 0, 0),
                Tag = dataSource,
                Style = linkStyle
            };

            button.Click += this.OnLinkButtonClickForDataSource;

            panel.Children.Add(button);
            this.DataSourcePanel.Children.Add(panel);
        }
    }

    private void AddConditionalFormatting()
    {
        var linkStyle = Application.Current.TryFindResource("LinkButton") as Style;

        // Screens are listed before controls; both share one click handler, which tells them apart
        // by the Tag's type.
        foreach (var screen in this._conditionalFormattingScreens)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };

            panel.Children.Add(new DisplayImageOrIcon() { Source = "pb_icon_screen" });

            var button = new Button
            {
                Content = screen.Title,
                Margin = new Thickness(5, 0, 0, 0),
                Tag = screen,
                Style = linkStyle
            };

            button.Click += this.OnLinkButtonClickForConditionalFormatting;

            panel.Children.Add(button);
            this.ConditionalFormattingPanel.Children.Add(panel);
        }

        foreach (var control in this._conditionalFormattingControls)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var image = new Image()
            {
                Source = this.GetIconImageSource(this.GetIconUriStringForControl(control.GetDisplayIcon())),
                Width = 16,
                Height = 16
            };

            panel.Children.Add(image);

            var button = new Button
            {
                Content = control.GetDisplayName(true, false, true),
                Margin = new Thickness(5, 0, 0, 0),
                Tag = control,
                Style = linkStyle
            };

            button.Click += this.OnLinkButtonClickForConditionalFormatting;

            panel.Children.Add(button);
            this.ConditionalFormattingPanel.Children.Add(panel);
        }
    }

    /// <summary>
    /// Serves both background links (Tag is a ScreenInfo) and control links (Tag is a
    /// screen/control tuple).
    /// </summary>
    private void OnLinkButtonClickForControl(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe)
        {
            // Read when the click is handled; equality means Shift alone, so Shift combined with
            // Ctrl or Alt does not keep the dialog open.
            var hasShiftModifier = Keyboard.Modifiers == ModifierKeys.Shift;
            ScreenInfo screen = null;
            ControlInfo control = null;

            // If the Tag is neither form, screen and control both stay null.
            if (fe.Tag is Tuple<ScreenInfo, ControlInfo> tuple)
            {
                screen = tuple.Item1;
                control = tuple.Item2;
            }
            else if (fe.Tag is ScreenInfo)
            {
                screen = fe.Tag as ScreenInfo;
            }

            var mainWindow = MainWindow.Current;

            // The designer's screen changes only when the target differs from the current one: the
            // old screen is unhighlighted and its node collapsed, then the new node is expanded
            // and highlighted.
            if (mainWindow.ViewModel.Package.Screens[mainWindow.ViewModel.CurrentScreenIndex] != screen)
            {
                mainWindow.GetScreenRoot().Unhighlight();
                mainWindow.Designer.GetCurrentScreenNode().IsExpanded = false;

                mainWindow.SetDesignerScreen(screen);

                var currentScreen = mainWindow.Designer.GetCurrentScreenNode();

                currentScreen.IsExpanded = true;

                if (!currentScreen.IsHighlighted)
                    currentScreen.IsHighlighted = true;
            }

            // A control link selects just that control; a background link clears the selection so
            // the screen itself is shown.
            if (control != null)
                mainWindow.Designer.SelectOnly(control);
            else
                mainWindow.Designer.DeselectAll();

            // With Shift held the dialog stays open so more references can be visited.
            if (hasShiftModifier) return;

            this.Close();
        }
    }

    private void OnLinkButtonClickForScript(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe)
        {
            if (fe.Tag is ScriptInfo script)
            {
                var hasShiftModifier = Keyboard.Modifiers == ModifierKeys.Shift;
                var mainWindow = MainWindow.Current;
                // The as-cast yields null when the item is not a TreeViewLeafItem, and that value
                // is passed to EditScript unchanged.
                var leaf = mainWindow.GetScriptItem(script) as TreeViewLeafItem;

                // The dialog is hidden while the editor runs, then shown again if Shift was held
                // or closed otherwise.
                this.Hide();

                MainWindow.Current.EditScript(leaf);

                if (hasShiftModifier)
                    this.Show();
                else
                    this.Close();
            }
        }
    }

    private void OnLinkButtonClickForStyle(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe)
        {
            if (fe.Tag is StyleInfo style)
            {
                var hasShiftModifier = Keyboard.Modifiers == ModifierKeys.Shift;

                this.Hide();

                // ShowDialog blocks until the font dialog closes, so the Show or Close below runs
                // only after that.
                new FontManageDialog(style.Name) { Owner = this }.ShowDialog();

                if (hasShiftModifier)
                    this.Show();
                else
                    this.Close();
            }
        }
    }

    private void OnLinkButtonClickForDataSource(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe)
        {
            if (fe.Tag is DataElementInfo element)
            {
                var hasShiftModifier = Keyboard.Modifiers == ModifierKeys.Shift;
                var mainWindow = MainWindow.Current;
                // The data item is looked up by the element's name, not by the element object.
                var node = mainWindow.GetDataItem(element.Name) as TreeViewNodeItem;

                this.Hide();

                MainWindow.Current.EditData(node);

                if (hasShiftModifier)
                    this.Show();
                else
                    this.Close();
            }
        }
    }

    private void OnLinkButtonClickForConditionalFormatting(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe)
        {
            var hasShiftModifier = Keyboard.Modifiers == ModifierKeys.Shift;
            var mainWindow = MainWindow.Current;

            // Hidden before the Tag is checked, so even an unrecognised Tag ends with the dialog
            // shown again or closed.
            this.Hide();

            if (fe.Tag is ControlInfo control)
            {
                mainWindow.Designer.OpenConditionalFormattingDialog(control);
            }
            else if (fe.Tag is ScreenInfo screen)
            {
                mainWindow.Designer.OpenConditionalFormattingDialog(screen);
            }

            if (hasShiftModifier)
                this.Show();
            else
                this.Close();
        }
    }

    /// <summary>
    /// A null icon name falls back to "pb_control_icon"; Replace collapses a doubled slash, e.g. an
    /// icon name "/x" gives ".../Icons//x.png", which becomes ".../Icons/x.png".
    /// </summary>
    private string GetIconUriStringForControl(string iconName) => $"/Obdenix.Designer;component/Resources/Images/Toolbox/Icons/{iconName ?? "pb_control_icon"}.png".Replace("//", "/");

    /// <summary>
    /// Type checks run in order and the first match wins, so a type deriving from an earlier-listed
    /// class gets that class's icon; any unlisted script type gets the controls icon.
    /// </summary>
    private string GetIconUriStringForScript(ScriptInfo script)
    {
        if (script is TimerScriptInfo)
            return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/timer.png";
        else if (script is FunctionScriptInfo)
            return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/global_function.png";
        else if (script is GlobalEventScriptInfo)
            return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/global_event.png";
        else if (script is ActivationScriptInfo)
            return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/screen_activation.png";
        else if (script is DataEventScriptInfo)
            return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/data_refresh.png";
        else // Control scripts
            return "/Obdenix.Designer;component/Resources/Images/PackageExplorer/Scripts/controls.png";
    }

    /// <summary>
    /// Activation scripts are labelled with the title of the screen that owns them, data event
    /// scripts with the name of the data element whose events contain them; if no owner is found,
    /// or for other script types, the script's own name is used.
    /// </summary>
    private string GetDisplayNameForScript(ScriptInfo script)
    {
        if (script is ActivationScriptInfo)
            return ObdenixProject.Package.Screens.FirstOrDefault(s => s.ActivationScript == script)?.Title ?? script.Name;
        else if (script is DataEventScriptInfo)
            return ObdenixProject.Package.Data.Elements.FirstOrDefault(e => e.Events.Any(ev => ev == script))?.Name ?? script.Name;
        else
            return script.Name;
    }

    /// <summary>
    /// UriSource must be set between BeginInit and EndInit; RelativeOrAbsolute lets the
    /// "/Assembly;component/..." resource paths built above be accepted as relative URIs.
    /// </summary>
    private ImageSource GetIconImageSource(string uriString)
    {
        var bitmapImage = new BitmapImage();

        bitmapImage.BeginInit();
        bitmapImage.UriSource = new Uri(uriString, UriKind.RelativeOrAbsolute);
        bitmapImage.EndInit();

        return bitmapImage;
    }
}
