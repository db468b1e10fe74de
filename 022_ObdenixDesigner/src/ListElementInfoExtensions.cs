using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods for a <see cref="ListElementInfo"/>.
    /// </summary>
    internal static class ListElementInfoExtensions
    {
        /// <summary>
        /// After a dialog has filled the list's rows in place (added to the existing
        /// <see cref="ListElementInfo.Items"/>), tells the controls bound to the list that its
        /// rows, and so its value, have changed.
        /// </summary>
        public static void UpdateWithNewItemsListForControlBinding(this ListElementInfo element)
        {
            element.RaisePropertyChanged(nameof(ListElementInfo.Items), nameof(ListElementInfo.Value));
        }
    }
}
