using System.Collections.Generic;
using Obdenix.Designer.Core;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Obdenix.ExtensionKit;

namespace Obdenix.Designer
{
    /// <summary>
    /// View model for one entry in the extension list, raising change notifications for the
    /// properties the list view rebinds.
    /// </summary>
    internal class ExtensionItemViewModel : ViewModelBase
    {
        private bool _installed;
        private Visibility _visibility;
        
        private ObservableCollection<CustomListDefinition> _customListDefinitionList;

        public string Id { get; set; }

        public string Name { get; set; }

        public ObservableCollection<CustomListDefinition> CustomListDefinitionList
        {
            get { return _customListDefinitionList; }
            set { _customListDefinitionList = value; RaisePropertyChanged("CustomListDefinitionList"); }
        }
        public ContextMenu ContextMenuExtensions { get; set; }
        public string ImageUrl { get; set; }
        public string DetailsUrl { get; set; }
        public bool Installed
        {
            get { return _installed; }
            set
            {
                // Skipping unchanged values avoids redundant notifications to bound controls.
                if (value == _installed) return;
                _installed = value;
                RaisePropertyChanged("Installed");
                // ShowUpdate is computed from Installed, so its binding must be refreshed whenever
                // Installed changes.
                RaisePropertyChanged("ShowUpdate");
            }
        }
        public string DownloadUrl { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string MinVersion { get; set; }
        
        public string Author { get; set; }
        
        public string Company { get; set; }
        
        public string Copyright { get; set; }

        public bool IsCustom { get; set; }
        public bool ShowUpdate
        {
            // IsCustom raises no notification, so a later change to it only shows once Installed
            // changes.
            get { return !IsCustom && Installed; }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set { _visibility = value; RaisePropertyChanged("Visibility"); }
        }

        /// <summary>
        /// The extension's ID under the name the package loading compares with.
        /// </summary>
        public string ID => Id;

        /// <summary>
        /// Further facts the extension list gives about the extension, e.g. a "ComDependency"
        /// entry per COM component it needs.
        /// </summary>
        public List<ExtensionInformation> Information { get; set; } = new List<ExtensionInformation>();

        /// <summary>
        /// The downloaded zip of the extension, until it is extracted.
        /// </summary>
        public string TemporaryFileName { get; set; }

        /// <summary>
        /// The SHA-256 hash (hex) the downloaded zip must have.
        /// </summary>
        public string Sha256Hash { get; set; }
    }

    /// <summary>
    /// One fact of an extension list entry: its kind (ID), its value and the text shown for it.
    /// </summary>
    internal class ExtensionInformation
    {
        public string ID { get; set; }

        public string Value { get; set; }

        public string DisplayName { get; set; }
    }
}
