namespace Obdenix.Designer.Converters
{
    /// <summary>
    /// The name the HUB files dialog uses for the runtime's <see cref="Obdenix.Runtime.Controls.ObjectToBoolConverter"/>.
    /// </summary>
    public class ObjectToBooleanConverter : Obdenix.Runtime.Controls.ObjectToBoolConverter
    {
    }
}
