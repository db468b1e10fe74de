using System;

namespace Obdenix.Designer
{
    /// <summary>
    /// Marks a window whose texts are not run through the localization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AvoidLocalizationAttribute : Attribute
    {
    }
}
