/*
 * Holds a string-to-string map of package default styles, starting empty.
 */
using System.Collections.Generic;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class PackageDefaultStylesInfo : InfoObject
    {
        public PackageDefaultStylesInfo()
        {
            PackageDefaultStyles = new Dictionary<string, string>();
        }

        private Dictionary<string, string> _packageDefaultStyles;

        /// <summary>
        /// Adding or removing entries changes the dictionary in place without passing through this
        /// setter; only replacing the whole dictionary does.
        /// </summary>
        public Dictionary<string, string> PackageDefaultStyles
        {
            get => _packageDefaultStyles;
            set => SetProperty(value, ref _packageDefaultStyles);
        }


    }
}
