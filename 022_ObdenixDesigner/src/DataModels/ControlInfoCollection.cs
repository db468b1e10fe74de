using System.Linq;

namespace Obdenix.Designer.DataModels
{
    public class ControlInfoCollection : InfoObjectCollection<ControlInfo>
    {
        /// <summary>
        /// Looks a control up by its Name through the base selector, with true passed as its third
        /// argument.
        /// </summary>
        public ControlInfo this[string name] => GetByStringSelector(name, e => e.Name, true);

        /// <summary>
        /// Returns the first control whose ID matches exactly, or null when none matches.
        /// </summary>
        public ControlInfo GetByID(string id)
        {
            return this.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// Add appends, so despite its name this puts the item last in the list.
        /// </summary>
        public void AddAtTop(ControlInfo item)
        {
            Add(item);
        }

        /// <summary>
        /// A negative index makes AddAtIndex insert at position 0, so this puts the item first.
        /// </summary>
        public void AddAtBottom(ControlInfo item)
        {
            AddAtIndex(item, -1);
        }

        /// <summary>
        /// Index at or above Count appends, a negative index inserts at 0, anything else inserts
        /// there. With Count 3, index 5 appends and index -1 goes to the front.
        /// </summary>
        public void AddAtIndex(ControlInfo item, int index)
        {
            if (Count == 0 || index >= Count)
            {
                Add(item);
            }
            else if (index < 0)
            {
                Insert(0, item);
            }
            else
            {
                Insert(index, item);
            }
        }

        /// <summary>
        /// Builds a new collection of cloned items so the copy shares no ControlInfo with the
        /// source.
        /// </summary>
        protected override object CloneOverride()
        {
            ControlInfoCollection clone = new ControlInfoCollection();

            foreach (var item in this)
            {
                clone.Add(item.Clone() as ControlInfo);
            }

            return clone;
        }

        /// <summary>
        /// Checks whether a given data element is used by any control in the collection.
        /// </summary>
        /// <param name="element">The data element checked against each control.</param>
        /// <returns><see langword="true"/>, meaning the data element is used by least one control; otherwise <see langword="false"/>.</returns>
        public virtual bool IsDataElementUsed(DataElementInfo element)
        {
            // Stops at the first control that reports use, so later controls are not asked.
            foreach (ControlInfo control in this)
            {
                if (control.IsDataElementUsed(element))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether a given resource is used by any control in the collection.
        /// </summary>
        /// <param name="resource">The resource checked against each control.</param>
        /// <returns><see langword="true"/>, meaning the resource is used by least one control; otherwise <see langword="false"/>.</returns>
        public virtual bool IsResourceElementUsed(ResourceInfo resource)
        {
            foreach (ControlInfo control in this)
            {
                if (control.IsResourceElementUsed(resource))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether a given style is used by any control in the collection.
        /// </summary>
        /// <param name="style">The style checked against each control.</param>
        /// <returns><see langword="true"/>, meaning the style is used by least one control; otherwise <see langword="false"/>.</returns>
        public virtual bool IsStyleElementUsed(StyleInfo style)
        {
            foreach (ControlInfo control in this)
            {
                if (control.IsStyleElementUsed(style))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Updates all style references from one style name to another.
        /// </summary>
        /// <param name="oldName">The old style name that should be replaced.</param>
        /// <param name="newName">The new style name that should be used.</param>
        public virtual void UpdateStyleReferences(string oldName, string newName)
        {
            // Every control is visited, and each one decides which of its references match the old
            // name.
            foreach (ControlInfo control in this)
            {
                control.UpdateStyleReferences(oldName, newName);
            }
        }

        /// <summary>
        /// Updates all data element references from one data element name to another.
        /// </summary>
        /// <param name="oldName">The old data element name that should be replaced.</param>
        /// <param name="newName">The new data element name that should be used.</param>
        public virtual void UpdateDataElementReferences(string oldName, string newName)
        {
            foreach (ControlInfo control in this)
            {
                control.UpdateDataElementReferences(oldName, newName);
            }
        }
    }
}
