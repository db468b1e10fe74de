/*
 * Holds the setters of a style, looked up by property name, and clones each setter when copied.
 */
namespace Obdenix.Designer.DataModels
{
    public class StyleSetterInfoCollection : InfoObjectCollection<StyleSetterInfo>
    {
        public StyleSetterInfo this[string property] => GetByStringSelector(property, s => s.Property, true);

        protected override object CloneOverride()
        {
            var setters = new StyleSetterInfoCollection();
            // Each setter is cloned, so the copied collection shares no setter objects with this
            // one.
            foreach (var setter in this)
                setters.Add(setter.Clone() as StyleSetterInfo);
            return setters;
        }
    }
}
