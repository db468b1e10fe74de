using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Editor for a source resource for <see cref="StepInfo"/> properties. This editor will permit selecting
/// any resource image file as well as any data source.
/// </summary>
internal sealed class StepResourcePropertyEditor : ResourcePropertyEditor
{
    #region Construction
    /// <summary>
    /// Default constructor.
    /// </summary>
    public StepResourcePropertyEditor()
        : base(ResourceInfoTypes.All, false)
    {
    }
    #endregion
}
