/*
 * Pairs a tag, used to filter icons, with a name that is stored as a resource key and translated
 * through ResourcesHelper on every read.
 */
using Obdenix.Designer.Properties;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Designer.Views
{
    public class IconCategory
    {
        private string _name;

        public string Name
        {
            get => ResourcesHelper.GetValue(_name);
            set => _name = value;
        }

        public string Tag { get; set; }

        public IconCategory(string name, string tag)
        {
            Name = name;
            Tag = tag;
        }
    }
}
