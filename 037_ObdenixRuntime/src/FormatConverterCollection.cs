using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obdenix.Runtime
{
    /// <summary>Format converters, found by name without regard to case.</summary>
    public class FormatConverterCollection : Collection<FormatConverter>
    {
        /// <summary>The converter with the name, or null (always for a blank name).</summary>
        public FormatConverter this[string name] => string.IsNullOrWhiteSpace(name)
            ? null
            : this.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
