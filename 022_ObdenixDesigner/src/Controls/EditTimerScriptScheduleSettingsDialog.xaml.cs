using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Edits the schedule of a timer script or a screen: the time data source it follows, the
    /// weekdays, and the times of day (one "HH:mm:ss" per line) at which it fires. The schedule
    /// comes in and goes out as the JSON of <see cref="TimerScriptScheduleSettingsModel"/>.
    /// </summary>
    internal partial class EditTimerScriptScheduleSettingsDialog : Window
    {
        public EditTimerScriptScheduleSettingsDialog(string scheduleDataJson)
        {
            InitializeComponent();

            ScheduleDataJson = scheduleDataJson;
            var model = (string.IsNullOrEmpty(scheduleDataJson) ? null : TimerScriptScheduleSettingsModel.FromJson(scheduleDataJson))
                        ?? new TimerScriptScheduleSettingsModel();

            TimeDataSourceComboBox.ItemsSource = ObdenixProject.Package.Data.Elements.OfType<TimeElementInfo>().Select(e => e.Name).ToList();
            TimeDataSourceComboBox.SelectedItem = model.TimeDataSourceName;
            if (TimeDataSourceComboBox.SelectedIndex < 0)
            {
                TimeDataSourceComboBox.SelectedIndex = 0;
            }

            MondayCheckBox.IsChecked = model.Monday;
            TuesdayCheckBox.IsChecked = model.Tuesday;
            WednesdayCheckBox.IsChecked = model.Wednesday;
            ThursdayCheckBox.IsChecked = model.Thursday;
            FridayCheckBox.IsChecked = model.Friday;
            SaturdayCheckBox.IsChecked = model.Saturday;
            SundayCheckBox.IsChecked = model.Sunday;
            ReloadTimesTextBox.Text = string.Join(Environment.NewLine,
                (model.ReloadTimes ?? []).Select(t => $"{t.Hour:00}:{t.Minute:00}:{t.Second:00}"));
        }

        /// <summary>
        /// The schedule as JSON: the one handed in until OK is pressed, then the edited one.
        /// </summary>
        public string ScheduleDataJson { get; private set; }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            var reloadTimes = new System.Collections.Generic.List<ReloadTime>();
            foreach (var line in ReloadTimesTextBox.Text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (!TimeSpan.TryParseExact(line, [@"hh\:mm\:ss", @"hh\:mm", @"h\:mm"], CultureInfo.InvariantCulture, out var time))
                {
                    MessageBoxHelper.ShowWarning(this, $"'{line}' is no time of day (HH:mm:ss).");
                    return;
                }

                reloadTimes.Add(new ReloadTime { Hour = time.Hours, Minute = time.Minutes, Second = time.Seconds });
            }

            var model = new TimerScriptScheduleSettingsModel
            {
                TimeDataSourceName = TimeDataSourceComboBox.SelectedItem as string,
                ReloadTimes = reloadTimes,
                Monday = MondayCheckBox.IsChecked == true,
                Tuesday = TuesdayCheckBox.IsChecked == true,
                Wednesday = WednesdayCheckBox.IsChecked == true,
                Thursday = ThursdayCheckBox.IsChecked == true,
                Friday = FridayCheckBox.IsChecked == true,
                Saturday = SaturdayCheckBox.IsChecked == true,
                Sunday = SundayCheckBox.IsChecked == true,
            };

            ScheduleDataJson = TimerScriptScheduleSettingsModel.ToJson(model);
            DialogResult = true;
        }
    }
}
