/*
 * Declares reading a property value's colors as a list of strings, and replacing an old color with
 * a new one, which returns a string.
 */
using System.Collections.Generic;

namespace Obdenix.Designer.Utility.ProjectColorsConverters
{
    public interface IProjectColorPropertyConvertor
    {
        #region Methods

        List<string> GetColors(object value);

        string SetColors(string oldRawColor, string oldVolor, string newColor);

        #endregion
    }
}
