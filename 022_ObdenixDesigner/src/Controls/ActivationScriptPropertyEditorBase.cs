using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Base  for <see cref="PropertyEditor{T}"/> to edit <see cref="ActivationScriptInfo"/> values.
    /// </summary>
    internal abstract class ActivationScriptPropertyEditorBase : PropertyEditor<ActivationScriptInfo>, IPropertyEditorValueTextReplacement
    {
        /// <summary>
        /// Gets the display value for <see cref="ActivationScriptInfo.Script"/>.
        /// </summary>
        public virtual string ValueText => Value != null && !Value.Script.IsNullOrWhiteSpace() ? "Defined" : "Not defined";
    }
}
