/*
 * Edits a string property by choosing from the names of the project package's styles. Those names
 * sit in an auto-complete box whose list is rebuilt from the package at construction and whenever
 * the font manage dialog raises its items-changed event. Code-driven changes to the box run with
 * Initializing raised, so the selection handler only writes Value for the user's own picks. Losing
 * focus either commits a typed name that matches a listed item exactly, or puts the box back to
 * the current Value.
 */
using Obdenix.Common.Core;
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.Controls;

public partial class FontPropertyEditor : StringPropertyEditor
{
    /// <summary>
    /// True while this code changes the box's selection or text, so OnFontSelectionChanged does not
    /// write those changes back into Value.
    /// </summary>
    protected bool Initializing { get; set; }

    public FontPropertyEditor()
    {
        InitializeComponent();

        Loaded += OnLoaded;
        Unloaded += FontPropertyEditor_Unloaded;

        FontSelectionBox.LostFocus += OnFontSelectionBoxLostFocus;

        UpdateFontSelectionBoxItems();

        // The event is reached through the type name, so this subscription keeps a reference to
        // the editor; Unloaded removes it and OnLoaded adds it back.
        FontManageDialog.FontItemsChanged += FontManageDialog_FontItemsChanged;
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        ApplyDerivedAutomationIds();
    }

    public void UpdateFontSelectionBoxItems()
    {
        // Keeps Initializing raised for the rest of the method, so selecting the stored value
        // below is not taken as a user choice.
        using var _ = DisposableSwitch.Set(value => Initializing = value);

        var package = ObdenixProject.Package;

        // With no package open, the box gets no list and no selection is attempted.
        if (package == null)
        {
            FontSelectionBox.AutoCompleteSource = null;
            return;
        }

        FontSelectionBox.AutoCompleteSource = package.Styles.Sort().Select(style => style.Name).ToList();
        // Selecting again after replacing the source keeps the box matched to Value.
        SelectValueInFontSelectionBox();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ApplyDerivedAutomationIds();

        // Removing before adding leaves a single subscription, even when the constructor's handler
        // is still attached or the control is loaded more than once.
        FontManageDialog.FontItemsChanged -= FontManageDialog_FontItemsChanged;
        FontManageDialog.FontItemsChanged += FontManageDialog_FontItemsChanged;

        using var _ = DisposableSwitch.Set(value => Initializing = value);
        SelectValueInFontSelectionBox();
    }

    private void OnFontSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (!Initializing)
        {
            if (FontSelectionBox.SelectedItem is string name)
            {
                Value = name;
            }
        }

        // The toggle button is enabled only while something is selected, whether the change came
        // from the user or from code.
        FontSelectionToggleButton.IsEnabled = FontSelectionBox.SelectedItem != null;
    }

    private void OnFontSelectionBoxLostFocus(object sender, RoutedEventArgs e)
    {
        // Uses case-sensitive ordinal matching, so typing "title" matches "title" but not "Title".
        var name = FontSelectionBox.AutoCompleteSource?.Cast<object>().FirstOrDefault(item => item is string itemName && string.Equals(itemName, FontSelectionBox.Text, StringComparison.Ordinal));

        if (name != null && !name.Equals(FontSelectionBox.SelectedItem))
        {
            // Initializing is not raised here, so the selection handler commits this name to
            // Value.
            FontSelectionBox.SelectedItem = name;
            return;
        }

        // Any other mismatch between the box and Value, such as text naming no style, is undone by
        // restoring both the selection and the text.
        if (!Equals(FontSelectionBox.SelectedItem, Value) || !string.Equals(FontSelectionBox.Text, Value ?? string.Empty, StringComparison.Ordinal))
        {
            using (DisposableSwitch.Set(value => Initializing = value))
            {
                SelectValueInFontSelectionBox();
                FontSelectionBox.Text = Value ?? string.Empty;
            }
        }
    }

    #region Events

    private void FontPropertyEditor_Unloaded(object sender, RoutedEventArgs e)
    {
        FontManageDialog.FontItemsChanged -= FontManageDialog_FontItemsChanged;
    }

    private void FontManageDialog_FontItemsChanged(object sender, EventArgs e)
    {
        UpdateFontSelectionBoxItems();
    }

    #endregion Events

    /// <summary>
    /// For example, an editor id of "Font" gives "Font_FontSelection" and "Font_FontStyle"; with no
    /// id nothing is set.
    /// </summary>
    private void ApplyDerivedAutomationIds()
    {
        var baseId = AutomationProperties.GetAutomationId(this);
        if (string.IsNullOrEmpty(baseId)) return;

        if (FontSelectionBox != null)
        {
            AutomationProperties.SetAutomationId(FontSelectionBox, baseId + "_FontSelection");
            FontSelectionBox.ApplyDerivedAutomationIds();
        }

        if (FontSelectionToggleButton != null)
        {
            AutomationProperties.SetAutomationId(FontSelectionToggleButton, baseId + "_FontStyle");
        }
    }

    private void SelectValueInFontSelectionBox()
    {
        var value = Value;
        // A null Value clears the selection, and a value not in the list also selects nothing,
        // because FirstOrDefault returns null.
        FontSelectionBox.SelectedItem = value == null
            ? null
            : FontSelectionBox.AutoCompleteSource?.Cast<object>().FirstOrDefault(item => Equals(item, value));
    }
}
