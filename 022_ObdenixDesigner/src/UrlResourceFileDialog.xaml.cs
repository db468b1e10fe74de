/*
 * Creates a URL resource and its connection, or edits ones passed in. In edit mode the dialog
 * works on clones of the resource and the connection, so Cancel leaves the originals unchanged. OK
 * validates the host, path and name, writes them into the clones, sends one test request with the
 * configured method, headers and authentication, and only then copies the values into Resource.
 * The lost-focus handler splits a typed URL into a host part and a path part and suggests a name.
 * If Headers is empty at test time, it is filled with UrlResourceInfo's defaults.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// URL-Resource-File dialog to editor
    /// </summary>
    public partial class UrlResourceFileDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Working copy of the connection. The InnerConnection setter casts, so assigning any type
        /// other than UrlResourceConnectionInfo throws InvalidCastException.
        /// </summary>
        private UrlResourceConnectionInfo _innerConnection = null;

        /// <summary>
        /// Working copy of the resource; form values land here before they are committed.
        /// </summary>
        internal UrlResourceInfo InnerResource { get; private set; }
        
        /// <summary>
        /// In edit mode this is the caller's object, updated in place on OK; in create mode it is
        /// replaced by InnerResource.
        /// </summary>
        internal UrlResourceInfo Resource { get; private set; }

        /// <summary>
        /// Set while the lost-focus handler writes back into the text boxes, so that handler skips
        /// reformatting while it is set.
        /// </summary>
        private bool _urlSemaphore = false;

        /// <summary>
        /// Decides whether OK updates Resource in place or adopts InnerResource, and which box
        /// receives focus on load.
        /// </summary>
        private bool _editing = false;

        #region ISharedConnectionDialog

        public ConnectionInfo InnerConnection
        {
            get { return _innerConnection; }
            set { _innerConnection = (UrlResourceConnectionInfo)value; }
        }

        public ResourceInfoTypes ResourceMediaType { get; set; }

        #endregion ISharedConnectionDialog

        #region Constructors

        /// <summary>
        /// Create mode starts from empty objects; Resource is only a placeholder until OK replaces
        /// it.
        /// </summary>
        internal UrlResourceFileDialog()
        {
            InitializeComponent();

            _editing = false;

            Resource = new UrlResourceInfo();
            InnerResource = new UrlResourceInfo();
            InnerConnection = new UrlResourceConnectionInfo();
        }

        internal UrlResourceFileDialog(UrlResourceInfo resource)
        {
            InitializeComponent();

            _editing = true;

            // We want to persist the resource
            Resource = resource;
            // The clones keep the caller's resource and connection unchanged until OK; a resource
            // with no connection gets a new, empty one.
            InnerResource = resource?.Clone() as UrlResourceInfo;
            InnerConnection = resource?.Connection?.Clone() as UrlResourceConnectionInfo ?? new UrlResourceConnectionInfo();

            // The host cannot be changed in edit mode, so the lost-focus handler works on the path
            // box alone.
            HostCodeTextBox.IsEnabled = false;

            _urlSemaphore = false;
        }

        #endregion Constructors

        #region Events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                ReloadIndicator.InnerResource = InnerResource;

                if (_editing)
                {
                    ReloadIndicator.Resource = Resource;

                    // The host comes from the cloned connection and the path from the original
                    // resource; at this point they hold the same values as the clones.
                    HostCodeTextBox.Text = _innerConnection.Host ?? string.Empty;
                    PathCodeTextBox.Text = Resource.UrlPath ?? string.Empty;
                    PathCodeTextBox.Focus();
                }
                else
                {
                    HostCodeTextBox.Focus();
                }

                NameTextBox.Text = Resource.Name;

                // LoadConnection fills the authentication form and rewrites the host box from the
                // same connection, in both modes.
                LoadConnection();
            });
        }

        /// <summary>
        /// OKClick: Checks name and URL to be valid and stores the resource.
        /// </summary>
        private async void OkButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (HostCodeTextBox.Text.IsNullOrWhiteSpace())
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("UrlResourceFileDialog_PleaseDefineAValidURI"));
                    return;
                }

                if (PathCodeTextBox.Text.IsNullOrWhiteSpace())
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("UrlResourceFileDialog_PleaseDefineAValidURIPath"));
                    return;
                }

                // nameChanged is true when there is no stored name or the text differs ignoring
                // case. Because && binds tighter than ||, the name is only validated and cleaned
                // when it changed. Example: renaming 'Sales' to 'SALES' counts as unchanged and
                // keeps 'Sales'.
                bool nameChanged = Resource?.Name == null || !NameTextBox.Text.Equals(Resource.Name, StringComparison.InvariantCultureIgnoreCase);
                string name = Resource?.Name ?? string.Empty;

                if (NameTextBox.Text.Length == 0 ||
                    nameChanged && !ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out name))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InvalidName_"));
                    return;
                }

                // Uniqueness is checked ignoring case against every resource in the project's
                // package, but only for a changed name, so keeping the existing name passes.
                if (nameChanged &&
                ObdenixProject.Package.Resources.Any(r => r.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_TheResourceNameIsAlreadyUsed"));
                    return;
                }

                // Values go into the working copies first; if the test request fails they stay
                // there and Resource is not touched.
                InnerResource.Name = name;
                InnerResource.UrlPath = PathCodeTextBox.Text;
                _innerConnection.Authentication = WebAuthenticator.FormToWebAuth();
                _innerConnection.Host = HostCodeTextBox.Text;

                // check if given url is working 
                TaskRunnerResult taskRunnerResult = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_LoadingData_"), async cancellationToken =>
                {
                    // Host and path are passed through ScriptHelper.EvalText separately and then
                    // joined into one URL; a malformed result makes new Uri throw
                    // UriFormatException, which is handled after the run.
                    string url = ScriptHelper.EvalText(_innerConnection.Host) + ScriptHelper.EvalText(InnerResource.UrlPath);
                    using var client = new HttpClient();

                    using (var httpRequest = new HttpRequestMessage())
                    {
                        httpRequest.RequestUri = new Uri(url);

                        // The defaults are written into the dialog's Headers property, so they
                        // stay there for any later test from this dialog.
                        if (!Headers.Any())
                        {
                            foreach (var header in UrlResourceInfo.DefaultHeaders)
                            {
                                Headers.Add(header.Key, new Tuple<string, UserEditableHeader>(header.Value, UserEditableHeader.Full));
                            }
                        }

                        if (_innerConnection.Authentication != null)
                        {
                            if (_innerConnection.Authentication is HeaderBasedWebAuthInfo headerAuth)
                            {
                                if (_innerConnection.Authentication is WebAuthOAuthInfo oAuth)
                                {
                                    // An OAuth token that is missing or invalid is fetched again
                                    // and stored on the authentication object before it is used.
                                    if (!oAuth.AccessTokenNotNullAndValid())
                                    {
                                        oAuth.Update(await OAuthHelper.GetAccessToken(oAuth).ConfigureAwait(false));
                                    }

                                    // With grant type 3 the client id and token are sent as query
                                    // parameters, joined with '&' if the URL already has a query
                                    // and '?' otherwise; every other header-based scheme sets the
                                    // Authorization header instead.
                                    if (oAuth.ServerInformation.GrantType == 3)  // twitter 1.0 using url parameter instead of header
                                    {
                                        if (url.Contains("?"))
                                        {
                                            url += $"&oauth_consumer_key={oAuth.ServerInformation.ClientId}&oauth_token={oAuth.AccessToken}";
                                        }
                                        else
                                        {
                                            url += $"?oauth_consumer_key={oAuth.ServerInformation.ClientId}&oauth_token={oAuth.AccessToken}";
                                        }

                                        httpRequest.RequestUri = new Uri(url);
                                    }
                                    else
                                    {
                                        client.DefaultRequestHeaders.Authorization = headerAuth.GetAuthHeader();
                                    };
                                }
                                else
                                {
                                    client.DefaultRequestHeaders.Authorization = headerAuth.GetAuthHeader();
                                }
                            }
                        }

                        // The method comes from HttpMethod, which is GET unless it has been
                        // changed.
                        httpRequest.Method = HttpMethod;

                        AddHeaders(httpRequest);

                        using (var res = await client.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false))
                        {
                            if (!res.IsSuccessStatusCode)
                            {
                                // A non-success status ends the run with the server's response
                                // body appended to the message.
                                throw new MessageException(ResourcesHelper.GetValue("UrlResourceFileDialog_ConnectionFailed_ServerRespondedWith_") + "\r\n\r\n" + res.Content.ReadAsStringAsync().Result);
                            }

                            // The response's content type sets ResourceMediaType, which is exposed
                            // through ISharedConnectionDialog.
                            ResourceMediaType = HtmlHelper.GetResourceType(res?.Content?.Headers?.ContentType);
                        }
                    }
                }).ConfigureAwait(true);

                // ConfigureAwait(true) resumes on the UI thread before controls and DialogResult
                // are touched. A UriFormatException shows the invalid-URI message, and the dialog
                // stays open unless one of the two result checks returns true.
                if (!taskRunnerResult.HandleError<UriFormatException>(_ => MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("UrlResourceFileDialog_PleaseDefineAValidURI"))) &&
                    !taskRunnerResult.Handle())
                {
                    return;
                }

                if (!_editing)
                {
                    Resource = InnerResource;
                }
                else
                {
                    // Edit mode copies field by field into the caller's object, so anything
                    // holding that reference sees the change; create mode takes over the working
                    // copy as a whole.
                    Resource.Name = InnerResource.Name;
                    Resource.UrlPath = InnerResource.UrlPath;
                    Resource.Path = InnerResource.Path;
                    Resource.ReloadInterval = InnerResource.ReloadInterval;
                    Resource.ReloadState = InnerResource.ReloadState;
                }

                // Both modes attach the working connection, replacing any previous one.
                Resource.Connection = _innerConnection;

                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Cancel: Closes the window.
        /// </summary>
        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion Events

        #region Methods

        public void LoadConnection()
        {
            // With no connection the authentication form gets null and the host box is cleared.
            WebAuthenticator.WebAuthToForm(_innerConnection?.Authentication);
            HostCodeTextBox.Text = _innerConnection?.Host ?? string.Empty;
        }

        private void UrlCodeTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Skipped while a write-back is running; the name fallback further down still
                // runs.
                if (!_urlSemaphore)
                {
                    if (HostCodeTextBox.IsEnabled || PathCodeTextBox.IsEnabled)
                    {
                        string fullUri = string.Empty;

                        if (HostCodeTextBox.IsEnabled)
                        {
                            fullUri = HostCodeTextBox.Text;
                        }

                        if (PathCodeTextBox.IsEnabled)
                        {
                            // A path of just '/' is left out, so a bare root adds nothing to the
                            // combined URI.
                            fullUri += PathCodeTextBox.Text.Equals("/") ? string.Empty : PathCodeTextBox.Text;
                        }

                        if (string.IsNullOrEmpty(fullUri))
                        {
                            return;
                        }

                        // Backslashes are turned into forward slashes before parsing.
                        fullUri = fullUri.Replace('\\', '/');

                        var targetUri = new Uri(fullUri);

                        string scheme = string.IsNullOrEmpty(targetUri.Scheme) ? string.Empty : (targetUri.Scheme + "://");
                        string host = targetUri.Host ?? string.Empty;
                        // Default ports are dropped: http on 80 and https on 443 add no ':port',
                        // while any other port is kept, for example https on 8080 adds ':8080'.
                        string port = ((targetUri.Scheme.Equals("http", StringComparison.InvariantCultureIgnoreCase) && targetUri.Port == 80) ||
                                       (targetUri.Scheme.Equals("https", StringComparison.InvariantCultureIgnoreCase) && targetUri.Port == 443)) ?
                                       string.Empty : $":{targetUri.Port}";
                        string pathQuery = targetUri.PathAndQuery ?? string.Empty;

                        _urlSemaphore = true;

                        if (HostCodeTextBox.IsEnabled)
                        {
                            HostCodeTextBox.Text = scheme + host + port;
                        }

                        if (PathCodeTextBox.IsEnabled)
                        {
                            PathCodeTextBox.Text = pathQuery;
                            // Rewriting the path also regenerates the name from the full URI,
                            // replacing any name typed earlier.
                            NameTextBox.Text = UriHelper.GenerateNameFromUri(fullUri);
                        }
                    }
                }

                // If there is still no name but a path exists, one is generated from host plus
                // path; an unparsable URI skips this, because the exception jumps past it.
                if (NameTextBox.Text.Length == 0 && PathCodeTextBox.Text.Length > 0)
                {
                    string fullPath = HostCodeTextBox.Text;
                    fullPath += PathCodeTextBox.Text;
                    NameTextBox.Text = UriHelper.GenerateNameFromUri(fullPath);
                }
            }
            catch (UriFormatException)
            {
                // empty
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            finally
            {
                // Reset in finally, so the guard cannot stay set after an exception.
                _urlSemaphore = false;
            }
        }

        /// <summary>
        /// Keys compare ignoring case; each value pairs the header value with its
        /// UserEditableHeader mode.
        /// </summary>
        internal Dictionary<string, Tuple<string, UserEditableHeader>> Headers { get; set; } =
            new Dictionary<string, Tuple<string, UserEditableHeader>>(StringComparer.InvariantCultureIgnoreCase);
        internal HttpMethod HttpMethod { get; set; } = HttpMethod.Get;

        private void AddHeaders(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            foreach (var header in Headers)
            {
                // Names containing 'CONTENT-' are skipped because request headers reject content
                // headers, and entries marked None are never sent.
                if (header.Key.ToUpperInvariant().Contains("CONTENT-") ||
                    header.Value.Item2 == UserEditableHeader.None)
                {
                    continue;
                }

                request.Headers.Add(header.Key, header.Value.Item1);
            }
        }

        #endregion Methods
    }
}
