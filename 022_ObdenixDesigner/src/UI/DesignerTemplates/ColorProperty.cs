using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Utility.ProjectColorsConverters;
using System.Reflection;

namespace Obdenix.Designer.UI.DesignerTemplates
{
    /// <summary>
    /// Class wrappes property
    /// where we can change some color:
    /// click to style or change style by point var in lua
    /// </summary>
    public class ColorProperty
    {
        /// <summary>
        /// Target object whose property Property is written by SetValue.
        /// </summary>
        private readonly object _propertyInstance;
        private readonly IProjectColorPropertyConvertor _colorConvertor;

        private string _colorsRawValue;
        private readonly Dictionary<string, string> _newColors = new Dictionary<string, string>();
        public Dictionary<string, string> Colors { get; }

        /// <summary>
        /// Style or point title
        /// </summary>
        public string Title { get; }

        public PropertyInfo Property { get; }        

        /// <summary>
        /// colorsRawValue is the property's current text; colorConvertor is passed only when that
        /// text can hold more than one color.
        /// </summary>
        public ColorProperty(
                             object propertyInstance,
                             PropertyInfo property,
                             Dictionary<string, string> colors,
                             string colorsRawValue,
                             IProjectColorPropertyConvertor colorConvertor = null,
                             string title = null)
        {
            _propertyInstance = propertyInstance;
            Colors = colors;
            _colorsRawValue = colorsRawValue;
            _colorConvertor = colorConvertor;
            Property = property;
            Title = title;
        }

        public bool SetValue(string oldColor, string newColor)
        {
            // Colors is non-empty past this check, so First() below cannot throw; replacing a
            // color with itself, ignoring case, is a no-op.
            if (!Colors.ContainsKey(oldColor)
                || oldColor.Equals(newColor, System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            //Call converters only if property value contains more items(applicable for styles)
            if (_colorConvertor != null)
            {
                // All replacements so far are applied to the value passed to the constructor,
                // first to placeholders and then to the new colors, so a new color that equals
                // another original color is not replaced a second time.
                _newColors[oldColor] = newColor;
                var colorsRawValue = _colorsRawValue;
                var index = 0;
                foreach (var color in _newColors.Keys)
                    colorsRawValue = _colorConvertor.SetColors(colorsRawValue, color, $"\u0001{index++}\u0001");
                index = 0;
                foreach (var color in _newColors.Values)
                    colorsRawValue = _colorConvertor.SetColors(colorsRawValue, $"\u0001{index++}\u0001", color);
                Property.SetValue(_propertyInstance, colorsRawValue);
                return true;
            }

            //Change only pure colors we don't have any converter and property value contains only one color
            if (Colors.First().Key.Equals(oldColor, System.StringComparison.OrdinalIgnoreCase))
            {
                Property.SetValue(_propertyInstance, newColor);
                return true;
            }

            return false;
        }
    }
}
