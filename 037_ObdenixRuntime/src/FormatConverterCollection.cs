using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obdenix.Runtime
{
    /// <summary>Format converters, found by name without regard to case.</summary>
    public class FormatConverterCollection : Collection<FormatConverter>
    {
        /// <summary>The converter with the name, or null.</summary>
        public FormatConverter this[string name] =>
            this.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
