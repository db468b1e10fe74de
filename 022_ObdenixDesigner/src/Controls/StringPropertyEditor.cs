using System;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor customized for <see cref="String"/> properties.
/// </summary>
public abstract class StringPropertyEditor : PropertyEditor<string>
{
    #region Construction
    /// <summary>
    /// Default protected constructor.
    /// </summary>
    protected StringPropertyEditor()
    {
    }
    #endregion
}
