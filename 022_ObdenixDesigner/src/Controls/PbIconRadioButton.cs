namespace Obdenix.Designer.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// The radio button of the Designer's mode tool bars.
    /// </summary>
    public class PbIconRadioButton : RadioButton
    {
    }
}
