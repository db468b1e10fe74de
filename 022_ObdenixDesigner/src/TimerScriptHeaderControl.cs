/*
 * Edits a timer script's header fields (name, interval or delay in milliseconds, enabled flag and
 * run mode) and writes them back to a TimerScriptInfo through ApplyTo. The constructor fills the
 * controls from the timer, and CaptureState and RestoreState carry the edited values across the
 * control being detached. The mode combo box raises ModeChangedToOnSchedule when the user switches
 * to the schedule mode. The _suppressSelection flag is set around each programmatic selection so
 * that the SelectionChanged handler ignores those changes.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer;

internal partial class TimerScriptHeaderControl : UserControl, IPreservableHeaderContent
{
    public event EventHandler? OpenScheduleSettingsRequested;
    public event EventHandler<SelectionChangedEventArgs>? ModeChangedToOnSchedule;

    private readonly TimerScriptInfo _timer;

    public string ScriptName => NameTextBox.Text;
    /// <summary>
    /// Unparsable or empty text yields 0 rather than an error.
    /// </summary>
    public int Interval => int.TryParse(IntervalTextBox.Text, out var v) ? v : 0;
    public bool IsTimerEnabled => IsEnabledCheckBox.IsChecked == true;

    /// <summary>
    /// Null when no item is selected.
    /// </summary>
    public TimerScriptInfoModes? SelectedMode =>
        IntervalModeComboBox.SelectedItem is KeyValuePair<string, TimerScriptInfoModes> kvp ? kvp.Value : null;

    /// <summary>
    /// While true, IntervalModeComboBox_SelectionChanged returns at once.
    /// </summary>
    private bool _suppressSelection;

    public TimerScriptHeaderControl(TimerScriptInfo timer)
    {
        InitializeComponent();
        _timer = timer ?? throw new ArgumentNullException(nameof(timer));

        // Populate mode dropdown
        IntervalModeComboBox.ItemsSource = new List<KeyValuePair<string, TimerScriptInfoModes>>
        {
            new (ResourcesHelper.GetValue("EditScriptDataUserControl_Once"), TimerScriptInfoModes.Once),
            new (ResourcesHelper.GetValue("EditScriptDataUserControl_Endless"), TimerScriptInfoModes.Endless),
            new (ResourcesHelper.GetValue("EditScriptDataUserControl_OnSchedule"), TimerScriptInfoModes.OnSchedule),
            new (ResourcesHelper.GetValue("EditScriptDataUserControl_Manual"), TimerScriptInfoModes.Manual)
        };

        // Set selection from timer
        var current =
            IntervalModeComboBox.ItemsSource.Cast<KeyValuePair<string, TimerScriptInfoModes>>()
                                             .FirstOrDefault(kvp => kvp.Value == timer.Mode);
        // FirstOrDefault returns a default pair with a null Key when no item matches timer.Mode,
        // and in that case nothing is selected.
        if (current.Key != null)
        {
            _suppressSelection = true; // Prevent selection change event during initialization
            IntervalModeComboBox.SelectedItem = current;
            _suppressSelection = false;
        }

        // update label text based on mode (covers interval shown for Endless)
        UpdateIntervalLabel();

        // Initialize UI fields
        NameTextBox.Text = timer.Name ?? string.Empty;
        // The interval is shown as plain integer text, which the Interval property parses back
        // when read.
        IntervalTextBox.Text = timer.Interval.ToString();
        IsEnabledCheckBox.IsChecked = timer.IsEnabled;
    }

    /// <summary>
    /// Captures the editable header state so it can be preserved when the content is detached from the UI.
    /// </summary>
    public object CaptureState()
    {
        // The interval is kept as raw text rather than the parsed value, so input that does not
        // parse survives a round trip unchanged.
        return new TimerHeaderState(
            NameTextBox.Text,
            IntervalTextBox.Text,
            IsEnabledCheckBox.IsChecked,
            SelectedMode);
    }

    /// <summary>
    /// Restores a previously captured state onto the controls.
    /// </summary>
    public void RestoreState(object? state)
    {
        // Any other state object, including null, is ignored.
        if (state is not TimerHeaderState headerState)
        {
            return;
        }

        // Restoring the selection must not raise ModeChangedToOnSchedule. The finally block resets
        // the flag even if a setter throws, and the label is refreshed afterwards because the
        // handler was skipped.
        _suppressSelection = true;
        try
        {
            NameTextBox.Text = headerState.Name ?? string.Empty;
            IntervalTextBox.Text = headerState.IntervalText ?? string.Empty;
            IsEnabledCheckBox.IsChecked = headerState.IsEnabled;
            if (headerState.SelectedMode.HasValue)
            {
                TimerScriptInfoModes mode = headerState.SelectedMode.Value;
                KeyValuePair<string, TimerScriptInfoModes> current =
                    IntervalModeComboBox.ItemsSource.Cast<KeyValuePair<string, TimerScriptInfoModes>>()
                                                    .FirstOrDefault(kvp => kvp.Value == mode);
                if (current.Key != null)
                {
                    IntervalModeComboBox.SelectedItem = current;
                }
            }
        }
        finally
        {
            _suppressSelection = false;
        }

        UpdateIntervalLabel();
    }

    private void IntervalModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressSelection)
        {
            return; // Ignore selection change triggered by dialog cancel or initialization
        }
        if (SelectedMode == TimerScriptInfoModes.OnSchedule)
        {
            // The event fires only when a previous item was deselected, so a first selection made
            // from nothing does not raise it.
            if ((e.RemovedItems?.Count ?? 0) > 0)
            {
                ModeChangedToOnSchedule?.Invoke(this, e);
            }
        }

        UpdateIntervalLabel();
    }

    private void UpdateIntervalLabel()
    {
        // Endless mode labels the value as an interval; every other mode, or no selection, labels
        // it as a delay.
        IntervalLabel.Text = SelectedMode == TimerScriptInfoModes.Endless
            ? ResourcesHelper.GetValue("_General_Interval_ms_")
            : ResourcesHelper.GetValue("_General_Delay_ms_");
    }

    internal void RevertSelectionTo(object? previous)
    {
        _suppressSelection = true;
        // The handler is skipped, so selecting the previous item raises no event.
        IntervalModeComboBox.SelectedItem = previous;
        _suppressSelection = false;
    }

    private void OnTimerSettingsButtonClick(object sender, RoutedEventArgs e)
    {
        OpenScheduleSettingsRequested?.Invoke(this, EventArgs.Empty);
    }

    public void ApplyTo(TimerScriptInfo timer)
    {
        // With no mode selected, mode and interval are left unchanged. OnSchedule keeps the
        // timer's existing interval.
        if (SelectedMode is TimerScriptInfoModes mode)
        {
            timer.Mode = mode;
            if (mode != TimerScriptInfoModes.OnSchedule)
            {
                timer.Interval = Interval;
            }
        }
        timer.IsEnabled = IsTimerEnabled;
        // An empty name is stored as null.
        timer.Name = string.IsNullOrEmpty(NameTextBox.Text) ? null : NameTextBox.Text;
    }

    /// <summary>
    /// Snapshot created by CaptureState and read back only by RestoreState.
    /// </summary>
    private sealed record TimerHeaderState(
        string? Name,
        string? IntervalText,
        bool? IsEnabled,
        TimerScriptInfoModes? SelectedMode);
}
