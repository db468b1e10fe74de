/*
 * Declares three settable options for reading JSON: a JPath string, a count of rows to skip and a
 * flag for column naming.
 */
namespace Obdenix.Designer.DataModels.Core
{
    internal interface ISpecifyJson
    {
        #region Props

        bool UseFullPathForColumnNaming { get; set; }

        int SkipRows { get; set; }

        string JPath { get; set; }

        #endregion Props
    }
}
