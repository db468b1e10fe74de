/*
 * Declares a get-only ListElement property of type ListElementInfo.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal interface IListElementUserData
    {
        #region Props

        ListElementInfo ListElement { get; }

        #endregion Props
    }
}
