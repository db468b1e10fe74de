/*
 * Modal dialog for choosing a time server and time zone. On load it asks the management service
 * for the current settings as JSON and fills the text box and a combo box of all system time
 * zones. When OK is pressed it exposes the chosen values through TimeServer and TimeZone.
 */
using System.Windows;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Dialogs
{
    /// <summary>
    /// Interaction logic for ChangeTimeserver.xaml
    /// </summary>
    public partial class ChangeTimeserverDialog
    {
        public string TimeServer { get; private set; }

        public TimeZoneInfo TimeZone { get; private set; }

        public ChangeTimeserverDialog()
        {
            InitializeComponent();
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, which the control assignments
                // below need.
                var timeserverJson = await RuntimePage.Current.ManagementServiceClient.CallGetTimeServerStatusAsync().ConfigureAwait(true);
                var timeserverJObject = JObject.Parse(timeserverJson);

                var savedTimeServer = timeserverJObject.Value<string>("Timeserver");
                var selectedTimeZone = timeserverJObject.Value<string>("Timezone");
                var systemTimeZones = TimeZoneInfo.GetSystemTimeZones();

                this.TimeServer = TimeserverTextBox.Text = savedTimeServer;
                // Zones are matched by Id. If the saved zone is not among the system zones,
                // TimeZone becomes null and the combo box shows no selection.
                this.TimeZone = systemTimeZones.FirstOrDefault(tz => tz.Id.Equals(selectedTimeZone));
                this.TimezoneComboBox.ItemsSource = systemTimeZones;
                this.TimezoneComboBox.SelectedItem = this.TimeZone;
            }
            catch (Exception ex)
            {
                await Log.Error("Could not load timeserver in debug panel.", ex);
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.TimeServer = this.TimeserverTextBox.Text;
                // The as cast yields null when no zone is selected. Setting DialogResult closes
                // the dialog with a true result.
                this.TimeZone = this.TimezoneComboBox.SelectedItem as TimeZoneInfo;

                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Log.Error("Could not save timeserver in debug panel.", ex);
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
