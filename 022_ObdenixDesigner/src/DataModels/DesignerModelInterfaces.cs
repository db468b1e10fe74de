using System.Collections;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A control model whose text takes its font from a package style, named by <see cref="Font"/>.
    /// </summary>
    public interface IFontBasedControl
    {
        string Font { get; set; }
    }

    /// <summary>
    /// A model the property grid shows: it names the properties the grid lists.
    /// </summary>
    public interface IPropertyGridBrowsable
    {
        IList GetPropertiesForGrid(bool isDragging = false);

        IList GetPropertiesForGridInMultipleSelection();
    }
}
