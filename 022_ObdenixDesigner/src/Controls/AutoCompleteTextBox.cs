/*
 * Adds Enter, Escape, focus-loss and drop-down-toggle behaviour to a Syncfusion auto-complete text
 * box, plus custom filtering. OnApplyTemplate must run first: it fetches the template parts and
 * attaches the click, mouse-down and popup handlers. Enter commits and drop-down clicks both set a
 * short TickCount deadline that OnSuggestionPopupOpened checks, so the popup is not reopened at
 * once. Each text change re-arms two private base-class flags through cached reflection before
 * base processing runs. When ManualPopupScrolling is set, a Win32 hook on the popup window turns
 * wheel messages into pixel scrolling of the suggestion list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Obdenix.Controls;
using Obdenix.Controls.Helpers;
using Syncfusion.Windows.Controls.Input;

namespace Obdenix.Designer.Controls;

internal class AutoCompleteTextBox : SfTextBoxExt
{
    // How long the suggestion popup is kept closed after it has been closed on purpose.
    private const int SuggestionReopenSuppressionMs = 400;

    // Private flags of SfTextBoxExt ("cansuggest" and "isSuggestionBoxTapped") that are
    // re-armed on every text change so that typing keeps refreshing the suggestions.
    // They have no public setter, hence the reflection.
    private FieldInfo _canSuggestField;
    private FieldInfo _suggestionBoxTappedField;
    /// <summary>
    /// Set once the lookup has run, even when it found neither field, so reflection is never
    /// repeated.
    /// </summary>
    private bool _searchStateFieldsResolved;

    public bool AlwaysSelectItemOnFocusLost
    {
        get => (bool)GetValue(AlwaysSelectItemOnFocusLostProperty);
        set => SetValue(AlwaysSelectItemOnFocusLostProperty, value);
    }

    /// <summary>
    /// Makes the deferred work in OnSuggestionPopupOpened force one UpdateLayout, on the first
    /// opening only.
    /// </summary>
    private bool _firstOpen;
    /// <summary>
    /// Environment.TickCount deadline. While TickCount is below it, any popup opening is closed
    /// again at once. Zero (never set) suppresses nothing.
    /// </summary>
    private int _suppressSuggestionReopenUntil;

    public static readonly DependencyProperty AlwaysSelectItemOnFocusLostProperty = DependencyProperty.Register("AlwaysSelectItemOnFocusLost", typeof(bool), typeof(AutoCompleteTextBox), new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Has a protected setter and is kept up to date by OnAutoCompleteSourcePropertyChanged. It is
    /// true when the source has at least one item.
    /// </summary>
    public static readonly DependencyProperty HasItemsProperty = DependencyProperty.Register("HasItems", typeof(bool), typeof(AutoCompleteTextBox), new FrameworkPropertyMetadata(false));

    public bool HasItems
    {
        get => (bool)GetValue(HasItemsProperty);
        protected set => SetValue(HasItemsProperty, value);
    }

    /// <summary>
    /// Read only in OnApplyTemplate, so changing it after the template is applied does not attach
    /// or detach the popup hooks.
    /// </summary>
    public static readonly DependencyProperty ManualPopupScrollingProperty = DependencyProperty.Register("ManualPopupScrolling", typeof(bool), typeof(AutoCompleteTextBox), new FrameworkPropertyMetadata(false));

    public bool ManualPopupScrolling
    {
        get => (bool)GetValue(ManualPopupScrollingProperty);
        set => SetValue(ManualPopupScrollingProperty, value);
    }

    public AutoCompleteTextBox()
    {
        DefaultStyleKey = typeof(AutoCompleteTextBox);

        Unloaded += OnUnloaded;

        ShowDropDownButton = true;
        ShowClearButton = true;
        ShowSuggestionsOnFocus = true;
        AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        VerticalContentAlignment = VerticalAlignment.Center;
        AutoHighlightMatchedItem = false;
        TextHighlightMode = OccurrenceMode.None;
        // Combined flags that the base control uses when it matches items against the typed text.
        SuggestionMode = SuggestionMode.None | SuggestionMode.Begins | SuggestionMode.Fuzzy;
        Filter = ShowAllItemsWhenOneItemIsSelectedFilter;

        SuggestionPopupOpened += OnSuggestionPopupOpened;

        // Paired with the unregistration in OnUnloaded.
        DependencyObjectHelper.RegisterPropertyChangedCallback(this, AutoCompleteSourceProperty, OnAutoCompleteSourcePropertyChanged);
    }

    protected Button DeleteButton { get; set; }
    protected ToggleButton DropDownButton { get; set; }
    protected Popup PARTPopup { get; set; }
    protected SuggestionBox PARTSuggestionBox { get; set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        DeleteButton = GetTemplateChild("deleteButton") as Button;
        DropDownButton = GetTemplateChild("toggleButton") as ToggleButton;
        PARTPopup = GetTemplateChild("PART_Popup") as Popup;
        PARTSuggestionBox = GetTemplateChild("PART_SuggestionBox") as SuggestionBox;

        ApplyDerivedAutomationIds();

        DeleteButton.Click += OnDeleteButtonClick;

        // Removing first keeps a reapplied template from adding a second handler. The true
        // argument also delivers mouse-downs that the template's button already marked handled.
        RemoveHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseDownOnDropDownArrow));
        AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseDownOnDropDownArrow), true);
        if (PARTPopup != null && ManualPopupScrolling)
        {
            PARTPopup.Opened += OnPopupOpened;
            PARTPopup.Closed += OnPopupClosed;
        }
    }


    protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
    {
        DependencyObjectHelper.UnregisterPropertyChangedCallback(this, AutoCompleteSourceProperty, OnAutoCompleteSourcePropertyChanged);
        // Drops the wheel hook and the cached scroll viewer in case the control unloads while the
        // popup is open.
        OnPopupClosed(this, EventArgs.Empty);
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        // The flags are set before base processing, so the base text-change logic sees suggestions
        // enabled and no tap pending.
        ReArmSuggestionFiltering();
        base.OnTextChanged(e);
    }

    private void ReArmSuggestionFiltering()
    {
        // Reflection is resolved once and cached. Missing fields silently leave the rest
        // of the control working as before.
        if (!_searchStateFieldsResolved)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            _canSuggestField = typeof(SfTextBoxExt).GetField("cansuggest", flags);
            _suggestionBoxTappedField = typeof(SfTextBoxExt).GetField("isSuggestionBoxTapped", flags);
            _searchStateFieldsResolved = true;
        }

        _canSuggestField?.SetValue(this, true);
        _suggestionBoxTappedField?.SetValue(this, false);
    }

    // Escape clears the text. Enter with an open popup commits the item that matches the
    // typed text, resolved from AutoCompleteSource.
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Captured before base handling, which may already have changed IsSuggestionOpen for this
        // key.
        var wasOpen = IsSuggestionOpen;

        base.OnPreviewKeyDown(e);

        if (e.Key == Key.Escape)
        {
            Text = string.Empty;
            e.Handled = true;
        }
        else if (e.Key == Key.Return && wasOpen)
        {
            CommitOpenSuggestion();
            e.Handled = true;
        }
    }

    private void CommitOpenSuggestion()
    {
        var item = ResolveItemForEnter();
        if (item == null)
            return;

        var path = GetSearchItemPathStringValue(item);

        // Set Text before SelectedItem.
        if (path != null && !string.Equals(Text, path, StringComparison.Ordinal))
        {
            Text = path;
            // Puts the caret after the committed text.
            SelectionStart = Text.Length;
        }

        // Skipped when the item is already selected, so no change notification fires for the same
        // item.
        if (!Equals(SelectedItem, item))
            SelectedItem = item;

        // Close the popup and keep it closed for a short while, so that a late
        // SuggestionPopupOpened does not reopen it right away.
        _suppressSuggestionReopenUntil = Environment.TickCount + SuggestionReopenSuppressionMs;
        IsSuggestionOpen = false;
    }

    private object ResolveItemForEnter()
    {
        // The source is copied to a list once, so both lookups below read it only from that copy.
        var items = AutoCompleteSource?.Cast<object>().ToList();
        if (items == null || items.Count == 0)
            return null;

        var search = Text;
        // With blank text there is nothing to match, so whatever the suggestion box has selected
        // is used, possibly null.
        if (string.IsNullOrWhiteSpace(search))
            return PARTSuggestionBox?.SelectedItem;

        // Exact (case-insensitive) match first, then the first item containing the text.
        return items.FirstOrDefault(item => string.Equals(GetSearchItemPathStringValue(item), search, StringComparison.CurrentCultureIgnoreCase))
               ?? items.FirstOrDefault(item => GetSearchItemPathStringValue(item)?.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0);
    }

    // A left click on the drop-down button while the popup is open closes it and keeps it
    // closed for a short while, so the button behaves like a toggle.
    private void OnPreviewMouseDownOnDropDownArrow(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left)
            return;
        if (!IsSuggestionOpen || !IsMouseOverDropDownButton())
            return;

        _suppressSuggestionReopenUntil = Environment.TickCount + SuggestionReopenSuppressionMs;
        IsSuggestionOpen = false;
    }

    private bool IsMouseOverDropDownButton()
    {
        if (DropDownButton == null || !DropDownButton.IsVisible)
            return false;

        var position = Mouse.GetPosition(DropDownButton);
        // The button's own bounds count as inside, edges included.
        return position.X >= 0 && position.Y >= 0 && position.X <= DropDownButton.ActualWidth && position.Y <= DropDownButton.ActualHeight;
    }

    private void OnSuggestionPopupOpened(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The unchecked difference keeps the test correct when TickCount wraps past int.MaxValue.
        // Example: deadline = T + 400 and 100 ms later TickCount - deadline = -300 < 0, so the
        // opening is undone.
        if (_suppressSuggestionReopenUntil != 0 && unchecked(Environment.TickCount - _suppressSuggestionReopenUntil) < 0)
        {
            IsSuggestionOpen = false;
            return;
        }
        // Clears the deadline once it has passed, so later openings skip the time test.
        _suppressSuggestionReopenUntil = 0;

        if (PARTSuggestionBox == null || AutoCompleteSource == null)
            return;

        // currentItem may stay null and is then not highlighted. Scrolling falls back to the first
        // source item.
        var currentItem = SelectedItem;
        var selectedItem = currentItem ?? AutoCompleteSource?.Cast<object>().FirstOrDefault();

        if (selectedItem != null)
        {
            // Deferred so that the suggestion box has its items before scrolling to the selected one
            PARTSuggestionBox.Dispatcher.BeginInvoke(() =>
            {
                PARTSuggestionBox.ScrollIntoView(selectedItem);

                if (!_firstOpen)
                {
                    PARTSuggestionBox.UpdateLayout();
                    _firstOpen = true;
                }

                HighlightCurrentItem(currentItem);
            });
        }
    }

    protected virtual void OnAutoCompleteSourcePropertyChanged(object sender, EventArgs e)
    {
        if (AutoCompleteSource != null)
        {
            // ICollection gives a count directly. Any other sequence is probed with a single
            // MoveNext.
            if (AutoCompleteSource is ICollection collection)
            {
                HasItems = collection.Count > 0;
                return;
            }

            var enumerator = AutoCompleteSource.GetEnumerator();
            while (enumerator.MoveNext())
            {
                HasItems = true;
                return;
            }
        }
        // Reached for a null source or an enumerable with no items.
        HasItems = false;
    }

    private HwndSource _popupHwndSource;
    private ScrollViewer _suggestionScrollViewer;

    /// <summary>
    /// Win32 message id of a vertical mouse-wheel event.
    /// </summary>
    private const int WM_MOUSEWHEEL = 0x020A;

    private void OnPopupOpened(object sender, EventArgs e)
    {
        if (PARTPopup?.Child != null)
        {
            if (PresentationSource.FromVisual(PARTPopup.Child) is HwndSource hwndSource)
            {
                _popupHwndSource = hwndSource;
                // The hook is placed on the popup's own window, because wheel messages go there
                // and not to the text box window.
                _popupHwndSource.AddHook(PopupWndProc);
            }
        }

        // Depth-first search, so the first ScrollViewer inside the suggestion box template is
        // used.
        _suggestionScrollViewer = PARTSuggestionBox is not null ? FindFirstDescendant<ScrollViewer>(PARTSuggestionBox) : null;
    }

    private void OnPopupClosed(object sender, EventArgs e)
    {
        if (_popupHwndSource != null)
        {
            _popupHwndSource.RemoveHook(PopupWndProc);
            _popupHwndSource = null;
        }

        _suggestionScrollViewer = null;
    }

    private nint PopupWndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == WM_MOUSEWHEEL && _suggestionScrollViewer != null)
        {
            // The high word of wParam is the signed wheel delta, 120 per notch. Example: one notch
            // forward with WheelScrollLines 3 gives 120 / 120 * 3 * 16 = 48 pixels, so the list
            // moves up 48.
            short delta = (short)((long)wParam >> 16);
            int lines = SystemParameters.WheelScrollLines;
            double pixels = delta / 120.0 * lines * 16;
            _suggestionScrollViewer.ScrollToVerticalOffset(_suggestionScrollViewer.VerticalOffset - pixels);
            // Marking the message handled keeps default processing from scrolling the list a
            // second time.
            handled = true;
        }
        return nint.Zero;
    }

    private static T FindFirstDescendant<T>(DependencyObject parent) where T : DependencyObject
    {
        // Pre-order walk: each child is tested before its subtree. Returns null when no descendant
        // has type T.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T typedChild)
                return typedChild;
            var result = FindFirstDescendant<T>(child);
            if (result != null)
                return result;
        }
        return null;
    }

    protected virtual void OnDeleteButtonClick(object sender, RoutedEventArgs e)
    {
        if (AlwaysSelectItemOnFocusLost)
        {
            if (PARTPopup.IsOpen)
                PARTPopup.IsOpen = false;

            // Returns focus to the box, so the OnLostFocus auto-selection runs again when focus
            // later leaves.
            Focus();
        }
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);

        // When either part is null, the "?? true" makes the test fail. Auto-selection therefore
        // runs only when both parts exist and neither holds keyboard focus.
        if (AlwaysSelectItemOnFocusLost && !(DropDownButton?.IsKeyboardFocusWithin ?? true) && !(PARTPopup?.IsKeyboardFocusWithin ?? true))
        {
            object item;
            if (SelectedItem == null)
            {
                // Falls back to the first filtered suggestion, then to the first source item. The
                // result can still be null.
                item = Suggestions == null || Suggestions.Count <= 0 ? AutoCompleteSource?.Cast<object>().FirstOrDefault() : Suggestions[0];
                SelectedItem = item;
            }
            else
            {
                item = SelectedItem;
            }

            // Keeps the text in line with the chosen item's display value.
            var path = GetSearchItemPathStringValue(item);
            if (path != null && Text != path)
                Text = path;
        }
    }

    // Gives the template parts automation ids derived from this control's own id
    // (<prefix>_Toggle / _Delete / _Suggestions). Called from OnApplyTemplate, once the parts exist.
    internal void ApplyDerivedAutomationIds()
    {
        // Example: an id of "Search" gives "Search_Toggle", "Search_Delete" and
        // "Search_Suggestions". With no id, no parts are changed.
        var prefix = AutomationProperties.GetAutomationId(this);
        if (string.IsNullOrEmpty(prefix))
            return;

        if (DropDownButton != null)
            AutomationProperties.SetAutomationId(DropDownButton, prefix + "_Toggle");
        if (DeleteButton != null)
            AutomationProperties.SetAutomationId(DeleteButton, prefix + "_Delete");
        if (PARTSuggestionBox != null)
            AutomationProperties.SetAutomationId(PARTSuggestionBox, prefix + "_Suggestions");
    }

    // Highlights the current item in the suggestion box when the popup opens.
    private void HighlightCurrentItem(object currentItem)
    {
        if (currentItem == null || PARTSuggestionBox == null || !PARTSuggestionBox.Items.Contains(currentItem))
            return;

        // The item containers only exist after the box has laid out.
        PARTSuggestionBox.UpdateLayout();

        foreach (var item in PARTSuggestionBox.Items)
        {
            // Only realized containers are reset. Items with no generated container are skipped.
            if (PARTSuggestionBox.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem itemContainer)
            {
                itemContainer.ClearValue(Control.BackgroundProperty);
                itemContainer.ClearValue(Control.ForegroundProperty);
                itemContainer.ClearValue(Control.BorderBrushProperty);
            }
        }

        // Reselect the current item; the text and caret are restored if the selection changed them.
        var text = Text;
        var caret = SelectionStart;

        // Clearing first makes the assignment below a fresh selection, even when the item was
        // already selected.
        PARTSuggestionBox.UnselectAll();
        PARTSuggestionBox.SelectedItem = currentItem;

        if (!string.Equals(Text, text, StringComparison.Ordinal))
        {
            Text = text;
            SelectionStart = Math.Min(caret, Text.Length);
        }
    }

    /// <summary>
    /// Resolved from the first non-primitive item and then reused for every later item, whatever
    /// its type.
    /// </summary>
    private PropertyInfo _searchItemPathProperty;
    private string GetSearchItemPathStringValue(object item)
    {
        if (item != null)
        {
            if (item is string stringValue)
                return stringValue;

            // IConvertible values such as numbers fall back to ToString. Other objects report
            // TypeCode.Object and are read through SearchItemPath.
            if (Convert.GetTypeCode(item) != TypeCode.Object)
                return item.ToString();

            if (_searchItemPathProperty == null)
            {
                _searchItemPathProperty = GetSearchItemPathProperty(item);
            }

            if (_searchItemPathProperty != null)
            {
                // A non-string property value yields null, so such items never match or display
                // text.
                return _searchItemPathProperty.GetValue(item, null) as string;
            }
        }
        return null;
    }

    private PropertyInfo GetSearchItemPathProperty(object item)
    {
        // Null when the item's type has no public property named by SearchItemPath.
        return (item?.GetType().GetProperty(SearchItemPath));
    }

    //Not Showing Full List of Items in combo box load time
    //Changing the filtering logic for combobox - when there is only one item in the filtered list,
    //during the combobox lost focus event the combobox will only have one item in list, which needs to be changed to the whole list
    private bool ShowAllItemsWhenOneItemIsSelectedFilter(string text, object item)
    {
        // Set on every filter call: highlighting is used only once more than two characters are
        // typed.
        TextHighlightMode = text.Length > 2 ? OccurrenceMode.MultipleOccurrence : OccurrenceMode.None;
        if (string.IsNullOrEmpty(text))
            return true;


        var selectedItemText = GetSearchItemPathStringValue(SelectedItem);

        // When the text equals the selected item's text, every item passes. Example: with "Beta"
        // selected and the text "Beta", the full list is shown, not just the one match.
        if (selectedItemText != null && selectedItemText == text)
        {
            TextHighlightMode = OccurrenceMode.None;
            return true;
        }

        var itemText = GetSearchItemPathStringValue(item);

        // Case-insensitive containment. Items with no readable text are filtered out.
        return itemText != null && (itemText.ToLower().Contains(text.ToLower()));
    }


    /// <summary>
    /// Clean-up and Dispose all objects.
    /// </summary>
    public void CleanupAndDispose()
    {
        // The popup is closed and its handler detached before the source, suggestions and
        // selection are cleared, then the base control is disposed.
        IsSuggestionOpen = false;
        SuggestionPopupOpened -= OnSuggestionPopupOpened;
        AutoCompleteSource = null;
        Suggestions?.Clear();
        SelectedItem = null;

        Dispose();
    }
}
