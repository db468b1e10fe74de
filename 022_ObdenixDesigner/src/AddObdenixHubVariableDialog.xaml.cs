/*
 * Lets the user create a variable on a hub. The constructor stores the data type, the optional
 * constraint and the initial value. The OK handler checks that a topic was typed and then runs the
 * request method. That method serialises the topic, type, constraint and initial value to JSON and
 * posts it to the hub URL with the user group key, both read from the main window's package hub
 * settings. A 200 or 201 reply closes the dialog with a true result, any other reply becomes an
 * exception, and Cancel closes the dialog without a result.
 */
using Newtonsoft.Json;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.RestClient;
using Obdenix.Designer.ViewModels;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    public partial class AddObdenixHubVariableDialog : ObdenixWindow
    {
        /// <summary>
        /// The topic is whatever is typed in the single text box, read afresh on each access and
        /// not trimmed.
        /// </summary>
        public string Topic => SingleValueTextBox.Text;

        private readonly string _dataType;
        private readonly DataElementConstraint _constraint;
        private readonly string _initialValue;

        internal AddObdenixHubVariableDialog(
            string dataType,
            DataElementConstraint? constraint = null,
            string? initialValue = null)
        {
            InitializeComponent();
            _dataType = dataType;
            _constraint = constraint;
            _initialValue = initialValue;

            // Only the first character is upper-cased for display, so "number" is shown as
            // "Number"; an empty dataType makes First() throw.
            DataTypeText.Text = dataType.First().ToString().ToUpper() + dataType.Substring(1);
        }

        /// <summary>
        /// Maps the constraint to the shape the request body carries. A string type gives its
        /// allowed values, a number type gives min, max and tick size as strings, and a null
        /// constraint or any other type gives null. The cast throws InvalidCastException if the
        /// constraint's class does not match the dataType.
        /// </summary>
        private object? CreateConstraintPayload(string dataType, DataElementConstraint? constraint)
        {
            if (constraint == null)
            {
                return null;
            }
            switch (dataType)
            {
                case "string":
                    var stringConstraint = (StringElementConstraint)constraint;
                    return new
                    {
                        AllowedValues = stringConstraint.Values
                    };
                case "number":
                    var numberConstraint = (NumberElementConstraint)constraint;
                    // Invariant culture keeps the decimal point fixed, so 2.5 is sent as "2.5"
                    // even where the user's culture writes "2,5"; a missing bound stays null
                    // through the null-conditional call.
                    return new
                    {
                        MinValue = numberConstraint.Min?.ToString(CultureInfo.InvariantCulture),
                        MaxValue = numberConstraint.Max?.ToString(CultureInfo.InvariantCulture),
                        TickSize = numberConstraint.TickSize?.ToString(CultureInfo.InvariantCulture)
                    };
                default:
                    return null;
            }
        }

        private async Task AddObdenixHubVariableAsync(string topic, string dataType, DataElementConstraint? constraint = null, string? initialValue = null)
        {
            var requestBody = JsonConvert.SerializeObject(new
            {
                Topic = topic,
                DataType = dataType,
                Constraint = CreateConstraintPayload(dataType, _constraint),
                InitialValue = initialValue
            });

            // The hub address, key and cloud flag are read from the package's hub info, reached
            // through an edit dialog view model built from the main window's current settings.
            var obdenixHubInfo = MainWindow.Current.ViewModel.ObdenixHubInfo;
            var packageObdenixHubInfo = MainWindow.Current.ViewModel.Package.ObdenixHubInfo;
            var viewModel = new EditObdenixHubInfoDialogViewModel(obdenixHubInfo, packageObdenixHubInfo);
            var usergroupKey = viewModel.PackageObdenixHubInfo.UserGroupKey;
            var hubUrl = viewModel.PackageObdenixHubInfo.HubUrl;
            var isCloudHub = viewModel.PackageObdenixHubInfo.IsCloudHub;

            // Trimming trailing slashes keeps a hub URL entered with a final '/' from giving a
            // double slash before the api path.
            string createInstanceUrl = hubUrl.TrimEnd('/') + "/api/MqttVariablesManager/MqttVariables";

            using var request = new HttpRequestMessage(HttpMethod.Post, createInstanceUrl);
            request.Content = new StringContent(requestBody, Encoding.UTF8, "application/json");
            request.Headers.Add("UserGroupKey", usergroupKey);

            // ConfigureAwait(false) lets the code after the await run off the UI thread, which is
            // why closing the window below goes through the Dispatcher.
            using var response = await HttpClientSingleton.Instance.SendProxyAwareAsync(request, default).ConfigureAwait(false);
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                    // DialogResult and Close must run on the window's thread; setting the result
                    // first lets the caller of ShowDialog see true.
                    this.Dispatcher.Invoke(() =>
                    {
                        DialogResult = true;
                        Close();
                    });
                    break;
                // Only 401 gets its own exception type; every status other than 200, 201 and 401
                // raises a MessageException with the same resource text.
                case HttpStatusCode.Unauthorized:
                    throw new UnauthorizedRequestException();
                case HttpStatusCode.NotFound:
                    throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingObdenixHubLists"));
                default:
                    throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingObdenixHubLists"));
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // A topic made only of spaces counts as missing and keeps the dialog open.
            if (string.IsNullOrWhiteSpace(Topic))
            {
                MessageBox.Show("Please enter a topic.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // The window closes only from inside the request method, once the hub has accepted
                // the variable.
                this.TryRunAsync(async () =>
                {
                    await AddObdenixHubVariableAsync(Topic, _dataType, _constraint, _initialValue);
                });
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
