using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Editors;

/// <summary>
/// Eine RTF-Resource bearbeiten.
/// </summary>
/// <inheritdoc />
internal class RTFResourcePropertyEditor : ResourcePropertyEditor
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RTFResourcePropertyEditor"/> class.
    /// </summary>
    public RTFResourcePropertyEditor() : base(ResourceInfoTypes.RichText, false) { }
}
