namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// What the user may change of a URL resource's header: nothing (a header the Designer sets), its value, or
    /// name and value.
    /// </summary>
    public enum UserEditableHeader
    {
        None,
        Value,
        Full
    }
}
