/*
 * Hosts one screen built from XAML text, runs the scripts attached to its controls and an
 * activation script, and raises FullLoaded once loading is done. The constructor registers the
 * activation script and keeps the returned function name. LoadContent preprocesses and parses the
 * XAML into a Grid that becomes Content, or shows an error panel in its place. OnApplyTemplate
 * wires event scripts on that Grid and sets _templateApplied, which SignalAsync waits for before
 * it runs the activation script. FullLoaded is raised from this view's Loaded when no items
 * controls were registered, or else from the last registered items control to load.
 */
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xaml;

namespace Obdenix.Runtime.Controls;

internal class ScreenView : ContentControl
{
    /// <summary>
    /// The code here only stores this value, so any effect comes through the style looked up by
    /// DefaultStyleKey.
    /// </summary>
    public static readonly DependencyProperty StretchProperty = DependencyProperty.Register(nameof(Stretch), typeof(Stretch), typeof(ScreenView), new PropertyMetadata(Stretch.Uniform));

    /// <summary>
    /// The default is built once, when the type is initialized: a fixed-color brush when
    /// App.Preview is true, otherwise null. Every ScreenView that keeps the default shares that one
    /// brush.
    /// </summary>
    public static readonly DependencyProperty BackColorProperty = DependencyProperty.Register(nameof(BackColor), typeof(SolidColorBrush), typeof(ScreenView),
        new PropertyMetadata(App.Preview ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F5F5F6")!) : null));

    /// <summary>
    /// Set only after ExecuteEventScripts returns in OnApplyTemplate without throwing; SignalAsync
    /// polls it.
    /// </summary>
    private bool _templateApplied;

    /// <summary>
    /// Function name returned when the activation script was registered. It stays null when no
    /// script was given or registration threw, and then ExecuteActivationScriptAsync does nothing.
    /// </summary>
    private readonly string? _activationScriptFuncName;
    private readonly XamlTextPreprocessorConfiguration _preprocessorConfiguration;
    private readonly ObdenixDescription _obdeNixDescription;

    internal ScreenViewContext Context { get; }

    public Stretch Stretch 
    {
        get { return (Stretch)GetValue(StretchProperty); }
        set { SetValue(StretchProperty, value); }
    }

    public SolidColorBrush BackColor
    {
        get { return (SolidColorBrush)GetValue(BackColorProperty); }
        set { SetValue(BackColorProperty, value); }
    }

    internal StyleCollection Styles { get; }

    public ScreenView(string? activationScript, TimerCollection timers, StyleCollection? styles, ScreenViewContext context, XamlTextPreprocessorConfiguration? preprocessorConfiguration, ObdenixDescription obdeNixDescription)
    {
        // Makes WPF look up the theme style keyed by ScreenView rather than the ContentControl
        // one.
        DefaultStyleKey = typeof(ScreenView);

        // A null styles argument becomes an empty collection, so readers of Styles need no null
        // check.
        Styles = styles ?? [];
        Context = context.GetOrThrowIfNull(nameof(context));
        _preprocessorConfiguration = preprocessorConfiguration ?? XamlTextPreprocessorConfiguration.Default;
        _obdeNixDescription = obdeNixDescription.GetOrThrowIfNull(nameof(obdeNixDescription));

        // With Contained navigation, Tab cycles among the children and does not leave the view.
        // IsTabStop false keeps the view itself out of that cycle.
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Contained);
        IsTabStop = false;

        // A failed registration is only logged, so construction still completes with no activation
        // function.
        if (!activationScript.IsNullOrEmpty())
        {
            try
            {
                _activationScriptFuncName = RuntimeScriptHelper.AddScriptForScreenActivation(Context.GetScreenTitle(), activationScript);
            }
            catch (Exception ex)
            {
                // The exception may carry the function name in its Data; "?" is logged when it
                // does not.
                var scriptFuncName = ex.Data?["ScriptFuncName"] ?? "?";
                Log.Error(ex, $"Unable to process screen activation script '{scriptFuncName}' for Obdenix with ID '{Context?.ObdenixID ?? string.Empty}' (load time).");
            }
        }

        // Needed for the case with no registered items controls, where FullLoaded comes from
        // ScreenView_Loaded.
        Loaded += ScreenView_Loaded;
    }

    public event FullLoadedEventHandler? FullLoaded;

    /// <summary>
    /// Maps each registered items control to whether its Loaded event has fired. FullLoaded is
    /// raised when every value is true.
    /// </summary>
    private Dictionary<ObdenixItemsControl, bool> itemsControlLoadingStates = [];

    /// <summary>
    /// A control registered twice is added, and its handler attached, only once. ScreenView_Loaded
    /// checks the count only when this view loads, so a control must be registered before then for
    /// FullLoaded to wait for it.
    /// </summary>
    public void RegisterItemsControl(ObdenixItemsControl itemControl)
    {
        if (!itemsControlLoadingStates.ContainsKey(itemControl))
        {
            itemsControlLoadingStates.Add(itemControl, false);
            itemControl.Loaded += ItemControl_Loaded;
        }
    }

    private void ScreenView_Loaded(object sender, RoutedEventArgs e)
    {
        if (itemsControlLoadingStates.Count == 0)
        {
            FullLoaded.Invoke(this, null);
        }
    }

    /// <summary>
    /// Example: with A and B registered, A loading gives {A:true, B:false} and nothing is raised; B
    /// loading makes all true and raises FullLoaded. Entries are never reset, so a later Loaded
    /// from either control raises FullLoaded again.
    /// </summary>
    private void ItemControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is ObdenixItemsControl itemsControl)
        {
            if (itemsControlLoadingStates.ContainsKey(itemsControl))
            {
                itemsControlLoadingStates[itemsControl] = true;
                if (itemsControlLoadingStates.Values.All(loaded => loaded))
                {
                    FullLoaded.Invoke(this, null);
                }
            }
        }
    }

    /// <summary>
    /// Failures are not thrown to the caller. They become Content: a detailed error panel, or a
    /// generic one if building the detailed panel itself fails.
    /// </summary>
    public void LoadContent(string xaml, int width, int height)
    {
        try
        {
            // Throwing here routes empty input to the error panel, with this message as its text.
            if (xaml.IsNullOrWhiteSpace())
            {
                throw new Exception("No XAML text for screen defined.");
            }

            xaml = new XamlTextPreprocessor(Context.ObdenixID, _preprocessorConfiguration).Execute(xaml);

            // The root must be a Grid. Any other root makes the cast null, and the following
            // access throws into the non-parse branch of the catch.
            var grid = System.Windows.Markup.XamlReader.Parse(xaml) as Grid;
            grid!.Width = width;
            grid!.Height = height;

            // The control id is derived from the screen title, e.g. "Screen_" plus the title.
            grid!.AssignControlId("Screen_" + Context!.GetScreenTitle());

            Content = grid;
        }
        catch (Exception ex)
        {
            try
            {
                IList<string> errors;
                // A XAML parse failure gets a version-mismatch notice as its first message, ahead
                // of the exception details.
                if (ex is System.Windows.Markup.XamlParseException)
                {
                    string? runningObdenixDesignerVersion = null;
                    string? thisObdenixBoxVersion = null;

                    // The designer version appears in the notice only if it parses; otherwise the
                    // parenthesised part is left out.
                    if (ProductVersion.TryParse(_obdeNixDescription.CreatedDesignerVersion, out var designerVersion))
                    {
                        runningObdenixDesignerVersion = designerVersion.ToString();
                    }
                    thisObdenixBoxVersion = typeof(App).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;

                    string designerVersionMessage = $"The version of the obdenix designer{(runningObdenixDesignerVersion != null ? " (" + runningObdenixDesignerVersion + ")" : string.Empty)} that created this package does not match the version of the current obdenix box{(thisObdenixBoxVersion != null ? " (" + thisObdenixBoxVersion + ")" : string.Empty)}. You may consider to update your obdenix box and designer.";
                    var detailErrors = new List<string>() { designerVersionMessage };

                    // For an XamlObjectWriterException inner exception only that message is added.
                    // Otherwise the list from GetInnerMessagesAsList is appended.
                    if (ex.InnerException is XamlObjectWriterException)
                    {
                        detailErrors.Add(ex.InnerException!.Message);
                    }
                    else
                    {
                        detailErrors.AddRange(ex.GetInnerMessagesAsList());
                    }

                    errors = detailErrors;
                }
                else
                {
                    errors = ex.GetInnerMessagesAsList();
                }

                // Two rows: an auto-sized title row, and a star row that gives the scrollable
                // error list the rest of the fixed width × height area.
                var parentStackPanel = new Grid()
                {
                    Margin = new Thickness(30),                 
                };

                parentStackPanel.RowDefinitions.Add(new() { Height = GridLength.Auto });
                parentStackPanel.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });

                parentStackPanel.Width = width;
                parentStackPanel.Height = height;

                parentStackPanel.Children.Add(new TextBlock()
                {
                    Text = "Obdenix Error",
                    Margin = new Thickness(0, 30, 0, 25),
                    FontSize = 30,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Colors.OrangeRed),
                });

                var scrollView = new ScrollViewer()
                {
                    Padding = new Thickness(0),
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                };
                Grid.SetRow(scrollView, 1);
                parentStackPanel.Children.Add(scrollView);

                var errorStackPanel = new Grid();
                scrollView.Content = errorStackPanel;

                // Creates one more auto row than there are errors. Row 0 stays empty and messages
                // start at row 1: for 3 errors, 4 rows are created and the texts go in rows 1 to
                // 3.
                for (int i = 0; i < errors.Count + 1; i++)
                {
                    errorStackPanel.RowDefinitions.Add(new() { Height = GridLength.Auto });
                }
                
                int row = 1;
                // The first message has no prefix and each later one starts with " ==> ". This
                // shows the follow-up messages as details of the first.
                string prefix = string.Empty;
                foreach (var error in errors)
                {
                    var textBlock = new TextBlock()
                    {
                        Text = prefix + error,
                        Margin = new Thickness(0, 15, 0, 0),
                        FontSize = 22,
                        FontStyle = FontStyles.Italic,
                        Foreground = new SolidColorBrush(Colors.OrangeRed),
                        TextWrapping = TextWrapping.Wrap,
                    };
                    prefix = " ==> ";
                    Grid.SetRow(textBlock, row++);
                    errorStackPanel.Children.Add(textBlock);
                }

                Content = parentStackPanel;
            }
            catch (Exception parseErrors)
            {
                // Reached only if building the detailed panel fails. Both that failure and the
                // original exception are logged, and a generic message pointing to the logs
                // replaces the details.
                Log.Error(parseErrors);
                Log.Error(ex);

                var errorStack = new StackPanel()
                {
                    Margin = new Thickness(30)
                };

                errorStack.Children.Add(new TextBlock()
                {
                    Text = "Obdenix Error",
                    Margin = new Thickness(0, 30, 0, 25),
                    FontSize = 30,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Colors.OrangeRed),
                });

                errorStack.Children.Add(new TextBlock()
                {
                    Text = "Please see log files for error details.",
                    Margin = new Thickness(0, 15, 0, 0),
                    FontSize = 22,
                    FontStyle = FontStyles.Italic,
                    Foreground = new SolidColorBrush(Colors.OrangeRed),
                    TextWrapping = TextWrapping.Wrap,
                });

                // Wrapped in a Grid sized like normal content, so the screen keeps its dimensions.
                var grid = new Grid();
                grid.Width = width;
                grid.Height = height;

                grid.Children.Add(errorStack);

                Content = grid;
            }
        }
    }

    /// <summary>
    /// Event handlers are wired only once the template exists. If wiring throws, the exception is
    /// logged and _templateApplied stays false, so SignalAsync waits out its timeout.
    /// </summary>
    public override async void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        try
        {
            ExecuteEventScripts();
            _templateApplied = true;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
    }

    /// <summary>
    /// Call after loading is finished.
    /// </summary>
    public async Task SignalAsync()
    {
        if (Content != null)
        {
            // Each descendant implementing IScreenViewActivationSupport is signalled before the
            // activation script runs.
            if (Content is DependencyObject dependencyObject)
            {
                foreach (var activationSupporter in dependencyObject.GetDescendentsThatImplements(typeof(IScreenViewActivationSupport), null))
                {
                    ((IScreenViewActivationSupport)activationSupporter).Signal();
                }
            }
        }

        // Polls every 100 ms for about 3 seconds. If the template is applied after 250 ms, the
        // loop runs about three times. On timeout a warning is logged and the activation script
        // runs anyway. ConfigureAwait(true) resumes on the captured context, the UI thread when
        // called from it.
        var signalled = DateTime.Now;
        while (!_templateApplied)
        {
            if (signalled.AddSeconds(3) < DateTime.Now)
            {
                Log.Warning("Initial activation script executed before template was applied.");
                break;
            }

            await Task.Delay(100).ConfigureAwait(true);
        }

        await ExecuteActivationScriptAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Counterpart of SignalAsync's first step: the same descendants get SignalEnd, and no script
    /// runs.
    /// </summary>
    public void SignalEnd()
    {
        if (Content != null)
        {
            if (Content is DependencyObject dependencyObject)
            {
                foreach (var activationSupporter in dependencyObject.GetDescendentsThatImplements(typeof(IScreenViewActivationSupport), null))
                {
                    ((IScreenViewActivationSupport)activationSupporter).SignalEnd();
                }
            }
        }
    }

    public async Task ExecuteActivationScriptAsync()
    {
        try
        {
            if (_activationScriptFuncName != null)
            {
                // When the debugger processor attaches to the activation script, the script is not
                // evaluated here.
                if (!MoonsharpDebuggerProcessor.Current.CheckAndAttachToActivationScript(_activationScriptFuncName, Context.GetScreenTitle()))
                {
                    await ScriptHelper.EvalFuncAsync(_activationScriptFuncName).ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            // Script failures are logged rather than thrown, so callers awaiting activation do not
            // fault.
            Log.Error(ex, "Unable to process screen activation script for Obdenix with ID '{0}'.", Context?.ObdenixID ?? string.Empty);
        }
    }

    /// <summary>
    /// For the root Grid and its UIElement descendants, reads each element's event-script text and
    /// parses it into definitions. Each definition is matched by name to an event of the element's
    /// type, and a generated handler is attached through that event's add accessor. Failures are
    /// logged per definition, per control and overall, and processing moves on to the next item.
    /// </summary>
    public void ExecuteEventScripts()
    {
        try
        {
            if (Content is Grid grid)
            {
                // The debugger processor gets the grid before any handlers are created.
                MoonsharpDebuggerProcessor.Current.SetDebugControl(grid, Context.GetScreenTitle());

                // The root grid comes first so its own scripts are handled too; Union also drops
                // duplicate elements.
                foreach (var uiElement in new UIElement[] { grid }.Union(grid.GetDescendentsBasedOn<UIElement>(new[] { typeof(ObdenixTile) })))
                {
                    var script = ObdenixXaml.GetEventScripts(uiElement);
                    if (!script.IsNullOrWhiteSpace())
                    {
                        try
                        {
                            var scripts = ScriptCollection.Parse(script);
                            // GetRuntimeEvents returns every event declared or inherited by the
                            // type, whether public or not.
                            var eventInfos = uiElement.GetType().GetRuntimeEvents().ToArray();
                            foreach (var scriptDefinition in scripts)
                            {
                                // The name match is exact and case-sensitive: "Click" matches,
                                // "click" does not. A null name becomes "", and a definition with
                                // no matching event is skipped without a log entry.
                                var eventInfo = eventInfos.FirstOrDefault(ei => !ei.IsSpecialName && ei.Name.Equals(scriptDefinition.Name ?? string.Empty));
                                if (eventInfo != null)
                                {
                                    try
                                    {
                                        // When this returns true the debugger processor has taken
                                        // over the event, and no script handler is generated.
                                        if (!MoonsharpDebuggerProcessor.Current.CheckAndAddDebugHandlerToControl(uiElement, scriptDefinition.Name, eventInfo))
                                        {
                                            var eventHandler = RuntimeScriptHelper.AddScriptForScreenControlEvent(Context.GetScreenTitle(), uiElement.GetType().Name, (uiElement as FrameworkElement)?.Name, eventInfo.Name, scriptDefinition.Script, eventInfo.EventHandlerType, uiElement);
                                            // A null handler is turned into an exception, so it is
                                            // logged with the script context added below.
                                            if (eventHandler == null)
                                            {
                                                throw new InvalidOperationException("Couldn't generate the event handler delegate.");
                                            }

                                            // Invoking the add accessor through reflection is
                                            // equivalent to subscribing with += on the element.
                                            eventInfo.AddMethod!.Invoke(uiElement, new object[] { eventHandler });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // The script and the control's display name go into the
                                        // exception Data, so the log entry identifies the source.
                                        ex.Data["Script"] = scriptDefinition?.Script;
                                        ex.Data?.Add("ControlDisplayName", (uiElement as FrameworkElement)?.GetObdenixDisplayName(eventInfo?.Name));
                                        Log.Error(ex, "Unable to create delegate handler for event '{0}' of control of type '{1}'.", eventInfo.Name, uiElement.GetType().Name, uiElement);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.Data["Script"] = script;
                            ex.Data?.Add("ControlDisplayName", (uiElement as FrameworkElement)?.GetObdenixDisplayName(null));
                            Log.Error(ex, "Unable to process event script definitions for control of type '{0}'.", uiElement.GetType().Name);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Catches failures outside the per-control handling, such as in the debugger setup or
            // the descendant search.
            Log.Error(ex, "Unable to process event script definitions for current screen view (index={0}, PBID={1}).", Context?.Index.ToString() ?? "?", Context.ObdenixID ?? "?");
        }
    }

    public delegate void FullLoadedEventHandler(object sender, EventArgs e);
}
