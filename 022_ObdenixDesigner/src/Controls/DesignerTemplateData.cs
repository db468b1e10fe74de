using System.Collections.Generic;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Compile time template data.
    /// </summary>
    class DesignerTemplateData
    {
        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        public Dictionary<string, object> Parameters { get; set; }

        /// <summary>
        /// Gets or sets the index of the items.
        /// </summary>
        public int ItemIndex { get; set; } = -1;
    }
}
