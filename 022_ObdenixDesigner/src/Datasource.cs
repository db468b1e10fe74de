/*
 * Holds one data source entry for binding. The name is stored as a resource key and turned into
 * display text on each read. Only a Visibility change raises PropertyChanged, so Visibility is the
 * only property a bound view follows after setup.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;

namespace Obdenix.Designer
{
    public class Datasource : INotifyPropertyChanged
	{
		private string _name;
		private string _tag;
		private List<string> _alt;
		private List<string> _categories;
		public string _icon;
        private Visibility _visibility;
		private bool _showBinButton;
        private int _relevance;

		public string Name
		{
			// The field keeps the key, and the getter returns the text ResourcesHelper gives for
			// it.
			get { return ResourcesHelper.GetValue(_name); }
			set { _name = value; }
		}
		public string Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}
		public List<string> Alt
		{
			get { return _alt; }
			set { _alt = value; }
		}
		public List<string> Categories
		{
			get { return _categories; }
			set { _categories = value; }
		}
		public string Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}
		public Visibility Visibility
		{
			get { return _visibility; }
			set { _visibility = value; OnPropertyChanged("Visibility"); }
		}

		public bool ShowBinButton
		{
			get { return _showBinButton; }
			set { _showBinButton = value; }
		}

        public int Relevance
        {
            get { return _relevance; }
            set { _relevance = value; }
        }

		public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Json.NET builds entries through this constructor. Alt may be null and stays null, but a
        /// null categories list makes the List constructor throw.
        /// </summary>
        [JsonConstructor]
        public Datasource(string name, string tag, List<string> alt, List<string> categories, string icon, int relevance)
        {
            Name = name;
            Tag = tag;
            // Both lists are copied, so later changes to the caller's lists do not reach this
            // entry.
            Alt = alt == null ? null : new List<string>(alt);
            Categories = new List<string>(categories);
            Icon = icon;
            Visibility = Visibility.Visible;
            ShowBinButton = false;
            Relevance = relevance;
        }

        /// <summary>
        /// Makes a copy with its own bin-button flag. It reads the private fields so that Name
        /// receives the resource key, not already localized text. Alt and Categories are the same
        /// list objects as in the source. Visibility keeps its default, Visible, and Relevance is
        /// 0.
        /// </summary>
        public Datasource(Datasource datasource, bool _showBinButton)
        {
            Name = datasource._name;
            Tag = datasource._tag;
            Alt = datasource._alt;
            Categories = datasource._categories;
            Icon = datasource._icon;
            ShowBinButton = _showBinButton;
        }
    }
}
