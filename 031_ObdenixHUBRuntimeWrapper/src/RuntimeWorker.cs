/*
 * Hosts a flow runtime. The constructor routes common log entries into Serilog, reads
 * extension-host settings from configuration and hub MQTT values from the hub database, and
 * installs managers and delegates on the shared RuntimeApplication.Current and
 * RuntimeApplicationData objects. It then starts LoadData, which finds the project folder and
 * reads Obdenix.xml and Connections.pbcx. LoadData builds data, flows, the script evaluator,
 * extensions and global function scripts, sets up data elements and connections, and activates the
 * FlowManager. Time elements are refreshed by a one-second timer that starts only when the data
 * has a TimeElement. CleanupAsync stops that timer and clears shared data, and LoadData calls it
 * first so a reload starts clean.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Microsoft.Win32;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.ExtensionKit.Hosting.Core;
using Obdenix.HUB.RuntimeWrapper.Core;
using Obdenix.HUB.RuntimeWrapper.Core.Extensions;
using Obdenix.HUB.RuntimeWrapper.ExtensionKit;
using Obdenix.HUB.RuntimeWrapper.Helpers;
using Obdenix.HUB.RuntimeWrapper.Scripting;
using Obdenix.Runtime;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Scripting;
using Serilog;
using Log = Serilog.Log;
using ResourceManager = Obdenix.Runtime.ResourceManager;

namespace Obdenix.HUB.RuntimeWrapper;

/// <summary>
/// Holds no project state of its own beyond the timer and clock references; everything loaded is
/// published to RuntimeApplication.Current and RuntimeApplicationData.
/// </summary>
public class RuntimeWorker
{
    /// <summary>
    /// FlowFolder is set only when both obdenixId and workingFolder are non-empty; otherwise
    /// LoadData looks for a debug archive or a default ID. An empty dbConnectionString skips every
    /// hub database read. LoadData is started but not awaited, so the constructor can return before
    /// loading finishes.
    /// </summary>
    public RuntimeWorker(string obdenixId, string workingFolder, string dbConnectionString, Serilog.ILogger logger, Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        // Replaces the process-wide Serilog logger, so every static Log call in the process writes
        // to the given logger from here on.
        Log.Logger = logger;

        // Entries written through the common logging layer arrive at OnLogChanged and are
        // re-logged through Serilog.
        Obdenix.Common.Logging.Log.OnLogChanged += OnLogChanged;

        // A Timer built from only a callback has infinite due time and period, so it stays idle
        // until LoadData calls Change; the lambda passes the timer itself as sender.
        _timeElementTimer = new System.Threading.Timer(state => TimeElementTimerCallback(_timeElementTimer, state));

        if (!string.IsNullOrEmpty(obdenixId) && !string.IsNullOrEmpty(workingFolder))
        {
            // Example: workingFolder "/work" and obdenixId "abc" give FlowFolder "/work/abc",
            // which LoadData later uses as the project folder.
            RuntimeApplicationData.FlowFolder = Path.Combine(workingFolder, obdenixId);
        }

        if (!string.IsNullOrEmpty(dbConnectionString))
        {
            RuntimeApplication.Current.HostName = Dns.GetHostName();

            // Takes the first IPv4 address resolved for the host name; when none is found the
            // value is an empty string rather than null.
            RuntimeApplicationData.AssociatedAddress = Dns.GetHostAddresses(RuntimeApplication.Current.HostName)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;

            // Result blocks the constructor until each database query has finished, so both values
            // are known before LoadData runs.
            RuntimeApplicationData.HubMqttEnabled = HubDatabaseHelper.IsMqttEnabled(dbConnectionString).Result;
            RuntimeApplicationData.HubMqttPort = HubDatabaseHelper.MqttBrokerPort(dbConnectionString).Result;
            // The broker host comes from the helper, not from the database, while the port above
            // does come from the database.
            RuntimeApplicationData.HubMqttBroker = Obdenix.HUB.Common.Helpers.ExternalHubAddressHelper.MachineHost;
        }
        else
        {
            Log.Warning("Could not read from database. Database connection string is empty.");
        }

        try
        {
            // Enum.TryParse without the ignoreCase flag is case-sensitive, so "Warning" parses but
            // "warning", a missing key or any other text falls back to Debug.
            if (!Enum.TryParse(configuration["Obdenix.ExtensionKit.Host.Logging.MinimalLevel"], out ExtensionLogLevel hostLogLevel))
            {
                hostLogLevel = ExtensionLogLevel.Debug;
            }

            // Host-side extension log messages are converted to the common LogLevel and written
            // through WriteEntryAsync without awaiting the returned task.
            ExtensionHostApplication.Current.Log = new ExtensionLog().UseHostAppSink((level, message) =>
                {
                    Obdenix.Common.Logging.Log.WriteEntryAsync(new Obdenix.Common.Logging.LogEntry(level.ToLogLevel(), message));
                }, hostLogLevel);


            // Read under its own key, separate from the host key above; a missing or unparsable
            // value gives Warning.
            if (!Enum.TryParse(configuration["Obdenix.ExtensionKit.Process64.Logging.MinimumLevel"], out ExtensionLogLevel extensionLogLevel))
            {
                extensionLogLevel = ExtensionLogLevel.Warning;
            }

            ExtensionHostApplication.Current.MinimumLevel = extensionLogLevel!;


            // Any value that is absent or not an integer becomes 5000 before it is handed to the
            // extension host.
            if (!int.TryParse(configuration["Obdenix.ExtensionKit.Process64.ReadyTimeout"], out var readyTimeout))
            {
                readyTimeout = 5000;
            }
            ExtensionHostApplication.Current.ReadyTimeout = readyTimeout;
            
            // bool.TryParse accepts "true" or "false" in any letter case; anything else, including
            // a missing key, leaves the console hidden.
            if (!bool.TryParse(configuration["Obdenix.ExtensionKit.Process64.ShowConsole"], out var showConsole))
            {
                showConsole = false;
            }

            ExtensionHostApplication.Current.ShowConsole = showConsole;

            // Data pushed by extensions is routed to ExtensionPushManager.PushData.
            ExtensionHostApplication.Current.PushFunc = ExtensionPushManager.PushData;

            // Created last in this block, so it is only assigned when every setting above
            // succeeded; LoadData's extension calls sit in their own try blocks that log a warning
            // when they fail.
            RuntimeApplicationData.ExtensionManager = new RuntimeExtensionManager();
        }
        catch (Exception ex)
        {
        }

        // The interpreter manager creates RuntimeInterpreter instances when it needs a new
        // interpreter.
        InterpreterManager.InterpreterTypeToCreate = typeof(RuntimeInterpreter);
        RuntimeApplication.Current.FileManager = new Obdenix.HUB.RuntimeWrapper.Core.FileManager();
        // Folder handling is rooted at workingFolder, the same folder that holds the project
        // subfolder and the Certificates folder.
        RuntimeApplication.Current.FolderManager = new FolderManager(workingFolder);
        RuntimeApplication.Current.ResourceManager = new ResourceManager();
        RuntimeApplication.Current.DatabaseManager = new DatabaseManager();
        // These delegates supply the value conversions and the XML-to-data-source creation that
        // the runtime calls, all implemented in the helper classes.
        RuntimeApplication.Current.ToDynValueFunc = DataDescriptorHelper.ToDynValue;
        RuntimeApplication.Current.ToMemberDescriptorFunc = DataDescriptorHelper.ToMemberDescriptor;
        RuntimeApplication.Current.ToListUserDataFunc = DataDescriptorHelper.ToListUserData;
        RuntimeApplication.Current.ToListMemberDescriptorFunc = DataDescriptorHelper.ToListMemberDescriptor;
        RuntimeApplication.Current.ToDataSourceFromXmlFunc = DataCreatorHelper.ToDataSourceFromXml;

        // Script errors are only logged; nothing is rethrown to the caller.
        RuntimeApplication.Current.HandleScriptErrorAction = (exception, customMessage) =>
        {
            Log.Error(exception, customMessage);
        };

        // A failed data source update is only logged, and the already completed task lets callers
        // await it without delay.
        RuntimeApplication.Current.CallDataSourceUpdateFailedEventAsyncFunc = (name, message) =>
        {
            Log.Error($"CallDataSourceUpdateFailedEventAsyncFunc: Name={name}, Message={message}");
            return Task.CompletedTask;
        };

        RuntimeApplication.Current.LocalCertificatesFolder = Path.Combine(workingFolder, "Certificates");

        // Stored even when empty, so later readers see the same value the constructor received.
        RuntimeApplicationData.HubDatabaseConnectionString = dbConnectionString;

        // Both managers are created before the flow delegates below and before LoadData, because
        // those delegates and OnLogChanged call FlowStepStateManager.
        ExternalFunctionManager = new ExternalFunctionManager();
        FlowStepStateManager = new FlowStepStateManager(obdenixId);

        // Called when a flow starts. It records the UTC start time in the hub database and in the
        // step state manager, along with which trigger fired.
        RuntimeApplication.Current.LogFlowStartAction = async (flow, flowTrigger, triggerType) =>
        {
            try
            {
                var flowId = flow.ID.ToString();
                // The trigger index is -1 when no trigger is given, and also when IndexOf does not
                // find the trigger in flow.Triggers.
                var triggerIndex = flowTrigger != null ? flow.Triggers.IndexOf(flowTrigger) : -1;
                var lastRuntimeStart = DateTime.UtcNow;

                // The database write is discarded rather than awaited, so its failures do not
                // reach the catch below and the state manager update does not wait for it.
                _ = HubDatabaseHelper.AddLastStartedTimestampForFlowAsync(dbConnectionString, flow.ID.ToString(), lastRuntimeStart);
                FlowStepStateManager.StartFlow(flowId, triggerIndex, lastRuntimeStart);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Starting flow ({flow.ID}) failed.");
            }
        };

        RuntimeApplication.Current.LogFlowStepAction = (flow, flowStep, exception) =>
        {
            try
            {
                // IndexOf gives -1 for a step that is not in flow.Steps, and that -1 is passed on
                // as the step index.
                var stepIndex = flow.Steps.IndexOf(flowStep);
                FlowStepStateManager.FlowStepExecuted(flow.ID.ToString(), stepIndex, exception);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Logging the executed step of flow ({flow.ID}) failed.");
            }
        };

        // LoadData is async void and not awaited: it runs synchronously until its first await that
        // does not complete at once. All its exceptions are caught and logged inside it.
        LoadData();

        // This subscription is added after LoadData starts. CleanupAsync unsubscribes this
        // handler, so a CleanupAsync that runs within LoadData can precede this line.
        // SystemEvents exist on Windows only; elsewhere the one-second timer alone keeps time elements current.
        if (OperatingSystem.IsWindows())
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
    }

    /// <summary>
    /// Assigned once in the constructor before LoadData starts.
    /// </summary>
    public ExternalFunctionManager ExternalFunctionManager { get; private set; }

    public FlowStepStateManager FlowStepStateManager { get; private set; }

    /// <summary>
    /// Maps common log levels onto Serilog: Trace becomes Debug and Critical becomes Fatal. A level
    /// without a case here is not written, and a null message is logged as an empty string.
    /// </summary>
    private void OnLogChanged(object sender, Obdenix.Common.Logging.LogEntry e)
    {
        // Skips forwarding when no Serilog logger is set.
        if (Log.Logger == null)
            return;
        
        switch (e.Level)
        {
            case LogLevel.Trace: 
                Log.Debug(e.Exception, e.Message ?? string.Empty); 
                break;
            // User log entries are logged at Information with a "USR: " prefix and the UserLog
            // property. They are also forwarded as Info to the flow log update, without awaiting.
            // Scripts write them through Log.User (level User).
            case LogLevel.User:
            case LogLevel.UserLog:
                var text = "USR: " + (e.Message ?? string.Empty);
                Log.ForContext("UserLog", true).Information(e.Exception, text);
                // The Info level is sent both as its numeric value and as its name, and the
                // exception is passed as text or null. For example, message "done" goes out as
                // "USR: done".
                FlowStepStateManager.SendFlowLogUpdatedAsync(text, (int)Obdenix.Common.Logging.LogLevel.Info, Obdenix.Common.Logging.LogLevel.Info.ToString(), e.Exception?.ToString());
                break;
            case LogLevel.Info: 
                Log.Information(e.Exception, e.Message ?? string.Empty); 
                break;
            case LogLevel.Warning: 
                Log.Warning(e.Exception, e.Message ?? string.Empty); 
                break;
            case LogLevel.Error: 
                Log.Error(e.Exception, e.Message ?? string.Empty); 
                break;
            case LogLevel.Critical: 
                Log.Fatal(e.Exception, e.Message ?? string.Empty); 
                break;
        }
    }

    /// <summary>
    /// Loads or reloads the whole project. The early returns for missing data or flows XML leave
    /// the runtime cleaned up but without a FlowManager. Any exception not handled by an inner
    /// block ends as "Load Data failed." with nothing after the failing step applied.
    /// </summary>
    private async void LoadData()
    {
        string projectId = null;
        Obdenix.Runtime.Data data = null;
        FunctionScriptCollection functionScripts = new FunctionScriptCollection();
        FlowCollection flowCollection = null;
        // Picks up the FlowManager stored by a previous successful load, so a second call stops
        // the earlier flows before building new ones.
        FlowManager flowManager = RuntimeApplicationData.FlowManager;

        try
        {
            // In case we start again then we have to clean everything up again
            if (flowManager != null)
            {
                flowManager.Cleanup();
                flowManager = null;
            }

            // Stops the time element timer and clears shared application data before anything new
            // is read.
            await CleanupAsync().ConfigureAwait(false);

            string applicationRuntimeConfigPath = null;

            // This flag decides both where the project comes from and, later, where the extension
            // definitions are looked up.
            var isFlowFolderEmpty = string.IsNullOrEmpty(RuntimeApplicationData.FlowFolder);
            if (isFlowFolderEmpty)
            {
                // If we try to determine the ProjectID and the project folder using the PackageHelper (uses it as ApplicationFolder)
                if (PackageHelper.TryExtractDebugZipArchiveToTempFolder(out projectId, out applicationRuntimeConfigPath))
                {
                    var manifestPath = Path.Combine(applicationRuntimeConfigPath, "Manifest.xml");
                }
                else // can be used for local develepment/debugging only, also applicable on the remote/cloud hub
                {
                    // Create folder for obdenix application data if it does not exist
                    var representativeFolderPath = RuntimeHelper.GetApplicationDataFolderPath();

                    var runtimeConfigPath = Path.Combine(representativeFolderPath, "ObdenixRuntime.config");
                    // The default ID is read from ObdenixRuntime.config in the application data
                    // folder; if it is empty the project path stays null and the check below
                    // throws.
                    projectId = PackageHelper.GetDefaultObdenixID(runtimeConfigPath);

                    if (!string.IsNullOrEmpty(projectId))
                    {
                        // Example: default ID "p1" gives the folder "<application data
                        // folder>/Obdenixs/p1".
                        applicationRuntimeConfigPath = Path.Combine(representativeFolderPath, "Obdenixs", projectId);
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(RuntimeApplicationData.FlowFolder))
                {
                    throw new Exception("Flow application not found. Working folder is missing.");
                }

                applicationRuntimeConfigPath = RuntimeApplicationData.FlowFolder;

                var manifestPath = Path.Combine(applicationRuntimeConfigPath, "Manifest.xml");
                // Both the project ID and the title are read from Manifest.xml in the flow folder.
                projectId = PackageHelper.GetObdenixIDFromManifestXml(manifestPath);

                // Get the project title
                RuntimeApplicationData.Title = PackageHelper.GetObdenixTitleFromManifestXml(manifestPath);
            }

            if (string.IsNullOrEmpty(applicationRuntimeConfigPath))
            {
                throw new Exception("Obdenix Application folder not found.");
            }

            var filePath = Path.Combine(applicationRuntimeConfigPath, "Obdenix.xml");
            // A missing or unreadable Obdenix.xml throws here and ends the load through the outer
            // catch.
            using var stream = File.Open(filePath, FileMode.Open, FileAccess.Read);
            using var reader = new StreamReader(stream);

            var inputObdenixXmlText = await reader.ReadToEndAsync().ConfigureAwait(false);

            string exportObdenixXmlText;
            JObject jsonConnectionsObject = null;
            // No failure reading Connections.pbcx stops loading: every failure below leaves an
            // empty JObject, so the load goes on without connections.
            try
            {
                // Read Connections.pbcx and build a JObject out of the data
                var conFilePath = Path.Combine(applicationRuntimeConfigPath, "Connections.pbcx");
                using var conStream = File.OpenRead(conFilePath);
                using var conReader = new StreamReader(conStream);

                var fullConJsonText = await conReader.ReadToEndAsync().ConfigureAwait(false);
                jsonConnectionsObject = JObject.Parse(fullConJsonText);
            }
            catch (FileNotFoundException fnfEx)
            {
                Log.Error("Could not find connections file", fnfEx);
                jsonConnectionsObject = new JObject();
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error("Could not access connection file. Insufficient permissions.", ex);
                jsonConnectionsObject = new JObject();
            }
            catch (Exception ex)
            {
                Log.Error("Could not read connections file and recreated it. If this causes issues reupload the project from your Designer.", ex);
                jsonConnectionsObject = new JObject();
            }

            // The exit point receives the raw project XML and the connections JSON and returns the
            // XML text that is actually parsed, so it can change the project before
            // deserialization.
            exportObdenixXmlText = await Obdenix.Runtime.RuntimeApplication.ExitPoints.BeforeDeserializingObdenixAsync(inputObdenixXmlText, jsonConnectionsObject).ConfigureAwait(false);

            // Malformed XML throws here and ends the load through the outer catch.
            var xRoot = XElement.Parse(exportObdenixXmlText);

            var obdenixDataXml = PackageHelper.GetObdenixDataXml(xRoot);

            var obdenixFlowsXml = PackageHelper.GetObdenixFlowsXml(xRoot);

            var obdenixHubInfo = PackageHelper.GetObdenixHubInfo(xRoot);

            var obdenixResourcesXml = PackageHelper.GetObdenixResourcesXml(xRoot);

            // Checked only after the hub info is read; returning here skips everything from data
            // deserialization onward.
            if (obdenixDataXml == null)
            {
                Log.Error("No Obdenix package data found.");
                return;
            }

            if (obdenixFlowsXml == null)
            {
                Log.Error("No Obdenix Flows found in the project.");
                return;
            }

            if (obdenixHubInfo != null)
            {
                var ns = obdenixHubInfo.GetDefaultNamespace();
                Runtime.RuntimeApplication.Current.ObdenixHubUrl = obdenixHubInfo.Element(ns + "HubUrl")?.Value ?? string.Empty;
                Runtime.RuntimeApplication.Current.ObdenixHubMQTTServer = obdenixHubInfo.Element(ns + "MQTTServer")?.Value ?? string.Empty;
                // A missing port element gives -1, and a missing secure flag gives false. A
                // non-numeric port or a value other than true/false makes Convert throw, which
                // ends the load.
                Runtime.RuntimeApplication.Current.ObdenixHubMQTTServerPort = Convert.ToInt32(obdenixHubInfo.Element(ns + "MQTTServerPort")?.Value ?? "-1");
                Runtime.RuntimeApplication.Current.ObdenixHubIsMQTTSecureChannel = Convert.ToBoolean(obdenixHubInfo.Element(ns + "IsMQTTSecureChannel")?.Value ?? "false");
                // The user group key is stored decrypted; a null result from decryption becomes an
                // empty string.
                Runtime.RuntimeApplication.Current.ObdenixHubUserGroupKey = Obdenix.Common.CryptoBase.DecryptText(obdenixHubInfo.Element(ns + "UserGroupKey")?.Value) ?? string.Empty;
            }
            else
            {
                Runtime.RuntimeApplication.Current.ObdenixHubUrl = string.Empty;
                Runtime.RuntimeApplication.Current.ObdenixHubMQTTServer = string.Empty;
                Runtime.RuntimeApplication.Current.ObdenixHubMQTTServerPort = -1;
                Runtime.RuntimeApplication.Current.ObdenixHubIsMQTTSecureChannel = false;
                Runtime.RuntimeApplication.Current.ObdenixHubUserGroupKey = string.Empty;
            }

            // With no server, server, port and secure flag are all replaced together. For example,
            // a hub info with port 8883 but an empty server ends up as localhost:1883, unsecured.
            if (string.IsNullOrEmpty(Runtime.RuntimeApplication.Current.ObdenixHubMQTTServer))
            {
                Log.Warning("No MQTT server configured. Live updating hub variables is not possible.");
                Runtime.RuntimeApplication.Current.ObdenixHubMQTTServer = "localhost";
                Runtime.RuntimeApplication.Current.ObdenixHubMQTTServerPort = 1883;
                Runtime.RuntimeApplication.Current.ObdenixHubIsMQTTSecureChannel = false;
            }

            if (string.IsNullOrEmpty(Runtime.RuntimeApplication.Current.ObdenixHubUrl))
            {
                Log.Information("No Obdenix Hub connection available.");
            }

            // The data model is built from the data XML, and its property changes are routed to
            // OnDataPropertyChanged.
            data = Obdenix.Runtime.Data.FromXml(obdenixDataXml);
            data.PropertyChanged += OnDataPropertyChanged;

            // get all resources from obdenix.xml
            if (obdenixResourcesXml != null)
            {
                // Resources are read only when the package contains a resources section.
                Resources.FromXml(obdenixResourcesXml);
            }

            Runtime.RuntimeApplication.Current.HubFlowStepManager = new HubFlowStepManager();
            // The flow collection is built before the evaluator, because the evaluator takes both
            // the data and the flows.
            flowCollection = obdenixFlowsXml != null ? FlowCollection.FromXml(obdenixFlowsXml) : new FlowCollection();

            // Initialize Hub Script Evaluator (MoonSharp) at the beginning of the relevant data queries, otherwise unable to use any hub functions like DataSources or KeyValueStore during setup as the init has not been awaited to have finished
            var evaluator = new HubScriptEvaluator(data, flowCollection);
            Runtime.RuntimeApplication.Current.ScriptEvaluator = evaluator;
            evaluator.Initialize();

            // Deserialize SharedConnections
            ConnectionCollection jsonConnections;
            try
            {
                // The JObject, possibly empty from the fallbacks above, is serialized back to text
                // and deserialized into connections. Any failure gives an empty collection.
                jsonConnections = JsonHelper.DeserializeConnections(jsonConnectionsObject.ToString());
            }
            catch (FileNotFoundException fnfEx)
            {
                Log.Error("Could not find connections file", fnfEx);
                jsonConnections = new ConnectionCollection();
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error("Could not access connection file. Insufficient permissions.", ex);
                jsonConnections = new ConnectionCollection();
            }
            catch (Exception ex)
            {
                Log.Error("Could not read connections file and recreated it. If this causes issues reupload the project from your Designer.", ex);
                jsonConnections = new ConnectionCollection();
            }

            // The ProjectID, Data and ConnectionCollection are stored also after a failure, with
            // the fallback collection.
            Runtime.RuntimeApplication.Current.ProjectID = projectId;
            Runtime.RuntimeApplication.Current.Data = data;
            Runtime.RuntimeApplication.Current.ConnectionCollection = jsonConnections;

            // load the extensions from the project path
            // extensions belong to a specific project and have to be loaded accordingly
            string extensionDefinitionPath = null;
            try
            {
                // A project from a debug archive or the default folder uses its own Extensions
                // subfolder; a project from FlowFolder asks FolderHelper for the path by project
                // ID.
                extensionDefinitionPath = isFlowFolderEmpty ? Path.Combine(applicationRuntimeConfigPath, "Extensions") : FolderHelper.GetObdenixExtensionDefinitionPath(projectId);
                if (extensionDefinitionPath != null)
                {
                    // The names of the elements already in the data go to the extension loader; an
                    // empty array is used when data or its elements are null.
                    var existingElementNames = data?.Elements?.Select(e => e.Name).ToArray() ?? Array.Empty<string>();
                    await RuntimeApplicationData.ExtensionManager.LoadExtensionsFromPackageAsync(extensionDefinitionPath, existingElementNames).ConfigureAwait(true);   
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Unable to load Obdenix ({0}) package extensions.".ReplaceWith(RuntimeApplicationData.Title), ex);
            }

            // Load extensions after assigning data. This is neccessary to transfer element data.
            try
            {
                if (extensionDefinitionPath != null)
                {
                    // Runs whenever a path was determined, even if loading above failed; its own
                    // failure is only logged as a warning.
                    await RuntimeApplicationData.ExtensionManager.SetupAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Unable to setup Obdenix ({0}) package extensions.".ReplaceWith(RuntimeApplicationData.Title), ex);
            }

            // Add script functions
            try
            {
                // A missing file or empty content leaves the empty collection created at the
                // start, so no global functions are added.
                var obdenixScriptXmlPath = Path.Combine(applicationRuntimeConfigPath, "Resources", "ScriptFunctionCollection.json");
                if (File.Exists(obdenixScriptXmlPath))
                {
                    using var funcStream = File.OpenRead(obdenixScriptXmlPath);
                    using var funcReader = new StreamReader(funcStream);
                    var functions = await funcReader.ReadToEndAsync().ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(functions))
                    {
                        functionScripts = JsonHelper.DeserializeObject<FunctionScriptCollection>(functions);
                    }
                }

                // Deserialization can still give null, for example for the JSON text "null", so an
                // empty collection is put in its place.
                if (functionScripts == null)
                {
                    functionScripts = new FunctionScriptCollection();
                }

                // The counter is 1-based and names scripts that have no name: the third function
                // with a null Name is added as "function_script_3".
                var funcIndex = 0;
                foreach (var functionScript in functionScripts)
                {
                    funcIndex++;
                    try
                    {
                        await evaluator.AddScriptAsync("function_script_" + (functionScript.Name ?? funcIndex.ToString()), functionScript.ExecutableScript).ConfigureAwait(true);
                    }
                    catch (Exception funcEx)
                    {
                        // The first failing function aborts the loop, and the catch below logs it,
                        // so the functions after it are never added.
                        throw new Exception("Unable to add global function " + functionScript.Name + ".\n" + funcEx.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Global functions could not be loaded.");
            }

            // start timer if a time element is present
            if (data.Elements.Any(e => e is TimeElement))
            {
                // The first tick is immediate, then one per second, each calling
                // UpdateTimeElements on a thread-pool thread.
                _timeElementTimer.Change(TimeSpan.Zero, TimeSpan.FromSeconds(1));
            }

            flowManager = new FlowManager(flowCollection, data);
            RuntimeApplication.Current.FlowManager = flowManager;
            // Conditional formatting updates on data source changes do nothing in this host.
            RuntimeApplication.Current.ApplyRulesByChangedDatasourceForConditionalFormattingAction = dataSourceId => { };

            // Data elements and connections are set up before flowManager.Setup and Activate, so
            // flows start only after they are ready. A failure here skips activation and the
            // stores below.
            await SetupDataElementsAsync().ConfigureAwait(false);

            flowManager.Setup();
            flowManager.Activate();

            // Stored only after activation succeeds; the next LoadData picks the FlowManager up
            // again to clean it up.
            RuntimeApplicationData.FunctionScriptCollection = functionScripts;
            RuntimeApplicationData.Flows = flowCollection;
            RuntimeApplicationData.FlowManager = flowManager;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Load Data failed.");
        }
    }

    /// <summary>
    /// Setup runs in a fixed order: preparation of every element, then all QueryListElements, then
    /// the remaining elements, then shared connections. The first failure stops all later work and
    /// is rethrown with the stage and project ID.
    /// </summary>
    private async Task SetupDataElementsAsync()
    {
        // Reads the Data and ConnectionCollection set in LoadData.
        var dataElements = RuntimeApplication.Current.Data.Elements;
        var connections = RuntimeApplication.Current.ConnectionCollection;
        // The project ID is used only in the error messages below.
        var projectId = RuntimeApplicationData.ObdenixId;

        // run preparation actions in a non thrading setup to make sure that everything is setup
        try
        {
            foreach (var dataElement in dataElements)
            {
                dataElement.SetupPreparation();
            }
        }
        catch (Exception ex)
        {
            throw new Exception($"Unable to execute setup preparation of the Obdenix data sources and dataflow elements ({projectId}).", ex);
        }

        try
        {
            // all custom lists have to be executed first as it is used as data source in other queries
            foreach (var queryListElement in dataElements.OfType<QueryListElement>())
                await queryListElement.Setup();
        }
        catch (Exception ex)
        {
            throw new Exception($"Unable to setup Obdenix dataflow elements ({projectId}).", ex);
        }

        try
        {
            // Every element except the QueryListElements, which were already set up in the
            // previous stage.
            foreach (var dataElement in dataElements.NotOfType(typeof(QueryListElement)))
                await dataElement.Setup();
        }
        catch (Exception ex)
        {
            throw new Exception($"Unable to setup Obdenix data sources ({projectId}).", ex);
        }

        try
        {
            foreach (var connection in connections)
                await connection.Setup();
        }
        catch (Exception ex)
        {
            throw new Exception($"Unable to setup Shared Connections ({projectId}).", ex);
        }
    }

    private void OnDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        var data = sender as Obdenix.Runtime.Data;
        var element = data?.Elements.FirstOrDefault(e => e.Name.Equals(args.PropertyName));
        var timeElement = element as TimeElement;
    }

    /// <summary>
    /// Stops the time element timer, detaches the Windows clock handler and clears the shared
    /// application data. Failures are logged rather than thrown, so LoadData continues after a
    /// failed cleanup.
    /// </summary>
    public async Task CleanupAsync()
    {
        try
        {
            // Infinite due time and period disable the timer until LoadData starts it again.
            _timeElementTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            if (OperatingSystem.IsWindows())
                SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
            await RuntimeApplicationData.CleanupAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Cleanup failed.");
        }
    }

    /// <summary>
    /// Detects a clock jump by comparing wall time with the time expected from tick counts since
    /// the last event. Example: the last event was at 10:00:00; 60 s of ticks later the clock reads
    /// 10:05:00. The expected time is 10:01:00, a change of 240 s, so the time elements update.
    /// </summary>
    private void SystemEvents_TimeChanged(object sender, EventArgs e)
    {
        var currentSystemTime = DateTime.Now;
        var currentTickCount = Environment.TickCount;

        var elapsedTicks = TimeSpan.FromMilliseconds(currentTickCount - _referenceTickCount);
        var expectedSystemTime = _referenceSystemTime + elapsedTicks;

        var systemTimeChange = currentSystemTime - expectedSystemTime;

        // The references are reset on every event, even when the change is under the threshold, so
        // the next comparison starts from now.
        _referenceSystemTime = currentSystemTime;
        _referenceTickCount = currentTickCount;

        // Changes of 5 s or less in either direction are ignored.
        if (Math.Abs(systemTimeChange.TotalSeconds) <= 5)
            return;

        try
        {
            // update time elements the system time changed more than 5 s
            UpdateTimeElements();
        }
        catch (Exception ex)
        {
            Log.Error("Timers: Error in TimeChanged event handler", ex);
        }
    }

    /// <summary>
    /// Called by the timer on a thread-pool thread; sender is the timer and state is not used.
    /// </summary>
    public void TimeElementTimerCallback(object sender, object state)
    {
        UpdateTimeElements();
    }

    /// <summary>
    /// Does nothing when there is no current data or it has no elements. Errors in any element's
    /// UpdateTime are logged, and the elements after the failing one are skipped.
    /// </summary>
    private void UpdateTimeElements()
    {
        try
        {
            if (RuntimeApplication.Current?.Data?.Elements?.Count > 0)
            {
                foreach (var timeElement in RuntimeApplication.Current.Data.Elements.OfType<TimeElement>())
                {
                    timeElement.UpdateTime();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Updating time elements failed", ex);
        }
    }

    /// <summary>
    /// The reference pair starts at construction and is replaced on each TimeChanged event; both
    /// values must always be taken together.
    /// </summary>
    private DateTime _referenceSystemTime = DateTime.Now;
    private long _referenceTickCount = Environment.TickCount;

    /// <summary>
    /// Assigned in the constructor before LoadData can start it and before CleanupAsync can stop
    /// it.
    /// </summary>
    private System.Threading.Timer _timeElementTimer;
}
