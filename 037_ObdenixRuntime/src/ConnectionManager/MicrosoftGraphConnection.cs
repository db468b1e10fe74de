/*
 * Sends Outlook mail requests and uploads files to OneDrive or SharePoint through
 * MicrosoftGraphHelper, passing this connection to each helper call. Each mail method builds its
 * JSON body as text and runs every caller value through ToJsonString, so quotes and control
 * characters are escaped. Each upload method turns its input into bytes, awaits the helper's
 * boolean result and only logs success or failure, so a failed upload does not throw. A new helper
 * is created for each call.
 */
using System.Threading.Tasks;

using Newtonsoft.Json;

using Obdenix.Common.Helpers;

namespace Obdenix.Runtime.ConnectionManager
{
    public class MicrosoftGraphConnection : Connection
    {
        private string _authToken;
        public string AuthToken
        {
            get
            {
                return _authToken;
            }
            set
            {
                SetProperty(value, ref _authToken, nameof(AuthToken));
            }
        }

        private MicrosoftGraphDatasourceType _datasourceType;
        public MicrosoftGraphDatasourceType DatasourceType
        {
            get
            {
                return _datasourceType;
            }
            set
            {
                SetProperty(value, ref _datasourceType, nameof(DatasourceType));
            }
        }

        private MicrosoftGraphTenant _tenantType;
        public MicrosoftGraphTenant TenantType
        {
            get
            {
                return _tenantType;
            }
            set
            {
                SetProperty(value, ref _tenantType, nameof(TenantType));
            }
        }

        private string _clientID;
        public string ClientID
        {
            get
            {
                return _clientID;
            }
            set
            {
                SetProperty(value, ref _clientID, nameof(ClientID));
            }
        }

        private string _tenantID;
        public string TenantID
        {
            get
            {
                return _tenantID;
            }
            set
            {
                SetProperty(value, ref _tenantID, nameof(TenantID));
            }
        }

        public MicrosoftGraphConnection()
        {
            AuthToken = string.Empty;
        }

        public async Task PostOutlookMailAsync(string to, string subject, object value)
        {
            // The body is interpolated JSON text: doubled braces become literal braces, and each
            // value is inserted already quoted, e.g. subject Report becomes "subject": "Report".
            var payload = $@"
            {{
              ""message"": {{
                ""subject"": {ToJsonString(subject)},
                ""body"": {{
                  ""contentType"": ""Text"",
                  ""content"": {ToJsonString(value)}
                }},
                ""toRecipients"": [
                  {{
                    ""emailAddress"": {{
                      ""address"": {ToJsonString(to)}
                    }}
                  }}
                ]
              }},
              ""saveToSentItems"": ""true""
            }}";

            var graphHelper = new MicrosoftGraphHelper();
            await graphHelper.PostOutlookMail(this, payload);
        }

        public async Task PostOutlookMailWithAttachmentAsync(string to, string subject, object value, string base64Content, string fileName)
        {
            // Same body as PostOutlookMailAsync plus one file attachment. base64Content is
            // inserted as text, without checking that it decodes.
            var payload = $@"
            {{
              ""message"": {{
                ""subject"": {ToJsonString(subject)},
                ""body"": {{
                  ""contentType"": ""Text"",
                  ""content"": {ToJsonString(value)}
                }},
                ""toRecipients"": [
                  {{
                    ""emailAddress"": {{
                      ""address"": {ToJsonString(to)}
                    }}
                  }}
                ],
                ""attachments"": [
                  {{
                    ""@odata.type"": ""#microsoft.graph.fileAttachment"",
                    ""name"": {ToJsonString(fileName)},
                    ""contentBytes"": {ToJsonString(base64Content)}
                  }}
                ]
              }},
              ""saveToSentItems"": ""true""
            }}";

            var graphHelper = new MicrosoftGraphHelper();
            await graphHelper.PostOutlookMail(this, payload);
        }

        public async Task PatchOutlookMailAsReadAsync(string emailID, bool isRead)
        {
            // Only the first part is interpolated, which is why its braces are doubled and the
            // closing one is single. The boolean is lowered because bool.ToString gives "True", so
            // true yields the JSON literal "isRead": true.
            var payload = $@"
            {{
                ""isRead"": " + isRead.ToString().ToLower() + @"
            }";
            var graphHelper = new MicrosoftGraphHelper();
            await graphHelper.PatchOutlookMailAsRead(this, emailID, payload);
        }

        public async Task PostOutlookMailToFolderAsync(string emailID, string folderID)
        {
            // folderID goes into the body under destinationId, while emailID is passed to the
            // helper separately.
            var payload = $@"
            {{
                ""destinationId"": {ToJsonString(folderID)}
            }}";
            var graphHelper = new MicrosoftGraphHelper();
            await graphHelper.PostOutlookMailToFolder(this, emailID, payload);
        }

        public async Task PostSaveScreenshotToOneDriveAsync(string folder, string filename)
        {
            byte[] bytes = null;

            // Use secure access only beginning from here!
            RuntimeApplication.Current.CheckAccess(RA.ScreenshotManager);

            // The screenshot is copied into an array and the stream disposed before the upload
            // begins.
            using (var stream = RuntimeApplication.Current.ScreenshotManager.CreatePngScreenshot())
            {
                bytes = stream.ToArray();
            }

            // The adjusted name is the one uploaded and logged.
            filename = Common.Helpers.FileHelper.EnsurePngExtension(filename);

            var graphHelper = new MicrosoftGraphHelper();

            // A false result is only logged below; callers of this method cannot tell that the
            // upload failed.
            var success = await graphHelper.UploadFileToOneDrive(this, folder, filename, bytes);

            if (success)
            {
                Common.Logging.Log.Info($"Screenshot uploaded to OneDrive at {folder}/{filename}");
            }
            else
            {
                Common.Logging.Log.Error($"Screenshot upload to OneDrive failed at {folder}/{filename}");
            }
        }

        /// <summary>
        /// Same steps as the OneDrive variant, but ending in the SharePoint upload.
        /// </summary>
        public async Task PostSaveScreenshotToSharePointAsync(string folder, string filename)
        {
            byte[] bytes = null;

            // Use secure access only beginning from here!
            RuntimeApplication.Current.CheckAccess(RA.ScreenshotManager);

            using (var stream = RuntimeApplication.Current.ScreenshotManager.CreatePngScreenshot())
            {
                bytes = stream.ToArray();
            }

            filename = Common.Helpers.FileHelper.EnsurePngExtension(filename);

            var graphHelper = new MicrosoftGraphHelper();

            var success = await graphHelper.UploadFileToSharePoint(this, folder, filename, bytes);

            if (success)
            {
                Common.Logging.Log.Info($"Screenshot uploaded to SharePoint at {folder}/{filename}");
            }
            else
            {
                Common.Logging.Log.Error($"Screenshot upload to SharePoint failed at {folder}/{filename}");
            }
        }

        public async Task PostSaveBase64ToOneDriveAsync(string folder, string filename, string base64Content)
        {
            // Throws FormatException for malformed base64 and ArgumentNullException for null, both
            // before any request is sent.
            byte[] bytes = System.Convert.FromBase64String(base64Content);

            var graphHelper = new MicrosoftGraphHelper();

            var success = await graphHelper.UploadFileToOneDrive(this, folder, filename, bytes);

            if (success)
            {
                Common.Logging.Log.Info($"Base64 file uploaded to OneDrive at {folder}/{filename}");
            }
            else
            {
                Common.Logging.Log.Error($"Base64 file upload to OneDrive failed at {folder}/{filename}");
            }
        }

        public async Task PostSaveBase64ToSharePointAsync(string folder, string filename, string base64Content)
        {
            byte[] bytes = System.Convert.FromBase64String(base64Content);

            var graphHelper = new MicrosoftGraphHelper();

            var success = await graphHelper.UploadFileToSharePoint(this, folder, filename, bytes);

            if (success)
            {
                Common.Logging.Log.Info($"Base64 file uploaded to SharePoint at {folder}/{filename}");
            }
            else
            {
                Common.Logging.Log.Error($"Base64 file upload to SharePoint failed at {folder}/{filename}");
            }
        }

        private static string ToJsonString(object value)
        {
            // Formats the value through string interpolation, so null becomes an empty string and
            // numbers follow the current culture, e.g. 3.5 may become "3,5". JsonConvert.ToString
            // then quotes and escapes the text, e.g. a"b becomes "a\"b".
            return JsonConvert.ToString($"{value}");
        }
    }
}
