/*
 * Builds a table (columns plus rows) by running a registered script over other data elements,
 * called its used sources, and republishes the table when those sources change. During setup, the
 * element subscribes to each used source's PropertyChanged and tracks which sources have loaded.
 * Once all of them have loaded, a task completes and reloads are allowed. Each reload runs the
 * script under an async lock with a fresh execution context. The public transformation methods
 * rewrite that context's Columns and Items, and EndEdit publishes them. GetOnlyItemsAsync runs the
 * same script with parameters but only returns the rows, and concurrent calls with the same key
 * share one run.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using MoonSharp.Interpreter;
using Obdenix.Common;
using Obdenix.Common.Core;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.DataReload;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Reloadable list element whose content comes only from its script. The only state shared
    /// between the event handler, the reload path and the transformation methods is the fields
    /// below.
    /// </summary>
    public class QueryListElement : ReloadableListElement
    {
        /// <summary>
        /// Serializes ReloadQueryAsync so that only one script run at a time uses _flowIDBuffer and
        /// the reload counter.
        /// </summary>
        private readonly AsyncLock _lock = new AsyncLock();
        /// <summary>
        /// Completed once, by CheckUsedSourcesLoadStatus, when every used source has loaded, and
        /// never reset afterwards. RunContinuationsAsynchronously keeps awaiting code from running
        /// inline inside the PropertyChanged handler that completes it.
        /// </summary>
        private readonly TaskCompletionSource _usedSourcesLoadedTCS = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Holds the flow ID while the script runs so that EndEdit can pass it to Update. It is
        /// cleared on both success and failure.
        /// </summary>
        private Guid? _flowIDBuffer;
        /// <summary>
        /// Set when a reload was refused because sources were pending, so that the next run that
        /// does execute logs that it waited.
        /// </summary>
        private bool _usedSourcesWaited;
        /// <summary>
        /// Failure of the most recent non-GetOnlyItems run, handed out once through
        /// TakeSilentReloadFailure.
        /// </summary>
        private Exception _silentReloadFailure;
        /// <summary>
        /// Becomes true when every map entry is true. It is set back to false when the script
        /// returns null, which blocks reloads and GetOnlyItemsAsync until a source event sets it
        /// again.
        /// </summary>
        private bool _usedSourcesLoaded;
        /// <summary>
        /// Maps each used source name from Definition.Source to whether it has loaded. It is built
        /// in SetupUsedSourcesLoadLogic, so it is null before setup.
        /// </summary>
        private IDictionary<string, bool> _usedSourcesLoadedMap;
        /// <summary>
        /// Name returned when the main script is registered. It stays null when Definition.Script
        /// is empty, and then reloads never run anything.
        /// </summary>
        private string _scriptFuncName;
        /// <summary>
        /// Each ReloadQueryAsync call moves the value 0 to 1, 1 to 2, and 2 to 2, so it saturates
        /// at 2.
        /// </summary>
        private uint _reloadCountType = 0; // "is never" = 0, "is executed only once" = 1, "is executed multiple times" = 2

        public QueryListElementDefiniton Definition { get; set; }
        public QueryListElementParameterDefinitionCollection ParameterDefinitions { get; set; }

        /// <summary>
        /// Definition.Script may be empty, but Name, Definition and Definition.Source must be set.
        /// </summary>
        protected override void Validate()
        {
            if (Name.IsNullOrWhiteSpace())
                throw new InvalidOperationException("Name of dataflow element is not defined.");

            if (Definition == null)
                throw new InvalidOperationException("Definition for dataflow element '{0}' is not definied.".ReplaceWith(Name));
            if (Definition.Source.IsNullOrWhiteSpace())
                throw new InvalidOperationException("Used data sources for dataflow element '{0}' are not definied.".ReplaceWith(Name));
        }

        /// <summary>
        /// Must run before any reload or event, because both of those read _usedSourcesLoadedMap,
        /// which is created here.
        /// </summary>
        protected override async Task SetupPreparationOverrideAsync()
        {
            RuntimeApplication.Current.CheckAccess(RA.Data);

            var data = RuntimeApplication.Current.Data;
            // The map is built, and may already be complete, before subscribing, so events for
            // sources outside the map are ignored from the start.
            SetupUsedSourcesLoadLogic(data);
            foreach (var usedSource in _usedSourcesLoadedMap.Keys)
                data.Elements[usedSource].PropertyChanged += OnDataPropertyChanged;

            await base.SetupPreparationOverrideAsync();
        }

        /// <summary>
        /// Registers the script-typed variables as functions first, replaces their names in the
        /// main script with the returned paths, and then registers the main script.
        /// </summary>
        protected override async Task SetupOverrideAsync()
        {
            var script = Definition.Script;
            if (script.IsNotNullOrEmpty())
            {
                var scriptClassName = GetType().Name;

                string path = null; // path must be created only once, otherwise there is duplicated path, e.g. Script: [PATH_1]/String_1/ && ScriptedValInValFunc: [PATH_1]/String_2/ instead of [PATH_1]/String_2/

                // Null when there are no parameter definitions. The same names are passed to every
                // variable function.
                var parameterNames = ParameterDefinitions?.Select(p => p.Name).ToArray();
                // Each call receives the path returned by the previous call; the first call
                // receives null.
                foreach (var variable in Definition.Variables.OfTypeScript())
                {
                    path = await ScriptHelper.AddScriptForQueryElementFunctions(scriptClassName, Name, variable.Name, parameterNames, variable.Value, path).ConfigureAwait(false);
                    // Plain text replacement, so every occurrence of the variable name in the
                    // script text becomes the path.
                    script = script.Replace(variable.Name, path);
                }

                // The main function is registered with one parameter, "context", which
                // ReloadQueryAsync supplies as the execution context.
                var scriptFuncName = await ScriptHelper.AddScriptForQueryElement(scriptClassName, Name, new[] { "context" }, script, path).ConfigureAwait(false);
                _scriptFuncName = scriptFuncName;
            }

            await base.SetupOverrideAsync();
        }

        /// <summary>
        /// Subscribed on each used source. The event's property name is compared with the map keys,
        /// so a source's change is reported under its own name.
        /// </summary>
        protected virtual void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // An IsEnabled change only recomputes this element's enabled state; it neither
                // marks a source as loaded nor triggers a reload.
                if (e.PropertyName.Equals(nameof(IsEnabled)))
                {
                    UpdateEnabledStatusBySources();
                    return;
                }

                // A name found in the map marks that source as loaded, which may complete the load
                // task.
                CheckUsedSourcesLoadStatus(e.PropertyName);

                // A change arriving during a running reload is dropped rather than queued.
                if (ReloadState == ReloadState.Reloading)
                    return;

                // Events without change information count as changes.
                bool hasChanges = true;
                if (e is DataElementPropertyChangedEventArgs propertyChangedEvent)
                    hasChanges = propertyChangedEvent.HasChanges;

                if (_usedSourcesLoaded)
                {
                    // The count is 1 only after exactly one ReloadQueryAsync call. With the state
                    // still Initial, a reload is started once sources are loaded. Later, only
                    // changes in a used source that carry changes reload an already reloaded
                    // element. The task is not awaited.
                    if (_reloadCountType == 1 && ReloadState == ReloadState.Initial)
                        ReloadAsync();
                    else if (ReloadState == ReloadState.Reloaded && _usedSourcesLoadedMap.ContainsKey(e.PropertyName) && hasChanges)
                        ReloadAsync();
                }
            }
            catch (Exception exc)
            {
                // Errors are logged here and not passed back to the element that raised the event.
                Log.Error(exc);
            }
        }

        /// <summary>
        /// A fresh context with GetOnlyItems false, so EndEdit publishes the result.
        /// </summary>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowID = null)
        {
            return await ReloadQueryAsync(new QueryListElementExecutionContext(Name), flowID);
        }

        protected override Exception TakeSilentReloadFailure()
        {
            // Returns the stored failure and clears it atomically, so each failure is handed out
            // at most once.
            return Interlocked.Exchange(ref _silentReloadFailure, null);
        }

        public async Task<bool> ReloadQueryAsync(Guid? flowID = null)
        {
            return await ReloadQueryAsync(new QueryListElementExecutionContext(Name), flowID);
        }

        /// <summary>
        /// Every path returns false or throws. Results reach the element only through EndEdit,
        /// which the script is expected to call on the context.
        /// </summary>
        public async Task<bool> ReloadQueryAsync(QueryListElementExecutionContext context, Guid? flowID = null)
        {
            // Checked again inside the lock, because the element may be cleaned up while waiting
            // for it.
            if (IsCleanedUp)
                return false;

            using (await _lock.LockAsync())
            {
                if (IsCleanedUp)
                    return false;

                // Counts attempts, including those refused because sources are pending.
                _reloadCountType = _reloadCountType > 1 ? 2 : _reloadCountType + 1;

                // If the script failed earlier, every map entry is already true, so the builder
                // stays empty and the call returns false without a message.
                if (!_usedSourcesLoaded)
                {
                    // Example: pending A and B give "'A', 'B', ", which TrimEnd turns into "'A',
                    // 'B'".
                    var sb = new StringBuilder();
                    foreach (var item in _usedSourcesLoadedMap)
                        if (!item.Value)
                            sb.Append("'").Append(item.Key).Append("', ");

                    if (sb.Length > 0)
                    {
                        _usedSourcesWaited = true;
                        var msg = $"Dataflow element '{Name}' still waiting for used sources: {sb.ToString().TrimEnd(',', ' ')}.";
                        Log.Verbose(msg);
                        // Inside a flow (non-empty flow ID) the wait is an error; otherwise the
                        // call just returns false.
                        if (flowID != null && flowID.Value != Guid.Empty)
                            throw new ScriptRuntimeException(msg);
                    }
                }
                else if (_usedSourcesLoaded && _scriptFuncName != null)
                {
                    if (_usedSourcesWaited)
                    {
                        _usedSourcesWaited = false;
                        Log.Verbose("Executing dataflow element '" + Name + "' after waiting for used sources.");
                    }

                    try
                    {
                        // Stored on the instance for EndEdit; the lock keeps overlapping runs from
                        // overwriting it.
                        _flowIDBuffer = flowID;

                        // Parameter defaults are filled in only when the caller passed none and
                        // definitions exist.
                        if (context is not null && (context.Parameters?.Count ?? 0) == 0 && (ParameterDefinitions?.Count ?? 0) > 0)
                        {
                            context.SetParameters(ParameterDefinitions?.GetFinalValues());
                        }

                        // The script receives a user-data wrapper of this element plus the
                        // context. A null return counts as failure.
                        var result = await ScriptHelper.EvalFuncAsync(_scriptFuncName, returnNeeded: true, typeof(Scripting.QueryListElementUserData), false, new Scripting.QueryListElementUserData(this), context).ConfigureAwait(false);
                        _flowIDBuffer = null;
                        if (result == null)
                        {
                            // Blocks further reloads until a used source raises an event again;
                            // every map entry is still true, so the next event restores the flag.
                            _usedSourcesLoaded = false;
                            throw new ScriptRuntimeException("Execution of dataflow element '" + Name + "' failed.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _flowIDBuffer = null;
                        // Failures of GetOnlyItems runs are not recorded as reload failures of the
                        // element.
                        if (context?.GetOnlyItems != true)
                            _silentReloadFailure = ex;

                        Log.Error(ex, $"Unable to process creation script for dataflow element '{Name}' for Obdenix with ID '{RuntimeApplication.Current.ProjectID}'.");
                        // Rethrown for flows and GetOnlyItems callers; otherwise the error is only
                        // logged and kept for TakeSilentReloadFailure.
                        if ((flowID != null && flowID.Value != Guid.Empty) || context?.GetOnlyItems == true)
                            throw;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Waits for the load task or the timeout, whichever finishes first, and then defers to the
        /// base wait.
        /// </summary>
        public override async Task<ObjectElementCollection> WaitForInitialLoadAndGetItemsAsync(int timeoutInMilliseconds)
        {
            // Waits until every used source has loaded once, or until the timeout has passed.
            await Task.WhenAny(_usedSourcesLoadedTCS.Task, Task.Delay(timeoutInMilliseconds));
            return await base.WaitForInitialLoadAndGetItemsAsync(timeoutInMilliseconds);
        }

        /// <summary>
        /// Static and shared by all instances. Keys start with the element name, so calls match
        /// only when name and parameter values match.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<Task<ObjectElementCollection>>> _getOnlyItemsAsyncRunInFlightMap = new ConcurrentDictionary<string, Lazy<Task<ObjectElementCollection>>>();

        public async Task<ObjectElementCollection> GetOnlyItemsAsync(Dictionary<string, object> parameters, bool finalValuesDefined = false, string key = null)
        {
            // Waits without a timeout until all sources have loaded for the first time.
            await _usedSourcesLoadedTCS.Task;

            // The load task never resets, so this flag catches a later failed run.
            if (!_usedSourcesLoaded)
                throw new ScriptRuntimeException("Execution of dataflow element '" + Name + "' is currently not possible.");

            // Callers that already hold final parameter values pass finalValuesDefined so they are
            // not resolved twice.
            if (!finalValuesDefined)
                parameters = ParameterDefinitions?.GetFinalValues(parameters) ?? new Dictionary<string, object>();

            key ??= CreateKey(parameters);
            // ExecutionAndPublication lets only one Lazy start GetOnlyItemsInternalAsync per key,
            // even if concurrent GetOrAdd calls race; all callers await the same task.
            var task = _getOnlyItemsAsyncRunInFlightMap.GetOrAdd(key, _ => new Lazy<Task<ObjectElementCollection>>(() => GetOnlyItemsInternalAsync(parameters), LazyThreadSafetyMode.ExecutionAndPublication));

            try
            {
                return await task.Value.ConfigureAwait(false);
            }
            finally
            {
                // Every caller removes the key when it finishes, so a call made after the first
                // finisher starts a new run instead of reusing a completed result.
                _getOnlyItemsAsyncRunInFlightMap.TryRemove(key, out _);
            }
        }
        
        /// <summary>
        /// Runs the script with GetOnlyItems set. EndEdit then leaves the element's own table
        /// untouched, and errors are rethrown to the caller.
        /// </summary>
        private async Task<ObjectElementCollection> GetOnlyItemsInternalAsync(Dictionary<string, object> parameters)
        {
            var context = new QueryListElementExecutionContext(Name, parameters)
            {
                GetOnlyItems = true,
            };

            await ReloadQueryAsync(context);
            // Returns whatever rows the script left in the context.
            return context.Items;
        }

        /// <summary>
        /// Example: Name "Q" with parameters b=2 and a=null gives "Q|a=&lt;null&gt;|b=2". Sorting
        /// makes the key independent of insertion order.
        /// </summary>
        public string CreateKey(Dictionary<string, object> parameters)
        {
            parameters ??= new Dictionary<string, object>();

            // Format "Name|prm1=val1|prm2=val2", sorted by param name and starting each param with '|'
            var key = (Name ?? "<unnamed>") + string.Concat(parameters.OrderBy(kvp => kvp.Key).Select(kvp => "|" + kvp.Key + "=" + (kvp.Value?.ToString() ?? "<null>")));

            return key;
        }

        #region Transformation methods

        /// <summary>
        /// Opens the edit scope that every transformation method checks with CheckEditMode.
        /// </summary>
        public void BeginEdit(QueryListElementExecutionContext context)
        {
            context.EditMode = true;
        }

        /// <summary>
        /// Publishes the context's table unless GetOnlyItems is set, replacing null collections
        /// with empty ones. EditMode is cleared in finally, even if Update throws.
        /// </summary>
        public void EndEdit(QueryListElementExecutionContext context)
        {
            context.CheckEditMode();

            try
            {
                if (!context.GetOnlyItems)
                {
                    Columns = context.Columns ?? new ListElementColumnCollection();
                    Items = context.Items ?? new ObjectElementCollection();
                    // Uses the flow ID buffered by ReloadQueryAsync, which is set only while the
                    // script is running.
                    Update(_flowIDBuffer);
                }
            }
            finally
            {
                context.EditMode = false;
            }
        }

        /// <summary>
        /// Appends copies of another list's columns and rows to the context, so later steps never
        /// modify the source list.
        /// </summary>
        public void AddSource(QueryListElementExecutionContext context, IListElement list)
        {
            context.CheckEditMode();

            // Takes the snapshot on the dispatcher, so the source collections are read on the
            // thread that owns them.
            var (columns, items) = DispatcherHelper.Run(() => (list.Columns.ToArray(), list.Items.ToArray()));

            foreach (var column in columns)
            {
                context.Columns.Add(column.Copy());
            }

            foreach (var item in items)
            {
                // A copy that is not an ObjectElement is added as null.
                context.Items.Add(item.Copy() as ObjectElement);
            }
        }

        /// <summary>
        /// Calls the row script with the row wrapper, the zero-based row index, and the parameter
        /// values in dictionary order. Any script error is logged as a warning and turned into
        /// null, so one bad row never stops the step.
        /// </summary>
        private object EvaluateRowScript(Closure closure, Scripting.ObjectElementUserData itemUserData, int itemIndex, object[] parameterValues, string operation, string columnName)
        {
            try
            {
                return closure.Call([itemUserData, itemIndex, .. parameterValues]).ToObjectValue();
            }
            catch (Exception ex)
            {
                var colPart = string.IsNullOrEmpty(columnName) ? string.Empty : $" for column '{columnName}'";
                Log.Warning($"Dataflow element '{Name}' ({operation}): the script failed on row {itemIndex}{colPart}, so the value is left empty. This usually means the script referenced a non-existing row (e.g. previousitem()/nextitem() at the first/last row) — guard it with previousitemexists()/nextitemexists(). Details: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Adds a new column whose value for each row comes from the row script, converted to the
        /// requested type.
        /// </summary>
        public void AddColumn(QueryListElementExecutionContext context, string columnName, ListElementColumnDataType columnType, Closure closure)
        {
            context.CheckEditMode();

            // A duplicate column name is rejected before anything changes.
            if (context.Columns[columnName] != null)
                throw new ArgumentException($"Column name '{columnName}' already defined for dataflow element '{Name}'.", nameof(columnName));

            var column = ListElementColumn.Create(columnName, columnType);
            context.Columns.Add(column);

            // The snapshot list is also handed to SetNeighborContext, so the script can look at
            // neighbouring rows by index.
            var itemList = context.Items.OfType<ObjectElement>().ToList();
            var itemIndex = 0;
            // One wrapper is reused for all rows; SetValue switches the row it wraps.
            Scripting.ObjectElementUserData itemUserData = null;

            // Requires context.Parameters to be non-null.
            var parameterValues = context.Parameters.Values.ToArray();

            foreach (var item in itemList)
            {
                if (itemUserData == null)
                {
                    itemUserData = new Scripting.ObjectElementUserData(item);
                }
                else
                {
                    itemUserData.SetValue(item);
                }

                itemUserData.SetNeighborContext(itemList, itemIndex);

                var result = EvaluateRowScript(closure, itemUserData, itemIndex++, parameterValues, "add column", column.Name);

                DataElement element = null;

                // String: a null result becomes "".
                if (columnType == ListElementColumnDataType.String)
                    element = DataElement.Create(column.Name, result?.ToString() ?? string.Empty);

                else if (columnType == ListElementColumnDataType.Number)
                {
                    // Number: a double is kept, a string is parsed with the invariant culture (for
                    // example "1,234.5" becomes 1234.5), a bool becomes 1 or 0, and anything else,
                    // including null, becomes 0.0.
                    if (result is double)
                    {
                        element = DataElement.Create(column.Name, result);
                    }
                    else if (result is string resultStr && double.TryParse(resultStr, System.Globalization.NumberStyles.Any,
                                 System.Globalization.CultureInfo.InvariantCulture, out var value))
                    {
                        element = DataElement.Create(column.Name, value);
                    }
                    else if (result is bool)
                    {
                        element = DataElement.Create(column.Name, (bool)result ? 1 : 0);
                    }
                    else
                        element = DataElement.Create(column.Name, 0.0);
                }
                else if (columnType == ListElementColumnDataType.Boolean)
                {
                    // Boolean: any result that is not a bool becomes false.
                    element = DataElement.Create(column.Name, (result is bool) ? result : false);
                }

                item.Properties.AddOrIgnore(element);
            }
        }

        /// <summary>
        /// Column names that are unknown or blank are ignored; if none match, nothing changes.
        /// </summary>
        public void RemoveColumn(QueryListElementExecutionContext context, List<string> columnNames)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, columnNames, out var columns))
            {
                foreach (var column in columns)
                {
                    context.Columns.Remove(column);
                }

                // Cells are removed from every row by name, so the rows stay in line with the
                // reduced column list.
                foreach (var item in context.Items.OfType<ObjectElement>())
                {
                    foreach (var column in columns)
                    {
                        var element = item.Properties[column.Name];
                        if (element != null)
                            item.Properties.Remove(element);
                    }
                }
            }
        }

        /// <summary>
        /// Transposes the table. The first column's values become the new headers, and every other
        /// column becomes a row led by its old name. Example: columns Name, Q1, Q2 and rows
        /// (A,1,2), (B,3,4) give columns Name, A, B and rows (Q1,"1","3"), (Q2,"2","4"). Every
        /// result column is a String column.
        /// </summary>
        public void SwitchRowsColumns(QueryListElementExecutionContext context, bool legacy = true)
        {
            context.CheckEditMode();

            var resultColumns = new ListElementColumnCollection();
            var resultItems = new ObjectElementCollection();

            // An empty column list is rejected, because column 0 supplies the header of the first
            // result column.
            if (context.Columns is not null && context.Columns.Count <= 0)
                throw new IndexOutOfRangeException("The table to switch rows and columns is empty.");

            resultColumns.Add(new ListElementColumn()
            {
                DataType = ListElementColumnDataType.String,
                ElementName = context.Columns[0].Name,
                Name = (legacy) ? context.Columns[0].Name : context.Columns[0].Name
            });

            if (legacy)
            {
                // Legacy naming appends _1, _2, and so on to repeated values. Example: the values
                // A, A, A give the columns A, A_1, A_2.
                List<string> newColumnNames = new List<string>() { context.Columns[0].Name };
                foreach (var item in context.Items)
                {
                    DataElementCollection elements = item.Properties;
                    if (elements is not null)
                    {
                        string newColName = string.Empty;
                        newColName = elements[0].Value.ToString();
                        int counter = 0;
                        string oldNewColName = newColName;
                        // Also avoids the name of the original first column, which starts the list
                        // of taken names.
                        while (newColumnNames.Contains(newColName))
                        {
                            counter++;
                            newColName = oldNewColName + '_' + counter.ToString();

                            if (counter == int.MaxValue)
                            {
                                throw new OverflowException("No unique column name can be found or generated. The table contains too much rows with the same value in the first column. Switching rows and columns aborted.");
                            }
                        }
                        newColumnNames.Add(newColName);

                        resultColumns.Add(new ListElementColumn() { DataType = ListElementColumnDataType.String, ElementName = newColName, Name = newColName });
                        
                    }
                }
            }
            else
            {
                // Non-legacy naming first converts each value to a valid name, uses "_" when that
                // is empty, and then makes it unique against the names taken so far.
                List<string> newColumnNames = new List<string>() { context.Columns[0].Name };
                foreach (var item in context.Items)
                {
                    DataElementCollection elements = item.Properties;
                    if (elements is not null)
                    {
                        string origColName = elements[0].Value.ToString();
                        string validColName = ConvertHelper.ConvertToValidName(origColName);
                        if (StringExtensions.IsNullOrEmpty(validColName))
                            validColName = "_";
                        string newColName = NameHelper.CreateUniqueName(validColName, newColumnNames.ToArray());
                        newColumnNames.Add(newColName);
                        resultColumns.Add(new ListElementColumn() { DataType = ListElementColumnDataType.String, ElementName = newColName, Name = newColName });
                    }
                }
                
            }


            // Starts at 1 because column 0 now supplies the headers.
            for (int i = 1; i < context.Columns.Count; i++)
            {
                DataElementCollection newElements = new DataElementCollection();
                newElements.Add(new StringElement() { Name = resultColumns[0].Name, Value = context.Columns[i].Name });

                for (int j = 0; j < context.Items.Count; j++ )
                {
                    string value = string.Empty;
                    // Cells are read by position i, so each row's properties must follow the
                    // column order. Cells of other element types become "".
                    if (context.Items[j].Properties[i] is StringElement d)
                    {
                        value = (string)d.Value;
                    }
                    else if (context.Items[j].Properties[i] is NumberElement nEl)
                    {
                        // Numbers and booleans are formatted with the current culture.
                        value = ((double)nEl.Value).ToString();
                    }
                    else if (context.Items[j].Properties[i] is BooleanElement bEl)
                    {
                        value = ((bool)bEl.Value).ToString();
                    }
                    // Result column j+1 was created from input row j.
                    newElements.Add(DataElement.Create(resultColumns[j+1].Name, value));
                }

                resultItems.Add(new ObjectElement() { Properties = newElements });
            }

            context.Columns = resultColumns;
            context.Items = resultItems;

        }

        /// <summary>
        /// Changes the type of the listed columns and converts each existing cell. Cells already of
        /// the target type are left as they are, and missing cells stay missing.
        /// </summary>
        public void ChangeType(QueryListElementExecutionContext context, List<string> columnNames, ListElementColumnDataType newColumnType, DynValue defaultValue)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, columnNames, out var columns))
            {
                // The column type is updated before the cells, so both match once the loop has
                // finished.
                foreach (var column in columns.Where(c => c.DataType != newColumnType))
                {
                    column.DataType = newColumnType;
                }

                foreach (var item in context.Items.OfType<ObjectElement>())
                {
                    foreach (var column in columns)
                    {
                        var oldElement = item.Properties[column.Name];
                        DataElement newElement = null;
                        if (oldElement != null)
                        {
                            if (newColumnType == ListElementColumnDataType.String && !(oldElement is StringElement))
                            {
                                // To String: the cell value's text is used, or the default value's
                                // text when the cell value is null.
                                string value = oldElement.Value?.ToString() ?? defaultValue?.CastToString();
                                newElement = DataElement.Create(oldElement.Name, value);
                            }
                            else if (newColumnType == ListElementColumnDataType.Number && !(oldElement is NumberElement))
                            {
                                // To Number: a bool becomes 1 or 0, a string is parsed with the
                                // invariant culture, and any other element type or failed parse
                                // takes the default value, or 0.
                                double value = 0;
                                if (oldElement is BooleanElement)
                                {
                                    value = ((bool)oldElement.Value) ? 1 : 0;
                                }
                                else if (!(oldElement is StringElement element) || !double.TryParse((string)element.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
                                {
                                    value = defaultValue?.CastToNumber() ?? 0;
                                } 
                                newElement = DataElement.Create(oldElement.Name, value);
                            }
                            else if (newColumnType == ListElementColumnDataType.Boolean && !(oldElement is BooleanElement))
                            {
                                // To Boolean: a number becomes true when it is non-zero, a string
                                // must parse as "true" or "false", and anything else takes the
                                // default value, or false.
                                bool value = false;
                                if (oldElement is NumberElement)
                                {
                                    value = (double)oldElement.Value != 0;
                                }
                                else if (!(oldElement is StringElement element) || !bool.TryParse((string)element.Value, out value))
                                {
                                    value = defaultValue?.CastToBool() ?? false;
                                }
                                newElement = DataElement.Create(oldElement.Name, value);
                            }
                        }

                        if (newElement != null)
                            item.Properties.ReplaceOrIgnore(oldElement, newElement);
                    }
                }
            }
        }

        /// <summary>
        /// With an empty oldText, only empty string cells are filled with newText. Example: with
        /// old "" and new "n/a", "" becomes "n/a" and "x" is unchanged. Otherwise every occurrence
        /// is replaced. Only StringElement cells with a string value are touched.
        /// </summary>
        public void ReplaceText(QueryListElementExecutionContext context, List<string> columnNames, string oldText, string newText)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, columnNames, out var columns))
            {
                bool emptyOldText = oldText.IsNullOrEmpty();
                // A null newText means deleting the matches.
                if (newText == null)
                    newText = string.Empty;

                foreach (var item in context.Items.OfType<ObjectElement>())
                {
                    foreach (var column in columns)
                    {
                        var element = item.Properties[column.Name];
                        if (element is StringElement stringElement)
                        {
                            if (stringElement.Value is string strValue)
                            {
                                if (emptyOldText)
                                {
                                    if (strValue.IsNullOrEmpty())
                                        element.Value = newText;
                                }
                                else
                                {
                                    element.Value = strValue?.Replace(oldText, newText) ?? string.Empty;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites one existing column from the row script. A null result, including one from a
        /// failed script, leaves the cell unchanged.
        /// </summary>
        public void Update(QueryListElementExecutionContext context, string columnName, Closure closure)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, columnName, out var column))
            {
                var itemList = context.Items.OfType<ObjectElement>().ToList();
                var itemIndex = 0;
                Scripting.ObjectElementUserData itemUserData = null;

                var parameterValues = context.Parameters.Values.ToArray();

                foreach (var item in itemList)
                {
                    if (itemUserData == null)
                    {
                        itemUserData = new Scripting.ObjectElementUserData(item);
                    }
                    else
                    {
                        itemUserData.SetValue(item);
                    }

                    itemUserData.SetNeighborContext(itemList, itemIndex);

                    var result = EvaluateRowScript(closure, itemUserData, itemIndex++, parameterValues, "update column", column.Name);

                    if (result != null)
                    {
                        var element = item.Properties[column.Name];
                        // String cells take the text of any result.
                        if (element is StringElement)
                            element.Value = result.ToString();
                        else if (element is NumberElement)
                        {
                            // Number cells accept a double, a bool (as 1 or 0), or a string parsed
                            // with the invariant culture; anything else, or a failed parse, leaves
                            // the value unchanged.
                            if (result is double || result is double?)
                                element.Value = result;
                            else if (result is bool)
                                element.Value = (bool)result ? 1 : 0;
                            else if (result is string resultStr)
                            {
                                if (double.TryParse(resultStr, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var value))
                                    element.Value = value;
                            }
                        }
                        else if (element is BooleanElement)
                        {
                            // Boolean cells accept a bool, a double (true when non-zero), or a
                            // string parsed as "true" or "false".
                            if (result is bool || result is bool?)
                                element.Value = result;
                            else if (result is double || result is double?)
                                element.Value = (double)result != 0.0;
                            else if (result is string resultStr)
                            {
                                if (bool.TryParse(resultStr, out var value))
                                    element.Value = value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only StringElement cells holding a string change, and ToLower uses the current culture.
        /// </summary>
        public void Lowercase(QueryListElementExecutionContext context, List<string> columnNames)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, columnNames, out var columns))
            {
                foreach (var item in context.Items.OfType<ObjectElement>())
                {
                    foreach (var column in columns)
                    {
                        var element = item.Properties[column.Name];
                        if (element is StringElement)
                        {
                            if (element.Value is string value && value != null)
                                element.Value = value.ToLower();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only StringElement cells holding a string change, and ToUpper uses the current culture.
        /// </summary>
        public void Uppercase(QueryListElementExecutionContext context, List<string> columnNames)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, columnNames, out var columns))
            {
                foreach (var item in context.Items.OfType<ObjectElement>())
                {
                    foreach (var column in columns)
                    {
                        var element = item.Properties[column.Name];
                        if (element is StringElement)
                        {
                            if (element.Value is string value && value != null)
                                element.Value = value.ToUpper();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only when the format parses as a number converter.
        /// </summary>
        public void FormatNumber(QueryListElementExecutionContext context, List<string> columnNames, string format)
        {
            Format(context, columnNames, format, FormatConverterTypes.Number);
        }

        /// <summary>
        /// Accepts a format that parses as either a number or a time span converter.
        /// </summary>
        public void FormatNumberAndTimeSpan(QueryListElementExecutionContext context, List<string> columnNames, string format)
        {
            Format(context, columnNames, format, FormatConverterTypes.Number, FormatConverterTypes.TimeSpan);
        }

        /// <summary>
        /// Applies only when the format parses as a date-time converter.
        /// </summary>
        public void FormatDateTime(QueryListElementExecutionContext context, List<string> columnNames, string format)
        {
            Format(context, columnNames, format, FormatConverterTypes.DateTime);
        }

        /// <summary>
        /// Renames columns pairwise by position. Example: ["a","b"] with ["x","y"] renames a to x
        /// and b to y. New names failing IsValidColumnName are dropped first, so one invalid name
        /// leaves the counts unequal and nothing changes.
        /// </summary>
        public void RenameColumn(QueryListElementExecutionContext context, List<string> columnNames, List<string> newColumnNames)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, columnNames, out var columns) && TryGetValidColumnNames(newColumnNames, out newColumnNames) && columns.Count == newColumnNames.Count)
            {
                // Row cells are renamed before the column objects, while the old names can still
                // be looked up.
                foreach (var item in context.Items.OfType<ObjectElement>())
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        var element = item.Properties[columns[i].Name];
                        if (element != null)
                            element.Name = newColumnNames[i];
                    }
                }

                for (int i = 0; i < columns.Count; i++)
                {
                    var column = columns[i];
                    column.Name = newColumnNames[i];
                    column.ElementName = newColumnNames[i];
                }
            }
        }

        /// <summary>
        /// The list must name every column. After the validity filter, its count must equal the
        /// current column count, otherwise nothing changes.
        /// </summary>
        public void ReorderColumns(QueryListElementExecutionContext context, List<string> reorderedColumnNames)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, reorderedColumnNames, out var columns) && TryGetValidColumnNames(reorderedColumnNames, out reorderedColumnNames) && reorderedColumnNames.Count == context.Columns.Count)
            {
                var newColumns = new ListElementColumnCollection();

                foreach (var name in reorderedColumnNames)
                {
                    var c = context.Columns[name];
                    if (c != null)
                        newColumns.Add(c);
                }

                // Appends any matched column whose name the validity filter dropped.
                foreach (var column in columns.Where(x => !reorderedColumnNames.Contains(x.Name)).ToList())
                {
                    newColumns.Add(column);
                }

                if (newColumns.Count > 0)
                {
                    context.Columns = newColumns;

                    // Rebuilds each row's cells in the new column order. Cells without a matching
                    // column are dropped.
                    foreach (var item in context.Items.OfType<ObjectElement>())
                    {
                        var elements = new DataElementCollection();
                        foreach (var column in newColumns)
                        {
                            var element = item.Properties[column.Name];
                            if (element != null)
                                elements.Add(element);
                        }
                        item.Properties = elements;
                    }
                }
            }
        }

        /// <summary>
        /// Example: with 10 rows, count 3 keeps the first 3 and count 0 empties the list. A
        /// negative count, or one of at least the row count, leaves the rows unchanged.
        /// </summary>
        public void TakeTop(QueryListElementExecutionContext context, int count)
        {
            context.CheckEditMode();

            if (count >= 0 && context.Items.Count > count)
            {
                var newItems = new ObjectElementCollection();
                if (count > 0)
                {
                    context.Items.Take(count).ForEach(i => newItems.Add(i));
                }
                context.Items = newItems;
            }
        }

        /// <summary>
        /// Example: with 10 rows, count 3 skips 7 and keeps the last 3. A negative count, or one of
        /// at least the row count, changes nothing.
        /// </summary>
        public void TakeLast(QueryListElementExecutionContext context, int count)
        {
            context.CheckEditMode();

            if (count >= 0 && context.Items.Count > count)
            {
                var newItems = new ObjectElementCollection();
                if (count > 0)
                {
                    context.Items.Skip(Math.Max(0, context.Items.Count - count)).ForEach(i => newItems.Add(i));
                }
                context.Items = newItems;
            }
        }

        /// <summary>
        /// A negative index is treated as 0, an index past the end gives an empty list, and a count
        /// of 0 or less gives an empty list. Example: with 10 rows, index 8 and count 5 keep rows 8
        /// and 9.
        /// </summary>
        public void TakeRange(QueryListElementExecutionContext context, int index, int count)
        {
            context.CheckEditMode();

            if (index <= 0)
                index = 0;
            else if (index >= context.Items.Count)
            {
                // empty result
                context.Items = new ObjectElementCollection();
                return;
            }
            else if (index == 0 && count >= context.Items.Count)
                return; // whole list

            var newItems = new ObjectElementCollection();
            if (count > 0)
            {
                context.Items
                    .Skip(index)
                    .Take(count)
                    .ForEach(i => newItems.Add(i));
            }

            context.Items = newItems;
        }

        /// <summary>
        /// Keeps the first row of each distinct value in the column, in input order. An unknown
        /// column throws.
        /// </summary>
        public void RemoveDuplicates(QueryListElementExecutionContext context, string columnName)
        {
            context.CheckEditMode();

            var column = context.Columns.FirstOrDefault(c => c.Name.Equals(columnName));
            if (column == null)
                throw new ArgumentOutOfRangeException(nameof(columnName));

            GenericEqualityComparer<ObjectElement> comparer = new GenericEqualityComparer<ObjectElement>(x => x.Properties.FirstOrDefault(e => e.Name.Equals(columnName))?.Value);
            var newItems = new ObjectElementCollection();
            foreach (var item in context.Items.OfType<ObjectElement>().Distinct(comparer))
            {
                newItems.Add(item);
            }

            context.Items = newItems;
        }

        /// <summary>
        /// Keeps a row only when the script returns boolean true; null, a failed script, numbers
        /// and strings all drop the row.
        /// </summary>
        public void Filter(QueryListElementExecutionContext context, Closure closure)
        {
            context.CheckEditMode();

            var resultItems = new ObjectElementCollection();

            var itemList = context.Items.OfType<ObjectElement>().ToList();
            var itemIndex = 0;
            Scripting.ObjectElementUserData itemUserData = null;

            var parameterValues = context.Parameters.Values.ToArray();

            foreach (var item in itemList)
            {
                if (itemUserData == null)
                {
                    itemUserData = new Scripting.ObjectElementUserData(item);
                }
                else
                {
                    itemUserData.SetValue(item);
                }

                itemUserData.SetNeighborContext(itemList, itemIndex);

                var result = EvaluateRowScript(closure, itemUserData, itemIndex++, parameterValues, "filter", null);

                if (result is bool && (bool)result)
                {
                    resultItems.Add(item);
                }
            }

            context.Items = resultItems;
        }

        /// <summary>
        /// Keeps rows that pass every parsed filter, so filters combine with AND. Each side of a
        /// filter is either a row column parsed as a date-time or a "data."-prefixed global time
        /// element.
        /// </summary>
        public void FilterColumnsByDateTime(QueryListElementExecutionContext context, List<string> filters, bool ignoreTime = false)
        {
            context.CheckEditMode();

            if (filters != null && filters.Count > 0)
            {
                // The filter strings are joined with '|' and parsed as a single rule set.
                var parsedFilters = QueryListElementAppliedStepFilterByDateTimeColumnsRuleCollection.Parse(string.Join('|', filters), ignoreTime);

                var dateTimes = new Dictionary<string, DateTime>();

                var resultItems = new ObjectElementCollection();

                RuntimeApplication.Current.CheckAccess(RA.Data);
                var data = RuntimeApplication.Current.Data;

                // Default formats, tried in order, when a filter side gives no explicit format.
                var timeFormats = new[] { "yyyyMMdd", "yyyyMMddHHmm", "yyyyMMddHHmmss", "HHmm", "HHmmss" };

                foreach (var filter in parsedFilters)
                {
                    if (filter.Left.StartsWith("data."))
                    {
                        var name = filter.Left.Substring(5);
                        // Keyed by name and IgnoreTime, so the same element can be used both with
                        // and without truncation to the date.
                        var nameIgnoreTime = name + "|" + filter.IgnoreTime.ToString();
                        if (data.Elements[name] is TimeElement timeElementLeft && !dateTimes.ContainsKey(nameIgnoreTime))
                        {
                            dateTimes.Add(nameIgnoreTime, filter.IgnoreTime ? timeElementLeft.Time.Date : timeElementLeft.Time);
                        }
                    }

                    if (filter.Right.StartsWith("data."))
                    {
                        var name = filter.Right.Substring(5);
                        var nameIgnoreTime = name + "|" + filter.IgnoreTime.ToString();
                        if (data.Elements[name] is TimeElement timeElementRight && !dateTimes.ContainsKey(nameIgnoreTime))
                        {
                            dateTimes.Add(nameIgnoreTime, filter.IgnoreTime ? timeElementRight.Time.Date : timeElementRight.Time);
                        }
                    }
                }


                foreach (var item in context.Items.OfType<ObjectElement>())
                {
                    var include = true;

                    foreach (var filter in parsedFilters)
                    {
                        var leftDateFormats = filter.LeftFormat.IsNotNullOrEmpty() ? [filter.LeftFormat] : timeFormats;
                        DateTime leftDateTime = default;
                        if (filter.Left.StartsWith("data."))
                        {
                            var name = filter.Left.Substring(5);
                            // A "data." operand that is not a TimeElement was never stored, so
                            // this lookup throws.
                            leftDateTime = dateTimes[name + "|" + filter.IgnoreTime.ToString()];
                        }
                        else
                        {
                            var leftTimeString = item.Properties[filter.Left].Value as string;
                            // An unparseable or non-string cell excludes the row rather than
                            // failing the step.
                            if (leftTimeString != null && DateTime.TryParseExact(leftTimeString, leftDateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var leftTime))
                            {
                                leftDateTime = filter.IgnoreTime ? leftTime.Date : leftTime;
                            }
                            else
                            {
                                include = false;
                                break;
                            }
                        }

                        var rightDateFormats = filter.RightFormat.IsNotNullOrEmpty() ? [filter.RightFormat] : timeFormats;
                        DateTime rightDateTime = default;
                        if (filter.Right.StartsWith("data."))
                        {
                            var name = filter.Right.Substring(5);
                            rightDateTime = dateTimes[name + "|" + filter.IgnoreTime.ToString()];
                        }
                        else
                        {
                            var rightTimeString = item.Properties[filter.Right].Value as string;
                            if (rightTimeString != null && DateTime.TryParseExact(rightTimeString, rightDateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var rightTime))
                            {
                                rightDateTime = filter.IgnoreTime ? rightTime.Date : rightTime;
                            }
                            else
                            {
                                include = false;
                                break;
                            }
                        }

                        // A filter operator not in the list also excludes the row.
                        if (!(
                            (filter.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsOperators.LT && leftDateTime < rightDateTime) ||
                            (filter.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsOperators.LE && leftDateTime <= rightDateTime) ||
                            (filter.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsOperators.EQ && leftDateTime == rightDateTime) ||
                            (filter.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsOperators.GE && leftDateTime >= rightDateTime) ||
                            (filter.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsOperators.GT && leftDateTime > rightDateTime) ||
                            (filter.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsOperators.NE && leftDateTime != rightDateTime)
                            ))
                        {
                            include = false;
                            break;
                        }
                    }

                    if (include)
                    {
                        resultItems.Add(item);
                    }
                }

                context.Items = resultItems;
            }
        }

        /// <summary>
        /// A first group entry containing ';' switches to time-bucket aggregation. Otherwise rows
        /// are copied into instances of a runtime-built type and grouped with Dynamic LINQ selector
        /// strings.
        /// </summary>
        public void Aggregate(QueryListElementExecutionContext context, List<string> groups, List<string> functions)
        {
            context.CheckEditMode();

            if (groups?.Count > 0)
            {
                var aggregateParams = groups[0].Split(';');
                if(aggregateParams.Length > 1)
                {
                    AggregateTimeBased(context, aggregateParams, functions);
                    return;
                }
            }

                // Create group and select strings
                var (keySelector, resultSelector, columnMap) = CreateGroupSelectors(context, groups, functions);

            // The runtime type gets one property per context column, so selectors can refer to the
            // columns by name.
            var properties = DynamicLinqHelper.CreateDynamicPropertyListForColumns(context.Columns);

            var objectType = DynamicLinqHelper.CreateType(properties);
            var objectList = DynamicLinqHelper.CreateGenericInstance<IList>(typeof(List<>), [objectType]);
            context.Items.OfType<ObjectElement>().ForEach(item => objectList.Add(DynamicLinqHelper.CreateInstanceWithValues(objectType, item.Properties))).ToArray();

            var resultList = objectList
                .AsQueryable()
                .GroupBy(keySelector)
                .Select(resultSelector)
                .ToDynamicList();

            CreateAggregateResult(context, columnMap, resultList);
        }

        /// <summary>
        /// aggregateParams[0] names the time column used for sorting and bucketing.
        /// aggregateParams[1] selects the definition parameter whose JSON holds the interval, the
        /// start time and the date formats.
        /// </summary>
        private void AggregateTimeBased(QueryListElementExecutionContext context, string[] aggregateParams, List<string> functions)
        {
            var groupColumn = aggregateParams[0]; //necessary to sort data (also possibly used for calculations)
            var timeBasedParamName = aggregateParams[1]; //name to access target parameter for time based aggregates

            var scriptingIndex = 0;

            // Matches the first parameter whose name contains the given text, and throws if there
            // is none.
            var aggregationData =
                JsonConvert.DeserializeObject<QueryListElementTimeAggregationDefinition>(
                    Definition.Parameters.First(param => param.Name.Contains(timeBasedParamName)).Value);

            string intervalInSeconds;
            //Execite script value if required
            if (!String.IsNullOrEmpty(aggregationData.IntervalInSeconds) && ScriptHelper.ContainsCode(aggregationData.IntervalInSeconds))
            {
                // Each scripted value gets its own suffix, _1 then _2, so the two evaluations are
                // registered under different names.
                scriptingIndex++;
                intervalInSeconds = ScriptHelper.EvalText($"{timeBasedParamName}_{scriptingIndex}", aggregationData.IntervalInSeconds, true);
            }
            else
            {
                intervalInSeconds = aggregationData.IntervalInSeconds;
            }

            string startTimeString;
            //Execite script value if required
            if (!String.IsNullOrEmpty(aggregationData.StartTime) && ScriptHelper.ContainsCode(aggregationData.StartTime))
            {
                scriptingIndex++;
                startTimeString = ScriptHelper.EvalText($"{timeBasedParamName}_{scriptingIndex}", aggregationData.StartTime, true);
            }
            else
            {
                startTimeString = aggregationData.StartTime;
            }

            // The interval must be an integer number of seconds, or int.Parse throws.
            var intervalInt = int.Parse(intervalInSeconds);
            var inputFormat = aggregationData.InputDateFormat;
            var outputFormat = aggregationData.OutputDateFormat;

            var startTime = ParseDateTime(startTimeString, inputFormat);

            // Create group and select strings
            var groupings = new List<string> { groupColumn };
            var (keySelector, resultSelector, columnMap) = CreateGroupSelectors(context, groupings, functions);
            var properties = DynamicLinqHelper.CreateDynamicPropertyListForColumns(context.Columns);
            var objectType = DynamicLinqHelper.CreateType(properties);
            var objectList = DynamicLinqHelper.CreateGenericInstance<IList>(typeof(List<>), [objectType]);

            //retrieve column
            var parsedObjects = new List<(DateTime, ObjectElement)>();

            // Every row's time cell is cast to string, so the column must hold text.
            foreach (var element in context.Items)
            {
                // Convert date to right format
                var time = ParseDateTime((string)element.Properties[groupColumn].Value, inputFormat);

                // Rows before the start time are then dropped and the rest sorted, so each window
                // can be scanned forward.
                parsedObjects.Add((time, element));
            }

            // Sort by timestamp
            parsedObjects = parsedObjects
                .Where(a => a.Item1 >= startTime)
                .OrderBy(a => a.Item1).ToList();


            // Raise exception if all elements lie before the start date
            if (parsedObjects.Count == 0) throw new ArgumentException($"Start time ({startTimeString}) is greater than the highest '{groupColumn}' value.");

            // Compute all possible intervals
            var intervalStrings = GenerateAllIntervals(intervalInt, startTime, parsedObjects.Last().Item1);

            // Since timestamps are sorted we can skip all previous elements to save computing resources
            int currentElement = 0;

            // Save all timestamps which represent intervals without any element.
            // Empty results are added for them later ...
            var intervalsWithoutData = new List<DateTime>();

            // Sort
            for (int interval = 0; interval < intervalStrings.Count; interval++)
            {
                // Exit if last element was reached
                if (interval + 1 == intervalStrings.Count) break;

                // Read next interval borders (earliest and latest)
                var earliestInterval = intervalStrings[interval];
                // Example: a start of 10:00, an interval of 60 and a last row at 10:02:30 give the
                // boundaries 10:00, 10:01, 10:02, 10:03. Rows at 10:00:10 and 10:02:05 fill 10:00
                // and 10:02, leaving 10:01 empty.
                var latestInterval = intervalStrings[interval + 1];

                bool addedToInterval = false;

                // Iterate over elements and add to interval if it fits in
                for (int i = currentElement; i < parsedObjects.Count; i++)
                {
                    // The lower border is inclusive and the upper border exclusive, so a timestamp
                    // exactly on a border lands in the interval that starts there.
                    if (parsedObjects[i].Item1 >= earliestInterval && parsedObjects[i].Item1 < latestInterval)
                    {
                        // Update value
                        parsedObjects[i].Item2.Properties[groupColumn].Value = intervalStrings[interval].ToString(outputFormat);

                        // Update start point for next run
                        currentElement = i + 1;
                        addedToInterval = true;
                    }
                    else
                    {
                        // The rows are sorted, so the first row beyond the window ends the scan,
                        // and the next window continues from currentElement.
                        break;
                    }
                }

                // Add to list if its interval contains no data
                if (!addedToInterval) intervalsWithoutData.Add(earliestInterval);
            }

            // Retrieve properties for intervals with data, and use them to fill non-emtpy intervals
            parsedObjects.Select(a => a.Item2).OfType<ObjectElement>().ForEach(item => objectList.Add(DynamicLinqHelper.CreateInstanceWithValues(objectType, item.Properties))).ToArray();
            var resultList = objectList
                .AsQueryable()
                .GroupBy(keySelector)
                .Select(resultSelector)
                .ToDynamicList();

            // Take first result to extract its type
            var firstResult = resultList[0];
            var resultType = firstResult.GetType();

            // Insert empty entries for all groups with no data
            foreach (var group in intervalsWithoutData)
            {
                // Create emtpy result
                var emptyResult = Activator.CreateInstance(resultType);
                var groupValueProperty = resultType.GetProperty(groupColumn);
                groupValueProperty.SetValue(emptyResult, group.ToString(outputFormat));

                // Add to results
                resultList.Add(emptyResult);
            }

            // Sort on all first strings to make sure resultlist has correct order
            resultList = resultList.OrderBy(a => DateTime.ParseExact((string)((PropertyInfo)a.GetType().GetProperty(groupColumn)).GetValue(a), outputFormat, System.Globalization.CultureInfo.InvariantCulture)).ToList();

            CreateAggregateResult(context, columnMap, resultList);
        }

        /// <summary>
        /// Turns Dynamic LINQ results into the context's table, with one column per columnMap
        /// entry.
        /// </summary>
        private void CreateAggregateResult(QueryListElementExecutionContext context, Dictionary<string, ListElementColumnDataType> columnMap, List<dynamic> resultList)
        {
            var resultColumns = new ListElementColumnCollection();
            var resultItems = new ObjectElementCollection();

            foreach (var column in columnMap)
            {
                resultColumns.Add(new ListElementColumn()
                {
                    Name = column.Key,
                    ElementName = column.Key,
                    DataType = column.Value
                });
            }

            // Property lookups are taken from the first result only, on the basis that every
            // result shares its type.
            PropertyInfo[] resultProperties = new PropertyInfo[columnMap.Keys.Count];
            foreach (dynamic result in resultList)
            {
                var resultType = result.GetType();
                int rpIdx = 0;
                foreach (var c in columnMap.Keys)
                {
                    resultProperties[rpIdx++] = resultType.GetProperty(c);
                }

                break;
            }

            if (resultProperties.Length > 0)
            {
                foreach (dynamic result in resultList)
                {
                    var resultItem = new ObjectElement();

                    int propertyIndex = 0;
                    foreach (var c in columnMap.Keys)
                    {
                        var value = resultProperties[propertyIndex++].GetValue(result);
                        resultItem.Properties.Add(DataElement.Create(c, value));
                    }

                    resultItems.Add(resultItem);
                }
            }

            // GROUP BY with no results returns no data -> create dummy for generating interface
            if (resultItems.Count == 0)
            {
                var resultItem = new ObjectElement();

                foreach (var c in columnMap.Keys)
                {
                    var type = columnMap[c];

                    var defaultValue = type switch
                    {
                        ListElementColumnDataType.String => null,
                        ListElementColumnDataType.Number => (object)0,
                        ListElementColumnDataType.Boolean => (object)false,
                        _ => null
                    };

                    resultItem.Properties.Add(DataElement.Create(c, defaultValue));
                }

                resultItems.Add(resultItem);
            }

            context.Columns = resultColumns;
            context.Items = resultItems;
        }

        /// <summary>
        /// Builds the Dynamic LINQ key and result selectors and the output column types. Group
        /// columns keep their types, and every aggregate output is typed Number.
        /// </summary>
        private (string keySelector, string resultSelector, Dictionary<string, ListElementColumnDataType> columnMap) CreateGroupSelectors(QueryListElementExecutionContext context, List<string> groups, List<string> functions)
        {
            const string escapeStart = "@";
            const string escapeEnd = "";

            var columnMap = new Dictionary<string, ListElementColumnDataType>();
            var selectorList = new List<string>();
            if (groups != null)
            {
                foreach (var groupByColumnName in groups)
                {
                    var selectColumn = context.Columns[groupByColumnName];
                    if (selectColumn != null && !columnMap.ContainsKey(selectColumn.Name))
                        columnMap.Add(selectColumn.Name, selectColumn.DataType);
                }
            }

            if (functions != null)
            {
                foreach (var function in functions)
                {
                    // "Count|Rows" has two parts and gives "Count() as @Rows". "Sum|Total|Amount"
                    // has three parts and gives "Sum(@Amount) as @Total". Entries with any other
                    // part count are skipped.
                    var functionParts = function.Split('|', StringSplitOptions.RemoveEmptyEntries);

                    // for aggregate functions without column name
                    if (functionParts.Length == 2)
                    {
                        var newColumnName = functionParts[1];
                        selectorList.Add($"{functionParts[0]}() as {escapeStart}{newColumnName}{escapeEnd}");
                        if (!columnMap.ContainsKey(newColumnName))
                            columnMap.Add(newColumnName, ListElementColumnDataType.Number);
                    }

                    if (functionParts.Length != 3)
                        continue;
                    var selectColumnName = functionParts[1];

                    // Example: "DistCount|N|Customer" counts distinct Customer values into N.
                    if (functionParts[0] == "DistCount")
                    {
                        selectorList.Add($"Select({escapeStart}{functionParts[2]}{escapeEnd}).Distinct().Count() as {escapeStart}{selectColumnName}{escapeEnd}");
                    }
                    else
                    {
                        selectorList.Add($"{functionParts[0]}({escapeStart}{functionParts[2]}{escapeEnd}) as {escapeStart}{selectColumnName}{escapeEnd}");
                    }

                    if (!columnMap.ContainsKey(selectColumnName))
                        columnMap.Add(selectColumnName, ListElementColumnDataType.Number);
                }
            }

            string keySelector = null;
            string resultSelector = null;

            // Without groups, the constant key puts all rows into one group, giving a single
            // result row.
            if (groups.Count == 0 && selectorList.Count > 0)
            {
                keySelector = $"new (1 as ___Grp_1__)";
                resultSelector = $"new ({string.Join(", ", selectorList)})";
            }
            else if (groups.Count > 0 && selectorList.Count == 0)
            {
                // Example: the groups Region and City give the key "new (@Region, @City)" and the
                // result "new (Key.@Region, Key.@City)", one row per distinct combination.
                keySelector = $"new ({escapeStart}{string.Join($", {escapeStart}", groups)}{escapeEnd})";
                resultSelector = $"new (Key.{escapeStart}{string.Join($", Key.{escapeStart}", groups)}{escapeEnd})";
            }
            else if (groups.Count > 0 && selectorList.Count > 0)
            {
                keySelector = $"new ({escapeStart}{string.Join($", {escapeStart}", groups)}{escapeEnd})";
                resultSelector = $"new (Key.{escapeStart}{string.Join($", Key.{escapeStart}", groups)}{escapeEnd}, {string.Join(", ", selectorList)})";
            }

            // Neither groups nor functions leaves a selector unset, which is rejected here.
            if (keySelector == null || resultSelector == null)
                throw new InvalidOperationException("Aggregate step for dataflow '" + Name + "' is not correctly defined.");

            return (keySelector, resultSelector, columnMap);
        }

        /// <summary>
        /// Returns each boundary up to the end time, plus one more, so the last row always falls
        /// inside a window. Example: a start of 10:00, a step of 60 and an end of 10:01 give 10:00,
        /// 10:01, 10:02.
        /// </summary>
        private static List<DateTime> GenerateAllIntervals(int intervalInSeconds, DateTime startTime, DateTime endTime)
        {
            var timeSpans = new List<DateTime>();

            DateTime cur = startTime;
            while (cur <= endTime)
            {
                timeSpans.Add(cur);
                cur = cur.AddSeconds(intervalInSeconds);
            }

            timeSpans.Add(cur);

            return timeSpans;
        }

        private static DateTime ParseDateTime(string stringTime, string format)
        {
            // The null provider means the current culture is used for the exact parse.
            if (DateTime.TryParseExact(stringTime, format, null, System.Globalization.DateTimeStyles.None, out DateTime time))
            {
                return time;
            }
            else
            {
                // The fallback parses freely and then reformats with the given format and parses
                // again, so components the format lacks are dropped. For example, a format without
                // seconds zeroes them.
                var parsedDateTime = DateTime.Parse(stringTime);

                // Remove static format by formatting from string and back
                return DateTime.Parse(parsedDateTime.ToString(format));
            }
        }

        /// <summary>
        /// Adds a Number column with running totals of the target column, kept per value of the
        /// reference column when one is given. Example: the values 1, 2, 3 give 1, 3, 6. With
        /// references A, B, A they give 1, 2, 4.
        /// </summary>
        public void Accumulate(QueryListElementExecutionContext context, string targetColumnName, string accumulatedColumnName, string referenceColumnName = null)
        {
            context.CheckEditMode();

            var newColumn = new ListElementColumn()
            {
                Name = accumulatedColumnName,
                ElementName = accumulatedColumnName,
                DataType = ListElementColumnDataType.Number
            };
            context.Columns.Add(newColumn);

            bool isGroupMode = !string.IsNullOrEmpty(referenceColumnName);
            var groupSums = new Dictionary<string, double>();

            foreach (var item in context.Items.OfType<ObjectElement>())
            {
                // A missing reference cell or value falls into the "" group.
                string refValue = isGroupMode ? (item.Properties[referenceColumnName]?.Value?.ToString() ?? string.Empty) : string.Empty;

                double currentSum = groupSums.TryGetValue(refValue, out var runningSum) ? runningSum : 0.0;
                // The target value must be a boxed double, or the cast throws.
                double newSum = currentSum + (double)item.Properties[targetColumnName].Value;

                groupSums[refValue] = newSum;
                item.Properties.AddOrIgnore(DataElement.Create(newColumn.Name, newSum));
            }
        }

        /// <summary>
        /// Tries, in order: a DateTime value as is, the exact format with the invariant culture,
        /// the current culture, and the invariant culture. Null and blank give null.
        /// </summary>
        private static DateTime? ParseTimestamp(object value, string format)
        {
            if (value == null)
                return null;

            if (value is DateTime direct)
                return direct;

            var str = value.ToString();
            if (string.IsNullOrWhiteSpace(str))
                return null;

            if (!string.IsNullOrEmpty(format))
            {
                if (DateTime.TryParseExact(str, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var exact))
                    return exact;
            }

            if (DateTime.TryParse(str, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var current))
                return current;

            if (DateTime.TryParse(str, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var invariant))
                return invariant;

            return null;
        }

        /// <summary>
        /// Adds a Number column holding the seconds from each row's timestamp to the next parseable
        /// timestamp in its group. Example: 10:00:00, 10:00:30, 10:02:00 give 30, 90, 0.
        /// </summary>
        public void Duration(QueryListElementExecutionContext context, string timestampColumnName, string inputFormat, string newColumnName, string referenceColumnName = null, string endTimeSourceName = null)
        {
            context.CheckEditMode();

            var newColumn = new ListElementColumn()
            {
                Name = newColumnName,
                ElementName = newColumnName,
                DataType = ListElementColumnDataType.Number
            };
            context.Columns.Add(newColumn);

            bool isGroupMode = !string.IsNullOrEmpty(referenceColumnName);
            var previousTimes = new Dictionary<string, (DateTime Time, NumberElement Element)>();

            foreach (var item in context.Items.OfType<ObjectElement>())
            {
                // Each row starts at 0, and the value is filled in later when the next timestamp
                // is seen.
                var numberElement = new NumberElement() { Name = newColumn.Name, Value = 0.0 };

                item.Properties.AddOrIgnore(numberElement);
                var timestampValue = item.Properties[timestampColumnName]?.Value;

                // Rows with an unparseable timestamp keep 0 and do not break the chain for later
                // rows.
                var parsedTime = ParseTimestamp(timestampValue, inputFormat);
                if (parsedTime.HasValue)
                {
                    string refValue = isGroupMode ? (item.Properties[referenceColumnName]?.Value?.ToString() ?? string.Empty) : string.Empty;

                    if (previousTimes.TryGetValue(refValue, out var prev))
                    {
                        // The difference is written into the previous row's element through the
                        // stored reference. Math.Round rounds halves to even, so 2.5 seconds
                        // becomes 2.
                        prev.Element.Value = Math.Round((parsedTime.Value - prev.Time).TotalSeconds);
                    }

                    previousTimes[refValue] = (parsedTime.Value, numberElement);
                }
            }

            // The last row of each group otherwise stays 0. With a TimeElement end source, it gets
            // the seconds until that time.
            if (!string.IsNullOrEmpty(endTimeSourceName))
            {
                string sourceName = endTimeSourceName.StartsWith("data.") ? endTimeSourceName.Substring(5) : endTimeSourceName;
                RuntimeApplication.Current.CheckAccess(RA.Data);

                if (RuntimeApplication.Current.Data.Elements[sourceName] is TimeElement timeElement)
                {
                    foreach (var prev in previousTimes.Values)
                    {
                        prev.Element.Value = Math.Round((timeElement.Time - prev.Time).TotalSeconds);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the context's table with another list on the key columns. Nothing happens unless
        /// at least one left key names an existing column.
        /// </summary>
        public void Join(QueryListElementExecutionContext context, QueryListElementAppliedStepJoinTypes joinType, IListElement list, List<string> leftKeyColumnNames, List<string> rightKeyColumnNames, List<string> shownJoinedColumnsList = null)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, leftKeyColumnNames, out _))
            {
                // The original column names are captured before the join, so those columns are
                // never removed below.
                var columnNames = new HashSet<string>(context.Columns.Select(c => c.Name));
                ListElement joinedList = null;
                if (joinType == QueryListElementAppliedStepJoinTypes.InnerJoin)
                {
                    // The other list is passed through an as-cast, so a list that is not a
                    // ListElement arrives as null.
                    joinedList = JoinHelper.InnerJoin(context.Columns, context.Items, list as ListElement, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
                }
                else if (joinType == QueryListElementAppliedStepJoinTypes.FullJoin)
                {
                    joinedList = JoinHelper.FullJoin(context.Columns, context.Items, list as ListElement, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
                }
                else if (joinType == QueryListElementAppliedStepJoinTypes.LeftJoin)
                {
                    joinedList = JoinHelper.LeftJoin(context.Columns, context.Items, list as ListElement, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
                }
                else if (joinType == QueryListElementAppliedStepJoinTypes.RightJoin)
                {
                    joinedList = JoinHelper.RightJoin(context.Columns, context.Items, list as ListElement, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
                }
                else
                    throw new InvalidOperationException($"The join type '{joinType}' is currently not supported.");

                // The joined columns and rows are moved into the context. If
                // shownJoinedColumnsList is non-empty, joined-in columns not listed there are
                // removed.
                if (joinedList != null)
                {
                    context.Columns = joinedList.Columns;
                    context.Items = joinedList.Items;

                    // Release
                    joinedList.Items = null;

                    // Remove other columns that shall not be shown
                    if (shownJoinedColumnsList != null && shownJoinedColumnsList.Count > 0)
                    {

                        var columnsToRemove = new List<string>();

                        foreach (var column in joinedList.Columns)
                        {
                            if (!columnNames.Contains(column.Name) && !shownJoinedColumnsList.Contains(column.Name))
                            {
                                columnsToRemove.Add(column.Name);
                            }
                        }

                        RemoveColumn(context, columnsToRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the other list's rows. Only columns matching in both name and type are copied,
        /// and other cells keep the defaults from CreateObjectElement. A null list adds nothing,
        /// while an empty match still adds default rows.
        /// </summary>
        public void Union(QueryListElementExecutionContext context, IListElement list)
        {
            context.CheckEditMode();

            var columns = list?.Columns?.Where(c => context.Columns.Any(i => i.Name.Equals(c.Name) && i.DataType == c.DataType)).ToArray();

            if (columns != null)
            {
                foreach (var item in list.Items.OfType<ObjectElement>())
                {
                    var objectElement = context.Columns.CreateObjectElement();
                    foreach (var column in columns)
                    {
                        objectElement.Properties[column.Name].Value = item.Properties[column.Name].Value;
                    }

                    context.Items.Add(objectElement);
                }
            }
        }

        /// <summary>
        /// Sorts by the listed columns in order, the first as the primary key. Missing or
        /// non-Descending entries in sortOrders sort ascending.
        /// </summary>
        public void Sort(QueryListElementExecutionContext context, List<string> columnNames, List<ListElementColumnSortOrders> sortOrders)
        {
            context.CheckEditMode();

            if (TryGetRelevantColumns(context, columnNames, out var columns))
            {
                sortOrders = sortOrders ?? new List<ListElementColumnSortOrders>();

                var resultItems = context.Items.OfType<ObjectElement>() as IEnumerable<ObjectElement>;
                for (var columnIdx = 0; columnIdx < columns.Count; columnIdx++)
                {
                    var column = columns[columnIdx];
                    var sortOrder = (columnIdx < sortOrders.Count && sortOrders[columnIdx] == ListElementColumnSortOrders.Descending) ? ListElementColumnSortOrders.Descending : ListElementColumnSortOrders.Ascending;

                    // After the first key the sequence is ordered, so later keys use ThenBy and
                    // keep the earlier order.
                    if (resultItems is IOrderedEnumerable<ObjectElement> orderedItems)
                    {
                        // The key is the cell element itself, so the order follows the default
                        // comparer of the element types.
                        resultItems = sortOrder == ListElementColumnSortOrders.Ascending ? orderedItems.ThenBy(e => e.Properties[column.Name]) : orderedItems.ThenByDescending(e => e.Properties[column.Name]);
                    }
                    else
                        resultItems = sortOrder == ListElementColumnSortOrders.Ascending ? resultItems.OrderBy(e => e.Properties[column.Name]) : resultItems.OrderByDescending(e => e.Properties[column.Name]);
                }

                var newItems = new ObjectElementCollection();

                resultItems.ForEach(item => newItems.Add(item));

                context.Items = newItems;
            }
        }

        #region Parse Json and Xml
        /// <summary>
        /// A scripted jPath is evaluated synchronously, so the columns and items are set before
        /// the method returns.
        /// </summary>
        public void ParseTableFromJson(QueryListElementExecutionContext context, string columnName, int rowIndex, string newColumnsVarName, string jPath, int skipRows, int maxItems = 50, bool useFullPath = false)
        {
            // Replaces the whole table with rows parsed from one JSON cell. The new column layout
            // is read from a JSON variable in the definition.
            context.CheckEditMode();

            var newColumns = Definition.Variables.GetJsonVariable(newColumnsVarName)?.Value ?? string.Empty;

            // An empty column name or a negative row index leaves the table unchanged.
            if (string.IsNullOrEmpty(columnName) || rowIndex < 0)
                return;

            var cellContent = context.Items[rowIndex]?.Properties[columnName].Value as string;
            var tableProps = JsonHelper.DeserializeObject<ListElementColumnCollection>(newColumns);

            // A jPath starting with "#{" is evaluated as script text first; the third argument is
            // true when it also contains "#[".
            if (jPath.IsNotNullOrEmpty() && jPath.StartsWith("#{"))
            {
                var type = GetType();
                var pathBase = $"{type.Name}/{Name}/ParseTableFromJson";
                jPath = ScriptHelper.EvalText(pathBase, jPath, jPath.Contains("#["));
            }

            var items = JsonDataHelper.ParseTableFromJson(tableProps, cellContent, jPath, skipRows, maxItems, useFullPath);

            context.Columns = tableProps;
            context.Items = items;
        }

        public void ParseTableFromXml(QueryListElementExecutionContext context, string columnName, int rowIndex, string xPath, string newColumnsVarName, int maxItems = 50)
        {
            // Works like ParseTableFromJson but reads XML with an xPath, which is never
            // script-evaluated.
            context.CheckEditMode();

            var newColumns = Definition.Variables.GetJsonVariable(newColumnsVarName)?.Value ?? string.Empty;

            // An empty column name or a negative row index leaves the table unchanged.
            if (string.IsNullOrEmpty(columnName) || rowIndex < 0)
                return;

            var cellContent = context.Items[rowIndex]?.Properties[columnName].Value as string;
            var tableProps = JsonHelper.DeserializeObject<ListElementColumnCollection>(newColumns);

            var items = XmlDataHelper.ParseTableFromXml(tableProps, cellContent, xPath, maxItems);

            context.Columns = tableProps;
            context.Items = items;
        }

        #endregion

        #endregion

        #region Load & Save

        /// <summary>
        /// Reads Definition and Parameters from child elements matched by exact local name; other
        /// children are left to the base class.
        /// </summary>
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var prop in element.Elements())
            {
                if (prop.Name.LocalName.Equals("Definition", StringComparison.Ordinal))
                    Definition = QueryListElementDefiniton.FromXml(prop);
                else if (prop.Name.LocalName.Equals("Parameters", StringComparison.Ordinal))
                    ParameterDefinitions = QueryListElementParameterDefinitionCollection.FromXml(prop);
            }

            // Guarantees a non-null collection when the XML has no Parameters element.
            if (ParameterDefinitions == null)
                ParameterDefinitions = new QueryListElementParameterDefinitionCollection();
        }

        public static QueryListElement FromXml(XElement element)
        {
            // Fills a new instance through the generic loader, using "QueryList" as the element
            // name.
            return FromXml<QueryListElement>(new QueryListElement(), element, "QueryList");
        }

        /// <summary>
        /// Starts with an empty Source and Script, which Validate rejects until Source is set.
        /// </summary>
        public static QueryListElement Create(string name)
        {
            return new QueryListElement()
            {
                Name = name.GetOrThrowIfNullOrWhiteSpace(nameof(name)),
                Definition = new QueryListElementDefiniton()
                {
                    Source = string.Empty,
                    Script = string.Empty
                }
            };
        }

        /// <summary>
        /// Definition.Source is comma-separated, so "A,B" gives {A:false, B:false}. Entries are not
        /// trimmed, and a repeated name makes Dictionary.Add throw.
        /// </summary>
        private void SetupUsedSourcesLoadLogic(Data data)
        {
            _usedSourcesLoadedMap = new Dictionary<string, bool>();
            Definition.Source.Split(',', StringSplitOptions.RemoveEmptyEntries).ForEach(s => _usedSourcesLoadedMap.Add(s, false));

            foreach (var s in _usedSourcesLoadedMap.ToArray())
            {
                // Non-reloadable sources never report a load, so they count as loaded immediately.
                if (!data.Elements[s.Key].IsReloadable())
                    _usedSourcesLoadedMap[s.Key] = true;
            }

            CheckUsedSourcesLoadStatus();
        }

        /// <summary>
        /// Names outside the map are ignored; a known name marks that source loaded and checks
        /// whether all are done.
        /// </summary>
        private void CheckUsedSourcesLoadStatus(string propertyName)
        {
            if (_usedSourcesLoadedMap.ContainsKey(propertyName))
            {
                _usedSourcesLoadedMap[propertyName] = true;
                CheckUsedSourcesLoadStatus();
            }
        }

        /// <summary>
        /// An empty map counts as fully loaded, and TrySetResult ignores repeat completions.
        /// </summary>
        private void CheckUsedSourcesLoadStatus()
        {
            if (!_usedSourcesLoadedMap.Values.Any(s => !s))
            {
                _usedSourcesLoaded = true;
                _usedSourcesLoadedTCS.TrySetResult();
            }
        }

        /// <summary>
        /// The element is disabled while any used source that is a reloadable list is disabled, and
        /// enabled otherwise.
        /// </summary>
        private void UpdateEnabledStatusBySources()
        {
            RuntimeApplication.Current.CheckAccess(RA.Data);
            var elements = RuntimeApplication.Current.Data.Elements;
            foreach (var s in _usedSourcesLoadedMap.Keys)
            {
                if (elements[s] is ReloadableListElement uselist && !uselist.IsEnabled)
                {
                    IsEnabled = false;
                    return;
                }
            }

            IsEnabled = true;
        }

        #endregion

        #region Helper methods

        private bool TryGetRelevantColumns(QueryListElementExecutionContext context, string columnName, out ListElementColumn column)
        {
            // Single-name form of the lookup below; the column is null when the name is blank or
            // unknown.
            return (column = TryGetRelevantColumns(context, [columnName], out var columns) ? columns[0] : null) != null;
        }

        /// <summary>
        /// Blank and unknown names are skipped and repeats are dropped, and the columns keep the
        /// order the names were given in.
        /// </summary>
        private bool TryGetRelevantColumns(QueryListElementExecutionContext context, List<string> columnNames, out List<ListElementColumn> columns)
        {
            columns = new List<ListElementColumn>();
            if ((columnNames?.Count ?? 0) > 0)
            {
                foreach (var cn in columnNames.Where(n => !n.IsNullOrWhiteSpace()))
                {
                    var column = context.Columns[cn];
                    if (column != null && !columns.Contains(column))
                        columns.Add(column);
                }
            }
            return columns.Count > 0;
        }

        /// <summary>
        /// Keeps only names accepted by IsValidColumnName, and returns false when none remain.
        /// </summary>
        private bool TryGetValidColumnNames(List<string> columnNames, out List<string> validColumnNames)
        {
            if ((columnNames?.Count ?? 0) > 0)
            {
                validColumnNames = columnNames.Where(n => DataSourceHelper.IsValidColumnName(n)).ToList();
            }
            else
                validColumnNames = new List<string>();

            return validColumnNames.Count > 0;
        }

        /// <summary>
        /// Runs only when the format parses to a converter of one of the allowed types and at least
        /// one listed column exists. Only StringElement cells holding text are converted in place.
        /// </summary>
        private void Format(QueryListElementExecutionContext context, List<string> columnNames, string format, params FormatConverterTypes[] types)
        {
            context.CheckEditMode();

            if (format.IsNotNullOrEmpty())
            {
                var converter = FormatConverter.Parse(format);
                if (converter != null && types.Contains(converter.Type) && TryGetRelevantColumns(context, columnNames, out var columns))
                {
                    foreach (var item in context.Items.OfType<ObjectElement>())
                    {
                        foreach (var column in columns)
                        {
                            var element = item.Properties[column.Name];
                            if (element is StringElement)
                            {
                                if (element.Value is string value && value != null)
                                    element.Value = converter.Convert(value);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
