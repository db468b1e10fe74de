/*
 * Collects object records and raises one Changed event when any record reports a real change, but
 * only while TriggerChangedEvent is true. Each record's PropertyChanged is hooked in PrepareItem
 * and unhooked in DisposeItem, and base-class changes also reach HandleChange. FromXml builds the
 * collection from the Object children of an Items element and ignores other children.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class ObjectElementCollection : DataElementBaseCollection<ObjectElement>
    {
        public bool TriggerChangedEvent { get; set; }

        public event EventHandler Changed;

        protected override void PrepareItem(ObjectElement item)
        {
            if (item != null)
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        protected override void DisposeItem(ObjectElement item)
        {
            if (item != null)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        protected virtual void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataElementPropertyChangedEventArgs changedArgs = e as DataElementPropertyChangedEventArgs;

            // Events without the change flag count as changes; a flag of false is dropped here.
            if (changedArgs == null || changedArgs.HasChanges)
            {
                HandleChange();
            }
        }

        protected override void HandleChange()
        {
            OnChanged();
        }

        protected virtual void OnChanged()
        {
            // The flag starts false, so callers must set TriggerChangedEvent before Changed is
            // ever raised.
            if (TriggerChangedEvent)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public static ObjectElementCollection FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Items");

            var collections = new ObjectElementCollection();

            foreach (XElement itemElement in element.Elements())
            {
                if (itemElement.Name.LocalName.Equals("Object", StringComparison.InvariantCulture))
                {
                    var itemObject = ObjectElement.FromXml(itemElement);
                    collections.Add(itemObject);

                }
            }

            return collections;
        }
    }
}
