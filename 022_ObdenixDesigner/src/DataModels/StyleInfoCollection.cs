/*
 * Holds the styles, looked up by name, and deep-copies them when cloned.
 */
namespace Obdenix.Designer.DataModels
{
    public class StyleInfoCollection : InfoObjectCollection<StyleInfo>
    {
        public StyleInfo this[string name] => GetByStringSelector(name, s => s.Name, true);

        protected override object CloneOverride()
        {
            var styles = new StyleInfoCollection();
            foreach (var style in this)
                styles.Add(style.Clone() as StyleInfo);
            return styles;
        }

        public bool Contains(params string[] names)
        {
            // A null or empty name list gives false, so the call needs at least one name.
            if (names == null || names.Length == 0)
                return false;

            foreach (var name in names)
            {
                // A missing name makes the indexer return null, which ends the check with false.
                if (this[name] == null)
                    return false;
            }

            return true;
        }

        public bool IsResourceElementUsed(ResourceInfo resource)
        {
            foreach (var style in this)
            {
                // Returns at the first matching style, so later styles are neither checked nor
                // added to the used-styles list.
                if (style.IsResourceElementUsed(resource))
                    return true;
            }

            return false;
        }
    }
}
