/*
 * Named runtime values that load from XML, validate and store a value, notify listeners through
 * the dispatcher, and run script functions attached to their events. An element is configured by
 * LoadDataFromXml. Setup then registers each event script with ScriptHelper and keeps the returned
 * function name, after which ExecuteEventScript can call it. CleanupAsync sets IsCleanedUp, so
 * later script calls return at once until Setup runs again. SetValue and the RaisePropertyChanged
 * overloads carry value changes to PropertyChanged subscribers, Create picks a number, boolean or
 * string element for a plain value, and the generic subclass saves the value to the database.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime
{
    [DebuggerDisplay("Name = {Name}, Value = {Value}")]
    public abstract class DataElement<T> : DataElement, IDataElementPropertyValueHandler
    {
        #region Properties
        /// <summary>
        /// The element's declared value type, taken from the type argument rather than from the
        /// current Value.
        /// </summary>
        public Type Type => typeof(T);

        #endregion

        #region Methods

        /// <summary>
        /// As async void, callers cannot await this method or catch its failures. The stored
        /// accessibility is derived from CanRead and CanWrite, and the value is written under the
        /// current project and this element's name.
        /// </summary>
        public override async void SaveToDatabase()
        {
            RuntimeApplication.Current.CheckAccess(RA.ProjectID, RA.DatabaseManager);
            IDatabaseManager db = RuntimeApplication.Current.DatabaseManager;
            DatabaseAccessibility accessibility = db.ParseAccessibility(this.CanRead, this.CanWrite);
            await db.SaveVariableValueToDatabaseAsync(RuntimeApplication.Current.ProjectID, this.Name, this.Value, accessibility, false).ConfigureAwait(false);
        }

        #endregion
    }

    public abstract class DataElement : INotifyPropertyChanged, IComparable
    {
        #region Properties

        public string RefreshedEventArgName { get; set; }

        public string Name { get; set; }

        public bool Save { get; set; }

        public bool CanRead { get; set; }

        public bool CanWrite { get; set; }

        /// <summary>
        /// Triggered a refreshed script at setup time, if available
        /// </summary>
        public bool TriggerRefreshScriptOnLoad { get; set; }

        public DateTime? LastChange { get; set; }

        public object Value { get; set; }

        public EventCollection Events { get; set; }

        public ElementConstraint Constraint { get; set; }

        /// <summary>
        /// Cleared by Setup and set by CleanupAsync or MarkCleanedUp; ExecuteEventScript does
        /// nothing while it is true.
        /// </summary>
        internal bool IsCleanedUp { get; private set; } = false;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Orders only elements of the same runtime type whose values are both string, both double
        /// or both bool; any other pairing, including null, returns 0 and so ranks as equal.
        /// Example: two NumberElements holding 2.0 and 5.0 compare as -1, while a NumberElement
        /// against a StringElement gives 0.
        /// </summary>
        public int CompareTo(object otherObj)
        {
            if (otherObj?.GetType() != this.GetType() || !(otherObj is DataElement dataElement))
                return 0;

            if (otherObj is StringElement other && this.Value is string value && other.Value is string otherValue)
            {
                // String values use the culture-sensitive string comparison.
                return value.CompareTo(otherValue);
            }
            else if (otherObj is NumberElement otherNumber && this.Value is double thisDouble && otherNumber.Value is double otherDouble)
            {
                return thisDouble.CompareTo(otherDouble);
            }
            else if (otherObj is BooleanElement otherBoolean && this.Value is bool thisBool && otherBoolean.Value is bool otherBool)
            {
                return thisBool.CompareTo(otherBool);
            }

            return 0;
        }

        #region Data Element Execution

        /// <summary>
        /// As async void, exceptions from the override are logged instead of reaching the caller,
        /// and callers cannot wait for completion.
        /// </summary>
        public async void SetupPreparation()
        {
            try
            {
                await this.SetupPreparationOverrideAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        protected virtual Task SetupPreparationOverrideAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// IsCleanedUp is cleared before the override runs, so event scripts work again after an
        /// earlier cleanup. Errors from the override are logged, not rethrown.
        /// </summary>
        public async Task Setup()
        {
            this.IsCleanedUp = false;
            
            try
            {
                await this.SetupOverrideAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Each event's script is registered and the returned function name is stored on the event,
        /// where ExecuteEventScript later looks for it. Elements with no events register nothing
        /// and also skip the refreshed run.
        /// </summary>
        protected virtual async Task SetupOverrideAsync()
        {
            if ((this.Events?.Count ?? 0) > 0)
            {
                foreach (Event e in this.Events)
                {
                    e.ScriptFuncName = await ScriptHelper.AddScriptForDataElementEvent(this.GetType().Name, this.Name, e.Name, e.Script, this.RefreshedEventArgName).ConfigureAwait(false);
                }

                // If the element is static execute the refreshed event during the setup, once,
                // after every event script is registered.
                if (this.GetType() == typeof(ListElement) || this.GetType() == typeof(StringElement) || this.GetType() == typeof(NumberElement) || this.GetType() == typeof(BooleanElement))
                {
                    await this.ExecuteEventScript("refreshed", null).ConfigureAwait(false);
                }
            }
        }

        internal void MarkCleanedUp()
        {
            this.IsCleanedUp = true;
        }

        public async Task CleanupAsync()
        {
            try
            {
                await this.CleanupOverrideAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                // Set in finally, so the element counts as cleaned up even when the override
                // throws.
                this.IsCleanedUp = true;
            }
        }

        protected virtual Task CleanupOverrideAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Acts only when Value is an ObjectElementCollection and the argument wraps a non-null
        /// list. The collection is emptied and refilled in place, then a change is raised under the
        /// element's name; any other argument is ignored.
        /// </summary>
        public void SetListValue(object value)
        {
            if (this.Value is ObjectElementCollection coll)
            {
                if (value is ObdenixListElementUserData userData)
                {
                    ObdenixListElement pbElem = userData.Value;

                    if (pbElem != null)
                    {
                        coll.Clear();

                        foreach (ObjectElement item in pbElem.Items)
                        {
                            coll.Add(item);
                        }

                        this.RaisePropertyChanged(this.Name);
                    }
                }
                else if (value is QueryListElementUserData queryUserData)
                {
                    QueryListElement queryElem = queryUserData.Value;

                    if (queryElem != null)
                    {
                        coll.Clear();

                        foreach (ObjectElement item in queryElem.Items)
                        {
                            coll.Add(item);
                        }

                        this.RaisePropertyChanged(this.Name);
                    }
                }
            }
        }

        /// <summary>
        /// A value rejected by ValidateConstrains is dropped with no event. Otherwise the value is
        /// always stored and an event always raised, but LastChange moves only when object.Equals
        /// reports a difference. Example: setting a boxed 3.0 over a boxed 3.0 keeps LastChange and
        /// raises the event with hasChanges false.
        /// </summary>
        public void SetValue(object value)
        {
            if (!this.ValidateConstrains(value))
                return;

            var notify = !Equals(this.Value, value);
            this.Value = value;

            if (notify)
                this.LastChange = DateTime.Now;

            this.RaisePropertyChanged(this.Name, notify);
        }

        #endregion

        #region Events execution

        /// <summary>
        /// A call with a single string binds to this overload rather than the params one, so
        /// SetProperty, SetListValue and AddOrUpdate come here with hasChanges true. The event,
        /// carrying TriggerRefreshScriptOnLoad, and the conditional-formatting callback are both
        /// handed to DispatcherHelper.Run.
        /// </summary>
        public void RaisePropertyChanged(string propertyName, bool hasChanges = true)
        {
            DispatcherHelper.Run(() =>
            {
                this.PropertyChanged?.Invoke(this, new DataElementPropertyChangedEventArgs(propertyName, hasChanges, TriggerRefreshScriptOnLoad));
                RuntimeApplication.Current.ApplyRulesByChangedDatasourceForConditionalFormattingAction?.Invoke(propertyName);
            });
        }

        /// <summary>
        /// Raises plain PropertyChangedEventArgs for each name, without the formatting callback; a
        /// null array raises nothing.
        /// </summary>
        public void RaisePropertyChanged(params string[] propertyNames)
        {
            DispatcherHelper.Run(() =>
            {
                foreach (var propertyName in propertyNames ?? System.Array.Empty<string>())
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            });
        }

        public void RaisePropertyChanged(DataElementPropertyChangedEventArgs args)
        {
            DispatcherHelper.Run(() => this.PropertyChanged?.Invoke(this, args));
        }

        /// <summary>
        /// Assigns and notifies only when the default equality comparer sees a difference. For
        /// arrays that is reference equality, so a new array with the same contents still notifies.
        /// </summary>
        public virtual void SetProperty<T>(T value, ref T field, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Saves to database if save property is true and element type is ObdenixListElement, ObdenixStringElement, ObdenixNumberElement, ObdenixBooleanElement.
        /// </summary>
        public virtual void SaveToDatabaseIfPossible()
        {
            // The match is on the exact type, so subclasses of the four listed types are not
            // saved.
            Type type = this.GetType();

            if (this.Save)
            {
                if (type == typeof(ObdenixListElement) || type == typeof(ObdenixStringElement)
                    || type == typeof(ObdenixNumberElement) || type == typeof(ObdenixBooleanElement))
                    this.SaveToDatabase();
            }
        }

        /// <summary>
        /// Saves the value in the local database, even ignore the save property.
        /// </summary>
        public virtual void SaveToDatabase()
        {
            // The base throws; elements that support saving override this, as DataElement<T> does.
            throw new NotSupportedException();
        }

        public virtual void PublishToHubMQTTIfPossible()
        {
        }

        public virtual DataElement Copy()
        {
            // The base throws; elements that can be copied override this.
            throw new NotSupportedException();
        }

        public virtual bool ValidateConstrains(object value, object constraint = null)
        {
            // By default every value passes, so SetValue accepts anything unless a subclass
            // overrides this.
            return true;
        }

        public virtual async Task ExecuteEventScript(string eventName, PropertyChangedEventArgs args = null)
        {
            if (this.IsCleanedUp) { return; }

            if (this.Events != null && this.Events.Count > 0)
            {
                // A null name is looked up as "-", so the indexer never receives null.
                var evt = this.Events[eventName ?? "-"];

                if (evt?.ScriptFuncName.IsNotNullOrEmpty() == true)
                {
                    var canExecute = true;

                    // In the runtime host a script runs only once at least one screen view exists;
                    // before that it is skipped with a warning and not retried here.
                    if (RuntimeApplication.IsRuntimeHost)
                    {
                        RuntimeApplication.Current.CheckAccess(false, RA.ScreenView);

                        if ((RuntimeApplication.Current.GetScreenViewCountFunc?.Invoke() ?? 0) == 0)
                        {
                            canExecute = false;
                            Log.Warning($"Event script for data element '{this.Name ?? string.Empty}' cannot be executed, since screens are not loaded yet.");
                        }
                    }

                    if (canExecute)
                    {
                        // The kind of change arguments decides what payload the script function
                        // receives; any other arguments, or null, call it with no argument.
                        switch (args)
                        {
                            case Edge1PropertyChangedEventArgs edge1Args:
                                await ScriptHelper.EvalFuncAsync(evt.ScriptFuncName,
                                    new RefreshedEdge1ListElementUserData(
                                        edge1Args.EdgeName,
                                        edge1Args.RefreshedColumns,
                                        edge1Args.NewData)).ConfigureAwait(false);
                                break;
                            case MqttPropertyChangedEventArgs mqttArgs:
                                await ScriptHelper.EvalFuncAsync(evt.ScriptFuncName,
                                    new RefreshedMqttListElementUserData(
                                        mqttArgs.Titles,
                                        mqttArgs.Topic,
                                        mqttArgs.Message)).ConfigureAwait(false);
                                break;
                            case OpcUaPropertyChangedEventArgs opcUaArgs:
                                await ScriptHelper.EvalFuncAsync(evt.ScriptFuncName,
                                    new RefreshedOpcUaListElementUserData(
                                        opcUaArgs)).ConfigureAwait(false);
                                break;
                            default:
                                await ScriptHelper.EvalFuncAsync(evt.ScriptFuncName).ConfigureAwait(false);
                                break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Load/save from/to XML

        /// <summary>
        /// Missing flags default to false. Save survives only on the four listed exact types and is
        /// reset with a warning elsewhere. Of the child nodes only Events and Constraint are read
        /// here, and a later duplicate replaces an earlier one.
        /// </summary>
        public virtual void LoadDataFromXml(XElement element)
        {
            this.Name = element.AttributeValueOrDefault("Name");
            this.Save = element.AttributeValueOrDefault("Save", false);
            this.CanRead = element.AttributeValueOrDefault("CanRead", false);
            this.CanWrite = element.AttributeValueOrDefault("CanWrite", false);
            this.TriggerRefreshScriptOnLoad = element.AttributeValueOrDefault("TriggerRefreshScriptOnLoad", false);

            Type type = this.GetType();

            if (this.Save && type != typeof(ObdenixListElement) && type != typeof(ObdenixStringElement)
                && type != typeof(ObdenixNumberElement) && type != typeof(ObdenixBooleanElement))
            {
                this.Save = false;
                Log.Warning("Only primitive data element and static lists can be saved to local database.");
            }

            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Equals("Events", StringComparison.InvariantCulture))
                {
                    this.Events = EventCollection.FromXml(child);
                }
                else if(child.Name.LocalName.Equals("Constraint", StringComparison.InvariantCulture))
                {
                    this.Constraint = ElementConstraint.FromXml(child);
                }
            }
        }

        /// <summary>
        /// Returns null when instance or element is null. The element's name and type are checked
        /// only when a name is given; the instance is then filled in place and returned.
        /// </summary>
        public static T FromXml<T>(T instance, XElement element, string name) where T : DataElement
        {
            if (instance == null || element == null)
                return default;
            
            if (!name.IsNullOrEmpty())
                element.ThrowIfNameAndTypeIsNotValid(name);

            instance.LoadDataFromXml(element);

            return instance;
        }

        /// <summary>
        /// Validation runs only when at least one accepted name is passed, and "Unknown" is
        /// reported when preferedName is null.
        /// </summary>
        public static T FromXml<T>(T instance, XElement element, string preferedName, params string[] names) where T : DataElement
        {
            if (instance == null || element == null)
                return default;

            if(names.Length > 0)
                element.ThrowIfNameAndTypeIsNotValid(preferedName ?? "Unknown", names);

            instance.LoadDataFromXml(element);

            return instance;
        }

        #endregion

        #region Factory method

        /// <summary>
        /// Maps a plain value to an element: an int becomes a double in a NumberElement, a double a
        /// NumberElement, a bool a BooleanElement, and everything else a StringElement. Example: 5
        /// gives NumberElement 5.0, while 5L or 2.5f fall through to StringElement with their
        /// ToString text. Null gives an empty string, and a blank name becomes "Unknown".
        /// </summary>
        public static DataElement Create(string name, object value)
        {
            name = name.IsNullOrWhiteSpace() ? "Unknown" : name;

            if (value != null)
            {
                if (value.GetType() == typeof(int))
                {
                    return new NumberElement() {Name = name, Value = Convert.ToDouble(value)};
                }

                if (value.GetType() == typeof(double))
                {
                    return new NumberElement() { Name = name, Value = value};
                }

                if (value.GetType() == typeof(bool))
                {
                    return new BooleanElement() {Name = name, Value = value};
                }
            }

            var stringValue = value != null ? (value.GetType() == typeof(string) ? (object) value : value.ToString()) : string.Empty;

            return new StringElement() {Name = name, Value = stringValue};
        }

        #endregion

        #region Caching

        /// <summary>
        /// Writes the name and then the value text with no separator, so name "A" with value "x"
        /// writes "Ax". A null or empty name, or a null value, writes nothing for that part. The
        /// stream is passed by ref but never reassigned.
        /// </summary>
        public virtual void ToStream(ref System.IO.StreamWriter stream)
        {
            if (stream == null)
            {
                throw new System.ArgumentNullException("stream");
            }

            if (!string.IsNullOrEmpty(this.Name))
            {
                stream.Write(this.Name);
            }

            if (this.Value is string valueStr)
            {
                stream.Write(valueStr);
            }
            else if (this.Value != null)
            {
                stream.Write(this.Value.ToString());
            }
        }

        #endregion

        #endregion
    }
}
