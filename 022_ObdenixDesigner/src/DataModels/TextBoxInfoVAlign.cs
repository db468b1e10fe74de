/*
 * Lists vertical text box alignments; Center is 2, placed after Bottom.
 */
namespace Obdenix.Designer.DataModels
{
    public enum TextBoxInfoVAlign
    {
        #region Enum

        Top = 0,
        Bottom = 1,
        Center = 2

        #endregion
    }
}
