/*
 * Loads one project definition at a time into a WPF viewer and runs it. StartObdenixAsync reads
 * the definition and publishes its data, flows and scripts on RuntimeApplication.Current. It loads
 * package extensions and certificates, then builds one ScreenView per active screen. When every
 * screen has raised FullLoaded, ScreenView_FullLoadedEvent sets up flows, data elements and shared
 * connections and shows the first screen. From then on, _screenTimer, global timers and
 * schedule-driven screen reload timers call the ShowNextScreen overloads and timer scripts.
 * StopObdenixAsync stops the timers first and then releases every resource in turn, while a
 * semaphore keeps two starts from overlapping.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.AzureServiceBus;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.DataReload;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Common.Models;
using Obdenix.Common.Network;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.Core.DataClients.MQTT.HubVariables;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.Runtime.AzureServiceBus;
using Obdenix.Runtime.Controls;
using Obdenix.Runtime.Core.Sip;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Holds the state of at most one running project, identified by ObdenixID, which is null when
    /// nothing is loaded. The awaits in the startup path use ConfigureAwait(true), so their
    /// continuations resume on the captured dispatcher context. That context is where the
    /// DispatcherTimers created here raise their Tick events.
    /// </summary>
    internal class ViewerEngine
    {
        /// <summary>
        /// UI host that switches between the loading, welcome, waiting and screens views, and that
        /// receives the screen list and data context.
        /// </summary>
        private readonly IViewerEngineSupport _viewer;
        /// <summary>
        /// Read once in the constructor and copied into each new RuntimeElement; it is empty when
        /// the network lookup throws.
        /// </summary>
        private readonly string _hostIpAddress;
        /// <summary>
        /// Assigned by the background task started in the constructor, so it stays null until that
        /// task has completed; StartObdenixAsync passes whatever it holds at that moment to the
        /// RuntimeElement.
        /// </summary>
        private NetworkInfoCollection? _networks;
        /// <summary>
        /// Started with a one-second interval only when the loaded definition contains at least one
        /// TimeElement; each tick refreshes all TimeElements.
        /// </summary>
        private readonly DispatcherTimer _timeElementTimer;
        /// <summary>
        /// Screen rotation timer: each navigation stops it and restarts it with the new screen's
        /// duration, so it never fires for a screen that has already been replaced.
        /// </summary>
        private readonly DispatcherTimer _screenTimer;
        /// <summary>
        /// Data element that exposes host, network and current-screen information; it is rebuilt on
        /// every start and also carries the re-entrancy flag used by HandleScriptError.
        /// </summary>
        private RuntimeElement? _runtimeElement;
        /// <summary>
        /// Reference pair for clock-jump detection: the wall-clock time and the TickCount
        /// (milliseconds since boot, unaffected by clock changes) read at the same moment.
        /// </summary>
        private DateTime _referenceSystemTime = DateTime.Now;
        private long _referenceTickCount = Environment.TickCount;
        /// <summary>
        /// Maps each DispatcherTimer to the Timer definition it drives, so a Tick sender can be
        /// resolved back to its script; null when the project has no usable global timers.
        /// </summary>
        private Dictionary<DispatcherTimer, Timer>? _globalTimers;
        /// <summary>
        /// Same mapping for the synthetic OnSchedule timers built for screens in ScreenTimer reload
        /// state.
        /// </summary>
        private Dictionary<DispatcherTimer, Timer>? _globalScreenReloadTimers;
        /// <summary>
        /// Index of the screen being navigated to or shown; -1 means no screen yet, so the first
        /// parameterless ShowNextScreen computes index 0.
        /// </summary>
        private int _currentScreenViewIndex;
        /// <summary>
        /// Countdown of screens that have not yet raised FullLoaded; the data setup in
        /// ScreenView_FullLoadedEvent runs only when it reaches zero.
        /// </summary>
        private int _screensLoading;
        /// <summary>
        /// Bumped by every navigation; a navigation that finds a different value after its await
        /// knows a later one started and stops there.
        /// </summary>
        private int _navigationVersion;
        /// <summary>
        /// Parallel to _screenViewContexts: entry i of both lists belongs to the same active
        /// screen.
        /// </summary>
        private readonly List<ScreenView> _screenViews = new List<ScreenView>();
        private readonly List<ScreenViewContext> _screenViewContexts = new List<ScreenViewContext>();
        /// <summary>
        /// Shared preprocessor settings handed to every ScreenView built during a start.
        /// </summary>
        private readonly XamlTextPreprocessorConfiguration _preprocessorConfiguration = XamlTextPreprocessorConfiguration.Default;
        /// <summary>
        /// Count of one, so only one StartObdenixAsync runs at a time; a second call waits until
        /// the first has finished or failed.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _startObdenixSemaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Screen whose transition was last started; it is the "previous" screen of the next
        /// transition and can lag behind _currentScreenViewIndex while a navigation awaits
        /// SignalAsync.
        /// </summary>
        private ScreenView? _visibleScreenView;

        /// <summary>
        /// Resolved from RuntimePage.Current on every access, so the engine holds no extension
        /// state of its own.
        /// </summary>
        public ExtensionManager ExtensionManager => RuntimePage.Current.ExtensionManager;

        public ResourceManager ResourceManager { get; }

        public string? ObdenixID { get; private set; }

        public string? FileName { get; private set; }

        public ObdenixDef? Obdenix { get; private set; }

        /// <summary>
        /// Navigation history of screen indices, capped at 100 entries; the first navigation of a
        /// run pushes -1, the index before any screen was shown.
        /// </summary>
        public List<int> LastScreens { get; set; } = new List<int>();

        /// <summary>
        /// Reads _screenViews at _currentScreenViewIndex, which is -1 until the first navigation
        /// and again after a stop.
        /// </summary>
        public ScreenView? CurrentScreenView => _screenViews?[_currentScreenViewIndex];

        public List<ScreenView> ScreenViews => _screenViews ?? new List<ScreenView>();

        public ScriptEvaluator? ScriptEvaluator { get; private set; }

        public FlowManager? FlowManager { get; private set; }

        public ConditionalFormattingManager? ConditionalFormattingManager { get; private set; }

        /// <summary>
        /// Reset to false by StopObdenixAsync; this class never sets it to true.
        /// </summary>
        public bool DatabaseAvailable { get; set; }

        internal SipManager? SipManager { get; private set; }

        public string HostName { get; }

        /// <summary>
        /// Creates the two dispatcher timers, starts network discovery in the background and reads
        /// host name and IPv4 address synchronously. It then registers the runtime services and
        /// callback delegates on RuntimeApplication.Current, so shared library code can reach this
        /// runtime without a reference to it. Finally it starts SIP setup without waiting for it.
        /// </summary>
        public ViewerEngine(IViewerEngineSupport viewer)
        {
            _viewer = viewer.GetOrThrowIfNull(nameof(viewer));

            // get the network information (wifi signal, IP address, ...) and the host name
            // many people are restarting the Windows system or run the Runtime before the network is connected
            // so we are spawning a task to do these things
            ResourceManager = new ResourceManager();

            // Created in the constructor so that their Tick events are raised on this thread's
            // dispatcher.
            _timeElementTimer = new DispatcherTimer();
            _timeElementTimer.Tick += OnTimeElementTimerTick;

            _screenTimer = new DispatcherTimer();
            _screenTimer.Tick += OnScreenTimerTick;

            try
            {
                // Fire-and-forget: the constructor does not wait for it, and the surrounding try
                // only covers starting the task, not the awaited lookup inside it.
                Task.Run(async () =>
                {
                    _networks = await Network.GetNetworkInformationAsync();
                });

                // Host name and IP are read on the calling thread, so a failure here leaves both
                // empty and logs the exception instead of failing construction.
                HostName = Network.GetHostName();
                _hostIpAddress = Network.GetCurrentIpv4Address();
            }
            catch (Exception ex)
            {
                // Fallback values: an empty network collection and empty host strings, so later
                // code copying them into the RuntimeElement does not have to handle a failed
                // lookup.
                _networks = new NetworkInfoCollection();
                HostName = string.Empty;
                _hostIpAddress = string.Empty;
                Log.Error(ex);
            }

            // Interpreters created through InterpreterManager from here on are RuntimeInterpreter
            // instances.
            InterpreterManager.InterpreterTypeToCreate = typeof(RuntimeInterpreter);

            RuntimeApplication.Current.HostName = HostName;
            RuntimeApplication.Current.FileManager = new FileManager();
            RuntimeApplication.Current.FolderManager = new FolderManager();
            RuntimeApplication.Current.ResourceManager = ResourceManager;
            RuntimeApplication.Current.DatabaseManager = new DatabaseManager();
            RuntimeApplication.Current.QueryListElementParametersItemsCacheManager = GetQueryListElementItemsUsingParametersConverter.Instance;
            RuntimeApplication.Current.LocalCertificatesFolder = FolderPaths.ObdenixLocalCertificatesFolder;
            // Delegates let shared library code format errors, raise the DataSourceUpdateFailed
            // global event and report script errors through this runtime.
            RuntimeApplication.Current.GetFinalErrorMessageFunc = (error) => ExceptionHelper.GetMessage(error);
            RuntimeApplication.Current.CallDataSourceUpdateFailedEventAsyncFunc = (name, message) =>
                RuntimeScriptHelper.EvalGlobalEventFuncAsync("DataSourceUpdateFailed", new GlobalEventDataSourceUpdateFailedUserData(name, message));
            RuntimeApplication.Current.HandleScriptErrorAction = (error,customMessage) =>
                HandleScriptError(error, customMessage);
            // Evaluated on each call, so it reports the screen count of whichever project is
            // loaded at that moment.
            RuntimeApplication.Current.GetScreenViewCountFunc = () => ScreenViews.Count;
            RuntimeApplication.Current.CreateMessageForScreenViewFunc = (methodName, instance, parts) =>
                ScreenViewLogMessagesHelper.CreateMessageForScreenView(methodName, instance, parts);
            RuntimeApplication.Current.GetConnectionUserDataFromIDFunc = DataDescriptorHelper.GetConnectionUserDataFromID;
            RuntimeApplication.Current.CheckTimeserverFuncAsync = TimeServerHelper.CheckTimeserverAsync;
            RuntimeApplication.Current.MessageBrokerServiceStartTopicServerAsyncFunc =
                (device, messageReceivedHandler, exceptionEncounteredHandler, reconnect) =>
                    MessageBrokerService.StartTopicServerAsync(device, messageReceivedHandler, exceptionEncounteredHandler, reconnect);
            RuntimeApplication.Current.ToDataSourceFromXmlFunc = element => DataCreatorHelper.ToDataSourceFromXml(element)!;

            // A constructor cannot await, so SIP registration continues in the background; its
            // failures are logged inside the method and never surface here.
            CreateOrUpdateSipManagerAsync();
        }

        /// <summary>
        /// Disposes any current SipManager before reading the VoIP settings, then creates and
        /// registers a new one only when settings exist. Every exception, including registration
        /// failures, is logged and swallowed, so callers never see an exception from this task.
        /// </summary>
        internal async Task CreateOrUpdateSipManagerAsync()
        {
            SipManager?.Dispose();
            
            try
            {
                VoipSettingsModel? sipSettings = EnvironmentService.GetVoipSettings();                
                if (sipSettings != null)
                {
                    SipManager = new SipManager(
                        sipSettings.UserName,
                        sipSettings.Password,
                        sipSettings.VoipProvider,
                        sipSettings.CallerName,
                        sipSettings.STUNServer);

                    // ConfigureAwait(false) means the success log below may run on a thread-pool
                    // thread rather than the caller's context.
                    await SipManager.InitializeAsync().ConfigureAwait(false);
                    Log.Info($"VoIP registration successful: {sipSettings.CallerName} - <{sipSettings.UserName}@{sipSettings.VoipProvider}>.");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"Could not connect to VoIP server.");
            }
        }

        /// <summary>
        /// Reports a script error, possibly from any script callback; being async void, callers
        /// cannot await it. It unwraps a single-exception AggregateException, refuses re-entry
        /// through _runtimeElement.ErrorHandlingActivated and stores the message in
        /// LastErrorMessage. It then raises the ScriptError global event and falls back to logging
        /// when no handler script processed it. A null error is ignored.
        /// </summary>
        public async void HandleScriptError(Exception error, string customMessage = "")
        {
            if (error != null)
            {
                if (error is AggregateException aggregateException)
                {
                    // Flatten counts the leaves of nested aggregates; with exactly one leaf, the
                    // error is reported as InnerExceptions[0] of the outer aggregate instead of
                    // the wrapper.
                    if (aggregateException.Flatten().InnerExceptions.Count == 1)
                    {
                        // use only inner exception message
                        error = aggregateException.InnerExceptions[0];
                    }
                }

                // No project is running, so there is no element to record the message on and no
                // global event to raise; the error is only logged.
                if (_runtimeElement == null)
                {
                    Log.ErrorScript("RuntimeElement is null", error);
                    return;
                }

                // While the ScriptError event script runs, a script error it causes comes back
                // here and is only logged, so the event cannot recurse into itself.
                if (_runtimeElement.ErrorHandlingActivated == true)
                {
                    Log.ErrorScript(customMessage + "\n" + ExceptionHelper.GetMessage(error), error);
                    return;
                }

                // Set before any await and cleared in the finally below, so the flag is reset even
                // when the event evaluation throws and the next error gets full handling again.
                _runtimeElement.ErrorHandlingActivated = true;

                try
                {
                    string? message = null;

                    try
                    {
                        message = ExceptionHelper.GetMessage(error);
                        // Stored before the ScriptError event is raised, so the event runs with
                        // the element already holding the current message.
                        _runtimeElement.LastErrorMessage = message ?? string.Empty;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Unable to set last error on runtime element.");
                    }

                    try
                    {
                        // ConfigureAwait(true) brings the continuation back to the captured
                        // context before the runtime element flag is cleared in finally.
                        bool processed = await RuntimeScriptHelper.EvalGlobalEventFuncAsync("ScriptError").ConfigureAwait(true);

                        if (processed == false)
                        {
                            // handle the exception in a default manner, if there is no event script installed
                            if (message == null)
                            {
                                Log.ErrorScript(customMessage + "\n" + ExceptionHelper.GetMessage(error), error);
                            }
                            else
                            {
                                // A MessageException with ShowMessageOnly logs just the message;
                                // any other error also appends error.ToString(), which includes
                                // the type and stack trace.
                                if (error is MessageException messageException && (messageException.ShowMessageOnly == true))
                                {
                                    Log.ErrorScript(customMessage + "\n" + message, error);
                                }
                                else
                                {
                                    Log.ErrorScript(customMessage + "\n" + message + "\n" + error, error);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, $"Unable to execute global event for script error.");
                    }
                }
                finally
                {
                    _runtimeElement.ErrorHandlingActivated = false;
                }
            }
        }

        /// <summary>
        /// Tick handler of _timeElementTimer; it is also why UpdateTimeElements can be called from
        /// the clock-change handler without extra setup.
        /// </summary>
        public void OnTimeElementTimerTick(object? sender, EventArgs args)
        {
            UpdateTimeElements();
        }

        /// <summary>
        /// Walks all elements of the loaded definition and calls UpdateTime on each TimeElement;
        /// exceptions are logged so the one-second timer keeps ticking after a failure.
        /// </summary>
        private void UpdateTimeElements()
        {
            try
            {
                if (Obdenix?.Data?.Elements?.Count > 0)
                {
                    foreach (TimeElement timeElement in Obdenix.Data.Elements.OfType<TimeElement>())
                    {
                        timeElement.UpdateTime();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Loads and starts a project; only one call runs at a time. Starting the project that is
        /// already running returns at once, while a different one is stopped first without the
        /// welcome UI. The steps run in order: clear caches, read the definition, publish it and
        /// load extensions. Then come the runtime element, certificates, scripts and global events,
        /// the screens, script initialisation and the timers. Any exception stops the partially
        /// started project and is rethrown.
        /// </summary>
        public async Task StartObdenixAsync(ObdenixDescription obdeNixDescription)
        {
            bool semaphoreEntered = false;

            try
            {
                // The wait is inside try so that finally can release the semaphore;
                // semaphoreEntered stays false if the wait itself throws, and nothing is released
                // then.
                await _startObdenixSemaphore.WaitAsync().ConfigureAwait(true);
                semaphoreEntered = true;

                // Checked after the semaphore is taken, so a null description releases it through
                // finally; the catch's ?. keeps the cleanup test from throwing again.
                obdeNixDescription.ThrowIfNull(nameof(obdeNixDescription));

                // if there is already a obdenix running, stop it

                if (ObdenixID != null)
                {
                    if (ObdenixID != obdeNixDescription.ID)
                    {
                        // StopObdenixAsync does not take the semaphore, so calling it while this
                        // start holds it cannot deadlock.
                        await StopObdenixAsync(false).ConfigureAwait(true);
                    }
                    else
                    {
                        // Same ID already running: nothing is reloaded or reset, and finally still
                        // releases the semaphore.
                        return;
                    }
                }

                // Stored before anything is loaded, so the catch below can recognise and stop this
                // partially started project.
                ObdenixID = obdeNixDescription.ID;
                FileName = obdeNixDescription.Title;

                RuntimeApplication.Current.ProjectID = ObdenixID;

                // The loading view stays up until ScreenView_FullLoadedEvent calls ShowScreensUI
                // once every screen has loaded.
                _viewer.ShowLoadingUI();

                // Default layout size, replaced only when Resolution splits on 'x' into exactly
                // two parts; "1280x720" gives 1280 and 720, while "1280" or "1280x720x1" keep
                // 1920x1080.
                int width = 1920;
                int height = 1080;

                if (!string.IsNullOrEmpty(obdeNixDescription.Resolution))
                {
                    if (obdeNixDescription.Resolution.Split('x').Length == 2)
                    {
                        int.TryParse(obdeNixDescription.Resolution.Split('x')[0], out width);
                        int.TryParse(obdeNixDescription.Resolution.Split('x')[1], out height);
                    }
                }

                try
                {
                    // Caches from a previous project are cleared before anything new is loaded;
                    // each failure only logs a warning and the start continues.
                    StyleHelper.ClearCache();
                }
                catch (Exception ex)
                {
                    Log.Warning($"Unable to clear font style cache.", ex);
                }

                try
                {
                    DynamicUserData.ClearCache();
                }
                catch (Exception ex)
                {
                    Log.Warning($"Unable to clear DynamicUserData members cache.", ex);
                }

                try
                {
                    ResourceManager.Clear();
                }
                catch (Exception ex)
                {
                    Log.Warning($"Unable to cleanup resources handled by ResourceManager.", ex);
                }

                try
                {
                    GetQueryListElementItemsUsingParametersConverter.ClearCache();
                }
                catch (Exception ex)
                {
                    Log.Warning($"Unable to clear parameterized dataflow cache.", ex);
                }
                
                try
                {
                    // The database check and checkpoint are wrapped together; a failure is logged
                    // as a warning and the project still loads.
                    DatabaseHelper.ExistsObdenixDatabase(ObdenixID);
                    DatabaseHelper.PerformCheckpoint(ObdenixID);                        
                }
                catch (Exception ex)
                {
                    Log.Warning($"Unable to access Obdenix ({FileName}) database file.", ex);
                }

                try
                {
                    // ObdenixID is placed into the object context while reading the definition,
                    // so code running during deserialisation can see which project it belongs to.
                    using (ObjectContext.BeginScope(false))
                    {
                        // The scope is disposed when the using block ends, so the ID is only
                        // visible to code running during this read.
                        ObjectContext.Set(nameof(ObdenixID), ObdenixID);

                        Obdenix = await FolderHelper.ReadObdenixDefinitionAsync(obdeNixDescription).ConfigureAwait(true);
                    }
                }
                catch (DataElementNotSupportedException)
                {
                    // Rethrown unwrapped so callers can still recognise an unsupported data
                    // element by its exception type; every other failure is wrapped with the file
                    // name.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new Exception($"Unable to load or analyze Obdenix ({FileName}).", ex);
                }

                // The loaded data, connections and hub settings become global so components
                // outside this class reach them through RuntimeApplication.Current.
                RuntimeApplication.Current.Data = Obdenix.Data;
                RuntimeApplication.Current.ConnectionCollection = Obdenix.ConnectionCollection;
                RuntimeApplication.Current.ObdenixHubUrl = Obdenix.ObdenixHubInfo?.HubUrl;
                RuntimeApplication.Current.ObdenixHubMQTTServer = Obdenix.ObdenixHubInfo?.MQTTServer;
                RuntimeApplication.Current.ObdenixHubMQTTServerPort = Obdenix.ObdenixHubInfo?.MQTTServerPort;
                RuntimeApplication.Current.ObdenixHubIsMQTTSecureChannel = Obdenix.ObdenixHubInfo?.IsMQTTSecureChannel;
                RuntimeApplication.Current.ObdenixHubUserGroupKey = Obdenix.ObdenixHubInfo?.UserGroupKey;
                // Built per start from the new data, and its ApplyRulesByChangedDatasource method
                // is handed to RuntimeApplication so data sources can trigger rule evaluation.
                ConditionalFormattingManager = new ConditionalFormattingManager(Obdenix.Data);
                RuntimeApplication.Current.ApplyRulesByChangedDatasourceForConditionalFormattingAction = ConditionalFormattingManager.ApplyRulesByChangedDatasource;

                string? edht = null;

                try
                {
                    // Package extensions are only loaded when the project has an extension
                    // definition path; the names of all data elements, or an empty array, go along
                    // with it.
                    edht = FolderHelper.GetObdenixExtensionDefinitionPath(ObdenixID!);
                       
                    if (edht != null)
                    {
                        await ExtensionManager.LoadExtensionsFromPackageAsync(edht, 
                            Obdenix.Data?.Elements?.Select(e => e.Name).ToArray()
                            ?? Array.Empty<string>()).ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning($"Unable to load Obdenix ({FileName}) package extensions.", ex);
                }

                try
                {
                    if (edht != null)
                    {
                        // Setup depends only on edht being non-null, so it is still attempted when
                        // loading above failed with a logged warning.
                        await ExtensionManager.SetupAsync().ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning($"Unable to setup Obdenix ({FileName}) package extensions.", ex);
                }

                IReadOnlyDictionary<string, string>? properties = null;
                // Environment values become Name/Value properties on the new RuntimeElement; a
                // null or empty result leaves the collection empty.
                properties = EnvironmentService.GetObdenixValues();
                var propertyCollection = new PropertyCollection();

                if (properties != null && properties.Count > 0)
                {
                    properties.ForEach(kvp => propertyCollection.Add(new Property { Name = kvp.Key, Value = kvp.Value }));
                }

                // A fresh runtime element per start carries network data, environment properties,
                // project ID and title; AddOrUpdate puts it into the project data so scripts and
                // bindings can reach it.
                _runtimeElement = new RuntimeElement(_networks, propertyCollection)
                {
                    NetworkData =
                    {
                        HostName = HostName,
                        HostIpAddress = _hostIpAddress,
                    },
                    ObdenixID = ObdenixID,
                    FileName = FileName
                };
                Obdenix.Data.AddOrUpdate(this._runtimeElement);

                // install local machine certificates

                if (!App.Preview)
                {
                    // Local machine certificates are installed only outside preview mode;
                    // StopObdenixAsync removes them under the same condition.
                    await X509CertificateHelper.InstallLocalMachineCertificatesAsync(ObdenixID!).ConfigureAwait(true);
                }

                // Package certificates are read before the stored ones are cleaned, so the loop
                // below can compare each package certificate with what remains stored.
                Dictionary<string, X509Certificate2> edataSigningCertificatesFromPackage = X509CertificateHelper.
                    LoadEdgeDataSigningCertificatesFromPackage(ObdenixID!);

                // Clean edge data signing certificates

                await X509CertificateHelper.CleanEdgeDataSigningCertificatesAsync().ConfigureAwait(true);
                
                // Update edge data signing certificates

                foreach (KeyValuePair<string, X509Certificate2> edscfp in edataSigningCertificatesFromPackage)
                {
                    X509Certificate2 certificate = X509CertificateHelper.LoadEdgeDataSigningCertificate(edscfp.Key);

                    // && binds tighter than ||: a package certificate is saved when none is stored
                    // under its key, or when the stored one expires no later and differs from it.
                    // A stored certificate expiring later than the package one is kept.
                    if (certificate == null || certificate.NotAfter <= edscfp.Value.NotAfter && certificate.Equals(edscfp.Value) == false)
                    {
                        await X509CertificateHelper.SaveEdgeDataSigningCertificateAsync(edscfp.Key, edscfp.Value).ConfigureAwait(true);
                    }
                }

                try
                {
                    // activate Time Element, if there is at least one time element in the collection
                    if (Obdenix.Data.Elements.Any(e => e is TimeElement))
                    {
                        // Enabled only when a TimeElement exists, so projects without one get no
                        // one-second ticks.
                        _timeElementTimer.Interval = TimeSpan.FromSeconds(1);
                        _timeElementTimer.Start();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception($"Unable to setup time server for Obdenix ({FileName}).", ex);
                }

                IEnumerable<Tuple<string, string>> resourceScripts;

                try
                {
                    // Script sources are read once and shared by every screen context below; a
                    // read failure aborts the whole start.
                    resourceScripts = await FolderHelper.ReadObdenixScriptSourcesAsync(ObdenixID!).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Unable to process scripts folder for Obdenix ({FileName}).", ex);
                }

                // The evaluator receives the _screenViews list object itself, which is still empty
                // here and filled later in this method, so it sees the screens once they are
                // added.
                ScriptEvaluator = new RuntimeScriptEvaluator(Obdenix.Data, Obdenix.Flows, _screenViews, Obdenix.Timers);
                RuntimeApplication.Current.ScriptEvaluator = ScriptEvaluator;
                FlowManager = new FlowManager(Obdenix.Flows, Obdenix.Data);
                RuntimeApplication.Current.FlowManager = FlowManager;
                RuntimeApplication.Current.ScreenshotManager = new ScreenshotManager();

                try
                {
                    if (new ProductVersion(obdeNixDescription.CreatedDesignerVersion) < new ProductVersion("2.11.0.0"))
                    {
                        // only for files saved by a Designer version older than 2.11 the resource scripts are added

                        int functionScriptCount = 0;

                        foreach (Tuple<string, string> resourceScript in resourceScripts)
                        {
                            functionScriptCount++;

                            // The counter only names scripts in order; the first item of each
                            // tuple is not used for the name.
                            await ScriptEvaluator.AddScriptAsync($"resource_script_{functionScriptCount}", resourceScript.Item2, default).ConfigureAwait(true);
                        }
                    }

                    // Add function scripts 

                    int functionScriptIndex = 0;

                    // An exception from one function script ends this loop; the catch below logs
                    // it, so later function scripts are not added but the start continues.
                    foreach (FunctionScript functionScript in Obdenix.FunctionScriptCollection)
                    {
                        functionScriptIndex++;

                        try
                        {
                            // Named by the script name, or by the running index when the name is
                            // null; an unnamed third function becomes "function_script_3".
                            await ScriptEvaluator.AddScriptAsync($"function_script_{(functionScript.Name ?? functionScriptIndex.ToString())}", 
                                functionScript.ExecutableScript, default).ConfigureAwait(true);
                        }
                        catch (Exception e)
                        {
                            throw new Exception($"Unable to add global function {functionScript.Name}.\n{e.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                try
                {
                    // AddScriptForGlobalEvent receives false for these five event names and true
                    // for every other event.
                    var systemEvents = new[] { "ScriptError", "SwipedUp", "SwipedDown", "SwipedLeft", "SwipedRight" };

                    foreach (Event customEvent in Obdenix.Events ?? new EventCollection())
                    {
                        // Events without a script get no function and keep their ScriptFuncName
                        // unchanged.
                        if (customEvent.Script.IsNullOrEmpty())
                        {
                            continue;
                        }

                        customEvent.ScriptFuncName = await RuntimeScriptHelper.AddScriptForGlobalEvent(customEvent.Name, customEvent.Script,
                            !systemEvents.Contains(customEvent.Name)).ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception($"Unable to add global event scripts to script engine for Obdenix ({FileName}).", ex);
                }

                // The viewer gets the new data as context before any screen view is built.
                _viewer.UpdateScreensDataContext(Obdenix.Data);

                var activeScreens = Obdenix.Screens.GetActiveScreens();

                // Thrown as MessageException, so the catch below stops the partial start and the
                // caller gets the short message.
                if (activeScreens.Length == 0)
                {
                    throw new MessageException($"No screens are defined or enabled ({FileName}).");
                }

                // Screen state from any earlier run is discarded before the new lists are filled.
                _screenViewContexts.Clear();
                _screenViews.Clear();
                _currentScreenViewIndex = -1;
                _visibleScreenView = null;

                // Set to the number of screens before any of them loads, so each FullLoaded event
                // counts down from the full total.
                _screensLoading = activeScreens.Length;

                int screenViewIndex = 0;

                foreach (Screen screen in activeScreens)
                {
                    TimeSpan duration = screen.Duration;
                    ScreenReloadState reloadState = screen.ReloadState;
                    // Only screens in reload state On keep their duration; any other state gets
                    // zero, which the navigation methods treat as "do not advance by interval".
                    if (reloadState != ScreenReloadState.On)
                    {
                        duration = TimeSpan.Zero;
                    }

                    // Index matches the position in both lists, and every context gets the same
                    // resourceScripts sequence and a reference back to this engine.
                    var screenViewContext = new ScreenViewContext
                    {
                        Index = screenViewIndex,
                        ObdenixID = this.ObdenixID,
                        Title = screen.Title,
                        Duration = duration,
                        ScreenReloadState = reloadState,
                        ScheduleDataJson = screen.ScheduleDataJson,
                        ScriptSources = resourceScripts,
                        ViewerEngine = this,
                        Transition = screen.Transition
                    };
                    _screenViewContexts.Add(screenViewContext);

                    // Built fully transparent; a screen becomes visible only when a transition is
                    // run for it.
                    var screenView = new ScreenView(screen.ActivationScript, screen.Timers, screen.Styles, screenViewContext, _preprocessorConfiguration, obdeNixDescription)
                    {
                        Opacity = 0
                    };

                    // Content is laid out at the size parsed from the resolution above.
                    screenView.LoadContent(screen.View, width, height);
                    screenView.FullLoaded += ScreenView_FullLoadedEvent;

                    _screenViews.Add(screenView);

                    screenViewIndex++;
                }

                try
                {
                    // Initialised only after all resource, function, event scripts and screen
                    // views are registered.
                    ScriptEvaluator.Initialize();
                }
                catch (Exception ex)
                {
                    throw new Exception($"Unable to initialize script engine for Obdenix ({FileName}).", ex);
                }

                // Applies the conditional formatting rules that were deferred for controls created
                // while the screens were loading.
                ConditionalFormattingManager.ApplyPendingControls();

                // Hands over the full screen list; the screens stay hidden until the first
                // navigation.
                _viewer.UpdateScreens(_screenViews);

                // This is unsubscribed in StopObdenixAsync, so switching projects does not stack
                // handlers.
                SystemEvents.TimeChanged += SystemEvents_TimeChanged;

                // Timers start last, after the screens are handed to the viewer; failures inside
                // either method are logged there and do not abort the start.
                await StartGlobalTimersAsync().ConfigureAwait(true);
                await StartGlobalScreenReloadTimersAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Logged here before cleanup, then rethrown unchanged to the caller.
                Log.Error(ex);

                // A start that fails after the ID is stored is stopped, so its partial state is
                // cleaned up and the same project can be started again.
                if (ObdenixID != null && ObdenixID == obdeNixDescription?.ID)
                {
                    await StopObdenixAsync(false).ConfigureAwait(true);
                }

                throw;
            }
            finally
            {
                // Released only when WaitAsync succeeded, keeping the count at most one.
                if (semaphoreEntered)
                {
                    _startObdenixSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Stop and then return to the welcome view.
        /// </summary>
        public Task StopObdenixAsync()
        {
            return StopObdenixAsync(true);
        }

        /// <summary>
        /// Stops the current project; without one it returns at once. Timers and the time-change
        /// handler go first so nothing fires during cleanup. Each cleanup step has its own try and
        /// logs a warning on failure, so one failing step does not skip the rest. The fields are
        /// reset last and the welcome UI is shown only on request, which a start that is switching
        /// projects does not make.
        /// </summary>
        public async Task StopObdenixAsync(bool showWelcomeUI)
        {
            if (ObdenixID == null)
            {
                return;
            }

            _timeElementTimer?.Stop();
            _screenTimer?.Stop();

            // Drops pooled SQLite connections so none stay open on the project's database after it
            // stops.
            SqliteConnection.ClearAllPools();

            SystemEvents.TimeChanged -= SystemEvents_TimeChanged;

            // Both stop methods unsubscribe the Tick handlers and set their dictionaries to null.
            StopGlobalTimers();
            StopGlobalScreenReloadTimers();

            try
            {
                GetQueryListElementItemsUsingParametersConverter.ClearCache();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to clear parameterized dataflow cache.", ex);
            }

            try
            {
                ResourceManager.Clear();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to cleanup resources handled by ResourceManager.", ex);
            }

            try
            {
                // Cleans up through RuntimeApplication.Current, which holds the same FlowManager
                // that the start registered.
                RuntimeApplication.Current.FlowManager?.Cleanup();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to cleanup the Obdenix Flows ({FileName}).", ex);
            }

            try
            {
                if (Obdenix?.Data != null)
                {
                    await Obdenix.Data.CleanupAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to cleanup data elements.", ex);
            }

            try
            {
                if (Obdenix?.ConnectionCollection != null)
                {
                    await Obdenix.ConnectionCollection.CleanupAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to cleanup shared Connections.", ex);
            }

            try
            {
                StyleHelper.ClearCache();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to clear font style cache.", ex);
            }

            try
            {
                if (!App.Preview)
                {
                    // Mirrors the install step in StartObdenixAsync, which is also skipped in
                    // preview mode.
                    await X509CertificateHelper.RemoveLocalMachineCertificatesAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to remove certificates.", ex);
            }

            try
            {
                // Extensions get their cleanup call before being unloaded.
                await ExtensionManager.CleanupAsync();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to cleanup package extensions.", ex);
            }

            try
            {
                await ExtensionManager.UnloadExtensionsAsync();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to unload package extensions.", ex);
            }

            // Once ObdenixID is null, a later stop returns immediately and a later start of any
            // project proceeds.
            ObdenixID = null;
            FileName = null;
            DatabaseAvailable = false;

            // The viewer drops its screens before the engine clears its own lists.
            _viewer.CleanupScreens();

            if (_screenViews != null && _screenViews.Count > 0)
            {
                _screenViews.Clear();
            }

            if (_screenViewContexts != null && _screenViewContexts.Count > 0)
            {
                _screenViewContexts.Clear();
            }

            // Back to "no screen yet", so the first navigation of a later start begins at index 0.
            _currentScreenViewIndex = -1;
            _visibleScreenView = null;

            Obdenix = null;
            _runtimeElement = null;
            ScriptEvaluator = null;
            FlowManager = null;

            // StartObdenixAsync always passes false so it can load the next project directly.
            if (showWelcomeUI)
            {
                await _viewer.ShowWelcomeUIAsync();
            }
        }

        /// <summary>
        /// Counts down FullLoaded events and, on the last one, finishes setup and shows the first
        /// screen. Being async void, its exceptions are not seen by StartObdenixAsync; they are
        /// raised on the dispatcher's synchronization context. The setup steps run in order: flows,
        /// data element preparation, query list elements, the remaining data elements and shared
        /// connections.
        /// </summary>
        private async void ScreenView_FullLoadedEvent(object sender, EventArgs e)
        {
            ((ScreenView)sender).Loaded -= ScreenView_FullLoadedEvent;

            // With three screens the count goes 3, 2, 1, 0, and only the third event continues
            // past the check.
            _screensLoading--;

            if (_screensLoading != 0)
            {
                // still waiting for all screens to have finished loading
                return;
            }

            // all screens are visible
            // so let's finalize the data elements now

            // firstly setup the Data Flows, only fast things...

            try
            {
                // Flows are set up before any data element setup runs.
                RuntimeApplication.Current.FlowManager.Setup();
            }
            catch (Exception ex)
            {
                throw new Exception($"Unable to execute setup of the Obdenix Flows ({FileName}).", ex);
            }

            // setup the Data Elements...
            // this is the fast part of the Data Element setup process

            try
            {
                foreach (DataElement dataElement in Obdenix.Data.Elements)
                {
                    // Every element is prepared before any awaited Setup call, so the slower setup
                    // below starts from a fully prepared set.
                    dataElement.SetupPreparation();
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Unable to execute setup preparation of the Obdenix data sources and dataflow elements ({FileName}).", ex);
            }

            // setup the Data Query List Element Elements...
            // this is the slow part

            try
            {
                // Query list elements are set up one at a time, each awaited, before the other
                // data elements.
                foreach (QueryListElement queryListElement in Obdenix.Data.Elements.OfType<QueryListElement>())
                {
                    await queryListElement.Setup().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Unable to setup Obdenix dataflow elements ({FileName}).", ex);
            }

            // setup the Data Elements (except Data Query List Element Elements)...
            // this is the slow part

            try
            {
                // NotOfType excludes QueryListElement, so those elements are not set up twice.
                foreach (DataElement dataElement in Obdenix.Data.Elements.NotOfType<DataElement>(typeof(QueryListElement)))
                {
                    await dataElement.Setup().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Unable to setup Obdenix data sources ({ObdenixID}).", ex);
            }

            try
            {
                foreach (Obdenix.Runtime.ConnectionManager.Connection connection in Obdenix.ConnectionCollection)
                {
                    // Shared connections are set up last, after all data elements.
                    await connection.Setup();
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Unable to setup Shared Connections ({FileName}).", ex);
            }

            // activate

            RuntimeApplication.Current.FlowManager.Activate();

            // Hub variables load in the background and are not awaited, so the screens are shown
            // without waiting for the hub.
            LoadInitialHubVariables();

            _viewer.ShowScreensUI();

            // Start the first/specific Screen in UI Thread due to its UI alignment

            ShowNextScreen();

            // All contexts share the same ScriptSources, so the sender of the last FullLoaded
            // event serves as well as any other.
            MoonsharpDebuggerProcessor.Current.CheckAndAttachToGlobalFunction(((ScreenView)sender).Context.ScriptSources);
        }

        /// <summary>
        /// Runs on a thread-pool thread. If any string, number or boolean element has
        /// ShareWithObdenixHubMqtt set and hub URL and user group key are present, it GETs the
        /// hub's MQTT variables. Each element whose HubMqttTopic matches a returned topic with a
        /// non-null LastValue gets that value. All errors are logged.
        /// </summary>
        private void LoadInitialHubVariables()
        {
            Task.Run(async () =>
            {
                try
                {
                    var hubInfo = Obdenix.ObdenixHubInfo;
                    var dataElements = Obdenix.Data.Elements.Where(dataElement => dataElement is StringElement || dataElement is NumberElement || dataElement is BooleanElement).Where(element =>
                    {
                        if (element is StringElement stringElement && stringElement.ShareWithObdenixHubMqtt)
                        {
                            return true;
                        }
                        
                        if (element is NumberElement numberElement && numberElement.ShareWithObdenixHubMqtt)
                        {
                            return true;
                        }
                        
                        if (element is BooleanElement booleanElement && booleanElement.ShareWithObdenixHubMqtt)
                        {
                            return true;
                        }
                        
                        return false;
                    }).ToList();

                    // No shared element means no request is sent at all.
                    if (dataElements.Count < 1)
                    {
                        return;
                    }

                    if (hubInfo  != null && !string.IsNullOrEmpty(hubInfo.HubUrl) && !string.IsNullOrEmpty(hubInfo.UserGroupKey))
                    {
                        string hubUrl = hubInfo.HubUrl;
                        string userGroupKey = hubInfo.UserGroupKey;

                        // Trailing slashes are trimmed first, so a hub URL ending in "/" does not
                        // produce "//api" in the path.
                        string requestUrl = hubUrl.TrimEnd('/') + "/api/MqttVariablesManager/MqttVariables";

                        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUrl);

                        // The user group key is sent as a request header.
                        request.Headers.Add("UserGroupKey", userGroupKey);

                        using HttpResponseMessage response = await HttpClientSingleton.Instance
                            .SendProxyAwareAsync(request, System.Threading.CancellationToken.None).ConfigureAwait(false);

                        // Only a 200 response is processed; any other status returns without
                        // changes or log.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            var getResponse = JsonConvert.DeserializeObject<MqttVariablesResponse>(responseBody);

                            // This second scan does not check ShareWithObdenixHubMqtt. Any
                            // string, number or boolean element whose topic appears in the
                            // response gets its value set.
                            var elements = Obdenix.Data.Elements.Where(dataElement => dataElement is StringElement || dataElement is NumberElement || dataElement is BooleanElement).ToList().ToList();

                            // Topics are collected once for the Contains checks; FirstOrDefault
                            // then takes the first variable with that topic.
                            var topics = (getResponse.Data.MqttVariables.Select(v => v.Topic)).ToList();

                            foreach (var element in elements)
                            {
                                if (element is StringElement stringElement)
                                {
                                    var topic = stringElement.HubMqttTopic;

                                    if (topics.Contains(topic))
                                    {
                                        var topicObject = getResponse.Data.MqttVariables.FirstOrDefault(v => v.Topic == topic);
                                        
                                        if (topicObject!= null && topicObject.LastValue != null)
                                        {
                                            // SetValue runs on the thread-pool thread of this
                                            // task, not on the dispatcher.
                                            element.SetValue(topicObject.LastValue);
                                        }
                                    }
                                }
                                else if (element is NumberElement numberElement)
                                {
                                    var topic = numberElement.HubMqttTopic;

                                    if (topics.Contains(topic))
                                    {
                                        var topicObject = getResponse.Data.MqttVariables.FirstOrDefault(v => v.Topic == topic);
                                        
                                        if (topicObject != null && topicObject.LastValue != null)
                                        {
                                            element.SetValue(topicObject.LastValue);
                                        }
                                    }
                                }
                                else if (element is BooleanElement booleanElement)
                                {
                                    var topic = booleanElement.HubMqttTopic;

                                    if (topics.Contains(topic))
                                    {
                                        var topicObject = getResponse.Data.MqttVariables.FirstOrDefault(v => v.Topic == topic);
                                        
                                        if (topicObject != null && topicObject.LastValue != null)
                                        {
                                            element.SetValue(topicObject.LastValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error loading hub variables", e);
                }
            });
        }

        /// <summary>
        /// Tick handler of _screenTimer: advances to the next non-skipped screen when a screen's
        /// duration runs out.
        /// </summary>
        private void OnScreenTimerTick(object? sender, object e)
        {
            this.ShowNextScreen();
        }

        public void ShowWaitingUI()
        {
            this._viewer.ShowWaitingUI();
        }

        public void StopWaitingUI()
        {
            // Leaving the waiting view simply shows the screens view again.
            this._viewer.ShowScreensUI();
        }

        public void ShowTNotifiyUI(string message, NotifierOptions options)
        {
            this._viewer.ShowTNotifiyUI(message, options);
        }

        public void HideTNotifiyUI()
        {
            this._viewer.HideTNotifiyUI();
        }

        /// <summary>
        /// Moves back one screen and wraps around at the start; with four screens, index 0 (or -1)
        /// goes to 3. SkipScreen is not checked here, and the move is recorded in LastScreens.
        /// </summary>
        public void ShowPreviousScreen()
        {
            if (this._currentScreenViewIndex > 0)
            {
                this.ShowNextScreen(this._currentScreenViewIndex - 1, false);
            }
            else
            {
                this.ShowNextScreen(this._screenViewContexts.Count - 1, false);
            }
        }

        /// <summary>
        /// Goes back one step in the history. lastScreen=true keeps the target out of LastScreens,
        /// and then the last entry is removed. An entry of -1 from the first navigation makes
        /// ShowNextScreen(int) log an out-of-range warning, but the entry is still removed.
        /// </summary>
        public void ShowLastShownSScreen()
        {
            if (LastScreens.Count > 0)
            {
                this.ShowNextScreen(LastScreens.Last(), true);
                LastScreens.RemoveAt(LastScreens.Count - 1);
            }
        }

        /// <summary>
        /// Shows the next screen after the current one, skipping screens whose ObdenixGrid content
        /// has SkipScreen set. Past the end it wraps to the first screen that is not skipped, and
        /// when every screen is skipped it shows nothing. It is also what the screen reload timer
        /// script ends up calling.
        /// </summary>
        public async void ShowNextScreen()
        {
            try
            {
                // Taken before the await below; the later version check drops this navigation if
                // another one started meanwhile.
                int navigationVersion = ++_navigationVersion;

                _screenTimer?.Stop();
                // The history keeps at most 100 entries by dropping the oldest.
                LastScreens.Add(this._currentScreenViewIndex);

                if (LastScreens.Count > 100)
                {
                    LastScreens.RemoveAt(0);
                }

                // Skipped screens are stepped over: with five screens, current index 1 and screens
                // 2 and 3 skipped, index ends at 4; if screens 2 to 4 were skipped it would reach
                // 5 and wrap.
                int index = this._currentScreenViewIndex + 1;

                for (int i = index; i < _screenViews.Count; i++)
                {
                    if ((_screenViews[i].Content as ObdenixGrid)?.SkipScreen == true)
                    {
                        index++;
                    }
                    else
                    {
                        break;
                    }
                }

                if (index == this._screenViews.Count)
                {
                    // This assumes every screen's content is a ObdenixGrid. Other content would
                    // throw on the SkipScreen access instead of being treated as not skipped.
                    ScreenView firstValidScreenView = this._screenViews.FirstOrDefault(screenView => !(screenView.Content as ObdenixGrid).SkipScreen);

                    // Every screen is skipped: nothing is shown, and as the timer was already
                    // stopped, rotation halts until another navigation.
                    if (firstValidScreenView == null)
                    {
                        return;
                    }

                    index = this._screenViews.IndexOf(firstValidScreenView);
                }

                ScreenViewContext context = _screenViewContexts[index];
                // Counted when the navigation starts, even if a later navigation overtakes it
                // before its transition runs.
                context.RunCount++;

                // update runtime element
                _runtimeElement.CurrentScreenIndex = context.Index;
                _runtimeElement.CurrentScreenName = context.Title;
                _runtimeElement.ScreenCount = this._screenViewContexts.Count;
                _runtimeElement.CurrentScreenRunCount = context.RunCount;
                _runtimeElement.CurrentScreenDuration = context.Duration;

                ScreenView nextScreenView = this._screenViews[index];

                // Only the target screen takes input; all others, including the one fading out,
                // stop receiving hit tests.
                this._screenViews.ForEach(v => v.IsHitTestVisible = v == nextScreenView);

                // On the first navigation there is no visible screen, so previous equals next and
                // the transition just makes it visible.
                ScreenView previousScreenView = _visibleScreenView ?? nextScreenView;

                if (this._currentScreenViewIndex > -1)
                {
                    // SignalEnd is only sent once a screen has actually been current, never before
                    // the first navigation.
                    previousScreenView.SignalEnd();
                }

                // Updated before the await, so a navigation started during SignalAsync computes
                // its next index from this screen.
                this._currentScreenViewIndex = index;

                // Resumes on the captured context, where the transition and the timer restart run.
                await nextScreenView.SignalAsync().ConfigureAwait(true);

                if (navigationVersion != _navigationVersion)
                {
                    return;
                }

                // Not awaited: the transition runs on while the rotation timer is set up.
                this.AnimateScreenTransition(previousScreenView, nextScreenView);

                _visibleScreenView = nextScreenView;

                var duration = context.Duration;
                var reloadState = context.ScreenReloadState;

                // Short durations are raised to three seconds, so 1.5 s becomes 3 s; zero stays
                // zero and means no automatic advance.
                if (duration.TotalSeconds < 3 && duration != TimeSpan.Zero)
                {
                    duration = TimeSpan.FromSeconds(3);
                }

                // Screens in ScreenTimer reload state are advanced by their scheduled screen
                // reload timer, not by this interval timer. StartObdenixAsync already sets the
                // duration of screens that are not On to zero, so this check acts as a second
                // guard.
                if (reloadState != ScreenReloadState.ScreenTimer && duration != TimeSpan.Zero)
                {
                    _screenTimer.Interval = duration;
                    _screenTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
        }
        
        /// <summary>
        /// Shows the screen at an explicit index, ignoring SkipScreen. lastScreen=true keeps the
        /// move out of LastScreens, which ShowLastShownSScreen needs. Unlike the parameterless
        /// overload, it restarts the timer for any non-zero duration without checking the reload
        /// state.
        /// </summary>
        public async void ShowNextScreen(int index, bool lastScreen = false)                                                // index of the next screen 
        {
            try
            {
                // Rejected before the version is bumped, so a bad index leaves an in-flight
                // navigation and the running timer untouched.
                if (index < 0 || index >= _screenViews.Count)
                {
                    Log.Warning("ShowScreen: Screen index ({0}) passed to method ShowScreen is out of range.", index);
                    return;
                }

                int navigationVersion = ++_navigationVersion;

                _screenTimer?.Stop();

                if (!lastScreen)
                {
                    LastScreens.Add(this._currentScreenViewIndex);

                    if (LastScreens.Count > 100)
                    {
                        LastScreens.RemoveAt(0);
                    }
                }

                ScreenViewContext context = _screenViewContexts[index];
                context.RunCount++;

                // update runtime element
                _runtimeElement.CurrentScreenIndex = context.Index;
                _runtimeElement.CurrentScreenName = context.Title;
                _runtimeElement.ScreenCount = this._screenViewContexts.Count;
                _runtimeElement.CurrentScreenRunCount = context.RunCount;
                _runtimeElement.CurrentScreenDuration = context.Duration;

                ScreenView nextScreenView = this._screenViews[index];

                this._screenViews.ForEach(v => v.IsHitTestVisible = v == nextScreenView);

                ScreenView previousScreenView = _visibleScreenView ?? nextScreenView;

                if (this._currentScreenViewIndex > -1)
                {
                    previousScreenView.SignalEnd();
                }

                this._currentScreenViewIndex = index;

                await nextScreenView.SignalAsync().ConfigureAwait(true);

                if (navigationVersion != _navigationVersion)
                {
                    return;
                }

                this.AnimateScreenTransition(previousScreenView, nextScreenView);

                _visibleScreenView = nextScreenView;

                var duration = context.Duration;

                // Same three-second floor as the parameterless overload.
                if (duration.TotalSeconds < 3 && duration != TimeSpan.Zero)
                {
                    duration = TimeSpan.FromSeconds(3);
                }

                // Durations of screens not in state On were already set to zero at start, so only
                // On screens reach this timer restart.
                if (duration != TimeSpan.Zero)
                {
                    _screenTimer.Interval = duration;
                    _screenTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Finds the first screen whose title equals the given one, ignoring case; a null title
        /// matches an empty one, and no match does nothing.
        /// </summary>
        public async void ShowNextScreen(string title)
        {
            try
            {
                int index = _screenViews.IndexOf(v => v.Context.Title.Equals(title ?? string.Empty, StringComparison.OrdinalIgnoreCase));
                
                if (index >= 0)
                {
                    ShowNextScreen(index, false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper used by navigation: takes the transition from the incoming
        /// screen's context and passes 350 ms.
        /// </summary>
        private async void AnimateScreenTransition(ScreenView previousScreenView, ScreenView nextScreenView)
        {
            await AnimateScreenTransition(nextScreenView.Context.Transition, previousScreenView, nextScreenView, 350);
        }

        private async Task AnimateScreenTransition(FrameworkElementTransitions transition, ScreenView previousScreenView, ScreenView nextScreenView, int durationInMilliseconds)
        {
            // Same view on both sides (the first navigation): it is made visible without any
            // animation.
            if (nextScreenView == previousScreenView)
            {
                nextScreenView.Opacity = 1;

                return;
            }

            System.Windows.Controls.Grid parent = nextScreenView.GetParent<System.Windows.Controls.Grid>();

            // Positions of both screens among the parent grid's children; -1 for both when no
            // parent Grid is found.
            int next = parent?.Children.IndexOf(nextScreenView) ?? -1;
            int previous = parent?.Children.IndexOf(previousScreenView) ?? -1;

            // Going back in child order turns any transition whose name starts with MoveOver into
            // FadeOver; other transitions are kept.
            if (next < previous && transition.ToString().StartsWith("MoveOver"))
            {
                transition = FrameworkElementTransitions.FadeOver;
            }
            
            try
            {
                await FrameworkElementExtensions.AnimateToNextAsync(previousScreenView, nextScreenView, transition, parent?.Children).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                // A failed animation is retried once with no transition.
                await FrameworkElementExtensions.AnimateToNextAsync(previousScreenView, nextScreenView, FrameworkElementTransitions.None).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Builds the global timers from the definition. Per timer it initialises an OnSchedule
        /// schedule, validates, enforces a 100 ms minimum interval, names unnamed timers and
        /// registers the script, then pairs a new DispatcherTimer with it. Afterwards only timers
        /// that are enabled and not Manual are started. A failure on one timer is logged and the
        /// rest are still processed.
        /// </summary>
        private async Task StartGlobalTimersAsync()
        {
            try
            {
                TimerCollection? timers = Obdenix?.Timers;

                if (timers?.Count > 0)
                {
                    _globalTimers = new Dictionary<DispatcherTimer, Timer>();

                    for (int i = 0; i < timers.Count; i++)
                    {
                        Timer timer = timers[i];

                        try
                        {
                            if (timer.Mode == TimerModes.OnSchedule)
                            {
                                timer.Schedule?.InitSchedule();
                            }
                            // Timers failing validation never get a DispatcherTimer, so
                            // StartGlobalTimer cannot find them later.
                            if (!timer.Validate())
                            {
                                Log.Warning($"Global timer not defined correctly for Obdenix: '{FileName ?? string.Empty}'.");
                                continue;
                            }

                            // A 50 ms interval runs at 100 ms; the warning is only logged for
                            // timers that are not OnSchedule.
                            int interval = timer.Interval >= 100 ? timer.Interval : 100;
                            if (timer.Mode != TimerModes.OnSchedule && timer.Interval < 100)
                            {
                                Log.Warning("Global timer interval set to 100ms as minimum interval period.");
                            }

                            if (timer.Name.IsNullOrWhiteSpace())
                            {
                                // Names are 1-based by position, so an unnamed third timer (i = 2)
                                // becomes "Timer3".
                                timer.Name = $"Timer{i + 1}";
                            }
                            string funcName = await RuntimeScriptHelper.AddScriptForGlobalTimer(timer.Name!, timer.Script!);
                            timer.ScriptFuncName = funcName;

                            var dt = new DispatcherTimer();
                            dt.Tick += OnGlobalTimerTick;

                            if (timer.Mode == TimerModes.OnSchedule)
                            {
                                // The TimeSpan(long) constructor takes 100-nanosecond ticks, the
                                // unit GetNextScheduleIntervalTicks returns.
                                long ticks = timer.Schedule.GetNextScheduleIntervalTicks();
                                dt.Interval = new TimeSpan(ticks);
                            }
                            else
                            {
                                dt.Interval = new TimeSpan(0, 0, 0, 0, interval);
                            }

                            if (timer.Mode == TimerModes.Manual)
                            {
                                // Manual timers start disabled and only run once StartGlobalTimer
                                // is called for them.
                                timer.IsEnabled = false;
                            }

                            _globalTimers.Add(dt, timer);
                        }
                        catch (Exception ex)
                        {
                            // Uses the function name stored on the exception by script helpers
                            // when present, otherwise "?".
                            object functionName = ex.Data?["ScriptFuncName"] ?? "?";
                            Log.Error(ex, $"Unable to process global timer script '{functionName}' for Obdenix: '{FileName ?? string.Empty}' (load time).");
                        }
                    }

                    // Start all enabled global timers

                    foreach (KeyValuePair<DispatcherTimer, Timer> p in _globalTimers)
                    {
                        try
                        {
                            if (p.Value.IsEnabled && (p.Value.Mode != TimerModes.Manual))
                            {
                                p.Key.Start();
                            }
                        }
                        catch (Exception)
                        {
                            Log.Warning("Unable to start global timer '{0}' for Obdenix: '{1}'.", p.Value.Name, FileName ?? string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-timer handling stops and discards every timer created
                // so far.
                StopGlobalTimers();
                Log.Error(ex, $"Unable to process global timers for Obdenix: '{FileName ?? string.Empty}'.");
            }
        }

        /// <summary>
        /// For each screen in ScreenTimer reload state with schedule data, it builds an OnSchedule
        /// timer named after the screen, so "Lobby" gives "Lobby_ReloadTimer". Its script calls
        /// runtime.shownextscreen(), and its interval comes from the screen's schedule JSON. Each
        /// is paired with a DispatcherTimer and started when enabled, and a failure on one screen
        /// is logged without stopping the others.
        /// </summary>
        private async Task StartGlobalScreenReloadTimersAsync()
        {
            try
            {
                ScreenCollection? screens = Obdenix?.Screens;
                var screenReloadTimerlessScreens = new ScreenCollection();

                foreach (Screen screen in screens) 
                {
                    // Collect all screens which are ScreenReloadState.ScreenTimer and which have data

                    if ((screen.ReloadState == ScreenReloadState.ScreenTimer) 
                        && screen.ScheduleDataJson.IsNotNullOrEmpty())
                    {
                        screenReloadTimerlessScreens.Add(screen);
                    }
                }

                if ((screenReloadTimerlessScreens?.Count ?? 0) > 0)
                {
                    _globalScreenReloadTimers = new Dictionary<DispatcherTimer, Timer>();

                    foreach (Screen screen in screenReloadTimerlessScreens)
                    {
                        string srt_name = $"{screen.Title}_ReloadTimer";

                        try
                        {
                            var timer = new Timer
                            {
                                Name = srt_name,
                                Interval = 100,
                                Mode = TimerModes.OnSchedule,
                                Script = "runtime.shownextscreen();",
                            };

                            // The schedule comes from the screen's JSON and is initialised before
                            // its first interval is read.
                            timer.SetTimerScheduleFromJson(screen.ScheduleDataJson);

                            timer.Schedule.InitSchedule();

                            // Registered like any global timer script, so it is evaluated through
                            // ScriptHelper like the other global timers.
                            string funcName = await RuntimeScriptHelper.AddScriptForGlobalTimer(timer.Name!, timer.Script!);
                            timer.ScriptFuncName = funcName;

                            var dt = new DispatcherTimer();
                            dt.Tick += OnGlobalScreenReloadTimerTickAsync;

                            long ticks = timer.Schedule.GetNextScheduleIntervalTicks();
                            dt.Interval = new TimeSpan(ticks);

                            _globalScreenReloadTimers.Add(dt, timer);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, $"Unable to process global screen reload timer script '{srt_name}' for Obdenix: '{FileName ?? string.Empty}' (load time).");
                        }
                    }

                    // Start all enabled global screen reload timers

                    foreach (KeyValuePair<DispatcherTimer, Timer> p in _globalScreenReloadTimers)
                    {
                        try
                        {
                            if (p.Value.IsEnabled)
                            {
                                p.Key.Start();
                            }
                        }
                        catch (Exception)
                        {
                            Log.Warning("Unable to start global screen reload timer '{0}' for Obdenix: '{1}'.", p.Value.Name, FileName ?? string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-screen handling stops and discards every reload timer
                // created so far.
                StopGlobalScreenReloadTimers();
                Log.Error(ex, $"Unable to process global screen reload timers for Obdenix: '{FileName ?? string.Empty}'.");
            }
        }
     

        /// <summary>
        /// Detects clock jumps: the time expected now is the reference time plus milliseconds
        /// elapsed since the reference tick count. A reference of 10:00:00 and a tick count 60,000
        /// higher expect 10:01:00, so a clock reading 11:01:00 is 3,600 s off and refreshes time
        /// elements and schedule timers. References move to now on every event, and a drift of 5 s
        /// or less is ignored.
        /// </summary>
        private void SystemEvents_TimeChanged(object? sender, EventArgs e)
        {
            DateTime newSystemTime = DateTime.Now;
            int newTickCount = Environment.TickCount;

            TimeSpan time = TimeSpan.FromMilliseconds(newTickCount - _referenceTickCount);
            DateTime expectedTimeNow = _referenceSystemTime + time;

            TimeSpan difference = newSystemTime - expectedTimeNow;

            _referenceSystemTime = newSystemTime;
            _referenceTickCount = newTickCount;

            if (Math.Abs(difference.TotalSeconds) <= 5)
            {
                return;
            }

            try
            {
                UpdateTimeElements();
                RestartOnScheduleTimers();
            }
            catch (Exception ex)
            {
                Log.Error("Timers: Error in TimeChanged event handler", ex);
            }
        }

        /// <summary>
        /// Stops the timer, resets and reinitialises the schedule, and computes the next interval
        /// from the current clock. It restarts the timer only when its Timer is enabled.
        /// </summary>
        private static void RestartOnScheduleTimer(KeyValuePair<DispatcherTimer, Timer> timer)
        {
            timer.Key.Stop();
            timer.Value.Schedule.ResetSchedule();
            timer.Value.Schedule.InitSchedule();
            long ticks = timer.Value.Schedule.GetNextScheduleIntervalTicks();
            timer.Key.Interval = new TimeSpan(ticks);
            if (timer.Value.IsEnabled)
            {
                timer.Key.Start();
            }
        }

        /// <summary>
        /// Only OnSchedule global timers are restarted, because interval timers are not tied to the
        /// wall clock; every screen reload timer is OnSchedule and is restarted.
        /// </summary>
        private void RestartOnScheduleTimers()
        {
            if ((_globalTimers?.Count ?? 0) > 0)
            {
                var onScheduleTimers = _globalTimers!.Where(p => p.Value.Mode == TimerModes.OnSchedule);

                foreach (KeyValuePair<DispatcherTimer, Timer> timer in onScheduleTimers)
                {
                    try
                    {
                        RestartOnScheduleTimer(timer);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Unable to restart OnSchedule global timer:({0}) for Obdenix: '{1}'.", timer.Value.Name ?? string.Empty, FileName ?? string.Empty);
                    }
                }

                Log.Info("Timers restarted due to Windows system time change.");
            }

            if ((_globalScreenReloadTimers?.Count ?? 0) > 0)
            {
                foreach (KeyValuePair<DispatcherTimer, Timer> timer in _globalScreenReloadTimers!)
                {
                    try
                    {
                        RestartOnScheduleTimer(timer);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Unable to restart OnSchedule global screen reload timer:({0}) for Obdenix: '{1}'.", timer.Value.Name ?? string.Empty, FileName ?? string.Empty);
                    }
                }

                Log.Info("Screen reload timers restarted due to Windows system time change.");
            }
        }

        /// <summary>
        /// Stops and unsubscribes every global timer, then clears the dictionary and sets it to
        /// null. Per-timer errors are ignored so the rest still stop.
        /// </summary>
        private void StopGlobalTimers()
        {
            try
            {
                if ((_globalTimers?.Count ?? 0) > 0)
                {
                    foreach (KeyValuePair<DispatcherTimer, Timer> p in _globalTimers!)
                    {
                        try
                        {
                            DispatcherTimer dt = p.Key;
                            dt.Stop();
                            dt.Tick -= OnGlobalTimerTick;
                        }
                        catch {}
                    }

                    _globalTimers.Clear();
                    _globalTimers = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to stop all global timers for Obdenix: '{0}'.", FileName ?? string.Empty);
            }
        }

        /// <summary>
        /// Same teardown for the screen reload timers, with their own Tick handler removed.
        /// </summary>
        private void StopGlobalScreenReloadTimers()
        {
            try
            {
                if ((_globalScreenReloadTimers?.Count ?? 0) > 0)
                {
                    foreach (KeyValuePair<DispatcherTimer, Timer> p in _globalScreenReloadTimers!)
                    {
                        try
                        {
                            DispatcherTimer dt = p.Key;
                            dt.Stop();
                            dt.Tick -= OnGlobalScreenReloadTimerTickAsync;
                        }
                        catch { }
                    }

                    _globalScreenReloadTimers.Clear();
                    _globalScreenReloadTimers = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to stop all global screen reload timers for Obdenix: '{0}'.", FileName ?? string.Empty);
            }
        }

        /// <summary>
        /// Starts a loaded global timer that is currently disabled. It finds its DispatcherTimer by
        /// the Timer, recomputes the interval (schedule or a 100 ms minimum) and starts it.
        /// IsEnabled then mirrors the DispatcherTimer, and null, already-running or unknown timers
        /// are only logged.
        /// </summary>
        public void StartGlobalTimer(Timer timer)
        {
            if (timer == null)
            {
                Log.Error($"Global timer is null. Starting it is not possible.");
                return;
            }

            if (timer.IsEnabled)
            {
                Log.Info("Timer " + timer.Name + " is already running.");
                return;
            }

            KeyValuePair<DispatcherTimer, Timer> kvp = _globalTimers.FirstOrDefault(p => p.Value.Equals(timer));
            // When no pair matches, FirstOrDefault returns the default pair with a null key, so dt
            // becomes null.
            DispatcherTimer dt = kvp.Equals(default(KeyValuePair<DispatcherTimer, Timer>)) ? default : kvp.Key;

            if (dt == null)
            {
                Log.Error($"Could not start timer '" + timer.Name + "'. Unable to process global timer script, since DispatcherTimer or Timer object not available");
                return;
            }

            if (timer.Mode == TimerModes.OnSchedule)
            {
                long ticks = timer.Schedule.GetNextScheduleIntervalTicks();
                dt.Interval = new TimeSpan(ticks);
            }
            else
            {
                // The minimum check applies to every non-schedule mode, including Manual.
                int interval = timer.Interval >= 100 ? timer.Interval : 100;
                if (timer.Interval < 100)
                {
                    Log.Warning("Global timer interval set to 100ms as minimum interval period.");
                }
                dt.Interval = new TimeSpan(0, 0, 0, 0, interval);
            }

            dt.Start();
            timer.IsEnabled = dt.IsEnabled;
        }

        /// <summary>
        /// Stops a running global timer and sets IsEnabled from the DispatcherTimer, which is false
        /// after Stop. A disabled timer returns early, so a script running inside an Endless tick
        /// can still stop it here.
        /// </summary>
        public void StopGlobalTimer(Timer timer)
        {
            if (timer == null)
            {
                Log.Error($"Global timer is null. Stoping it is not possible.");
                return;
            }

            if (!timer.IsEnabled)
            {
                Log.Info("Timer " + timer.Name + " is already stopped.");
                return;
            }

            KeyValuePair<DispatcherTimer, Timer> kvp = _globalTimers.FirstOrDefault(p => p.Value.Equals(timer));
            DispatcherTimer dt = kvp.Equals(default(KeyValuePair<DispatcherTimer, Timer>)) ? default : kvp.Key;

            if (dt == null)
            {
                Log.Error($"Could not stop timer '" + timer.Name + "'. Unable to process global timer script, since DispatcherTimer or Timer object not available");
                return;
            }

            dt.Stop();
            timer.IsEnabled = dt.IsEnabled;
        }

        /// <summary>
        /// Runs one global timer tick. Once and Manual timers stop before their script, so each
        /// start gives one run. Endless and OnSchedule timers pause while the script runs and
        /// restart afterwards, OnSchedule with a freshly computed interval, unless the timer was
        /// disabled meanwhile. When the debugger attaches, the timer stops and the script is not
        /// evaluated here.
        /// </summary>
        protected virtual async void OnGlobalTimerTick(object sender, Object arg)
        {
            DispatcherTimer? dispatcherTimer = sender as DispatcherTimer;

            if (!_globalTimers.TryGetValue(dispatcherTimer, out var timer) || timer == null)
            {
                Log.Error("Unable to process global timer script, since DispatcherTimer or Timer object not available");
                return;
            }

            try
            {
                if (timer.Mode == TimerModes.Once || timer.Mode == TimerModes.Manual)
                {
                    dispatcherTimer.Stop();
                    timer.IsEnabled = dispatcherTimer.IsEnabled;
                }

                string? funcName = timer.ScriptFuncName;

                // Pre-increment: the first tick runs with a run count of 1.
                var timerUserData = new TimerContextUserData(new TimerContext(timer.Name, ++timer.CurrentRunCount));

                if (MoonsharpDebuggerProcessor.Current.CheckAndAttachToGlobalTimer(timerUserData, timer.Name, timer.ScriptFuncName))
                {
                    dispatcherTimer.Stop();
                    timer.IsEnabled = dispatcherTimer.IsEnabled;

                    if (timer.Mode == TimerModes.OnSchedule)
                    {
                        Log.Info($"Timer '" + timer.Name + "': Is stopped and attached to debugger.");
                    }

                    return;
                }

                if (timer.Mode == TimerModes.Endless || timer.Mode == TimerModes.OnSchedule)
                {
                    // Paused during the awaited script so ticks cannot overlap while it runs.
                    dispatcherTimer.Stop();
                }

                if (timer.Mode == TimerModes.OnSchedule)
                {
                    Log.Verbose($"Scheduled Timer '" + timer.Name + "': Script evaluation started.");
                }

                await ScriptHelper.EvalFuncAsync(funcName!, timerUserData).ConfigureAwait(false);

                if (timer.Mode == TimerModes.OnSchedule)
                {
                    Log.Verbose($"Scheduled Timer '" + timer.Name + "': Script evaluation ended.");
                }

                // If the script called StopGlobalTimer, IsEnabled is now false and the timer stays
                // stopped instead of being restarted below.
                if (!timer.IsEnabled)
                {
                    if (timer.Mode == TimerModes.OnSchedule)
                    {
                        Log.Info($"Timer '" + timer.Name + "': Is disabled");
                    }

                    return;
                }

                if (timer.Mode == TimerModes.OnSchedule)
                {
                    long ticks = timer.Schedule.GetNextScheduleIntervalTicks();
                    dispatcherTimer.Interval = new TimeSpan(ticks);
                }

                if (timer.Mode == TimerModes.Endless || timer.Mode == TimerModes.OnSchedule)
                {
                    dispatcherTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Unable to evaluate global timer {timer.Name} script for Obdenix: '{FileName ?? string.Empty}'.");
            }
        }

        /// <summary>
        /// Runs one screen reload tick: the timer is paused while its script runs, the next
        /// interval is computed from the schedule, and the timer restarts only if it is still
        /// enabled. When the debugger attaches, the timer stops and the script is not evaluated
        /// here.
        /// </summary>
        protected virtual async void OnGlobalScreenReloadTimerTickAsync(object sender, Object arg)
        {
            DispatcherTimer? dispatcherTimer = sender as DispatcherTimer;

            if (!_globalScreenReloadTimers.TryGetValue(dispatcherTimer, out var timer) || timer == null)
            {
                Log.Error("Unable to process global screen reload timer script, since DispatcherTimer or Timer object not available");
                return;
            }

            try
            {
                string? funcName = timer.ScriptFuncName;

                // Pre-increment, so the first run of each reload timer is counted as 1.
                var timerUserData = new TimerContextUserData(new TimerContext(timer.Name, ++timer.CurrentRunCount));

                if (MoonsharpDebuggerProcessor.Current.CheckAndAttachToGlobalTimer(timerUserData, timer.Name, timer.ScriptFuncName))
                {
                    dispatcherTimer.Stop();
                    timer.IsEnabled = dispatcherTimer.IsEnabled;

                    if (timer.Mode == TimerModes.OnSchedule)
                    {
                        Log.Info($"Screen timer '" + timer.Name + "': Is stopped and attached to debugger.");
                    }

                    return;
                }

                dispatcherTimer.Stop();

                Log.Verbose($"Scheduled Timer '" + timer.Name + "': Script evaluation started.");

                await ScriptHelper.EvalFuncAsync(funcName!, timerUserData).ConfigureAwait(false);

                Log.Verbose($"Scheduled Timer '" + timer.Name + "': Script evaluation ended.");

                if (!timer.IsEnabled)
                {
                    Log.Info($"Screen reload timer '" + timer.Name + "': Is disabled");
                    return;
                }

                // The interval is recomputed on every tick from the schedule, so successive
                // reloads follow the schedule rather than a fixed period.
                long ticks = timer.Schedule.GetNextScheduleIntervalTicks();
                dispatcherTimer.Interval = new TimeSpan(ticks);

                dispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Unable to evaluate global screen reload timer {timer.Name} script for Obdenix: '{FileName ?? string.Empty}'.");
            }
        }
    }
}
