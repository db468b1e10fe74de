/*
 * Provides change tracking for data model objects and their collections. InfoObject stores values
 * through SetProperty, which skips equal values, raises PropertyChanged and sets a change flag.
 * Its HasChanges getter also asks child objects that it finds by reflection. InfoObjectCollection
 * resets and subscribes to each item it inserts, and marks itself changed when an item announces
 * HasChanges, so a change deep in a tree climbs to the root through events. Both types can
 * suppress and reactivate notifications recursively, and both clone through a CloneOverride that
 * subclasses supply.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// These attributes sit on the base type, so a lookup that includes inherited attributes finds
    /// them on every subclass. Each one pairs a property-grid category or group key with its
    /// display position.
    /// </summary>
    [CategoryIndex("Gen", 0)]
    [CategoryIndex("PrimAxis", 1)]
    [CategoryIndex("SecAxis", 2)]
    [CategoryIndex("App", 3)]
    [CategoryIndex("Lay", 4)]

    //Group Index Register
    [GroupIndex("SfChartSeriesInfo_General", 0)]//General
    [GroupIndex("SfChartSeriesInfo_Data", 1)]//Data
    [GroupIndex("SfChartSeriesInfo_Sorting", 2)]//Sorting
    [GroupIndex("SfChartSeriesInfo_Gridlines", 3)]//Gridlines
    [GroupIndex("SfChartSeriesInfo_LabelOptions", 4)]//LabelOptions
    [GroupIndex("SfChartSeriesInfo_SmartLabels", 5)]//SmartLabels
    [GroupIndex("SfChartSeriesInfo_MarkerOptions", 6)]//MarkerOptions
    [GroupIndex("SfChartSeriesInfo_ExplodeSeries", 7)]//ExplodeSeries
    [GroupIndex("SfChartBubbleSeriesInfo_Bubble", 8)]//Bubble
    [GroupIndex("SfChartSeriesInfo_Animation", 9)]//Animation
    public abstract class InfoObject : IChangeableObject, INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// This is the object's own change flag. The public HasChanges also checks child objects,
        /// so this field can be false while HasChanges is true.
        /// </summary>
        private bool _hasChanges;
        /// <summary>
        /// While this is set, PropertyChanged is not raised, but property values and the change
        /// flag are still updated.
        /// </summary>
        private bool _suppressChangeEvents;

        /// <summary>
        /// Caches the reflected child properties for each runtime type and is shared by all
        /// instances. Writes happen under a lock on the map.
        /// </summary>
        private static readonly Dictionary<Type, System.Reflection.PropertyInfo[]> _sChangeablePropertiesMap = new Dictionary<Type, System.Reflection.PropertyInfo[]>();

        /// <summary>
        /// Indicates whether the Object has changes or not.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [ShowInGrid(false)]
        public bool HasChanges
        {
            get
            {
                // Each read walks the child objects returned by GetChangeableObjects, so a change
                // anywhere below this object makes it report true.
                return _hasChanges || GetChangeableObjects().Any(o => o.HasChanges);
            }
            // The setter is private. RaisePropertyChanged and the child handler set the flag to
            // true, while SetUnchanged clears the field directly without raising an event.
            private set
            {
                _hasChanges = value;
                if (PropertyChanged != null && !_suppressChangeEvents)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(HasChanges)));
                }                
            }
        }

        protected InfoObject()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The flag is set even while events are suppressed, so edits made during suppression still
        /// count; only the notifications are dropped.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null && !_suppressChangeEvents)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            HasChanges = true;
        }

        public void RaisePropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null && !_suppressChangeEvents)
            {
                foreach (var propertyName in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }                
            }
            HasChanges = true;
        }


        /// <summary>
        /// Returns false and raises nothing when the value equals the field under
        /// EqualityComparer&lt;T&gt;.Default. For types that don't override Equals, such as
        /// Dictionary, this compares references, so assigning a new dictionary with identical
        /// entries still counts as a change.
        /// </summary>
        public virtual bool SetProperty<T>(T value, ref T field, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) 
                return false;
            
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// When condition is false, this throws the exception built by exceptionCreatorFunc, or an
        /// InvalidOperationException if the factory is null or returns null. Otherwise it calls the
        /// virtual plain overload, so any override of that overload runs too.
        /// </summary>
        public bool SetProperty<T>(
            T value, ref T field, string propertyName, bool condition, 
            Func<Exception> exceptionCreatorFunc)
        {
            if (!condition)
            {
                var ex = exceptionCreatorFunc?.Invoke();
                if (ex == null)
                {
                    ex = new InvalidOperationException("Exception type not defined.");
                }

                throw ex;
            }
 
            
            // ReSharper disable once ExplicitCallerInfoArgument
            return SetProperty(value, ref field, propertyName);
        }

        /// <summary>
        /// Sets a child object under the calling property's name; see the overload below.
        /// </summary>
        public bool SetProperty<T>(T value, ref T field, bool raiseHasChanged,
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            where T : INotifyPropertyChanged
        {
            return SetProperty(value, ref field, propertyName, raiseHasChanged);
        }

        /// <summary>
        /// This overload is for child objects. Besides storing the value, it can hook the child's
        /// HasChanges notifications and puts the child into the same suppressed state as this
        /// object.
        /// </summary>
        public virtual bool SetProperty<T>(
            T value, ref T field, string propertyName, bool raiseEventForHasChanges)
            where T : INotifyPropertyChanged
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            // When the child announces HasChanges, setting this object's flag raises this object's
            // own HasChanges notification, which reaches any parent hooked the same way.
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (e.PropertyName == nameof(HasChanges))
                    HasChanges = true;
            };

            if (field != null)
                field.PropertyChanged -= handler;

            field = value;

            if (field != null)
            {
                if (raiseEventForHasChanges)
                    field.PropertyChanged += handler;

                // A child attached while this object is suppressed is suppressed as well, so it
                // does not raise events that the parent is holding back.
                if (_suppressChangeEvents && field is IChangeableObject co)
                    co.SuppressChangeEvents();
            }

            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Sets a property named by an expression such as <c>() => Name</c>.
        /// </summary>
        public bool SetProperty<T>(T value, ref T field, System.Linq.Expressions.Expression<Func<T>> property)
        {
            // ReSharper disable once ExplicitCallerInfoArgument
            return SetProperty(value, ref field, GetPropertyName(property));
        }

        /// <summary>
        /// Sets a child object under a property named by an expression; see the overload with the
        /// property's name.
        /// </summary>
        public bool SetProperty<T>(T value, ref T field, System.Linq.Expressions.Expression<Func<T>> property, bool raiseEventForHasChanges)
            where T : INotifyPropertyChanged
        {
            return SetProperty(value, ref field, GetPropertyName(property), raiseEventForHasChanges);
        }

        /// <summary>
        /// Only a member-access body is accepted. For example, () =&gt; Name yields "Name", while a
        /// method-call body throws ArgumentException.
        /// </summary>
        private static string GetPropertyName<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            return (property.Body as System.Linq.Expressions.MemberExpression)?.Member.Name
                   ?? throw new ArgumentException("The expression must name a property.", nameof(property));
        }

        /// <summary>
        /// Clears child flags first and then its own, without raising any events. A collection
        /// child clears its own flag and each item's flag.
        /// </summary>
        public void SetUnchanged()
        {
            foreach (IChangeableObject co in GetChangeableObjects())
            {
                co.SetUnchanged();
            }
            _hasChanges = false;
        }

        public void SetChanged()
        {
            _hasChanges = true;
        }

        public void ActivateChangeEvents()
        {
            foreach (IChangeableObject co in GetChangeableObjects())
            {
                co.ActivateChangeEvents();
            }
            _suppressChangeEvents = false;
        }

        public void SuppressChangeEvents()
        {
            _suppressChangeEvents = true;
            foreach (IChangeableObject co in GetChangeableObjects())
            {
                co.SuppressChangeEvents();
            }
        }

        /// <summary>
        /// Cloning takes two steps: CloneOverride creates the empty instance, and CloneProperties,
        /// chained from the most derived type down to this class, copies the values onto it.
        /// </summary>
        public object Clone()
        {
            return CloneProperties(CloneOverride());
        }

        /// <summary>
        /// Subclasses must override this. Calling Clone on a type that does not override it throws
        /// MessageException with a resource message naming the type.
        /// </summary>
        protected virtual object CloneOverride()
        {
            throw new MessageException(ResourcesHelper.GetValue("InfoObject_InternalError_CloneMethodNotImplementedForInfoDataType_0_Ple", GetType().Name));
        }

        /// <summary>
        /// This runs last in the chain, so the clone ends up with the source's own change flag
        /// rather than the flag its setters just raised.
        /// </summary>
        protected virtual object CloneProperties(object clone)
        {
            return clone.As<InfoObject>(c =>
            {
                c._hasChanges = _hasChanges;
            });
        }

        public virtual void Validate(ValidationResultCollection messages)
        {
        }

        /// <summary>
        /// Selects public instance properties whose type passes the InheritsOrImplements check
        /// against InfoObject or the open InfoObjectCollection&lt;&gt; type. The result depends
        /// only on the runtime type, which is why it can be cached.
        /// </summary>
        protected System.Reflection.PropertyInfo[] GetChangeableProperties()
        {
            var type = GetType();
            if (!_sChangeablePropertiesMap.ContainsKey(type))
            {
                lock (_sChangeablePropertiesMap)
                {
                    _sChangeablePropertiesMap[type] = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                        .Where(p =>
                            p.PropertyType.InheritsOrImplements(typeof(InfoObject)) ||
                            p.PropertyType.InheritsOrImplements(typeof(InfoObjectCollection<>)))
                        .ToArray();
                }
            }

            return _sChangeablePropertiesMap[type];
        }

        /// <summary>
        /// Reads every cached property on each call and skips null values and values that don't
        /// implement IChangeableObject.
        /// </summary>
        protected IChangeableObject[] GetChangeableObjects()
        {
            var ret = new List<IChangeableObject>();
            foreach (var o in GetChangeableProperties())
            {
                if (o.GetValue(this, null) is IChangeableObject v)
                {
                    ret.Add(v);
                }
            }
            return ret.ToArray();
        }
    }

    /// <summary>
    /// Marks whether a member appears in the property grid. Default is the same instance as Yes, so
    /// IsDefaultAttribute is true only when Browsable is true.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ShowInGridAttribute : Attribute
    {
        public ShowInGridAttribute(bool browsable)
        {
            this.browsable = browsable;
        }

        public bool Browsable => browsable;
        private readonly bool browsable = true;


        public static readonly ShowInGridAttribute Yes = new ShowInGridAttribute(true);

        public static readonly ShowInGridAttribute No = new ShowInGridAttribute(false);

        public static readonly ShowInGridAttribute Default = Yes;

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            return obj is ShowInGridAttribute attribute && attribute.Browsable == Browsable;
        }

        public override int GetHashCode()
        {
            return browsable.GetHashCode();
        }

        public override bool IsDefaultAttribute()
        {
            return Equals(Default);
        }
    }
    /// <summary>
    /// AllowMultiple lets one class register several categories, each with its own order index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryIndexAttribute : Attribute
    {
        private int Order { get; set; }
        public virtual string Category => CategoryValue;
        public string CategoryValue { get; private set; }
        public CategoryIndexAttribute() { }
        public CategoryIndexAttribute(string categoryName, int order) : this()
        {
            CategoryValue = categoryName;
            Order = order;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class GroupIndexAttribute : Attribute
    {
        private int Order { get; set; }
        public virtual string Group => GroupValue;
        public string GroupValue { get; set; }
        public GroupIndexAttribute() { }
        public GroupIndexAttribute(string group, int order) : this()
        {
            GroupValue = group;
            Order = order;
        }
    }

    /// <summary>
    /// An observable collection that keeps a HasChanges flag for the list itself. Inserts,
    /// replacements, removals and clears set the flag, and items report their own changes through
    /// PropertyChanged events rather than being polled.
    /// </summary>
    public class InfoObjectCollection<T> : ObservableCollection<T>, ICloneable, IChangeableObject
        where T : InfoObject
    {
        private bool _hasChanges;
        /// <summary>
        /// Set once in the constructor. When it is false, InsertItem throws, so Add and AddRange
        /// fail.
        /// </summary>
        private readonly bool _updateable;
        private bool _suppressChangeEvents;

        /// <summary>
        /// Indicates whether the Object has changes or not.
        /// </summary>
        [JsonIgnore]
        public bool HasChanges
        {
            // Returns only the stored flag. Item changes reach it through OnItemPropertyChanged,
            // so a change an item makes while its notifications are suppressed is not reflected
            // here.
            get
            {
                return _hasChanges;
            }
            set
            {
                _hasChanges = value;
                // The notification goes through the overridden OnPropertyChanged, so it is dropped
                // while suppressed, but the flag is still stored.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasChanges)));
            }   
        }

        public InfoObjectCollection() : this(true)
        {
        }

        public InfoObjectCollection(bool updateable)
        {
            _updateable = updateable;
        }
        public void AddRange(IEnumerable<T> list)
        {
            foreach (var item in list)
            {
                Add(item);
            }
        }

        public void SetUnchanged()
        {
            using (var e = GetEnumerator())
            {
                while (e.MoveNext())
                {
                    e.Current.SetUnchanged();
                }
            }
            _hasChanges = false;
        }

        public void ActivateChangeEvents()
        {
            ActivateChangeEvents(false);
        }

        /// <summary>
        /// With notify set to true, Count, Item[] and a Reset are raised afterwards so that bound
        /// views reload contents whose notifications were dropped while suppressed.
        /// </summary>
        public void ActivateChangeEvents(bool notify)
        {
            using (var e = GetEnumerator())
            {
                while (e.MoveNext())
                {
                    e.Current.ActivateChangeEvents();
                }
            }
            _suppressChangeEvents = false;

            if (notify)
            {
                OnPropertyChanged(EventArgsCache.CountPropertyChanged);
                OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
                OnCollectionChanged(EventArgsCache.ResetCollectionChanged);
            }   
        }

        public void SuppressChangeEvents()
        {
            _suppressChangeEvents = true;
            using (var e = GetEnumerator())
            {
                while (e.MoveNext())
                {
                    e.Current.SuppressChangeEvents();
                }
            }
        }

        public object Clone()
        {
            // The source's flag is copied after CloneOverride, whose Add calls set the new
            // collection's flag to true. For example, an unchanged source with three items yields
            // an unchanged three-item copy.
            var ret = CloneOverride() as InfoObjectCollection<T>;
            ret._hasChanges = _hasChanges;
            return ret;
        }

        /// <summary>
        /// Throws NotSupportedException, so each concrete collection must override this before
        /// Clone can work.
        /// </summary>
        protected virtual object CloneOverride()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Validates each item of the collection.
        /// </summary>
        public virtual void Validate(ValidationResultCollection messages)
        {
            foreach (var item in this)
            {
                item.Validate(messages);
            }
        }

        public bool ValidateIndex(int index)
        {
            return index >= 0 && index < Count;
        }

        /// <summary>
        /// Returns default for any index outside 0 to Count - 1. In a three-item list, indexes -1
        /// and 3 both return null.
        /// </summary>
        public T TryGetOrDefault(int index)
        {
            return !ValidateIndex(index) ? default(T) : this[index];
        }

        /// <summary>
        /// Returns newItem whether or not currentItem was found. When it was not found, nothing is
        /// inserted, yet the return value is the same.
        /// </summary>
        public virtual T Replace(T currentItem, T newItem)
        {
            // index always needs to be checked
            var index = IndexOf(currentItem);
            if (index > -1)
            {
                this[index] = newItem;
            }
            return newItem;
        }

        protected override void InsertItem(int index, T item)
        {
            // A locked collection rejects every insert, including inserts made through Add and
            // AddRange.
            if (!_updateable)
            {
                throw new InvalidOperationException(
                    string.Format("Couldn't add item to the collection, because the collection is locked for any updates."));
            }
            item.ThrowIfNull(nameof(item));

            // The item's own flags are reset before it is attached, so only the collection's flag
            // records the insertion. The handler then lets later item changes mark the collection.
            item.SetUnchanged();
            item.PropertyChanged += OnItemPropertyChanged;

            base.InsertItem(index, item);
            HasChanges = true;
        }

        protected override void SetItem(int index, T item)
        {
            item.ThrowIfNull(nameof(item));

            // The replacement item is reset and subscribed in the same way as in InsertItem.
            item.SetUnchanged();
            item.PropertyChanged += OnItemPropertyChanged;

            base.SetItem(index, item);
            HasChanges = true;
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            // Detaches the handler so that a removed item no longer marks this collection changed.
            item.PropertyChanged -= OnItemPropertyChanged;
            base.RemoveItem(index);
            HasChanges = true;
        }

        protected override void ClearItems()
        {
            // Detaches each item's handler before the base clears the list, because the items can
            // no longer be enumerated after that.
            using (var e = GetEnumerator())
            {
                while (e.MoveNext())
                {
                    e.Current.PropertyChanged -= OnItemPropertyChanged;
                }
            }
            base.ClearItems();
            HasChanges = true;
        }

        /// <summary>
        /// Suppression takes effect for the collection here and in OnCollectionChanged, covering
        /// Count, Item[], HasChanges and collection-change notifications alike.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_suppressChangeEvents)
                base.OnPropertyChanged(e);
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressChangeEvents)
                base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Returns the first item whose selected string equals id, ignoring case by default. A null
        /// or blank id, a null selector or no match returns null, and items whose selector returns
        /// null are skipped.
        /// </summary>
        protected T GetByStringSelector(string id, Func<T, string> selector,
            bool ignoreCase = true)
        {
            if (!string.IsNullOrWhiteSpace(id) && (selector != null))
            {
                foreach (var item in this)
                {
                    if (selector(item)?.Equals(id,
                            ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == true)
                        return item;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Only HasChanges notifications from items affect the collection; other property names
        /// leave its flag unchanged.
        /// </summary>
        protected void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HasChanges))
            {
                HasChanges = true;
            }
        }

        private static class EventArgsCache
        {
            internal static readonly PropertyChangedEventArgs CountPropertyChanged = new PropertyChangedEventArgs("Count");
            internal static readonly PropertyChangedEventArgs IndexerPropertyChanged = new PropertyChangedEventArgs("Item[]");
            internal static readonly System.Collections.Specialized.NotifyCollectionChangedEventArgs ResetCollectionChanged = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
        }
    }
}
