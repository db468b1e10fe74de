namespace Obdenix.Designer.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// The grid that lays out a dialog's caption/field rows.
    /// </summary>
    public class FormGrid : Grid
    {
    }
}
