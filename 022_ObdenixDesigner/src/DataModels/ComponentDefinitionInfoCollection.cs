/*
 * Finds component definitions by id or by name, and clones the collection by adding each item's
 * Clone() result to a new collection of the same type.
 */
using Obdenix.Designer.Core;
using System.Linq;

namespace Obdenix.Designer.DataModels
{
    public class ComponentDefinitionInfoCollection : InfoObjectCollection<ComponentDefinitionInfo>
    {
        public ComponentDefinitionInfo GetByComponentId(string componentId)
        {
            // Uses ordinal string equality; returns null when nothing matches and the first item
            // when ids repeat.
            return this.FirstOrDefault(c => c.ComponentId == componentId);
        }

        public ComponentDefinitionInfo GetByName(string name)
        {
            return GetByStringSelector(name, c => c.Name, true);
        }

        protected override object CloneOverride()
        {
            var clone = new ComponentDefinitionInfoCollection();
            foreach (var item in this) clone.Add(item.Clone() as ComponentDefinitionInfo);
            return clone;
        }
    }
}
