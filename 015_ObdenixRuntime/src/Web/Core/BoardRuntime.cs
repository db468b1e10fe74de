using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Runs a board package for serving it to web clients.
/// </summary>
public sealed partial class BoardRuntime : IAsyncDisposable
{
	private readonly PbmxPackage _package;
	private readonly ILogger _logger;

	private bool _dataRowLoadedReady;

	private System.Timers.Timer? _timeElementTimer;
	private Data? _data;
	private ScriptEvaluator? _scriptEvaluator;
	private WebExtensionManager? _extensionManager;
	private FunctionScriptCollection? _functionScripts;

	/// <summary>
	/// Control event keys ("controlName.eventName") mapped to their scripts' Lua functions.
	/// </summary>
	private readonly Dictionary<string, string> _controlEventFunctions = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// DataRowLoaded scripts by control name, with the function and the name of the bound data structure.
	/// </summary>
	private readonly List<(string ControlName, string FunctionName, string TableName)> _dataRowLoadedTables = new();

	/// <summary>
	/// Function names of the global event scripts (Events section of the definition).
	/// </summary>
	private readonly Dictionary<string, string> _globalEventFunctions = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Raised when a data element value changes.
	/// </summary>
	public event Action<string>? DataChanged;

	public ScreenStateStore? ScreenState { get; private set; }

	public FunctionScriptCollection? FunctionScripts => _functionScripts;

	public ScriptEvaluator? ScriptEvaluator => _scriptEvaluator;

	/// <summary>
	/// The registered function name of a timer or activation script.
	/// </summary>
	public string? GetScriptFunctionName(string key) => key != null && _scriptFunctions.TryGetValue(key, out var name) ? name : null;

	/// <summary>
	/// The timers of the runtime.
	/// </summary>
	internal IReadOnlyList<WebTimer> Timers => _timers.Timers;

	/// <summary>
	/// The function names of the timer and activation scripts, registered by name.
	/// </summary>
	private readonly Dictionary<string, string> _scriptFunctions = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// The timers of the runtime.
	/// </summary>
	private readonly WebTimerCollection _timers = new();

	/// <summary>
	/// Resource IDs mapped to the file names within the package folder.
	/// </summary>
	private readonly ConcurrentDictionary<string, string> _resourceMap = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Page counts of the package pdf files by path.
	/// </summary>
	private readonly Dictionary<string, int> _pdfPageCountCache = new(StringComparer.OrdinalIgnoreCase);

	private readonly Dictionary<string, string> _filenameResourceCache = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Snapshots of the data elements for the serving functions, refreshed at startup and when a value changes.
	/// </summary>
	private readonly ConcurrentDictionary<string, object> _snapshots = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// The dispatcher of the runtime application, which serializes the dispatched work.
	/// </summary>
	private readonly SerializingDispatcherManager _dispatcher = new();

	public BoardRuntime(PbmxPackage package, ILogger logger)
	{
		_package = package;
		_logger = logger;
	}

	/// <summary>
	/// Loads the package definition, sets up the runtime application, data sources, connections, extensions, scripts and timers,
	/// and runs the screen activation scripts.
	/// </summary>
	public async Task StartAsync()
	{
		// This must be set before any script setup below, since the interpreters are created from
		// this type.
		InterpreterManager.InterpreterTypeToCreate = typeof(Interpreter);

		var runtimeApplication = RuntimeApplication.Current;
		runtimeApplication.ProjectID = _package.Id;
		runtimeApplication.DispatcherManager = _dispatcher;
		runtimeApplication.FileManager = new WebFileManager(_package);
		runtimeApplication.FolderManager = new WebFolderManager(_package);
		runtimeApplication.DatabaseManager = new DatabaseManager();
		// the cloud resources are downloaded into the package folder and registered into the map below.
		runtimeApplication.ResourceManager = new ResourceManager();
		runtimeApplication.GetFinalErrorMessageFunc = error => error.Message;
		runtimeApplication.LogFlowStartAction = (_, _, _) => { };
		runtimeApplication.LogFlowStepAction = (_, _, _) => { };
		runtimeApplication.HandleScriptErrorAction = (ex, customMessage) =>
		{
			_logger.LogError(ex, "Script error: {Message}", customMessage);
			Log.ErrorScript(customMessage, ex);
		};
		// a data source that cannot be updated does not show any error windows on the clients. the source keeps its last
		// data, the failures go into the log files.
		runtimeApplication.CallDataSourceUpdateFailedEventAsyncFunc = (name, message) =>
		{
			_logger.LogWarning("Data source {Name} update failed: {Message}", name, message);
			return Log.Warning($"Data source '{name}' update failed: {message}");
		};
		runtimeApplication.ApplyRulesByChangedDatasourceForConditionalFormattingAction = name =>
		{
			// list value manipulation of the scripts triggers this. the custom lists do not trigger a
			// refresh from a data source (which would clear the changes again).
			if (_data?[name] is ListElement list && !list.IsReloadable())
				RaiseDataChanged(name);
		};
		runtimeApplication.CreateLowercaseDispatchingUserDataDescriptorFunc = descriptor => new LowercaseDispatchingUserDataDescriptor(descriptor);
		runtimeApplication.ToDynValueFunc = (_, _) => null; // shared code, the web element types do not use it
		runtimeApplication.ToMemberDescriptorFunc = (_, _, _) => null; // not used by the web element types

		// the custom lists of the web runtime get their own script user data and member descriptors.
		runtimeApplication.ToListUserDataFunc = element => element is WebCustomListElement customList ? new WebCustomListElementUserData(customList) : null;
		runtimeApplication.ToListMemberDescriptorFunc = (element, name) => element is WebCustomListElement ? new WebCustomListElementDescriptor(name) : null;

		// data sources that are created within scripts are described with xml (see WebDataCreator)
		runtimeApplication.ToDataSourceFromXmlFunc = WebDataCreator.ToDataSourceFromXml;
		runtimeApplication.GetScreenViewCountFunc = () => ScreenState?.Screens.Count ?? 0;

		var connectionsPath = System.IO.Path.Combine(_package.FolderPath, "Connections.pbcx");
		var connectionsObject = new JObject();
		if (System.IO.File.Exists(connectionsPath))
		{
			try
			{
				var connectionsJson = await System.IO.File.ReadAllTextAsync(connectionsPath);
				connectionsObject = JObject.Parse(connectionsJson);
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Could not read Connections.pbcx");
			}
		}

		// The definition may be rewritten using the connections before parsing, so connections are
		// read first; an unreadable connections file continues with an empty object.
		var definitionXml = await PackageLoadingExitPoints.BeforeDeserializingObdenixAsync(_package.Definition.ToString(), connectionsObject, _package.Version);
		var definition = XElement.Parse(definitionXml);
		ApplyObdenixHubInfo(runtimeApplication, definition);

		var resources = definition.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("Resources", StringComparison.Ordinal));
		if (resources != null)
		{
			try { Resources.FromXml(resources); }
			catch (Exception ex) { _logger.LogWarning(ex, "Could not register package resources"); }
		}

		var dataElement = definition.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("Data", StringComparison.Ordinal));

		DynamicUserData.ClearCache();
		await WebRuntimeProperties.RefreshAsync();

		// Without a Data section the board runs with empty data.
		_data = dataElement != null ? Data.FromXml(dataElement) : new Data();
		runtimeApplication.Data = _data;
		runtimeApplication.ConnectionCollection = JsonHelper.DeserializeConnections(connectionsObject.ToString()) ?? new ConnectionCollection();

		var flowsElement = definition.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("Flows", StringComparison.Ordinal));
		var flows = flowsElement != null ? FlowCollection.FromXml(flowsElement) : new FlowCollection();

		// ScreenState must exist before the resource map, the resolvers and the script evaluator,
		// which all take it.
		ScreenState = ScreenStateStore.FromDefinition(definition);
		BuildResourceMap(definition);
		ScreenState.PdfPageCountResolver = ResolvePdfPageCount;
		ScreenState.ControlSourceResolver = ResolveControlSource;

		// Timers are built before the evaluator, which receives the timer collection.
		BuildTimers(definition);

		_scriptEvaluator = new WebScriptEvaluator(_data, flows, ScreenState, _timers, () => _functionScripts);
		runtimeApplication.ScriptEvaluator = _scriptEvaluator;
		runtimeApplication.FlowManager = new FlowManager(flows, _data);
		runtimeApplication.FlowManager.Setup();

		// The evaluator is initialized before any script is registered.
		_scriptEvaluator.Initialize();

		await RegisterFunctionScriptsAsync();
		await RegisterScriptsAsync(definition);
		await RegisterGlobalEventScriptsAsync(definition);

		// Change tracking starts only after scripts are registered, so registration does not raise
		// data changes.
		_data.PropertyChanged += OnDataPropertyChanged;

		await InitializeExtensionsAsync();

		// Every element is prepared before any element is set up.
		foreach (var element in _data.Elements)
			element.SetupPreparation();

		// Query lists are set up before all other elements; a failed setup is logged and the next
		// element continues.
		foreach (var element in _data.Elements.OfType<QueryListElement>())
			await SetupElementAsync(element);

		foreach (var element in _data.Elements.Where(e => e is not QueryListElement))
			await SetupElementAsync(element);

		foreach (var connection in runtimeApplication.ConnectionCollection ?? new ConnectionCollection())
		{
			try { await connection.Setup(); }
			catch (Exception ex) { _logger.LogWarning(ex, "Setup of connection {Name} failed", connection.Name); }
		}

		// the cloud resources are downloaded into the package folder before the board comes up.
		await MaterializeCloudResourcesAsync();

		// Flows are activated only after data, connections and cloud resources are in place.
		RuntimeApplication.Current.FlowManager.Activate();

		StartTimers();
		StartTimeElementTimer();
		// Activation scripts run after the timers start, so an auto-start timer can fire during
		// activation.
		await RunActivationScriptsAsync(definition);

		// Row scripts run after activation, which can change the bound lists; afterwards they
		// follow list changes.
		await FireAllDataRowLoadedAsync();

		if (_data != null)
		{
			// Snapshots are built last so that they reflect the values after all startup scripts.
			foreach (var element in _data.Elements)
				RefreshSnapshot(element.Name);
		}
	}

	/// <summary>
	/// The element snapshots for the serving functions, kept in sync with the data changes.
	/// </summary>
	public IEnumerable<object> CreateSnapshots() => _snapshots.Values;

	public object? GetSnapshot(string elementName) => _snapshots.GetValueOrDefault(elementName);

	private void RefreshSnapshot(string elementName)
	{
		var snapshot = BuildSnapshot(elementName);
		// An element that no longer exists loses its snapshot instead of keeping a stale one.
		if (snapshot != null)
			_snapshots[elementName] = snapshot;
		else
			_snapshots.TryRemove(elementName, out _);
	}

	private object? BuildSnapshot(string elementName)
	{
		var element = _data?[elementName];
		if (element == null)
			return null;

		// A list without columns is served as a single value.
		if (element is ListElement list && list.Columns != null)
		{
			var columns = list.Columns.Select(c => c.Name).ToList();
			var rows = new List<Dictionary<string, string?>>();
			if (list.Items != null)
			{
				// Only object rows are included; other items are skipped. Every column appears in
				// each row, null when the cell is missing.
				foreach (var item in list.Items.OfType<ObjectElement>())
				{
					var row = new Dictionary<string, string?>();
					foreach (var column in columns)
						row[column] = item[column]?.Value?.ToString();
					rows.Add(row);
				}
			}

			return new { name = element.Name, kind = "list", columns, rows };
		}

		return new { name = element.Name, kind = "value", value = element.Value?.ToString() };
	}

	/// <summary>
	/// Evaluates a parameterized query with the given serving parameters.
	/// </summary>
	public async Task<object?> GetParameterizedListAsync(string queryName, IReadOnlyDictionary<string, string> parameters)
	{
		if (string.IsNullOrWhiteSpace(queryName) || _data?[queryName] is not QueryListElement query)
			return null;

		var queryParameters = new Dictionary<string, object>(StringComparer.Ordinal);
		foreach (var (key, value) in parameters)
			queryParameters[key] = value ?? string.Empty;

		try
		{
			var items = await query.GetOnlyItemsAsync(queryParameters).ConfigureAwait(false);
			var columns = query.Columns?.Select(c => c.Name).ToList() ?? new List<string>();
			var rows = new List<Dictionary<string, string?>>();
			foreach (var item in items.OfType<ObjectElement>())
			{
				var row = new Dictionary<string, string?>();
				foreach (var column in columns)
					row[column] = item[column]?.Value?.ToString();
				rows.Add(row);
			}

			return new { name = queryName, kind = "list", columns, rows };
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Parameterized query '{Query}' failed", queryName);
			// A failing query still returns the column names with no rows, so clients get the same
			// shape.
			return (object)new { name = queryName, kind = "list", columns = query.Columns?.Select(c => c.Name).ToList() ?? new List<string>(), rows = new List<Dictionary<string, string?>>() };
		}
	}

	/// <summary>
	/// Executes a control event of a client, a tap on a control for instance. The control properties sent by the client are
	/// applied first, a drop moves the list row, then the control's script for this event runs, if there is one.
	/// </summary>
	public async Task<bool> ExecuteControlEventAsync(string controlName, string eventName, string? screenTitle = null, Dictionary<string, JsonElement>? properties = null)
	{
		var isDrop = eventName.Equals("ElementDropped", StringComparison.OrdinalIgnoreCase);

		// the client sends the changed properties of the control along with the event.
		if (!isDrop && properties != null && properties.Count > 0 && ScreenState != null)
		{
			// Without a screen title the first screen is used; an unknown title leaves the
			// properties unapplied.
			var screen = screenTitle != null ? ScreenState.GetScreen(screenTitle) : ScreenState.Screens.Count > 0 ? ScreenState.Screens[0] : null;
			if (screen != null && screen.Controls.TryGetValue(controlName, out var targetControl))
			{
				foreach (var (key, value) in properties)
					ScreenState.SetControlPropertyFromClient(screen, targetControl, key, JsonElementToObject(value));
			}
		}

		var eventProperties = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
		if (properties != null)
		{
			foreach (var (key, value) in properties)
				eventProperties[key.ToLowerInvariant()] = JsonElementToObject(value);
		}

		// a drop moves the row within the source list or into the target list before the script runs.
		if (isDrop)
		{
			var sourceList = eventProperties.GetValueOrDefault("sourcelist") as string ?? string.Empty;
			// Without a target list the drop reorders within the source list.
			var targetList = eventProperties.GetValueOrDefault("targetlist") as string ?? sourceList;
			// The client sends numbers as doubles; a missing index becomes -1, which MoveListRow
			// rejects for the source.
			var sourceIndex = Convert.ToInt32(eventProperties.GetValueOrDefault("sourceindex") ?? -1d);
			var targetIndex = Convert.ToInt32(eventProperties.GetValueOrDefault("targetindex") ?? -1d);

			var droppedIndex = MoveListRow(sourceList, sourceIndex, targetList, targetIndex);
			// A drop that cannot be applied (unknown list, missing items, source index out of
			// range) ends the event without running the script.
			if (droppedIndex < 0)
				return false;

			// The script sees the clamped final position as targetindex, not the index the client
			// asked for.
			eventProperties["sourceindex"] = sourceIndex;
			eventProperties["targetindex"] = droppedIndex;
		}

		if (!_controlEventFunctions.TryGetValue(controlName + "." + eventName, out var functionName))
			return isDrop;

		try
		{
			var rowIndex = -1;
			// The row index may arrive as a number or a string; it is truncated to an int, and -1
			// means no row.
			if (eventProperties.TryGetValue("rowindex", out var rowIndexValue) && rowIndexValue != null && double.TryParse(rowIndexValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var rowIndexNumber))
				rowIndex = (int)rowIndexNumber;

			var sourceName = eventProperties.GetValueOrDefault("sourcename") as string;
			var rowData = ReadRowData(properties);
			var sender = new WebTappedControlUserData(rowIndex, sourceName, rowData);

			_ = await ScriptHelper.EvalFuncAsync(functionName, sender, new WebEventArgsUserData(eventProperties), sender);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Control event {Control}.{Event} failed", controlName, eventName);
		}

		// True is returned even when the script fails; the failure is only logged.
		return true;
	}

	/// <summary>
	/// Writes the value of a bound element or list cell (TwoWay binding). Returns false when the path or the value
	/// does not fit the element.
	/// </summary>
	public bool SetBoundValue(string bindingPath, string value)
	{
		if (_data == null || string.IsNullOrEmpty(bindingPath))
			return false;

		// A path matching Name[index].Column writes a list cell; any other path containing '.' or
		// '[' is rejected below.
		var listMatch = ListBindingPathRegex().Match(bindingPath);
		if (listMatch.Success)
		{
			// Name[index].Column
			return SetBoundListValue(listMatch.Groups["list"].Value, int.Parse(listMatch.Groups["index"].Value, CultureInfo.InvariantCulture), listMatch.Groups["column"].Value, value);
		}

		if (bindingPath.IndexOfAny(['.', '[']) >= 0 || _data[bindingPath] is not DataElement element)
			return false;

		try
		{
			switch (element)
			{
				// Strings are written as sent; numbers and booleans must parse, otherwise nothing
				// is written and false is returned.
				case StringElement stringElement:
					_data.SetDataElement(bindingPath, value);
					return true;

				case NumberElement:
					// Numbers are parsed with the invariant culture, so "3.5" is accepted and
					// "3,5" is not.
					if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
						return false;

					_data.SetDataElement(bindingPath, number);
					return true;

				case BooleanElement:
					if (!bool.TryParse(value, out var boolean))
						return false;

					_data.SetDataElement(bindingPath, boolean);
					return true;

				default:
					return false;
			}
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Two-way binding write to {Path} failed", bindingPath);
			return false;
		}
	}

	private bool SetBoundListValue(string listName, int index, string column, string value)
	{
		if (_data?[listName] is not ListElement list || list.IsReloadable())
			return false; // reloaded lists are re-materialized regularly

		var items = list.Items;
		// Writes to a column the row does not have are rejected; the value is stored as a string
		// whatever the column type.
		if (items == null || index < 0 || index >= items.Count || items[index].GetDataElement(column) == null)
			return false;

		try
		{
			items[index].SetDataElement(column, value);
			return true;
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Two-way binding write to {Path} failed", $"{listName}[{index}].{column}");
			return false;
		}
	}

	/// <summary>
	/// Moves a list row to a position within the same or another list.
	/// Returns the final position of the row, or -1 when the move is not possible.
	/// </summary>
	private int MoveListRow(string sourceName, int sourceIndex, string targetName, int targetIndex)
	{
		if (_data?[sourceName] is not ListElement sourceList || _data[targetName] is not ListElement targetList
			|| sourceList.Items == null || targetList.Items == null || sourceIndex < 0 || sourceIndex >= sourceList.Items.Count)
			return -1;

		var row = sourceList.Items[sourceIndex];

		// The row is removed before the insert index is computed, so the target count already
		// reflects the removal when both lists are the same.
		sourceList.Items.RemoveAt(sourceIndex);

		// The insert position is clamped to 0..Count of the target list after the source row is
		// gone. Within one list, a drop below the old position shifts down by one before the clamp:
		// moving row 1 to index 4 of a 6-row list removes it (5 rows left), shifts to 3, then inserts at 3.
		var insertIndex = targetIndex;
		if (sourceList == targetList && sourceIndex < insertIndex)
			insertIndex--;
		insertIndex = Math.Max(0, Math.Min(insertIndex, targetList.Items.Count));

		targetList.Items.Insert(insertIndex, row);

		// The second argument of RaisePropertyChanged is passed as true for both lists; the target
		// list is raised only when it differs, so a move within one list raises a single change.
		sourceList.RaisePropertyChanged(sourceList.Name, true);
		if (sourceList != targetList)
			targetList.RaisePropertyChanged(targetList.Name, true);

		return insertIndex;
	}

	/// <summary>
	/// Numbers always become doubles; arrays, objects and null become their JSON text.
	/// </summary>
	private static object? JsonElementToObject(JsonElement element) => element.ValueKind switch
	{
		JsonValueKind.String => element.GetString(),
		JsonValueKind.Number => element.GetDouble(),
		JsonValueKind.True => true,
		JsonValueKind.False => false,
		_ => element.ToString()
	};

	/// <summary>
	/// Reads the rowData object of the control event properties as the column values of the tapped row.
	/// </summary>
	private static IReadOnlyDictionary<string, string>? ReadRowData(Dictionary<string, JsonElement>? properties)
	{
		if (properties == null)
			return null;

		foreach (var (key, value) in properties)
		{
			// Only the first property named rowdata (any casing) whose value is an object is used.
			if (!key.Equals("rowdata", StringComparison.OrdinalIgnoreCase) || value.ValueKind != JsonValueKind.Object)
				continue;
			
			var rowData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var property in value.EnumerateObject())
			{
				// String values are taken unquoted; other values keep their JSON text, for example
				// 12 becomes "12" and true becomes "true".
				rowData[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() ?? string.Empty : property.Value.ToString();
			}
			return rowData;
		}

		return null;
	}

	/// <summary>
	/// Matches name=#{script}# pairs; the lazy, single-line body lets a script span lines and ends
	/// at the first }#.
	/// </summary>
	[GeneratedRegex("(\\w+)=#\\{(.*?)\\}#", RegexOptions.Singleline)]
	private static partial Regex EventScriptRegex();

	// Name[0].Column - two-way binding path of a list cell
	[GeneratedRegex(@"^(?<list>[A-Za-z_]\w*)\[(?<index>\d+)\]\.(?<column>[A-Za-z_]\w*)$")]
	private static partial Regex ListBindingPathRegex();

	public async ValueTask DisposeAsync()
	{
		// The seconds timer is stopped first so UpdateTimeElements does not run against data being
		// cleaned up.
		_timeElementTimer?.Stop();
		_timeElementTimer?.Dispose();
		_timeElementTimer = null;

		_timers.Dispose();

		// the data, the shared connections and the package extensions are cleaned up in turn, failures are only logged.

		if (_data != null)
		{
			_data.PropertyChanged -= OnDataPropertyChanged;

			try { await _data.CleanupAsync(); }
			catch (Exception ex) { _logger.LogWarning(ex, "Cleanup of the board data failed"); }
		}

		// Connections live on the shared application object and are cleared there, so the next run
		// starts without them.
		if (RuntimeApplication.Current.ConnectionCollection is { } connections)
		{
			try { await connections.CleanupAsync(); }
			catch (Exception ex) { _logger.LogWarning(ex, "Cleanup of shared connections failed"); }

			RuntimeApplication.Current.ConnectionCollection = null;
		}

		if (_extensionManager != null)
		{
			try
			{
				await _extensionManager.CleanupAsync();
				await _extensionManager.UnloadExtensionsAsync();
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Cleanup of package extensions failed");
			}

			_extensionManager = null;
		}

		// The extension host is static; clearing it drops references to this board's data and
		// callbacks.
		WebExtensionHost.Manager = null;
		WebExtensionHost.Data = null;
		WebExtensionHost.NotifyListChanged = null;

		RuntimeApplication.Current.FlowManager?.Cleanup();
		(RuntimeApplication.Current.ResourceManager as ResourceManager)?.Clear();

		RuntimeApplication.Current.Data = null;
		RuntimeApplication.Current.ScriptEvaluator = null;

		_data = null;
		_scriptEvaluator = null;

		// The dispatcher is disposed last, after all cleanup that may still dispatch work.
		_dispatcher.Dispose();
	}

	private void OnDataPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (!string.IsNullOrEmpty(e.PropertyName))
			RaiseDataChanged(e.PropertyName);
	}

	private void RaiseDataChanged(string elementName)
	{
		if (string.IsNullOrEmpty(elementName))
			return;

		// The snapshot is refreshed before DataChanged fires, so handlers reading GetSnapshot see
		// the new value.
		RefreshSnapshot(elementName);
		DataChanged?.Invoke(elementName);

		// after the first run, the DataRowLoaded scripts run again when their bound list changes.
		if (_dataRowLoadedReady && _dataRowLoadedTables.Any(t => string.Equals(t.TableName, elementName, StringComparison.OrdinalIgnoreCase)))
			_ = FireDataRowLoadedForListAsync(elementName);
	}

	private static void ApplyObdenixHubInfo(RuntimeApplication runtimeApplication, XElement definition)
	{
		var info = definition.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("ObdenixHubInfo", StringComparison.Ordinal));
		if (info == null)
			return;

		foreach (var element in info.Elements())
		{
			switch (element.Name.LocalName)
			{
				case "HubUrl": runtimeApplication.ObdenixHubUrl = element.Value; break;
				// The key may be stored encrypted; MayDecryptText is applied to it.
				case "UserGroupKey": runtimeApplication.ObdenixHubUserGroupKey = CryptoHelper.MayDecryptText(element.Value); break;
				case "MQTTServer": runtimeApplication.ObdenixHubMQTTServer = element.Value; break;
				case "MQTTServerPort":
					// An unparsable port leaves the current port unchanged.
					if (int.TryParse(element.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var port))
						runtimeApplication.ObdenixHubMQTTServerPort = port;
					break;
				case "IsMQTTSecureChannel":
					// Only the exact text "True" turns the secure channel on; "true" does not.
					runtimeApplication.ObdenixHubIsMQTTSecureChannel = element.Value.Equals("True", StringComparison.Ordinal);
					break;
			}
		}
	}

	private async Task SetupElementAsync(DataElement element)
	{
		try
		{
			await element.Setup();
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Setup of data element {Name} failed", element.Name);
		}
	}

	/// <summary>
	/// Loads the functions of ScriptFunctionCollection.json and the .lua files from the Resources folder of the package and registers them in the script evaluator.
	/// </summary>
	private async Task RegisterFunctionScriptsAsync()
	{
		if (_scriptEvaluator == null)
			return;

		var resourcesFolder = System.IO.Path.Combine(_package.FolderPath, "Resources");
		var functionsPath = System.IO.Path.Combine(resourcesFolder, "ScriptFunctionCollection.json");

		if (System.IO.File.Exists(functionsPath))
		{
			var json = await System.IO.File.ReadAllTextAsync(functionsPath);
			var collection = JsonConvert.DeserializeObject<FunctionScriptCollection>(json);
			// The collection is kept even when it is null, so later lookups fall back to an empty
			// sequence.
			_functionScripts = collection;

			var index = 0;
			foreach (var function in collection ?? Enumerable.Empty<FunctionScript>())
			{
				index++;
				try
				{
					// A function without a name is registered by its 1-based position in the file;
					// a failing function does not stop the others.
					await _scriptEvaluator.AddScriptAsync("function_script_" + (function.Name ?? index.ToString()), function.ExecutableScript, 0);
				}
				catch (Exception ex)
				{
					_logger.LogWarning(ex, "Unable to add global function {Name}", function.Name);
				}
			}
		}

		// Lua functions of the Resources folder (.lua)
		if (System.IO.Directory.Exists(resourcesFolder))
		{
			// .lua files in all subfolders are loaded; empty files are skipped and the
			// registration key uses only the file name.
			foreach (var path in System.IO.Directory.EnumerateFiles(resourcesFolder, "*.lua", System.IO.SearchOption.AllDirectories))
			{
				try
				{
					var source = await System.IO.File.ReadAllTextAsync(path);
					if (!string.IsNullOrWhiteSpace(source))
					{
						await _scriptEvaluator.AddScriptAsync("function_lua_" + System.IO.Path.GetFileNameWithoutExtension(path), source, 0);
					}
				}
				catch (Exception ex)
				{
					_logger.LogWarning(ex, "Unable to load Lua prelude {Path}", path);
				}
			}
		}
	}

	private async Task RegisterScriptsAsync(XElement definition)
	{
		var eventKeyCounters = new Dictionary<string, int>();

		foreach (var element in definition.Descendants())
		{
			var eventScripts = element.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("ObdenixXaml.EventScripts", StringComparison.Ordinal));
			if (eventScripts == null)
				continue;

			// The control key falls back from Name to ID to a generated key, so unnamed controls
			// still get distinct event keys.
			var controlName = element.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("Name", StringComparison.Ordinal) || a.Name.LocalName.Equals("ObdenixXaml.Name", StringComparison.Ordinal))?.Value
				?? element.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("ID", StringComparison.Ordinal))?.Value
				?? ControlEventKeys.ForScripts(eventScripts.Value, eventKeyCounters);

			foreach (Match match in EventScriptRegex().Matches(eventScripts.Value))
			{
				var eventName = match.Groups[1].Value;
				var script = match.Groups[2].Value;

				try
				{
					var functionName = await ScriptHelper.AddScriptAsync("control_{0}_{1}", [controlName, eventName], ["sender", "e", "this"], script);
					// A later control with the same key and event replaces the earlier function.
					_controlEventFunctions[controlName + "." + eventName] = functionName;

					if (eventName.Equals("DataRowLoaded", StringComparison.OrdinalIgnoreCase))
					{
						// DataRowLoaded runs for each row of the bound list (see FireDataRowLoadedAsync).
						var source = element.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("Source", StringComparison.Ordinal))?.Value;
						// The bound list name comes from the Source binding; without one the row
						// script is registered but never run per row.
						var tableName = ExtractBindingPath(source);
						if (!string.IsNullOrEmpty(tableName))
							_dataRowLoadedTables.Add((controlName, functionName, tableName));
					}
				}
				catch (Exception ex)
				{
					_logger.LogWarning(ex, "Could not register event script {Control}.{Event}", controlName, eventName);
				}
			}
		}
	}

	/// <summary>
	/// The data element name of a source binding, for example "List" from {Binding List}.
	/// </summary>
	private static string? ExtractBindingPath(string? source)
	{
		if (string.IsNullOrWhiteSpace(source))
			return null;

		var trimmed = source.Trim();
		// Accepts {Binding Name} and {Binding Path=Name}; text that is not a binding is used as
		// the name itself.
		var binding = Regex.Match(trimmed, @"\{Binding\s+(?:Path=)?([^},]+)\}");
		var path = (binding.Success ? binding.Groups[1].Value : trimmed).Trim().Trim('\'', '"');

		// List[0] / List.Column resolves the list itself
		var indexerIndex = path.IndexOfAny(['.', '[']);
		if (indexerIndex >= 0)
			path = path[..indexerIndex];

		return string.IsNullOrWhiteSpace(path) ? null : path;
	}

	private async Task FireDataRowLoadedAsync((string ControlName, string FunctionName, string TableName) table)
	{
		if (_data?[table.TableName] is not ListElement list || list.Items == null)
			return;

		// The first screen holding the control gets the row styles; without it scripts still run
		// but no styles are set.
		var screen = ScreenState?.Screens.FirstOrDefault(s => s.Controls.ContainsKey(table.ControlName));
		var control = screen?.Controls[table.ControlName];

		// Without columns the count passed to the script is 1.
		var columnCount = list.Columns?.Count ?? 1;
		if (screen != null && control != null)
			ScreenState!.ClearItemChildStyles(screen, control, "__row__");

		for (var i = 0; i < list.Items.Count; i++)
		{
			var item = list.Items[i];
			if (item == null)
				continue;

			var e = new WebDataRowLoadedEventArgs(i, new ObjectElementUserData(item), columnCount);
			try
			{
				_ = await ScriptHelper.EvalFuncAsync(table.FunctionName, null, e, null);
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "DataRowLoaded failed for {Control} row {Row}", table.ControlName, i);
				// A failed row keeps no style and the loop continues with the next row.
				continue;
			}

			if (screen != null && control != null)
			{
				if (!string.IsNullOrEmpty(e.RowBackground))
					ScreenState!.SetItemChildProperty(screen, control, i, "__row__", "background", e.RowBackground);
				if (!string.IsNullOrEmpty(e.RowForeground))
					ScreenState!.SetItemChildProperty(screen, control, i, "__row__", "foreground", e.RowForeground);
			}
		}
	}

	private async Task FireDataRowLoadedForListAsync(string listName)
	{
		foreach (var table in _dataRowLoadedTables.Where(t => string.Equals(t.TableName, listName, StringComparison.OrdinalIgnoreCase)))
			await FireDataRowLoadedAsync(table);
	}

	/// <summary>
	/// Runs the DataRowLoaded scripts for all bound lists once. Afterwards they run again when their list changes.
	/// </summary>
	private async Task FireAllDataRowLoadedAsync()
	{
		foreach (var table in _dataRowLoadedTables)
			await FireDataRowLoadedAsync(table);

		// Set only after every bound list has run once; RaiseDataChanged checks it.
		_dataRowLoadedReady = true;
	}

	/// <summary>
	/// Loads and sets up the package extensions (Extensions folder with its Extensions.xml).
	/// The data of the board is made accessible to the extensions through the extension host.
	/// </summary>
	private async Task InitializeExtensionsAsync()
	{
		if (_data == null)
			return;

		// The host gets the data and change callback even when the package has no extensions.
		WebExtensionHost.EnsureHostConfigured();
		WebExtensionHost.Data = _data;
		WebExtensionHost.NotifyListChanged = RaiseDataChanged;

		var extensionsFolder = System.IO.Path.Combine(_package.FolderPath, "Extensions");
		if (!System.IO.File.Exists(System.IO.Path.Combine(extensionsFolder, "Extensions.xml")))
			return;

		_extensionManager = new WebExtensionManager();
		WebExtensionHost.Manager = _extensionManager;

		try
		{
			var connectionNames = _data.Elements.Select(e => e.Name).ToArray();
			await _extensionManager.LoadExtensionsFromPackageAsync(extensionsFolder, connectionNames);
			await _extensionManager.SetupAsync();
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Unable to load or set up package extensions");
		}
	}

	private async Task RegisterGlobalEventScriptsAsync(XElement definition)
	{
		var eventsElement = definition.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("Events", StringComparison.Ordinal));
		if (eventsElement == null)
			return;

		foreach (var eventElement in eventsElement.Elements().Where(x => x.Name.LocalName.Equals("Event", StringComparison.Ordinal)))
		{
			var name = (string?)eventElement.Attribute("Name");
			var script = (string?)eventElement.Attribute("Script");

			if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(script))
				continue;

			// Events in the parameterless set are registered without an e parameter and must be
			// called without arguments.
			var hasParameter = !GlobalEventsWithoutParameter.Contains(name);
			var parameters = hasParameter ? new[] { "e" } : null;

			try
			{
				var functionName = await ScriptHelper.AddScriptAsync("Event: {0}", [name], parameters, script);
				_globalEventFunctions[name] = functionName;
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Could not register global event script {Event}", name);
			}
		}
	}

	/// <summary>
	/// Executes a global event script. KeyInput passes the entered text, KeyPressed the key and the modifier keys,
	/// ScreenClicked the position; some events have no parameter.
	/// </summary>
	public async Task<bool> ExecuteGlobalEventAsync(string eventName, Dictionary<string, JsonElement>? properties = null)
	{
		if (string.IsNullOrEmpty(eventName) || !_globalEventFunctions.TryGetValue(eventName, out var functionName))
			return false;

		try
		{
			if (GlobalEventsWithoutParameter.Contains(eventName))
			{
				_ = await ScriptHelper.EvalFuncAsync(functionName);
			}
			else
			{
				_ = await ScriptHelper.EvalFuncAsync(functionName, BuildGlobalEventArgs(eventName, properties));
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Global event {Event} failed", eventName);
		}

		return true;
	}

	private static WebEventArgsUserData BuildGlobalEventArgs(string eventName, Dictionary<string, JsonElement>? properties)
	{
		object? Get(string key) => properties != null && properties.TryGetValue(key, out var value) ? JsonElementToObject(value) : null;

		var eventArgs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

		if (eventName.Equals("KeyInput", StringComparison.OrdinalIgnoreCase))
		{
			eventArgs["text"] = Get("text") as string ?? string.Empty;
		}
		else if (eventName.Equals("KeyPressed", StringComparison.OrdinalIgnoreCase))
		{
			// Missing values default to 0; an undefined key code becomes VKeys.SPACE.
			var keyCode = Convert.ToInt32(Get("keycode") ?? 0d, CultureInfo.InvariantCulture);
			eventArgs["key"] = Enum.IsDefined(typeof(VKeys), keyCode) ? (VKeys)keyCode : VKeys.SPACE;

			var modifier = Convert.ToInt32(Get("modifier") ?? 0d, CultureInfo.InvariantCulture);
			eventArgs["modifier"] = (VKeyModifiers)modifier;
		}
		else if (eventName.Equals("ScreenClicked", StringComparison.OrdinalIgnoreCase))
		{
			eventArgs["x"] = Convert.ToInt32(Get("x") ?? 0d, CultureInfo.InvariantCulture);
			eventArgs["y"] = Convert.ToInt32(Get("y") ?? 0d, CultureInfo.InvariantCulture);
		}

		return new WebEventArgsUserData(eventArgs);
	}

	private static readonly HashSet<string> GlobalEventsWithoutParameter = new(StringComparer.OrdinalIgnoreCase)
	{
		"ScriptError", "SwipedUp", "SwipedDown", "SwipedLeft", "SwipedRight"
	};

	private void BuildTimers(XElement definition)
	{
		var timers = definition.Elements()
			.Where(x => x.Name.LocalName.Equals("Timers", StringComparison.Ordinal))
			.SelectMany(x => x.Elements().Where(t => t.Name.LocalName.Equals("Timer", StringComparison.Ordinal)));

		foreach (var timerElement in timers)
		{
			// A timer without a name gets a random name, so it cannot be addressed by name.
			var name = (string?)timerElement.Attribute("Name") ?? Guid.NewGuid().ToString("N");
			var script = (string?)timerElement.Attribute("Script");
			// A timer is enabled unless IsEnabled is exactly "false" in any casing.
			var isEnabled = !bool.FalseString.Equals((string?)timerElement.Attribute("IsEnabled"), StringComparison.OrdinalIgnoreCase);
			var mode = (string?)timerElement.Attribute("Mode");
			if (string.IsNullOrWhiteSpace(mode))
				mode = "Once";

			// Timers without script or with a missing, unparsable or non-positive interval are
			// dropped; the interval is parsed with the current culture.
			if (string.IsNullOrWhiteSpace(script)
				|| !double.TryParse((string?)timerElement.Attribute("Interval"), out var interval)
				|| interval <= 0)
				continue;

			// manual timers run once and do not start automatically
			var isManual = mode.Equals("Manual", StringComparison.OrdinalIgnoreCase);
			// A missing mode means Once; any mode other than Once or Manual repeats.
			var isOnce = mode.Equals("Once", StringComparison.OrdinalIgnoreCase) || isManual;
			var autoStart = !isManual && isEnabled;

			_timers.Add(new WebTimer(name, script, interval, isOnce, autoStart, RunScriptAsync));
		}
	}

	private void StartTimers()
	{
		foreach (var timer in _timers.Timers)
		{
			if (timer.AutoStart)
				timer.Start();
		}
	}

	private void StartTimeElementTimer()
	{
		// the time elements are updated every second
		if (_data == null || !_data.Elements.OfType<TimeElement>().Any())
			return;

		// The timer callback runs on a pool thread, not on the dispatcher.
		_timeElementTimer = new System.Timers.Timer(1000) { AutoReset = true };
		_timeElementTimer.Elapsed += (_, _) => UpdateTimeElements();
		_timeElementTimer.Start();
	}

	private void UpdateTimeElements()
	{
		if (_data == null)
			return;

		try
		{
			foreach (var element in _data.Elements.OfType<TimeElement>())
				element.UpdateTime();
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Updating time elements failed");
		}
	}

	/// <summary>
	/// Runs the activation scripts of the screens in the order of the definition, while the startup animations
	/// they start are captured.
	/// </summary>
	private async Task RunActivationScriptsAsync(XElement definition)
	{
		// The current screen is marked activated before its script runs; capture ends in finally
		// so a failing script cannot leave it open.
		ScreenState?.MarkCurrentScreenActivated();
		ScreenState?.BeginStartupAnimationCapture();
		try
		{
			foreach (var screenElement in definition.Descendants().Where(x => x.Name.LocalName.Equals("Screen", StringComparison.Ordinal)))
			{
				var script = (string?)screenElement.Attribute("ActivationScript");
				// Screens run in document order; screens without a title share the key
				// activation_screen, so only the first script for that key is registered.
				if (script is not { Length: > 0 })
					continue;

				var title = (string?)screenElement.Attribute("Title") ?? "screen";
				await RunScriptAsync("activation_" + title, script);
			}
		}
		finally
		{
			ScreenState?.EndStartupAnimationCapture();
		}
	}

	/// <summary>
	/// Runs a timer script or a first activation script. The script strings are registered only once in the script evaluator.
	/// </summary>
	private async Task RunScriptAsync(string name, string script)
	{
		try
		{
			// The first script seen for a name is kept; a later different script under the same
			// name runs the earlier function.
			if (!_scriptFunctions.TryGetValue(name, out var functionName))
			{
				functionName = await ScriptHelper.AddScriptAsync("web_{0}", [name], null, script);
				_scriptFunctions[name] = functionName;
			}

			_ = await ScriptHelper.EvalFuncAsync(functionName);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Script {Name} failed", name);
		}
	}

	/// <summary>
	/// The timers, functions and reloadable lists of the runtime for UI hosts.
	/// </summary>
	public object ListScripts()
	{
		var timers = _timers.Timers.Select(timer => new { name = timer.Name, script = timer.Script ?? string.Empty, isEnabled = timer.IsEnabled }).ToList();

		var functions = (_functionScripts ?? Enumerable.Empty<FunctionScript>())
			.Where(function => function.IsUserVisible)
			.Select(function => new
			{
				name = function.Name,
				description = function.Description ?? string.Empty,
				script = function.Script ?? string.Empty,
				parameters = (function.Parameters ?? Enumerable.Empty<FunctionScriptParameter>()).Select(parameter => new { name = parameter.ParameterName, type = parameter.ParameterType.ToString() }).ToList()
			})
			.ToList();

		var reloadableLists = _data?.Elements.OfType<ReloadableListElement>()
			.Select(element => new { name = element.Name, reloadScript = GetReloadScript(element), source = element is QueryListElement query ? query.Definition?.Source ?? string.Empty : string.Empty })
			.ToList() ?? [];

		return new { timers, functions, reloadableLists };
	}

	/// <summary>
	/// Runs a timer, a global script function or a reloadable list reload. The resulting data changes are synced to the clients by the usual code.
	/// </summary>
	public async Task<bool> RunScriptActionAsync(string kind, string name, IReadOnlyList<string>? args = null)
	{
		try
		{
			switch ((kind ?? string.Empty).ToLowerInvariant())
			{
				case "timer":
					var timer = _timers.Get(name);
					if (timer == null)
						return false;

					// The timer script runs under the key timer_ plus name, separate from any
					// automatic timer runs.
					await RunScriptAsync("timer_" + timer.Name, timer.Script ?? string.Empty);
					return true;

				case "function":
					// Only user-visible functions can be run, matched case-sensitively.
					var function = (_functionScripts ?? Enumerable.Empty<FunctionScript>()).FirstOrDefault(candidate => candidate.IsUserVisible && string.Equals(candidate.Name, name, StringComparison.Ordinal));
					if (function == null)
						return false;

					_ = await ScriptHelper.EvalFuncAsync(function.Name, BuildFunctionArgs(function, args));
					return true;

				case "reload":
					var list = _data?.Elements.OfType<ReloadableListElement>().FirstOrDefault(element => string.Equals(element.Name, name, StringComparison.Ordinal));
					if (list == null)
						return false;

					await list.ReloadAsync();
					return true;

				default:
					return false;
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Run script {Kind} {Name} failed", kind, name);
			return false;
		}
	}

	private static string GetReloadScript(DataElement element)
	{
		return element.Events?.FirstOrDefault(candidate => string.Equals(candidate.Name, "Refreshed", StringComparison.Ordinal))?.Script ?? string.Empty;
	}

	private static object?[] BuildFunctionArgs(FunctionScript function, IReadOnlyList<string>? args)
	{
		var parameters = (function.Parameters ?? Enumerable.Empty<FunctionScriptParameter>()).ToList();
		// One argument per declared parameter: extras are dropped, missing ones become empty
		// strings.
		var converted = new object?[parameters.Count];

		for (var i = 0; i < parameters.Count; i++)
		{
			var raw = args is not null && i < args.Count ? args[i] : null;
			converted[i] = ConvertFunctionArg(parameters[i].ParameterType, raw);
		}

		return converted;
	}

	private static object? ConvertFunctionArg(FunctionScriptParameterType type, string? raw)
	{
		var value = raw ?? string.Empty;

		return type.ToString() switch
		{
			"Number" => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0d,
			"Boolean" => bool.TryParse(value, out var boolean) && boolean,
			_ => value
		};
	}

	// --- serving resources ---

	private static readonly TimeSpan _resourceTimeout = TimeSpan.FromSeconds(5);
	private static readonly TimeSpan _resourceBudget = TimeSpan.FromSeconds(15);

	private void BuildResourceMap(XElement definition)
	{
		_resourceMap.Clear();

		var resourcesElement = definition.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("Resources", StringComparison.Ordinal));
		foreach (var resourceElement in resourcesElement?.Elements() ?? [])
		{
			var id = (string?)resourceElement.Attribute("ID");
			var source = (string?)resourceElement.Attribute("Source") ?? string.Empty;
			var marker = source.IndexOf("://", StringComparison.Ordinal);
			if (!string.IsNullOrEmpty(id) && marker >= 0)
				_resourceMap[id] = source[(marker + 3)..];
		}
	}

	/// <summary>
	/// Downloads the cloud resources (SharePoint and the like) into the package folder at startup, so that the board
	/// serves them to the web clients. Slow resources are skipped, and the whole download has a time budget.
	/// </summary>
	private async Task MaterializeCloudResourcesAsync()
	{
		if (RuntimeApplication.Current.ResourceManager is not ResourceManager resourceManager)
			return;

		var budget = System.Diagnostics.Stopwatch.StartNew();
		foreach (var resource in resourceManager.Resources.ToList())
		{
			// Resources already mapped from the definition and URL resources are not downloaded.
			if (resource is UrlResource || _resourceMap.ContainsKey(resource.ID))
				continue;

			// The budget is checked only between resources, so a run can exceed it by up to one
			// resource timeout.
			if (budget.Elapsed >= _resourceBudget)
			{
				_logger.LogWarning("Resources took longer than {Seconds}s, the board comes up with what is there", _resourceBudget.TotalSeconds);
				break;
			}

			var download = MaterializeResourceToFileAsync(resource);
			var completed = await Task.WhenAny(download, Task.Delay(_resourceTimeout));
			// A slow download is not cancelled; it may still finish and register its path later.
			if (completed != download)
			{
				_logger.LogWarning("Resource {Resource} is slow, the board comes up without it", resource.Name ?? resource.ID);
				// the download may still complete later. A late observer avoids unhandled task exceptions.
				_ = download.ContinueWith(task => _logger.LogWarning(task.Exception, "Could not download cloud resource {Id}", resource.ID),
					CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
				continue;
			}

			try
			{
				await download;
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Could not download cloud resource {Id}", resource.ID);
			}
		}
	}

	/// <summary>
	/// Downloads a resource into the Resources folder of the package and registers its relative path.
	/// Returns null when nothing could be downloaded.
	/// </summary>
	private async Task<string?> MaterializeResourceToFileAsync(Resource resource)
	{
		if (_resourceMap.TryGetValue(resource.ID, out var mappedPath))
			return mappedPath;

		byte[] content;
		try
		{
			await using var stream = await resource.GetStreamDirectlyAsync();
			if (stream == null)
				return null;

			await using var memory = new System.IO.MemoryStream();
			await stream.CopyToAsync(memory);
			content = memory.ToArray();
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Resource {Resource} could not be downloaded", resource.Name ?? resource.ID);
			return null;
		}

		// An empty download is not written or mapped, so it will be tried again.
		if (content.Length == 0)
			return null;

		var resourcesFolder = System.IO.Path.Combine(_package.FolderPath, "Resources");
		System.IO.Directory.CreateDirectory(resourcesFolder);
		// The file name is the resource ID plus the source extension, so the same ID overwrites
		// its earlier file.
		var fileName = resource.ID + GetResourceExtension(resource);
		await System.IO.File.WriteAllBytesAsync(System.IO.Path.Combine(resourcesFolder, fileName), content);

		var relativePath = "Resources/" + fileName;
		_resourceMap[resource.ID] = relativePath;
		_package.CloudResourceMap[resource.ID] = relativePath;
		// The package map is keyed by both ID and name so either can find the file.
		if (!string.IsNullOrEmpty(resource.Name))
			_package.CloudResourceMap[resource.Name] = relativePath;

		return relativePath;
	}

	/// <summary>
	/// Reads the stored strokes of a drawing control.
	/// </summary>
	public string? ReadDrawing(string controlId)
	{
		if (string.IsNullOrWhiteSpace(controlId) || RuntimeApplication.Current.DatabaseManager is not { } databaseManager)
			return null;

		return databaseManager.ReadVariableValue(RuntimeApplication.Current.ProjectID, DrawingVariableName(controlId), false);
	}

	/// <summary>
	/// Stores the strokes of a drawing control.
	/// </summary>
	public Task SaveDrawingAsync(string controlId, string strokes)
	{
		if (string.IsNullOrWhiteSpace(controlId) || RuntimeApplication.Current.DatabaseManager is not { } databaseManager)
			return Task.CompletedTask;

		var accessibility = databaseManager.ParseAccessibility(true, true);
		return databaseManager.SaveVariableValueToDatabaseAsync(RuntimeApplication.Current.ProjectID, DrawingVariableName(controlId), strokes, accessibility, false);
	}

	private static string DrawingVariableName(string controlId) => "__drawing__" + controlId;

	public async Task<string?> ResolveFilenameResourceAsync(string? baseResourceId, string? filename)
	{
		if (string.IsNullOrWhiteSpace(baseResourceId) || string.IsNullOrWhiteSpace(filename))
			return null;

		if (RuntimeApplication.Current.ResourceManager is not ResourceManager resourceManager)
			return null;

		var baseResource = resourceManager.GetResourceByID(baseResourceId);
		if (baseResource == null)
			return null;

		var resource = resourceManager.GetByResourcePathAndFilename(baseResource, filename);
		if (resource == null)
		{
			var newSource = BuildFilenameSource(baseResource, filename);
			if (string.IsNullOrEmpty(newSource))
				return null;

			// The cache holds only successful downloads; failures are retried on the next request.
			if (_filenameResourceCache.TryGetValue(newSource, out var cachedPath))
				return cachedPath;

			resource = CreateFilenameResource(baseResource, newSource);
			if (resource == null)
				return null;

			resourceManager.AddResource(resource);

			var path = await MaterializeResourceToFileAsync(resource);
			if (path != null)
				_filenameResourceCache[newSource] = path;
			return path;
		}

		return await MaterializeResourceToFileAsync(resource);
	}

	private string? ResolvedFilenameResourcePath(string? baseResourceId, string? filename)
	{
		if (string.IsNullOrWhiteSpace(baseResourceId) || string.IsNullOrWhiteSpace(filename))
			return null;

		if (RuntimeApplication.Current.ResourceManager is not ResourceManager resourceManager)
			return null;

		var baseResource = resourceManager.GetResourceByID(baseResourceId);
		if (baseResource == null)
			return null;

		var resource = resourceManager.GetByResourcePathAndFilename(baseResource, filename);
		// This lookup never downloads; it returns only paths already materialized.
		if (resource != null && _resourceMap.TryGetValue(resource.ID, out var path))
			return path;
		var lookupSource = BuildFilenameSource(baseResource, filename);
		return lookupSource?.Length > 0 && _filenameResourceCache.TryGetValue(lookupSource, out path) ? path : null;
	}

	private static string? BuildFilenameSource(Resource baseResource, string filename)
	{
		if (baseResource is SharePointResource or MicrosoftGraphResource)
		{
			var source = baseResource.Source ?? string.Empty;
			var marker = source.Split(':');
			if (marker.Length != 2)
				return null;

			// A filename with a slash replaces the whole path after the prefix instead of only the
			// last segment.
			if (filename.Contains('/'))
				return marker[0] + ":" + filename;
		}

		return ResourceManager.ReplaceFileName(baseResource.Source, filename);
	}

	private static Resource? CreateFilenameResource(Resource baseResource, string newSource) => baseResource switch
	{
		SharePointResource sharePoint => new SharePointResource(newSource) { ConnectionId = sharePoint.ConnectionId },
		MicrosoftGraphResource graph => new MicrosoftGraphResource(newSource) { ConnectionId = graph.ConnectionId },
		NetworkShareFileDirectResource network => new NetworkShareFileDirectResource(newSource) { ConnectionId = network.ConnectionId },
		HubResource hub => new HubResource { Source = newSource },
		_ => null
	};

	/// <summary>
	/// The extension of the resource source, for the materialized file so that the package file types can be detected.
	/// </summary>
	private static string GetResourceExtension(Resource resource)
	{
		var source = resource.Source ?? string.Empty;
		var separatorIndex = source.LastIndexOfAny(['/', '\\']);
		// Both slash kinds count as separators, so a source without any becomes the whole file
		// name.
		var fileName = separatorIndex < 0 ? source : source[(separatorIndex + 1)..];
		return System.IO.Path.GetExtension(fileName);
	}

	/// <summary>
	/// The normalized source of the resource a control refers to (resourceid), or null.
	/// </summary>
	private string? ResolveControlSource(ControlState control)
	{
		if (control.Properties.GetValueOrDefault("resourceid")?.ToString() is not { Length: > 0 } resourceId)
			return null;

		if (RuntimeApplication.Current.ResourceManager is not ResourceManager resourceManager)
			return null;

		var resource = resourceManager.GetResourceByID(resourceId);
		return resource?.GetNormalizedSource();
	}

	/// <summary>
	/// The number of pages of a pdf viewer's document within the package folder, 0 when it cannot be determined.
	/// Null for other controls.
	/// </summary>
	private int? ResolvePdfPageCount(ControlState control)
	{
		if (!string.Equals(control.ControlType, "ObdenixPDFViewer", StringComparison.Ordinal))
			return null;

		var resourceId = control.Properties.GetValueOrDefault("resourceid")?.ToString() ?? string.Empty;
		var documentName = control.Properties.GetValueOrDefault("source")?.ToString();
		// Source takes precedence over resourceid; a name with no mapping falls back to
		// Resources/name.
		if (string.IsNullOrEmpty(documentName))
			documentName = resourceId;
		if (string.IsNullOrEmpty(documentName))
			return 0;

		string relativePath;
		if (_resourceMap.TryGetValue(documentName, out var mappedResource))
			relativePath = mappedResource;
		else if (ResolvedFilenameResourcePath(resourceId, documentName) is { } resolvedPath)
			relativePath = resolvedPath;
		else
			relativePath = System.IO.Path.Combine("Resources", documentName);

		var basePath = System.IO.Path.GetFullPath(_package.FolderPath) + System.IO.Path.DirectorySeparatorChar;
		var path = System.IO.Path.GetFullPath(System.IO.Path.Combine(_package.FolderPath, relativePath));
		// The resolved path must stay inside the package folder and end in .pdf, otherwise 0 is
		// returned.
		if (!path.StartsWith(basePath, StringComparison.Ordinal) || !path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) || !System.IO.File.Exists(path))
			return 0;

		if (_pdfPageCountCache.TryGetValue(path, out var cachedCount))
			return cachedCount;

		var count = CountPdfPages(path);
		// Only positive counts are cached, so a file that failed is read again next time.
		if (count > 0)
		{
			_pdfPageCountCache[path] = count;
			return count;
		}

		return 0;
	}

	private static int CountPdfPages(string path)
	{
		try
		{
			var data = System.IO.File.ReadAllBytes(path);
			// the renderer also counts the pages in compressed object streams, which the text scan below does not see.
			var exactCount = PdfPageRenderer.CountPages(data);
			if (exactCount > 0)
				return exactCount;

			var text = System.Text.Encoding.Latin1.GetString(data);
			// The lookahead skips /Type /Pages so that only page objects are counted.
			var pageMatches = Regex.Matches(text, @"/Type\s*/Page(?![s])");
			if (pageMatches.Count > 0)
				return pageMatches.Count;

			// The first /Count found is used as a last resort.
			var countMatch = Regex.Match(text, @"/Count\s+(\d+)");
			return countMatch.Success && int.TryParse(countMatch.Groups[1].Value, out var count) ? count : 0;
		}
		catch
		{
			return 0;
		}
	}
}
