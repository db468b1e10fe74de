/*
 * Models a condition rule for a bound view. A rule has a title, a first group of AND-joined
 * conditions, further OR alternatives that each hold their own AND group, and THEN items that pair
 * a property description with a value. Rule, OrBlockItem and ContitionBlockItem implement
 * INotifyPropertyChanged. Rule reports its AND and THEN lists as changed whenever their contents
 * change, and drops all OR alternatives once the AND group becomes empty. ContitionBlockItem moves
 * ordering operators to EQ when its left value type becomes Boolean, and each type's Clone builds
 * new lists and condition objects.
 */
namespace Obdenix.Designer.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// Title raises a notice on every set; the three lists are created once and are replaced only
    /// inside Clone.
    /// </summary>
    public class Rule : INotifyPropertyChanged
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public ObservableCollection<ContitionBlockItem> AndBlockConditionItems { get; private set; }
        public ObservableCollection<OrBlockItem> OrBlockItems { get; private set; }
        public ObservableCollection<ThenBlockItem> ThenBlockItems { get; private set; }

        public Rule()
        {
            AndBlockConditionItems = new ObservableCollection<ContitionBlockItem>();
            OrBlockItems = new ObservableCollection<OrBlockItem>();
            ThenBlockItems = new ObservableCollection<ThenBlockItem>();

            // Only the AND and THEN lists are watched; OrBlockItems has no handler, so changes to
            // it raise nothing on the rule.
            AndBlockConditionItems.CollectionChanged += AndBlockConditions_CollectionChanged;
            ThenBlockItems.CollectionChanged += Formattings_CollectionChanged;
        }

        private void Formattings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Reports the whole THEN list as changed, so bindings on ThenBlockItems re-evaluate
            // after each add, remove or reset.
            RaisePropertyChanged(nameof(ThenBlockItems));
        }

        private void AndBlockConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // OR alternatives do not outlive the first AND group: removing the last AND condition
            // or clearing that list also clears OrBlockItems, before the change notice is raised.
            if ((sender as System.Collections.IList).Count == 0) OrBlockItems.Clear();
            RaisePropertyChanged(nameof(AndBlockConditionItems));
        }

        public Rule Clone()
        {
            // The initializer replaces the constructor's collections, so the new AND list gets its
            // CollectionChanged handler attached again below; ThenBlockItems keeps its handler.
            var rule = new Rule()
            {
                AndBlockConditionItems = new ObservableCollection<ContitionBlockItem>(),
                OrBlockItems = new ObservableCollection<OrBlockItem>(),
                Title = Title
            };
            rule.AndBlockConditionItems.CollectionChanged += rule.AndBlockConditions_CollectionChanged;

            foreach (var c in AndBlockConditionItems)
            {
                // Each condition is cloned into a new object, so edits to the copy's conditions do
                // not touch this rule; each Add also fires the copy's handler.
                ContitionBlockItem item = c.Clone();
                rule.AndBlockConditionItems.Add(item);
            }

            foreach (var c in OrBlockItems)
            {
                OrBlockItem item = c.Clone();
                rule.OrBlockItems.Add(item);
            }

            foreach (var f in ThenBlockItems)
            {
                // THEN items are cloned, but each copy still points at the same
                // ThenBlockItemProperty and the same Value object.
                ThenBlockItem item = f.Clone();
                rule.ThenBlockItems.Add(item);
            }

            return rule;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sends one notice per name, in the order given, and does nothing when there are no
        /// subscribers; a call with a single string binds to the overload above.
        /// </summary>
        public void RaisePropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null)
            {
                foreach (string propertyName in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// One comparison of a left value with a right value through Operator; only LeftValueType
    /// notifies on change, while Operator, LeftValue and RightValue are plain properties.
    /// </summary>
    public class ContitionBlockItem : INotifyPropertyChanged
    {

        public ObdenixRuleChangerDataOperators Operator { get; set; }

        private Obdenix.Designer.DataModels.DataElementInfoTypes? _leftValueType;
        public Obdenix.Designer.DataModels.DataElementInfoTypes? LeftValueType
        {
            get { return _leftValueType; }
            set
            {
                // Null is ignored, so once the type is set it can change but never go back to
                // null; assigning an equal value raises nothing.
                if (value.HasValue)
                {
                    if (_leftValueType != value)
                    {
                        _leftValueType = value;
                        RaisePropertyChanged(nameof(LeftValueType));
                    }
                }
            }
        }

        public string LeftValue { get; set; }
        public string RightValue { get; set; }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // A type change also refreshes Operator: for Boolean, the operators LT, GT, LE and GE
            // become EQ. For example, with Operator GE, setting LeftValueType to Boolean gives EQ.
            // The Operator notice goes out on every type change, whether or not it was coerced.
            if (propertyName.Equals(nameof(LeftValueType)))
            {
                if(LeftValueType == Obdenix.Designer.DataModels.DataElementInfoTypes.Boolean)
                {
                    if (Operator == ObdenixRuleChangerDataOperators.LT || Operator == ObdenixRuleChangerDataOperators.GT || Operator == ObdenixRuleChangerDataOperators.LE || Operator == ObdenixRuleChangerDataOperators.GE)
                    {
                        Operator = ObdenixRuleChangerDataOperators.EQ;
                    }
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Operator)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ContitionBlockItem Clone()
        {
            // LeftValueType is assigned before Operator, so any Boolean coercion applies to the
            // new object's default operator and is then overwritten, leaving the copy with the
            // source's operator unchanged; a null source type leaves the copy's type null.
            return new ContitionBlockItem()
            {
                LeftValue = LeftValue,
                LeftValueType = LeftValueType,
                RightValue = RightValue,
                Operator = Operator
            };
        }
    }

    /// <summary>
    /// One OR alternative, holding its own AND-joined conditions and notifying on any change to
    /// that list.
    /// </summary>
    public class OrBlockItem : INotifyPropertyChanged
    {
        public ObservableCollection<ContitionBlockItem> AndBlockConditionItems { get; private set; }

        public OrBlockItem()
        {
            AndBlockConditionItems = new ObservableCollection<ContitionBlockItem>();
            AndBlockConditionItems.CollectionChanged += AndBlockConditions_CollectionChanged;
        }

        private void AndBlockConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Unlike Rule, emptying this list leaves the alternative and everything else in place.
            RaisePropertyChanged(nameof(AndBlockConditionItems));
        }

        public OrBlockItem Clone()
        {
            // As in Rule.Clone, the initializer replaces the watched list, so its
            // CollectionChanged handler is attached again below.
            var orBlockItem = new OrBlockItem()
            {
                AndBlockConditionItems = new ObservableCollection<ContitionBlockItem>()
            };
            orBlockItem.AndBlockConditionItems.CollectionChanged += orBlockItem.AndBlockConditions_CollectionChanged;
            foreach (var c in AndBlockConditionItems)
            {
                ContitionBlockItem item = c.Clone();
                orBlockItem.AndBlockConditionItems.Add(item);
            }
            return orBlockItem;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null)
            {
                foreach (string propertyName in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Describes a property a THEN item can set: a display name and a name, a default value, a CLR
    /// type, an editor type and an editor instance.
    /// </summary>
    public class ThenBlockItemProperty
    {
        public string PropertyDisplayName { get; set; }
        public string PropertyName { get; set; }
        public object DefaultValue { get; set; }

        public System.Type PropertyType { get; set; }
        public System.Type Editor { get; set; }

        public Obdenix.Designer.Controls.IConditionEditor EditorInstance { get; set; }
    }

    /// <summary>
    /// One THEN entry: a property description paired with a value.
    /// </summary>
    public class ThenBlockItem
    {
        public ThenBlockItemProperty Property { get; set; }
        public object Value { get; set; }


        public ThenBlockItem(ThenBlockItemProperty property, object value = default(object))
        {
            Property = property;
            Value = value;
        }

        public ThenBlockItem Clone()
        {
            // Shallow copy: the new item refers to the same Property instance and the same Value
            // object.
            return new ThenBlockItem(Property, Value);
        }
    }
}
