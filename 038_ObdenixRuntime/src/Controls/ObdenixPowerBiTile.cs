/*
 * Embeds a Power BI tile or report in a Chromium browser: it obtains an OAuth access token, fills
 * an HTML template from the assembly's resources with ids, token, settings and filter, and loads
 * the result as HTML. InitializeTemplate resolves the optional connection, loads once, then starts
 * a per-control reload timer and a shared keep-alive timer per connection; OnUnloaded stops only
 * the per-control timer. Tokens come from the control's own TenantId, ClientId and RefreshToken,
 * or from a connection whose rotated refresh token is saved to the database and preferred on later
 * exchanges. Later page and filter changes go to the loaded page as JavaScript.
 */
using CefSharp;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.ConnectionManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixPowerBiTile : BrowserBasedObdenixControl<ObdenixChromiumWebBrowser>
    {
        public static readonly DependencyProperty DashboardIdProperty = DependencyProperty.Register("DashboardId", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty GroupIdProperty = DependencyProperty.Register("GroupId", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TileIdProperty = DependencyProperty.Register("TileId", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ReportIdProperty = DependencyProperty.Register("ReportID", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Changes to ReportSettings after the template is applied reload the whole tile, while
        /// ReportFilter changes only re-send the filter and ReportPage changes only switch the
        /// page.
        /// </summary>
        public static readonly DependencyProperty ReportSettingsProperty = DependencyProperty.Register("ReportSettings", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty, OnReportSettingsPropertyChanged));

        public static readonly DependencyProperty ReportFilterProperty = DependencyProperty.Register("ReportFilter", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty, OnReportFilterPropertyChanged));

        public static readonly DependencyProperty TenantIdProperty = DependencyProperty.Register("TenantId", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ClientIdProperty = DependencyProperty.Register("ClientId", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RefreshTokenProperty = DependencyProperty.Register("RefreshToken", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ConnectionIdProperty = DependencyProperty.Register("ConnectionId", typeof(string), typeof(ObdenixPowerBiTile), new PropertyMetadata(string.Empty));

        /// <summary>
        /// RefreshInterval is in seconds and is read only in InitializeTemplate; zero or a negative
        /// value means no periodic reload, and later changes do not restart the timer.
        /// </summary>
        public static readonly DependencyProperty RefreshIntervalProperty = DependencyProperty.Register("RefreshInterval", typeof(double), typeof(ObdenixPowerBiTile), new PropertyMetadata(0.0));

        /// <summary>
        /// ReportPage is a zero-based index into the page list returned by getPages() in the loaded
        /// page.
        /// </summary>
        public static readonly DependencyProperty ReportPageProperty = DependencyProperty.Register("ReportPage", typeof(int), typeof(ObdenixPowerBiTile), new PropertyMetadata(0, OnReportPagePropertyChanged));

        /// <summary>
        /// Prepared forms of ReportSettings and ReportFilter are created once on first use and then
        /// reused, so later evaluations start from the text as it was when first prepared, not from
        /// the evaluated values written back into the properties.
        /// </summary>
        private PreparedText _reportSettingsCodePerepared;
        private PreparedText _reportFilterCodePerepared;

        private const string PowerBiApiUrl = "https://analysis.windows.net/powerbi/api";
        /// <summary>
        /// 86400 seconds is 24 hours between keep-alive token exchanges.
        /// </summary>
        private const double TokenKeepAliveIntervalSeconds = 86400.0;

        /// <summary>
        /// Static and shared across all tiles: keyed by connection Id, it holds at most one
        /// keep-alive timer per connection however many tiles use it, and the lock makes the
        /// check-and-add in EnsureTokenKeepAlive atomic.
        /// </summary>
        private static readonly Dictionary<string, DispatcherTimer> _tokenKeepAliveTimers = new Dictionary<string, DispatcherTimer>();
        private static readonly object _tokenKeepAliveLock = new object();

        private static void OnReportSettingsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObdenixPowerBiTile obdenixPowerBiTile = (ObdenixPowerBiTile)d;

            obdenixPowerBiTile.OnReportSettingsChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Reloads the tile rather than patching it, since settings are written into the HTML
        /// template; the call is not awaited and ChangeTileAsync logs its own exceptions.
        /// </summary>
        protected virtual void OnReportSettingsChanged(string oldValue, string newValue)
        {
            // Only act when template is already applied (i.e. not inital setting of dependency property)
            if (TemplateApplied)
            {
               ChangeTileAsync();
            }
        }

        private static void OnReportFilterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObdenixPowerBiTile obdenixPowerBiTile = (ObdenixPowerBiTile)d;

            obdenixPowerBiTile.OnReportFilterChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Pushes the new filter through RunUpdateFilters without reloading the page or fetching a
        /// new token.
        /// </summary>
        protected virtual void OnReportFilterChanged(string oldValue, string newValue)
        {
            // Only act when template is already applied (i.e. not inital setting of dependency property)
            if (TemplateApplied)
            {
                RunUpdateFilters();
            }
        }

        public string TenantId
        {
            get { return (string)GetValue(TenantIdProperty); }
            set { SetValue(TenantIdProperty, value); }
        }

        public string ClientId
        {
            get { return (string)GetValue(ClientIdProperty); }
            set { SetValue(ClientIdProperty, value); }
        }

        public string RefreshToken
        {
            get { return (string)GetValue(RefreshTokenProperty); }
            set { SetValue(RefreshTokenProperty, value); }
        }

        public string ConnectionId
        {
            get { return (string)GetValue(ConnectionIdProperty); }
            set { SetValue(ConnectionIdProperty, value); }
        }

        /// <summary>
        /// Resolved from ConnectionId in InitializeTemplate; when set, ChangeTileAsync and the
        /// keep-alive timer use it instead of the control's own credential properties.
        /// </summary>
        public MicrosoftPowerBIConnection Connection;

        private static void OnReportPagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObdenixPowerBiTile obdenixPowerBiTile = (ObdenixPowerBiTile)d;

            obdenixPowerBiTile.OnReportPageChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void OnReportPageChanged(int oldValue, int newValue)
        {
            // Only act when template is already applied (i.e. not inital setting of dependency property)
            if (TemplateApplied)
            {
                ChangePageAsync(newValue);
            }
        }

        public string DashboardId
        {
            get { return (string)GetValue(DashboardIdProperty); }
            set { SetValue(DashboardIdProperty, value); }
        }

        public string GroupId
        {
            get { return (string)GetValue(GroupIdProperty); }
            set { SetValue(GroupIdProperty, value); }
        }

        public string TileId
        {
            get { return (string)GetValue(TileIdProperty); }
            set { SetValue(TileIdProperty, value); }
        }

        public string ReportId
        {
            get { return (string)GetValue(ReportIdProperty); }
            set { SetValue(ReportIdProperty, value); }
        }

        public string ReportSettings
        {
            get { return (string)GetValue(ReportSettingsProperty); }
            set { SetValue(ReportSettingsProperty, value); }
        }

        public string ReportFilter
        {
            get { return (string)GetValue(ReportFilterProperty); }
            set { SetValue(ReportFilterProperty, value); }
        }

        public double RefreshInterval
        {
            get { return (double)GetValue(RefreshIntervalProperty); }
            set { SetValue(RefreshIntervalProperty, value); }
        }

        public int ReportPage
        {
            get { return (int)GetValue(ReportPageProperty); }
            set { SetValue(ReportPageProperty, value); }
        }

        /// <summary>
        /// Per-control reload timer, created only when RefreshInterval is above zero and released
        /// in OnUnloaded.
        /// </summary>
        private DispatcherTimer _timer;

        public ObdenixPowerBiTile()
        {
            DefaultStyleKey = typeof(ObdenixPowerBiTile);
            // Unloaded stops the reload timer so a removed control no longer reloads; the static
            // keep-alive timer is not touched there.
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Runs once the template is applied: copies credentials from the connection, starts the
        /// first load without awaiting it, then starts the timers.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            if (ConnectionId != null)
            {
                // The cast throws InvalidCastException if the stored connection is of another
                // type, and that exception leaves InitializeTemplate.
                Connection = (MicrosoftPowerBIConnection)RuntimeApplication.Current.ConnectionCollection[ConnectionId];
                if (Connection != null)
                {
                    // Single-tenant connections supply their own client and tenant ids;
                    // multi-tenant ones get fixed literal values, the same ones
                    // GetAccessTokenFromConnectionAndUpdateRefreshToken uses.
                    if (Connection.TenantType == MicrosoftGraphTenant.Singletenant)
                    {
                        ClientId = Connection.ClientID;
                        TenantId = Connection.TenantID;
                    }
                    else if (Connection.TenantType == MicrosoftGraphTenant.Multitenant)
                    {
                        ClientId = "YOUR_CLIENT_ID";
                        TenantId = "YOUR_TENANT_ID";
                    }

                    // Exposes the connection's refresh token on the control; the connection path
                    // of ChangeTileAsync reads the database or the connection instead of this
                    // property.
                    RefreshToken = Connection.AuthToken;
                }
            }

            // Not awaited, so the first load continues while the timers below are set up.
            ChangeTileAsync();

            // For example, a RefreshInterval of 300 reloads the tile, with a fresh access token,
            // every five minutes on the UI dispatcher.
            if (RefreshInterval > 0)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += Timer_Tick;
                _timer.Interval = TimeSpan.FromSeconds(RefreshInterval);
                _timer.Start();
            }

            if (Connection != null)
            {
                // Called for every tile with a connection, but only the first tile of each
                // connection adds a timer.
                EnsureTokenKeepAlive(Connection);
            }
        }

        /// <summary>
        /// Switches pages inside the already loaded report without reloading it.
        /// </summary>
        private async Task ChangePageAsync(int page)
        {
            // The index is formatted straight into the script, so page 2 runs p[2].setActive(),
            // the third page; the script's result is not checked here.
            await BaseControl.EvaluateScriptAsync("eval", $"tile.getPages().then(p => p[{page}].setActive());");
        }

        /// <summary>
        /// Evaluates the prepared filter text and writes the result into ReportFilter when it
        /// differs; setting ReportFilter then fires OnReportFilterChanged, which pushes it to the
        /// page once the template is applied.
        /// </summary>
        internal async Task UpdateFilters()
        {
            // Preparation happens once; later calls reuse the same prepared text.
            if (_reportFilterCodePerepared == null)
            {
                _reportFilterCodePerepared = await ScriptHelper.PrepareEvalTextAsync(ReportFilter, true);
            }

            // Eval variables, text and outputs only (default EvalTargetTypes)
            if (_reportSettingsCodePerepared != null)
            {


                string eval = await ScriptHelper.EvalPreparedTextAsync(_reportFilterCodePerepared).ConfigureAwait(true);
                if (eval != ReportFilter)
                {
                    ReportFilter = eval;
                }
            }
        }
        /// <summary>
        /// Sends the current ReportFilter to the page's updateReportFilters function as a
        /// JavaScript string literal.
        /// </summary>
        private async Task RunUpdateFilters()
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again, and CR and LF are dropped because a line break would
            // break the literal; for example a"b\c becomes updateReportFilters("a\"b\\c");.
            string myString = "updateReportFilters(\"" + ReportFilter.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "") + "\");";
  
            await BaseControl.EvaluateScriptAsync("eval", myString);
        }
        /// <summary>
        /// Builds and loads the complete tile page: gets an access token, evaluates settings and
        /// filter, fills the HTML template and loads it. Every exception is logged and swallowed,
        /// leaving the previous page in place. Called at start, by the reload timer and on
        /// ReportSettings changes.
        /// </summary>
        internal async Task ChangeTileAsync()
        {
            try
            {
                string token = string.Empty;

                // With a connection the token comes from the database-backed exchange; otherwise
                // it comes from the control's own TenantId, ClientId and RefreshToken.
                if (Connection != null)
                {
                    string accessToken = await GetAccessTokenFromConnectionAndUpdateRefreshToken(Connection);
                    token = accessToken;
                }
                else
                {
                    // Missing credentials are only logged; the exchange is still attempted, and an
                    // empty result skips loading below.
                    if (StringExtensions.IsAnyNullOrEmpty(TenantId, new[] { ClientId, RefreshToken }))
                    {
                        Log.Error("Could not create access token. Some information are empty.");
                    }

                    string accessToken = await GetAccessTokenAndUpdateRefreshToken();
                    token = accessToken;
                }

                // An empty token, which every failed exchange returns, leaves the current page
                // unchanged.
                if (!string.IsNullOrEmpty(token))
                {
                    if (_reportSettingsCodePerepared == null)
                    {
                        _reportSettingsCodePerepared = await ScriptHelper.PrepareEvalTextAsync(ReportSettings, true);
                    }

                    // Eval variables, text and outputs only (default EvalTargetTypes)
                    if (_reportSettingsCodePerepared != null)
                    {
                        // Writing the evaluated text into ReportSettings lets the template below
                        // use it, while the prepared text stays, so the next reload evaluates the
                        // original expressions again.
                        string eval = await ScriptHelper.EvalPreparedTextAsync(_reportSettingsCodePerepared).ConfigureAwait(true);

                        ReportSettings = eval;
                    }

                    if (_reportFilterCodePerepared == null)
                    {
                        _reportFilterCodePerepared = await ScriptHelper.PrepareEvalTextAsync(ReportFilter, true);
                    }

                    // Eval variables, text and outputs only (default EvalTargetTypes)
                    if (_reportFilterCodePerepared != null)
                    {
                        

                        string eval = await ScriptHelper.EvalPreparedTextAsync(_reportFilterCodePerepared).ConfigureAwait(true);

                        ReportFilter = eval;
                    }

                    // An empty filter becomes "[]", an empty JSON array, so the #REPORTFILTER#
                    // marker is never replaced with empty text.
                    string reportFilter = ReportFilter.IsNullOrEmpty() ? "[]" : ReportFilter;

                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string resourceName = "Obdenix.Runtime.OutputFiles.PowerBI.html";
                    // If the resource name does not match an embedded resource,
                    // GetManifestResourceStream returns null and the StreamReader constructor
                    // throws, which the catch below logs.
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string result = reader.ReadToEnd();
                        // Each #NAME# marker is replaced by plain string substitution, so the
                        // values appear verbatim in the page.
                        result = result.Replace("#DASHBOARDID#", DashboardId);
                        result = result.Replace("#TILEID#", TileId);
                        result = result.Replace("#REPORTID#", ReportId);
                        result = result.Replace("#ACCESSTOKEN#", token);
                        result = result.Replace("#REPORTSETTINGS#", ReportSettings);
                        result = result.Replace("#REPORTFILTER#", reportFilter);
                        string gr = GroupId == null ? string.Empty : GroupId;
                        result = result.Replace("#GROUPID#",gr);
                        result = result.Replace("#HEIGHT#", Height.ToString());
                        // The width passed is 10 units less than the control's; for example Width
                        // 400 gives 390.
                        result = result.Replace("#WIDTH#", (Width - 10).ToString());

                        // This method resumes after several awaits, by which time the browser may
                        // already have been disposed.
                        if (!BaseControl.IsDisposed)
                        {
                            
                            // The HTML is loaded from a string with a fixed base URL rather than
                            // from a file.
                            BaseControl.LoadHtml(result, "http://nothing");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                
                Log.Error("Loading the tile did not work:\n" + exc.ToString());
            }
        }

        /// <summary>
        /// async void because event handlers cannot return a Task; ChangeTileAsync wraps its whole
        /// body in try/catch, so no exception reaches the dispatcher.
        /// </summary>
        private async void Timer_Tick(object sender, object e)
        {
            await ChangeTileAsync();
        }

        /// <summary>
        /// Periodically exchanges the Power BI refresh token in the background, so that long-running displays
        /// keep a valid refresh token without reloading the project.
        /// </summary>
        private static void EnsureTokenKeepAlive(MicrosoftPowerBIConnection connection)
        {
            lock (_tokenKeepAliveLock)
            {
                // A later tile with the same connection returns here and leaves the first timer in
                // charge.
                if (_tokenKeepAliveTimers.ContainsKey(connection.Id))
                {
                    return;
                }

                // A DispatcherTimer ticks on the dispatcher of the thread that creates it, so the
                // handler below runs there.
                DispatcherTimer timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(TokenKeepAliveIntervalSeconds)
                };

                // Each tick runs the full database-backed exchange, which saves any rotated
                // refresh token; errors are logged and the timer keeps running.
                timer.Tick += async (sender, e) =>
                {
                    try
                    {
                        await ObdenixPowerBiTile.GetAccessTokenFromConnectionAndUpdateRefreshToken(connection);
                        Log.Info("Power BI refresh token rotated (keep-alive) for connection " + connection.Id + ".");
                    }
                    catch (Exception exc)
                    {
                        Log.Error("Power BI refresh token keep-alive failed:\n" + exc.ToString());
                    }
                };

                timer.Start();
                // Held in the static dictionary, the timer stays referenced and running after the
                // tile unloads.
                _tokenKeepAliveTimers[connection.Id] = timer;
            }
        }

        /// <summary>
        /// Stops and detaches only the reload timer, leaving the keep-alive timer running; any
        /// exception is swallowed.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Tick -= Timer_Tick;
                    _timer = null;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Exchanges the control's own RefreshToken for a Power BI access token and returns it, or
        /// empty text on any failure. On success a new refresh token from the response replaces
        /// RefreshToken, so the next exchange, for example on the next timer tick, uses the rotated
        /// one.
        /// </summary>
        public async Task<string> GetAccessTokenAndUpdateRefreshToken()
        {
            try
            {
                string accessToken = string.Empty;

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri("https://login.windows.net");
                    // Form body of the OAuth refresh-token grant; resource names the Power BI API
                    // as the audience of the returned token.
                    HttpContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("grant_type", "refresh_token"),
                        new KeyValuePair<string, string>("scope", "openid"),
                        new KeyValuePair<string, string>("resource", PowerBiApiUrl),
                        new KeyValuePair<string, string>("client_id", ClientId),
                        new KeyValuePair<string, string>("refresh_token", RefreshToken),
                    });
                    HttpResponseMessage response = await client.PostAsync(TenantId + "/oauth2/token", content);
                    // Only status 200 counts as success; any other status is logged and yields
                    // empty text.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Task<string> contentTask = response.Content.ReadAsStringAsync())
                        {
                            // A response without access_token leaves the result empty.
                            JObject json = Newtonsoft.Json.JsonConvert.DeserializeObject(contentTask.Result) as JObject;

                            if (json.ContainsKey("access_token"))
                            {
                                accessToken = (string)json["access_token"];
                            }

                            // A missing or empty refresh_token keeps the current refresh token.
                            if (json.ContainsKey("refresh_token") && !string.IsNullOrEmpty(json.Value<string>("refresh_token")))
                            {
                                RefreshToken = json.Value<string>("refresh_token");

                            }
                        }

                    }
                    else
                    {
                        Log.Error("Could not receive Power BI AccessToken status code: " + response.StatusCode.ToString());
                    }

                    return accessToken;
                }
            }
            catch (Exception exc)
            {
                Log.Error("Could not receive Power BI AccessToken:\n" + exc.ToString());
                // Network and parse errors end here with empty text as well.
                return string.Empty;
            }
        }

        /// <summary>
        /// Static so the keep-alive timer can call it without a tile. Gets an access token for a
        /// connection, preferring the refresh token stored in the database over the connection's
        /// own; if a stored token was used and the exchange fails, it retries once with
        /// connection.AuthToken. Rotated refresh tokens go through UpdateRefreshToken, and empty
        /// text is returned when every attempt fails.
        /// </summary>
        public static async Task<string> GetAccessTokenFromConnectionAndUpdateRefreshToken(MicrosoftPowerBIConnection connection)
        {
            string token = string.Empty;

            // Get the refresh token from database
            bool useDatabaseToken = false;

            // Multi-tenant connections post with fixed literal tenant and client values;
            // single-tenant ones post with their own.
            string tenantID = connection.TenantType == MicrosoftGraphTenant.Multitenant ? "YOUR_TENANT_ID" : connection.TenantID;
            string clientID = connection.TenantType == MicrosoftGraphTenant.Multitenant ? "YOUR_CLIENT_ID" : connection.ClientID;

            // Declared outside the try so the catch can replace it and finally can dispose
            // whichever instance is current.
            HttpClient client = null;


            try
            {
                // Read by project id and connection id; a null result means nothing is stored yet,
                // so connection.AuthToken is used.
                string databaseToken = RuntimeApplication.Current.DatabaseManager.ReadVariableValue(RuntimeApplication.Current.ProjectID, connection.Id, false);

                if (databaseToken != null)
                {
                    useDatabaseToken = true;
                }
                // Get actual refreshtoken from database if there is one, else get it from connection.
                if (useDatabaseToken)
                {
                    token = databaseToken;
                }
                else
                {
                    token = connection.AuthToken;
                }
                

                client = new HttpClient();

                client.BaseAddress = new Uri("https://login.windows.net");
                HttpContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("grant_type", "refresh_token"),
                    new KeyValuePair<string, string>("scope", "openid"),
                    new KeyValuePair<string, string>("resource", PowerBiApiUrl),
                    new KeyValuePair<string, string>("client_id", clientID),
                    new KeyValuePair<string, string>("refresh_token", token),
                });
                HttpResponseMessage response = await client.PostAsync(tenantID + "/oauth2/token", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (Task<string> contentTask = response.Content.ReadAsStringAsync())
                    {
                        JObject json = Newtonsoft.Json.JsonConvert.DeserializeObject(contentTask.Result) as JObject;

                        if (json.ContainsKey("access_token"))
                        {
                            token = (string)json["access_token"];
                        }

                        if (json.ContainsKey("refresh_token") && !string.IsNullOrEmpty(json.Value<string>("refresh_token")))
                        {
                            // connection.AuthToken takes the value UpdateRefreshToken returns,
                            // which is the new token only when it was saved.
                            connection.AuthToken = await UpdateRefreshToken(connection, json.Value<string>("refresh_token"));
                        }
                    }

                }
                else
                {
                    // A non-200 status becomes an exception so the catch handles it like a network
                    // error, including the retry.
                    throw new Exception(response.StatusCode.ToString());
                }

                return token;
            }
            catch (Exception exc)
            {
                // The retry runs only when the first attempt used the database token; otherwise
                // connection.AuthToken was already used and the request would be the same.
                if (useDatabaseToken)
                {
                    try
                    {
                        // The first client is disposed before the retry builds a new one, and
                        // finally disposes the new one.
                        client?.Dispose();
                        client = new HttpClient();
                        client.BaseAddress = new Uri("https://login.windows.net");
                        
                        HttpContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("grant_type", "refresh_token"),
                            new KeyValuePair<string, string>("scope", "openid"),
                            new KeyValuePair<string, string>("resource", PowerBiApiUrl),
                            new KeyValuePair<string, string>("client_id", clientID),
                            new KeyValuePair<string, string>("refresh_token", connection.AuthToken),
                        });
                        // Same request as above, but with connection.AuthToken as the refresh
                        // token.
                        HttpResponseMessage response = await client.PostAsync(tenantID + "/oauth2/token", content);
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (Task<string> contentTask = response.Content.ReadAsStringAsync())
                            {
                                JObject json = Newtonsoft.Json.JsonConvert.DeserializeObject(contentTask.Result) as JObject;

                                if (json.ContainsKey("access_token"))
                                {
                                    token = (string)json["access_token"];
                                }

                                if (json.ContainsKey("refresh_token") && !string.IsNullOrEmpty(json.Value<string>("refresh_token")))
                                {
                                    connection.AuthToken = await UpdateRefreshToken(connection, json.Value<string>("refresh_token"));
                                }
                            }

                        }
                        else
                        {
                            throw new Exception(response.StatusCode.ToString());
                        }

                        // Returning here still runs finally, which disposes the retry client.
                        return token;
                    }
                    catch (Exception exc2)
                    {
                        Log.Error("Could not receive Power BI AccessToken status code: " + exc2.ToString());
                    }
                }
                // Reached when there was no retry or the retry also failed; in the second case
                // both errors are logged.
                Log.Error("Could not receive Power BI AccessToken status code: " + exc.ToString());
                return string.Empty;
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }



        }

        /// <summary>
        /// Saves a new refresh token to the database under the project and connection ids and
        /// returns the value connection.AuthToken should take. An empty token, or one equal to
        /// connection.AuthToken, is not saved, and the current AuthToken is returned. Because the
        /// exchange reads the stored value first, the next exchange uses the saved token.
        /// </summary>
        private static async Task<string> UpdateRefreshToken(MicrosoftPowerBIConnection connection, string newRefreshToken)
        {
            if (!string.IsNullOrEmpty(newRefreshToken) && newRefreshToken != connection.AuthToken)
            {

                IDatabaseManager dbManager = RuntimeApplication.Current.DatabaseManager;

                DatabaseAccessibility value = dbManager.ParseAccessibility(true, true);               

                await dbManager.SaveVariableValueToDatabaseAsync(RuntimeApplication.Current.ProjectID, connection.Id, newRefreshToken, value);

                
                return newRefreshToken;
            }
            else
            {
                return connection.AuthToken;
            }
        }
    }
}
