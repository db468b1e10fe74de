namespace Obdenix.Designer.Controls;

using System.Windows;
using Obdenix.Designer.DataModels;

/// <summary>
/// Designer item for a hexagon path; its shape, fill and stroke come from PathItem.
/// </summary>
internal class HexagonPathItem : PathItem<HexagonPathInfo>
{
    static HexagonPathItem()
    {
        // Links this type to its own default style key, so its template is looked up by
        // HexagonPathItem.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(HexagonPathItem), new FrameworkPropertyMetadata(typeof(HexagonPathItem)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HexagonPathItem"/> class.
    /// </summary>
    public HexagonPathItem()
        : this(new HexagonPathInfo())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HexagonPathItem"/> class.
    /// </summary>
    public HexagonPathItem(HexagonPathInfo model)
        : base(model)
    {
    }

    /// <summary>
    /// Needed for database-update
    /// </summary>
    /// <returns></returns>
    public static ControlInfo CreateModel()
    {
        return new HexagonPathInfo();
    }
}
