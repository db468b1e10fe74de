/*
 * Describes a named style as a list of property setters and reports whether the style refers to a
 * given font resource. A style counts as using a resource only when its FontFamily setter parses
 * to font data whose path matches the resource. When it does, the style also adds itself to the
 * used-styles list kept in the object context.
 */
using System.Diagnostics;
using System.Linq;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("{Name}")]
    public class StyleInfo : InfoObject
    {
        private string _name;
        private StyleSetterInfoCollection _setters;

        public string Name
        {
            get => _name;
            set => SetProperty(value ?? string.Empty, ref _name, "Name");
        }

        public StyleSetterInfoCollection Setters
        {
            get => _setters;
            set => SetProperty(value, ref _setters, "Setters", true);
        }

        public StyleInfo()
        {
            Name = string.Empty;
            Setters = new StyleSetterInfoCollection();
            // Marks the freshly built defaults as unchanged, so a new style does not begin as an
            // edit.
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new StyleInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<StyleInfo>(c =>
            {
                c.Name = Name;
                // Copies the setter collection rather than sharing it, so changes to the clone's
                // setters leave this style unchanged.
                c.Setters = Setters.Clone() as StyleSetterInfoCollection;
            }));
        }

        public bool IsResourceElementUsed(ResourceInfo resource)
        {
            if (resource.Type != ResourceInfoTypes.Font) // Ignore non font resources
                return false;

            // The match on "FontFamily" is exact and case-sensitive; Property is never null
            // because its setter stores null as empty.
            var fontFamilySetter = Setters.FirstOrDefault(s => s.Property.Equals(nameof(System.Windows.Controls.TextBlock.FontFamily)));
            if (fontFamilySetter == null) // Ignore custom styles
                return false;

            var used = false;

            // Font path
            if (fontFamilySetter.Value.StartsWith("ts-pbmxdata:"))
            {
                if (FontData.TryParseFromXaml(fontFamilySetter.Value, out var fontData) && fontData.Path == resource.Path)
                    used = true;
            }
            else if (fontFamilySetter.Value.StartsWith("~CF://"))
            {
                if (FontData.TryParse(fontFamilySetter.Value, out var fontData) && fontData.Path == resource.Path)
                    used = true;
            }

            if (used)
            {
                var styles = ObjectContext.Get<System.Collections.Generic.List<StyleInfo>>(ObjectContextID.UsedStyles);
                // Side effect for callers that placed a list under UsedStyles; with no list in the
                // context nothing is recorded.
                styles?.Add(this);
            }

            return used;
        }
    }
}
