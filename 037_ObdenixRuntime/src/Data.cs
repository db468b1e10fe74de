/*
 * Holds a set of named data elements, builds them from XML and routes each element's change
 * notifications onward. FromXml creates the instance and seeds savable variables and static lists
 * from stored database values. AddOrIgnore and AddOrUpdate attach OnElementChanged to added
 * elements. That handler records session events, applies conditional formatting, saves and
 * publishes the element, re-raises the change and then runs the element's Refreshed script.
 * Refreshed scripts are gated per element name by a WaitQueueLock in a shared dictionary, which
 * CleanupAsync disposes while it cleans up every element.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Data;
using Obdenix.Common.DataReload;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Runtime.SessionRecording;

namespace Obdenix.Runtime;

/// <summary>
/// Is itself a data element and exposes its child elements through ICustomTypeDescriptor, so
/// descriptor-based consumers see one property per child element.
/// </summary>
public class Data : DataElement, ICustomTypeDescriptor, IDataContainer
{
    /// <summary>
    /// Capacity given to every WaitQueueLock created here; a wait beyond it fails with
    /// WaitQueueFullException, which is logged as an error.
    /// </summary>
    private const int WaitQueueLength = 20;

    /// <summary>
    /// One lock per element name, created on first suppression or wait and disposed and cleared in
    /// CleanupAsync. Keys use the dictionary's default case-sensitive comparison, unlike the
    /// case-insensitive indexer below.
    /// </summary>
    private readonly ConcurrentDictionary<string, WaitQueueLock> _eventRefreshedSuppressionList =
        new ConcurrentDictionary<string, WaitQueueLock>();

    public DataElementCollection Elements { get; set; } = new DataElementCollection();

    /// <summary>
    /// Returns null when no element matches; if names differ only by case, the first one in
    /// collection order wins.
    /// </summary>
    public DataElement this[string name] =>
        Elements.FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Sets the name's queue to blocked, so later waits fail and no Refreshed script runs until
    /// ActivateRefreshedEventFor clears the flag; empty names are ignored.
    /// </summary>
    public void SuppressRefreshedEventFor(string name)
    {
        if (name.IsNullOrEmpty())
            return;

        _eventRefreshedSuppressionList.TryGetValue(name, out var waitQueueLock);
        if (waitQueueLock is null)
        {
            // Created here so the block is already in place before the first wait for this name.
            waitQueueLock = new WaitQueueLock(WaitQueueLength);
            _eventRefreshedSuppressionList.TryAdd(name, waitQueueLock);
        }

        waitQueueLock.BlockQueue = true;
    }

    /// <summary>
    /// Returns true once the caller holds the name's lock. Returns false for an empty name, a
    /// blocked or full queue, or any other failure, logging each case. Both callers here release in
    /// a finally block whatever the result.
    /// </summary>
    public async Task<bool> WaitForRefreshedEventAsync(string name)
    {
        if (!name.IsNullOrEmpty())
        {

            //Add name to list if not already exists
            _eventRefreshedSuppressionList.TryAdd(name, new WaitQueueLock(WaitQueueLength));

            // Read back from the dictionary so that, if another caller added a lock first, that
            // shared lock is the one awaited.
            var waitQueueLock = _eventRefreshedSuppressionList[name];
            if (waitQueueLock != null)
            {
                try
                {
                    // ConfigureAwait(false) because nothing after the wait needs the caller's
                    // context.
                    await waitQueueLock.WaitAsync().ConfigureAwait(false);
                    return true;
                }
                catch (WaitQueueBlockedException)
                {
                    Log.Warning("Refreshed Event suppressed for " + name + ".");
                }
                catch (WaitQueueFullException)
                {
                    Log.Error($"Refreshed Event cannot be executed for {name}, since the queue of {waitQueueLock.WaitQueueLength} waiting refreshed events is full for this element. Try shorten the duration of the refreshed event.");
                }                
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

            }
        }

        return false;
    }

    /// <summary>
    /// Clears the block set by SuppressRefreshedEventFor; an unknown name is ignored and no lock is
    /// created for it.
    /// </summary>
    public void ActivateRefreshedEventFor(string name)
    {
        if (name.IsNullOrEmpty()) return;

        _eventRefreshedSuppressionList.TryGetValue(name, out var waitQueueLock);
        if (waitQueueLock != null)
        {
            waitQueueLock.BlockQueue = false;
        }
    }

    /// <summary>
    /// Releases the name's lock after a wait. An unknown name, for example after CleanupAsync
    /// cleared the dictionary, is only logged at verbose level.
    /// </summary>
    public void ReleaseRefreshedEvent(string name)
    {
        
        if (!name.IsNullOrEmpty())
        {
            if (_eventRefreshedSuppressionList.ContainsKey(name))
            {
                var waitQueueLock = _eventRefreshedSuppressionList[name];
                if (waitQueueLock != null)
                {
                    waitQueueLock.Release();
                }
            }
            else
            {
                Log.Verbose("ReleaseRefreshedEvent could not find key: " + name);
            }
        }
    }

    /// <summary>
    /// Same as the three-argument overload with PropertyChanged raised.
    /// </summary>
    public async void ReportChangesFor(string name, bool raiseRefreshedEvent)
    {
        ReportChangesFor(name, raiseRefreshedEvent, true);
    }

    /// <summary>
    /// Reports a change for the named element without a property change from the element itself. It
    /// saves and publishes the element, optionally runs its Refreshed script with null event args
    /// under the name's lock, then optionally raises PropertyChanged. An unknown name does nothing.
    /// </summary>
    public async void ReportChangesFor(string name, bool raiseRefreshedEvent, bool raisePropertyChangedEvent)
    {
        var dataElement = this[name];
        if (dataElement == null)
            return;

        dataElement.SaveToDatabaseIfPossible();
        dataElement.PublishToHubMQTTIfPossible();

        if (raiseRefreshedEvent)
        {
            try
            {
                if (await WaitForRefreshedEventAsync(dataElement.Name).ConfigureAwait(true))
                {
                    await dataElement.ExecuteEventScript("Refreshed", null).ConfigureAwait(true);
                }
            }
            finally
            {
                // Runs whether the wait succeeded, failed or the script threw.
                ReleaseRefreshedEvent(dataElement.Name);
            }
        }


        if (raisePropertyChangedEvent)
            RaisePropertyChanged(dataElement.Name, true);
    }

    /// <summary>
    /// Selects query lists whose Definition.Source, split on commas, contains the name exactly and
    /// that are currently in ReloadPause. Matching is case-sensitive with no trimming, so "A,,B"
    /// matches "B", but "A, B" yields " B" and does not.
    /// </summary>
    public IList<QueryListElement> GetQueryListElementsDependingOn(string name)
    {
        return Elements.OfType<QueryListElement>()
            .Where(q =>
            {
                // A null definition or source gives an empty array; the Definition null check
                // below then excludes such queries anyway.
                var sources = q.Definition?.Source?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
                return q.Definition != null && ((ReadOnlySpan<string>)sources).Contains(name) &&
                       q.ReloadState == ReloadState.ReloadPause; 
            }).ToList();
    }

    public void ReloadQueryListElementsDependingOn(string name)
    {
        var queries = GetQueryListElementsDependingOn(name);

        ReloadQueryListElements(queries);
    }

    /// <summary>
    /// Starts ReloadAsync for each enabled query without awaiting it, so this returns before any
    /// reload finishes; a null list does nothing.
    /// </summary>
    public void ReloadQueryListElements(IList<QueryListElement> queries)
    {
        if (queries != null)
        {
            foreach (var element in queries)
            {
                if (element.IsEnabled)
                {
                    element.ReloadAsync();
                }
            }
        }
    }



    /// <summary>
    /// Subscribes OnElementChanged to the passed element whatever the collection's result.
    /// </summary>
    public bool AddOrIgnore(DataElement dataElement)
    {
        var success = Elements.AddOrIgnore(dataElement);

        dataElement.PropertyChanged += OnElementChanged;
        return success;
    }

    /// <summary>
    /// Subscribes only when the collection reports success.
    /// </summary>
    public bool AddOrUpdate(DataElement dataElement)
    {
        var success = Elements.AddOrUpdate(dataElement);

        if (success)
            dataElement.PropertyChanged += OnElementChanged;

        return success;
    }


    /// <summary>
    /// Unsubscribes before removing so the removed element's later changes stop reaching this
    /// container. Then raises PropertyChanged for the name so listeners see it go. Returns null
    /// when no element matches.
    /// </summary>
    public DataElement Remove(string name)
    {
        var item = this[name];
        if (item != null)
        {
            item.PropertyChanged -= OnElementChanged;
            Elements.Remove(item);

            RaisePropertyChanged(item.Name, true);
        }

        return item;
    }

    /// <summary>
    /// Goes through the collection's string indexer, not this class's case-insensitive indexer.
    /// </summary>
    public DataElement GetDataElement(string name)
    {
        return Elements[name];
    }

    /// <summary>
    /// A string element accepts any value as its ToString, with null staying null. A number element
    /// accepts only a boxed double and a boolean element only a bool. Other element types throw
    /// InvalidOperationException, and an unknown name does nothing. For example, an int 5 for a
    /// number element throws ArgumentException, because the check is for double.
    /// </summary>
    public void SetDataElement(string name, object value)
    {
        var element = this[name];
        if (element != null)
        {
            if (element is StringElement)
                element.SetValue(value?.ToString());

            else if (element is NumberElement)
            {
                if (value is double)
                    element.SetValue(value);
                else
                    throw new ArgumentException("Parameter value must be of type string to support binding.");
            }

            else if (element is BooleanElement)
            {
                if (value is bool)
                    element.SetValue(value);
                else
                    throw new ArgumentException("Parameter value must be of type boolean to support binding.");
            }
            else
                throw new InvalidOperationException("Unable to set value for data element type '" +
                                                    element.GetType().Name + "'.");
        }
    }

    /// <summary>
    /// These descriptor members return null, empty collections or a plain TypeConverter; only the
    /// property members below describe the elements.
    /// </summary>
    public AttributeCollection GetAttributes()
    {
        return null;
    }

    public string GetClassName()
    {
        return null;
    }

    public string GetComponentName()
    {
        return null;
    }

    public TypeConverter GetConverter()
    {
        return new TypeConverter();
    }

    public EventDescriptor GetDefaultEvent()
    {
        return null;
    }

    public PropertyDescriptor GetDefaultProperty()
    {
        return null;
    }

    public object GetEditor(Type editorBaseType)
    {
        return null;
    }

    public EventDescriptorCollection GetEvents()
    {
        return EventDescriptorCollection.Empty;
    }

    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
        return EventDescriptorCollection.Empty;
    }

    public object GetPropertyOwner(PropertyDescriptor pd)
    {
        return null;
    }

    public PropertyDescriptorCollection GetProperties()
    {
        // An empty filter means all elements are described.
        return GetProperties(new Attribute[] { });
    }

    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
        // Any attribute filter yields no properties. Otherwise there is one descriptor per element
        // in collection order, each tied to this instance's runtime type.
        if (attributes != null && attributes.Length > 0)
            return PropertyDescriptorCollection.Empty;

        var elementDescriptors = new DataElementPropertyDescriptor[Elements.Count];
        for (var i = 0; i < Elements.Count; i++)
            elementDescriptors[i] = new DataElementPropertyDescriptor(GetType(), Elements[i]);
        PropertyDescriptor[] descriptors = elementDescriptors;
        return new PropertyDescriptorCollection(descriptors);
    }

    /// <summary>
    /// Calls each element's Setup in collection order.
    /// </summary>
    public void Setup()
    {
        foreach (var item in Elements)
            item.Setup();
    }

    public async Task CleanupAsync()
    {
        // Every element is marked before any cleanup starts.
        foreach (var item in Elements)
            item.MarkCleanedUp();

        // Starts every element's CleanupAsync at once, keyed by element name so a failure can be
        // logged per element.
        var taskMap = Elements.ToDictionary(s => s.Name, s => s.CleanupAsync());
        // Locks are disposed while the cleanups run; because the dictionary is then cleared, a
        // later wait creates a fresh lock.
        foreach (var item in _eventRefreshedSuppressionList)
            item.Value.Dispose();

        _eventRefreshedSuppressionList.Clear();

        try
        {
            // WhenAll rethrows only one failure, so the catch walks every task and logs each
            // faulted one.
            await Task.WhenAll(taskMap.Values);
        }
        catch
        {
            foreach (var item in taskMap)
            {
                var name = item.Key;
                var task = item.Value;

                if (task.IsFaulted)
                {
                    // GetBaseException unwraps the AggregateException to the innermost error.
                    var error = task.Exception.GetBaseException();
                    Log.Error("Error to cleanup the data source '" + name + "'.", error);
                }
            }
        }
    }

    /// <summary>
    ///     Records one session-timeline data source change, subject to a per-source throttle.
    ///     Variable values pass through <see cref="SessionRedactor.IsSensitiveName" />;
    ///     list payloads record row counts only.
    /// </summary>
    private static void RecordElementChanged(DataElement dataElement)
    {
        // A reloadable list is recorded only after a completed initial or regular reload, not in
        // any other reload state.
        if (dataElement is ReloadableListElement reloadableListElement &&
            (reloadableListElement.ReloadState is not (ReloadState.InitialReloadExecuted or ReloadState.ReloadExecuted)))
            return;

        // Only lists and upload-defined variables are recorded; any other element returns here.
        if (dataElement is not (ListElement or IUploadDefinedVariable))
            return;

        // Throttled per element name to one second; the event itself is built by the callback
        // passed to the recorder.
        SessionRecorder.RecordThrottled("data:" + dataElement.Name, TimeSpan.FromSeconds(1), () =>
        {
            // Arms are tested in order; anything not matched as a list is reported as a variable
            // change.
            var kind = dataElement switch
            {
                ReloadableListElement => "Data pushed",
                ListElement => "List changed",
                _ => "Variable changed"
            };

            var evt = new SessionEvent
            {
                Category = SessionEventCategory.DataSource,
                Name = kind,
                DataSource = dataElement.Name,
                ComponentType = dataElement.GetType().Name
            };

            // Lists record only their row count, null when Items is null. Other values become ***
            // for sensitive names or are formatted with the invariant culture, so 1.5 is recorded
            // as "1.5" in any locale.
            if (dataElement is ListElement list)
                evt.RowCount = list.Items?.Count;
            else
                evt.After = SessionRedactor.IsSensitiveName(dataElement.Name)
                    ? "***"
                    : Convert.ToString(dataElement.Value, System.Globalization.CultureInfo.InvariantCulture);

            return evt;
        });
    }

    /// <summary>
    /// Both flags default to true and are overridden only by typed args. Senders that are not data
    /// elements are ignored.
    /// </summary>
    protected async void OnElementChanged(object sender, PropertyChangedEventArgs e)
    {
        var hasChanges = true;
        var triggerRefresh = true;
        if (e is DataElementPropertyChangedEventArgs args)
        {
            hasChanges = args.HasChanges;
            triggerRefresh = args.TriggerRefreshScript;
        }

        if (sender is DataElement dataElement)
        {
            // Session events are recorded only for real changes while recording is active.
            if (hasChanges && SessionRecorder.IsRecording)
                RecordElementChanged(dataElement);

            RuntimeApplication.Current.CheckAccess(false, RA.ConditionalFormatting);
            // Conditional formatting rules for this data source go through an optional callback,
            // skipped when it is null.
            RuntimeApplication.Current.ApplyRulesByChangedDatasourceForConditionalFormattingAction?.Invoke(
                dataElement.Name);

            dataElement.SaveToDatabaseIfPossible();
            dataElement.PublishToHubMQTTIfPossible();


            // Typed args are forwarded as they are, so HasChanges and TriggerRefreshScript reach
            // this container's listeners.
            if (e is DataElementPropertyChangedEventArgs typedArgs)
                RaisePropertyChanged(typedArgs);
            else
                RaisePropertyChanged(e.PropertyName, true);

            // The Refreshed script runs only when the changed property name equals the element's
            // name and at least one flag is set. A change with HasChanges and TriggerRefreshScript
            // both false skips it.
            if (e.PropertyName.Equals(dataElement.Name) && (hasChanges || triggerRefresh))
                try
                {
                    if (await WaitForRefreshedEventAsync(dataElement.Name).ConfigureAwait(true))
                    {
                        await dataElement.ExecuteEventScript("Refreshed", e).ConfigureAwait(true);
                    }
                }
                finally
                {
                    ReleaseRefreshedEvent(dataElement.Name);
                }
        }
    }

    /// <summary>
    /// Maps each child's local name to an element factory and adds the results with AddOrIgnore, so
    /// a duplicate name keeps the first element. Only string, number, boolean and static list
    /// elements are seeded from saved database values.
    /// </summary>
    public static Data FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid(nameof(Data));

        var instance = new Data();

        foreach (var childElement in element.Elements())
        {
            if (childElement.Name.LocalName.Equals("String") ||
                childElement.Name.LocalName.Equals("ObdenixString"))
                instance.AddOrIgnore(UpdateWithSavedDatabaseValueIfAvailable(ObdenixStringElement.FromXml(childElement)));

            else if (childElement.Name.LocalName.Equals("Number") ||
                     childElement.Name.LocalName.Equals("ObdenixNumber") ||
                     childElement.Name.LocalName.Equals("Integer") ||
                     childElement.Name.LocalName.Equals("Double"))
                instance.AddOrIgnore(UpdateWithSavedDatabaseValueIfAvailable(ObdenixNumberElement.FromXml(childElement)));

            else if (childElement.Name.LocalName.Equals("Boolean") ||
                     childElement.Name.LocalName.Equals("ObdenixBoolean"))
                instance.AddOrIgnore(UpdateWithSavedDatabaseValueIfAvailable(ObdenixBooleanElement.FromXml(childElement)));

            else if (childElement.Name.LocalName.Equals("Object"))
                instance.AddOrIgnore(ObjectElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("Time"))
                instance.AddOrIgnore(TimeElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("List") ||
                     childElement.Name.LocalName.Equals("ObdenixList"))
                instance.AddOrIgnore(UpdateWithSavedDatabaseValueIfAvailable(ObdenixListElement.FromXml(childElement)));

            else if (childElement.Name.LocalName.Equals("ObdenixDsList"))
                instance.AddOrIgnore(ObdenixDsListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("ObdenixHUBDsList"))
                instance.AddOrIgnore(ObdenixHUBDsListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("ObdenixHUBFilesList"))
                instance.AddOrIgnore(ObdenixHUBFilesListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("FeedList"))
                instance.AddOrIgnore(FeedListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("XmlList"))
                instance.AddOrIgnore(XmlListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("LuaScriptList"))
                instance.AddOrIgnore(LuaScriptListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("CsvList"))
                instance.AddOrIgnore(CsvListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("NetworkFilesList"))
                instance.AddOrIgnore(NetworkFilesListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("BacNetList"))
                instance.AddOrIgnore(BacNetListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("ODataList"))
                instance.AddOrIgnore(ODataListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("JSonList"))
                instance.AddOrIgnore(JsonListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("ExcelList"))
                instance.AddOrIgnore(ExcelListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("GoogleSpreadsheet"))
                instance.AddOrIgnore(GoogleSpreadsheetElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("GoogleSpreadsheet2"))
                instance.AddOrIgnore(GoogleSpreadsheet2Element.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("WebpageList"))
                instance.AddOrIgnore(WebpageListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("OracleList"))
                instance.AddOrIgnore(OracleListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("GenericOdbcList"))
                instance.AddOrIgnore(GenericOdbcListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("SapList"))
                instance.AddOrIgnore(SapListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("SqlServerNativeList"))
                instance.AddOrIgnore(SqlServerNativeListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("OpcUaList"))
                instance.AddOrIgnore(OpcUaListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("S7List"))
                instance.AddOrIgnore(S7ListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("ModbusList"))
                instance.AddOrIgnore(ModbusListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("MitsubishiList"))
                instance.AddOrIgnore(Mitsubishi.MitsubishiListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("BeckhoffList"))
                instance.AddOrIgnore(BeckhoffListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("RockwellList"))
                instance.AddOrIgnore(RockwellListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("MicrosoftCalendarList"))
                instance.AddOrIgnore(MicrosoftCalendarListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("MicrosoftCalendarList2"))
                instance.AddOrIgnore(MicrosoftCalendarList2Element.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("MicrosoftTeamsList"))
                instance.AddOrIgnore(MicrosoftTeamsListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("MicrosoftSharepointList"))
                instance.AddOrIgnore(MicrosoftSharepointListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("MicrosoftOutlookList"))
                instance.AddOrIgnore(MicrosoftOutlookListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("MicrosoftToDoList"))
                instance.AddOrIgnore(MicrosoftToDoListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("MailList"))
                instance.AddOrIgnore(MailListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("MqttList"))
                instance.AddOrIgnore(MqttListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("AzureIoTHubList"))
                instance.AddOrIgnore(AzureIoTHubListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("AzureEventHubList"))
                instance.AddOrIgnore(AzureEventHubListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("QueryList"))
                instance.AddOrIgnore(QueryListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("SharepointList"))
                instance.AddOrIgnore(SharepointListElement.FromXml(childElement));

            else if (childElement.Name.LocalName.Equals("EdgeList"))
                instance.AddOrIgnore(EdgeListElement.FromXml(childElement));
            
            //Reload flow settings are skipped here
            else if (!childElement.Name.LocalName.Equals("ReloadFlowSettingsCollection"))
            {
                // Any other child name goes to an optional external factory. If that factory is
                // absent or returns null, loading stops with DataElementNotSupportedException.
                RuntimeApplication.Current.CheckAccess(false, RA.DataSourceCreators);

                DataElement dataSource = RuntimeApplication.Current.ToDataSourceFromXmlFunc?.Invoke(childElement);

                if(dataSource != null)
                    instance.AddOrIgnore(dataSource);
                else
                    throw new DataElementNotSupportedException($"Unknown XML child element {childElement.Name.LocalName}. Try removing all occurences in the Obdenix Designer. If the problem persists please contact the Obdenix support.");
            }
        }

        return instance;
    }

    /// <summary>
    /// Only elements with Save set are changed, and a missing stored value keeps the XML value.
    /// Stored strings and numbers must also pass the element's constraints. Booleans are not
    /// checked against them.
    /// </summary>
    private static DataElement UpdateWithSavedDatabaseValueIfAvailable(DataElement dataElement)
    {
        if (dataElement.Save)
        {
            RuntimeApplication.Current.CheckAccess(RA.ProjectID, RA.DatabaseManager);
            var database = RuntimeApplication.Current.DatabaseManager;
            var value = database.ReadVariableValue(RuntimeApplication.Current.ProjectID, dataElement.Name);

            if (value != null) 
            {
                if (dataElement is StringElement) 
                {
                    if (dataElement.ValidateConstrains(value)) 
                    {
                        dataElement.Value = value;
                    }
                } 
                else if (dataElement is NumberElement)
                {
                    // Parses invariantly with any number style, so "1,234.5" becomes 1234.5; an
                    // unparsable value is logged and the XML value stays.
                    if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture,
                        out var number))
                    {
                        if (dataElement.ValidateConstrains(number))
                        {
                            dataElement.Value = number;
                        }
                    }
                    else
                    {
                        Log.Error("Unable to set and cast saved database value '{0}' to a double type.".ReplaceWith(value));
                    }
                }
                else if (dataElement is BooleanElement)
                {
                    // Accepts "True" or "false" in any letter case; anything else is logged and
                    // the XML value stays.
                    if (bool.TryParse(value, out var boolean))
                    {
                        dataElement.Value = boolean;
                    }
                    else
                    {
                        Log.Error("Unable to set and cast saved database value '{0}' to a boolean type.".ReplaceWith(value));
                    }
                }
                else if (dataElement.GetType() == typeof(ObdenixListElement))
                {
                    try
                    {
                        var currentElement = dataElement as ObdenixListElement;
                        // The stored value must be a JSON array of objects. Each object becomes a
                        // new row with one value per declared column. A missing column, null or
                        // non-scalar value becomes an empty string.
                        var array = JsonConvert.DeserializeObject(value) as JArray;

                        // XML rows are cleared first, so a failure partway leaves only the rows
                        // restored up to that point.
                        currentElement.Items.Clear();
                        foreach (var item in array)
                        {
                            var element = currentElement.Create();
                            var itemObjectElement = item as JObject;
                            foreach (var column in currentElement.Columns)
                            {
                                element.SetDataElement(column.Name, (itemObjectElement[column.Name] as JValue)?.Value ?? string.Empty);
                            }
                            currentElement.Items.AddOrIgnore(element, true); //should not trigger rows changed!
                        }
                    }
                    catch
                    {
                        // Any failure, including a value that is not a JSON array, is logged, and
                        // loading continues with this element.
                        Log.Error($"Unable to set and cast saved database value {value} to a static list type.");
                    }
                }
            }
        }

        return dataElement;
    }
}
