/*
 * Describes one data source category for display, with Name stored as a resource key and returned
 * as localized text; unlike Datasource, it raises no change notifications.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Designer
{
    public class DatasourceCategory
    {
        private string _name;
        private string _tag;
        public string _icon;

        public string Name
        {
            get { return ResourcesHelper.GetValue(_name); }
            set { _name = value; }
        }
        public string Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public DatasourceCategory(string name, string tag, string icon)
        {
            Name = name;
            Tag = tag;
            Icon = icon;
        }
    }
}
