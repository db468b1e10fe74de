using System;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Names the icon an editor shows for an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IconAttribute : Attribute
    {
        public IconAttribute(string iconName)
        {
            IconName = iconName;
        }

        public string IconName { get; }
    }
}
