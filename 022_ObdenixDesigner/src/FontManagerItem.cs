/*
 * Plain data holder pairing a font's StyleInfo with a default-font flag and an original name.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer;

public class FontManagerItem
{
    #region Constructor 

    public FontManagerItem()
    {
    }

    #endregion


    #region Properties
    public StyleInfo Font { get; set; }

    public bool IsDefaultFont { get; set; }

    public string OriginalName { get; set; }
    #endregion

}
