using System.Windows.Controls;


namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Delegate used to validate the new value of a field. The function gets the new value of the field and returns the value to be set for the
    ///     field.
    /// </summary>
    public delegate object Validator(Field field, object newValue);
}
