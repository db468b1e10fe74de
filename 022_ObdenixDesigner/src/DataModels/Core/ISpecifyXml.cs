/*
 * Declares two settable options for reading XML: an element name and its collection of column
 * infos.
 */
namespace Obdenix.Designer.DataModels.Core
{
    internal interface ISpecifyXml
    {
        #region Props

        ListElementColumnInfoCollection Columns { get; set; }

        string ElementName { get; set; }

        #endregion Props
    }
}
