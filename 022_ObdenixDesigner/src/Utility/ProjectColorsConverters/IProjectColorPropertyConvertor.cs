/*
 * Lets each property kind list the colors in a stored value and swap one color in its raw text.
 */
using System.Collections.Generic;

namespace Obdenix.Designer.Utility.ProjectColorsConverters
{
    public interface IProjectColorPropertyConvertor
    {
        List<string> GetColors(object value);

        string SetColors(string oldRawColor, string oldVolor, string newColor);
    }
}
