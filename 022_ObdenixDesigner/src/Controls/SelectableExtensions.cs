using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Reads the model behind a selected surface item.
    /// </summary>
    internal static class SelectableExtensions
    {
        /// <summary>
        /// The control model of a selected designer control; null when the item is no designer
        /// control or its model is no control.
        /// </summary>
        public static ControlInfo ToControlModel(this ISelectable value)
        {
            return (value as DesignerControl)?.Model as ControlInfo;
        }
    }
}
