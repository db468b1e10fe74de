/*
 * Holds the runtime state of every screen, control and group built from an XML definition and
 * turns each state change into an event for the web host. FromDefinition reads Screen elements
 * into ScreenState objects and picks the first enabled screen as active. Changes that scripts
 * trigger go through the Set/Request methods, which update the shared state and then raise the
 * matching event; changes reported by the browser only update the state. ActivateScreen keeps a
 * bounded history, per-title run counts and the dwell clock that CurrentScreenDuration reads.
 * CreateSnapshot reads the same state back out, listing group visibility and only the control and
 * list-row properties that scripts have overridden.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Aktueller Laufzeitzustand aller Screens, vom Web-Host verwaltet.
/// </summary>
public sealed class ScreenStateStore
{
    /// <summary>
    /// Screens in document order, so index access and the "first screen" fallbacks follow the order
    /// of the definition.
    /// </summary>
    readonly List<ScreenState> _screens = new();

    // Screen-Titel, von denen aus zuletzt gewechselt wurde — für PopLastShownScreenTitle().
    // Ein erneutes Aktivieren desselben Screens ist kein Wechsel und wird hier nicht festgehalten.
    readonly List<string> _screenHistory = new();
    /// <summary>
    /// Counts activations per title, matched case-insensitively, so "Main" and "main" share one
    /// counter.
    /// </summary>
    readonly Dictionary<string, int> _screenRunCounts = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Lua closures of open dialogs, keyed by the generated dialog id and kept only until the
    /// dialog's result arrives.
    /// </summary>
    readonly Dictionary<string, IReadOnlyList<MoonSharp.Interpreter.Closure>> _dialogClosures = new(StringComparer.Ordinal);
    /// <summary>
    /// Filled only while capture is switched on by BeginStartupAnimationCapture and switched off by
    /// EndStartupAnimationCapture.
    /// </summary>
    readonly List<AnimationRequest> _startupAnimations = [];
    /// <summary>
    /// Set when the store is created, so the duration counts from construction until the first
    /// activation resets it.
    /// </summary>
    DateTime _currentScreenActivatedAt = DateTime.Now;
    /// <summary>
    /// Grows with each dialog request so that every dialog id is distinct within this store.
    /// </summary>
    int _dialogCounter;
    bool _captureStartupAnimations;

    public IReadOnlyList<ScreenState> Screens => _screens;
    public string? ActiveScreenTitle { get; private set; }

    /// <summary>
    /// Die während der Start-Erfassung angeforderten Animations-Aufrufe.
    /// </summary>
    public IReadOnlyList<AnimationRequest> StartupAnimations => _startupAnimations;

    /// <summary>
    /// Dauer des aktuell angezeigten Screens, auf volle Sekunden abgerundet und nie negativ.
    /// </summary>
    public TimeSpan CurrentScreenDuration
    {
        get
        {
            // If the system clock moves backwards, elapsed can be negative and is clamped to zero
            // below; 2.7 seconds becomes 2 seconds.
            TimeSpan elapsed = DateTime.Now - _currentScreenActivatedAt;
            return elapsed <= TimeSpan.Zero
                ? TimeSpan.Zero
                : TimeSpan.FromSeconds(Math.Floor(elapsed.TotalSeconds));
        }
    }

    /// <summary>
    /// Startet die Verweildauer-Uhr des gerade aktiven Screens neu.
    /// </summary>
    public void MarkCurrentScreenActivated() => _currentScreenActivatedAt = DateTime.Now;

    /// <summary>
    /// Wie oft der aktuell aktive (ersatzweise der erste) Screen schon aktiviert wurde — ohne
    /// bisherige Aktivierung 1.
    /// </summary>
    public int CurrentScreenRunCount
    {
        get
        {
            // Before any activation, or on an empty store, falls back to the first screen; with no
            // screens at all the result is 0.
            string? title = ActiveScreenTitle ?? (_screens.Count > 0 ? _screens[0].Title : null);
            // ActivateScreen counts from 0, so the first activation stores 1; the default of 1
            // lets an active screen that was never activated also report 1.
            return title == null
                ? 0
                : (_screenRunCounts.GetValueOrDefault(title, 1));
        }
    }

    /// <summary>
    /// Liefert die Seitenzahl eines PDF-Steuerelements.
    /// </summary>
    public Func<ControlState, int?>? PdfPageCountResolver { get; set; }

    /// <summary>
    /// Liefert die Quelldatei eines Steuerelements.
    /// </summary>
    public Func<ControlState, string?>? ControlSourceResolver { get; set; }

    #region Ereignisse (werden vom Web-Host verbraucht)

    /// <summary>
    /// Arguments are screen title, control name, property name and new value.
    /// </summary>
    public event Action<string, string, string, object?>? ControlChanged;
    /// <summary>
    /// Arguments are screen title, list name, row index, child name, property name and value.
    /// </summary>
    public event Action<string, string, int, string, string, object?>? ItemChildChanged;
    /// <summary>
    /// Die überschriebenen Eigenschaften eines Listen-Unterelements wurden entfernt.
    /// </summary>
    public event Action<string, string, string>? ItemChildStylesCleared;
    public event Action<string, string, bool>? GroupChanged;
    public event Action<string>? ScreenActivated;
    public event Action<string, string>? SoundRequested;
    /// <summary>
    /// Arguments are screen title, control name, animation name and repeat count.
    /// </summary>
    public event Action<string, string, string, int>? AnimateRequested;
    public event Action<string, string, string>? ControlCommandRequested;
    public event Action<NotificationRequest>? NotificationRequested;
    public event Action? NotificationHideRequested;
    public event Action<DialogRequest>? DialogRequested;
    public event Action? ClearInputRequested;
    public event Action<string, string, string>? PrintRequested;
    public Func<ScreenState, GroupState, Task<byte[]?>>? GroupScreenshotResolver { get; set; }
    public Func<ScreenState, ControlState, Task<byte[]?>>? ControlScreenshotResolver { get; set; }

    #endregion

    #region Aufbau

    /// <summary>
    /// Matches elements by local name only, so Screen, Groups and View are found under any
    /// namespace, and Screen elements are found at any depth.
    /// </summary>
    public static ScreenStateStore FromDefinition(XElement definition)
    {
        ScreenStateStore store = new();
        foreach (XElement screenElement in definition.Descendants().Where(x => x.Name.LocalName.Equals("Screen", StringComparison.Ordinal)))
        {
            // A missing Title yields an empty title; only the literal "false" (in any case)
            // disables a screen, so a missing IsEnabled leaves it enabled.
            ScreenState screen = new((string)screenElement.Attribute("Title") ?? string.Empty)
            {
                IsEnabled = !bool.FalseString.Equals((string?)screenElement.Attribute("IsEnabled"), StringComparison.OrdinalIgnoreCase),
            };
            // Maps group IDs to names because controls refer to their group by ID while the store
            // keys groups by name.
            Dictionary<string, string> groupIdToName = new();

            XElement? groupsElement = screenElement.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("Groups", StringComparison.Ordinal));
            foreach (XElement groupElement in groupsElement?.Elements() ?? [])
            {
                string? name = (string?)groupElement.Attribute("Name");
                string? id = (string?)groupElement.Attribute("ID");
                // Groups need both Name and ID; a repeated name replaces the earlier GroupState,
                // and a repeated ID points to the later name.
                if (name is not null && id is not null)
                {
                    groupIdToName[id] = name;
                    screen.Groups[name] = new GroupState(name);
                }
            }

            XElement? viewElement = screenElement.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("View", StringComparison.Ordinal));
            // Descendants include nested elements, so controls inside containers become flat
            // entries of the screen.
            foreach (XElement controlElement in viewElement?.Descendants() ?? [])
            {
                string? name = controlElement.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("Name", StringComparison.Ordinal)
                        || a.Name.LocalName.Equals("ObdenixXaml.Name", StringComparison.Ordinal))?.Value;
                // Elemente ohne Namen, aber mit Ereignis-Scripts, werden über ihre ID angesprochen.
                if (name is null && controlElement.Attributes().Any(a => a.Name.LocalName.Equals("ObdenixXaml.EventScripts", StringComparison.Ordinal)))
                {
                    name = controlElement.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("ID", StringComparison.Ordinal))?.Value;
                }
                // The first control with a given name wins; later ones are skipped,
                // case-insensitively because Controls ignores case.
                if (name is null || screen.Controls.ContainsKey(name))
                {
                    continue;
                }
                ControlState control = new(name)
                {
                    ControlType = controlElement.Name.LocalName,
                };
                // Namespace declarations are left out so that xmlns attributes do not become
                // control properties.
                foreach (XAttribute attr in controlElement.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    // Property-Namen immer in Kleinbuchstaben normalisiert ablegen.
                    control.Properties[attr.Name.LocalName.ToLowerInvariant()] = attr.Value;
                }
                screen.Controls[name] = control;

                // The group attribute holds the group's ID; an unknown ID leaves the control
                // outside every group.
                if (controlElement.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("ObdenixXaml.Group", StringComparison.Ordinal))?.Value is { } groupId &&
                    groupIdToName.TryGetValue(groupId, out string? groupName))
                {
                    // Any name found in groupIdToName was also added to screen.Groups, so this
                    // lookup finds the group.
                    screen.Groups[groupName].ControlNames.Add(name);
                }
            }

            // Eine Gruppe startet unsichtbar, sobald eines ihrer Steuerelemente als „Collapsed" definiert ist.
            foreach (GroupState group in screen.Groups.Values)
            {
                // A listed name with no matching control, or a control with no visibility
                // property, counts as visible.
                group.Visible = group.ControlNames.All(name => !screen.Controls.TryGetValue(name, out ControlState? control)
                        || !control.Properties.TryGetValue("visibility", out object? visibility)
                        || !string.Equals(visibility?.ToString(), "Collapsed", StringComparison.OrdinalIgnoreCase));
            }

            store._screens.Add(screen);
        }
        // Prefers the first enabled screen, otherwise the first screen; with no screens the active
        // title stays null.
        store.ActiveScreenTitle = store._screens.FirstOrDefault(s => s.IsEnabled)?.Title ?? store._screens.FirstOrDefault()?.Title;
        return store;
    }

    #endregion

    #region Zugriff

    public ScreenState? GetScreen(string title) =>
        _screens.FirstOrDefault(s => s.Title.Equals(title, StringComparison.OrdinalIgnoreCase));

    public ScreenState? GetScreen(int index) => index >= 0 && index < _screens.Count ? _screens[index] : null;

    /// <summary>
    /// Vom Browser gemeldete Eigenschaftsänderung eines Steuerelements (DOM → Zustand).
    /// Sie wird weder als überschrieben vermerkt noch an den Browser zurückgeschickt.
    /// </summary>
    public void SetControlPropertyFromClient(ScreenState screen, ControlState control, string propertyName, object? value)
    {
        // Does not touch OverriddenProperties and raises no event, so the value stays out of the
        // snapshot and is not echoed to the browser.
        control.Properties[propertyName.ToLowerInvariant()] = value;
    }

    /// <summary>Setzt eine Änderung, die ein Script ausgelöst hat – sie wird an den Browser geschickt.</summary>
    public void SetControlProperty(ScreenState screen, ControlState control, string propertyName, object? value)
    {
        control.Properties[propertyName] = value;
        // HashSet is not safe for concurrent use; CreateSnapshot locks the same set while reading
        // it.
        lock (control.OverriddenProperties)
        {
            control.OverriddenProperties.Add(propertyName);
        }
        ControlChanged?.Invoke(screen.Title, control.Name, propertyName, value);
    }

    public void SetItemChildProperty(ScreenState screen, ControlState list, int rowIndex, string childName,
        string propertyName, object? value)
    {
        // Builds the key "row|child|property", for example row 2, child Label, property Text gives
        // "2|Label|Text", which CreateSnapshot splits again.
        list.ItemOverrides[$"{rowIndex}|{childName}|{propertyName}"] = value;
        ItemChildChanged?.Invoke(screen.Title, list.Name, rowIndex, childName, propertyName, value);
    }

    /// <summary>
    /// Entfernt alle überschriebenen Eigenschaften eines Unterelements in allen Zeilen einer Liste.
    /// </summary>
    public void ClearItemChildStyles(ScreenState screen, ControlState list, string childName)
    {
        // Surrounding pipes restrict the match to the middle part of the key, so "|Label|" does
        // not match a child named "Label2".
        string suffix = "|" + childName + "|";
        var removed = false;
        foreach (string key in list.ItemOverrides.Keys.Where(k => k.Contains(suffix, StringComparison.OrdinalIgnoreCase)))
        {
            // ConcurrentDictionary allows removing while its keys are enumerated; removed records
            // whether at least one entry went away.
            removed |= list.ItemOverrides.TryRemove(key, out _);
        }
        // The event fires only when something was actually removed.
        if (removed)
        {
            ItemChildStylesCleared?.Invoke(screen.Title, list.Name, childName);
        }
    }

    #endregion

    #region Screen-Navigation

    public void ActivateScreen(ScreenState screen)
    {
        // Re-activating the current screen leaves the history unchanged but still counts a run,
        // resets the clock and raises ScreenActivated.
        if (ActiveScreenTitle is { } current && !current.Equals(screen.Title, StringComparison.OrdinalIgnoreCase))
        {
            _screenHistory.Add(current);
            // Caps the history at 100 entries by dropping the oldest title.
            if (_screenHistory.Count > 100) { _screenHistory.RemoveAt(0); }
        }
        ActiveScreenTitle = screen.Title;
        _currentScreenActivatedAt = DateTime.Now;
        _screenRunCounts[screen.Title] = _screenRunCounts.GetValueOrDefault(screen.Title) + 1;
        ScreenActivated?.Invoke(screen.Title);
    }

    /// <summary>
    /// Entnimmt den zuletzt verlassenen Screen aus dem Verlauf; ohne Verlauf null.
    /// </summary>
    public string? PopLastShownScreenTitle()
    {
        // History is a stack: each call returns the most recently left title and removes it.
        if (_screenHistory.Count == 0) { return null; }
        string title = _screenHistory[^1];
        _screenHistory.RemoveAt(_screenHistory.Count - 1);
        return title;
    }

    #endregion

    #region Gruppen, Sounds, Animationen

    public void SetGroupVisible(ScreenState screen, GroupState group, bool visible)
    {
        group.Visible = visible;
        // The flag is sent in the snapshot as VisibilitySetByScript.
        group.VisibleSetByScript = true;
        GroupChanged?.Invoke(screen.Title, group.Name, visible);
    }

    public void RequestSound(string kind, string value)
    {
        // An empty or null value requests nothing and raises no event.
        if (!string.IsNullOrEmpty(value))
        {
            SoundRequested?.Invoke(kind, value);
        }
    }

    public void RequestAnimation(ScreenState screen, ControlState control, string animationName, int repeatCount)
    {
        // During startup capture the request is both recorded and raised as an event.
        if (_captureStartupAnimations)
        {
            _startupAnimations.Add(new AnimationRequest(screen.Title, control.Name, animationName ?? string.Empty, repeatCount));
        }
        AnimateRequested?.Invoke(screen.Title, control.Name, animationName ?? string.Empty, repeatCount);
    }

    public void RequestControlCommand(ScreenState screen, ControlState control, string command) =>
        ControlCommandRequested?.Invoke(screen.Title, control.Name, command ?? string.Empty);

    public void RequestPrint(string mode, string? screenTitle, string? groupName) =>
        PrintRequested?.Invoke(mode, screenTitle!, groupName!);

    public void BeginStartupAnimationCapture() => _captureStartupAnimations = true;

    public void EndStartupAnimationCapture() => _captureStartupAnimations = false;

    public void RequestNotification(NotificationRequest request) => NotificationRequested?.Invoke(request);

    public void RequestHideNotification() => NotificationHideRequested?.Invoke();

    public void RequestClearInput() => ClearInputRequested?.Invoke();

    public string RequestDialog(string title, string content, IReadOnlyList<string> buttons,
        IReadOnlyList<MoonSharp.Interpreter.Closure> closures)
    {
        // Ids run "dlg1", "dlg2" and so on, counting from the first request on this store.
        string? id = "dlg" + (++_dialogCounter);
        _dialogClosures[id] = closures;
        DialogRequested?.Invoke(new DialogRequest(id, title, content, buttons));
        return id;
    }

    /// <summary>Wird aufgerufen, wenn der Benutzer auf einen Dialog-Button geklickt hat – führt dessen Closure aus.</summary>
    public async Task InvokeDialogResultAsync(string dialogId, int buttonIndex)
    {
        if (!_dialogClosures.TryGetValue(dialogId, out IReadOnlyList<MoonSharp.Interpreter.Closure>? closures))
        {
            return;
        }
        // The entry is removed before the closure runs, so a second result for the same dialog
        // finds nothing and returns.
        _dialogClosures.Remove(dialogId);
        // An out-of-range index closes the dialog without running any closure.
        if (buttonIndex >= 0 && buttonIndex < closures.Count && closures[buttonIndex] is { } closure)
        {
            await ScriptHelper.EvalFuncAsync(closure);
        }
    }

    #endregion

    #region Snapshot (zum Einbetten in die Seite)

    /// <summary>
    /// Anonymous object meant for embedding in the page; only controls with script-overridden
    /// properties and lists with row overrides are included.
    /// </summary>
    public object CreateSnapshot() => new
    {
        ActiveScreen = ActiveScreenTitle,
        Screens = _screens.Select(screen => new
        {
            screen.Title,
            Groups = screen.Groups.Values.Select(g => new { g.Name, g.Visible, VisibilitySetByScript = g.VisibleSetByScript, Controls = g.ControlNames }),
            Controls = screen.Controls.Values
                .Where(c => c.OverriddenProperties.Count > 0)
                .Select(c =>
                {
                    // Locks the set so the copy is not taken while SetControlProperty adds to it.
                    lock (c.OverriddenProperties)
                    {
                        return new
                        {
                            c.Name,
                            Properties = c.OverriddenProperties.ToDictionary(p => p, p => c.Properties.GetValueOrDefault(p)),
                        };
                    }
                }),
            ItemOverrides = screen.Controls.Values.Where(c => !c.ItemOverrides.IsEmpty)
                .Select(c => new
                {
                    c.Name,
                    Overrides = c.ItemOverrides
                        .Select(kv => new { parts = kv.Key.Split('|'), kv.Value })
                        .Where(x => x.parts.Length == 3 && int.TryParse(x.parts[0], out _))
                        .Select(x => new { Row = int.Parse(x.parts[0]), Child = x.parts[1], Property = x.parts[2], x.Value }),
                }),
        }),
    };

    #endregion
}

#region Zustandsklassen

/// <summary>
/// Controls and groups are looked up by name ignoring case.
/// </summary>
public sealed class ScreenState(string title)
{
    public string Title { get; } = title;
    public bool IsEnabled { get; init; } = true;
    public Dictionary<string, ControlState> Controls { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, GroupState> Groups { get; } = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class ControlState(string name)
{
    public string Name { get; } = name;
    public string? ControlType { get; init; }

    // Wird nebenläufig gelesen und geschrieben — deshalb nebenläufigkeitssichere Sammlungen.
    public ConcurrentDictionary<string, object?> Properties { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Not a concurrent collection; writers and readers in ScreenStateStore lock on this set
    /// itself.
    /// </summary>
    public HashSet<string> OverriddenProperties { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Überschriebene Eigenschaften von Listen-Unterelementen, Schlüssel „Zeile|Unterelement|Eigenschaft".
    /// </summary>
    public ConcurrentDictionary<string, object?> ItemOverrides { get; } = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class GroupState(string name)
{
    public string Name { get; } = name;
    public List<string> ControlNames { get; } = [];
    /// <summary>
    /// Starts visible; FromDefinition sets it false when a member control is defined as collapsed.
    /// </summary>
    public bool Visible { get; set; } = true;

    /// <summary>
    /// Die Sichtbarkeit wurde per Script gesetzt.
    /// </summary>
    public bool VisibleSetByScript { get; set; }
}

#endregion
