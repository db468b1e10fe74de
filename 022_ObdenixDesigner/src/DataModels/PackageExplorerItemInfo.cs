/*
 * Explorer item metadata made of a description and an observable tag list, both set through
 * SetProperty.
 */
using System.Collections.ObjectModel;

namespace Obdenix.Designer.DataModels
{
    public class PackageExplorerItemInfo : InfoObject
    {
        private string _description;
        private ObservableCollection<string> _tags = new ObservableCollection<string>();

        public ObservableCollection<string> Tags
        {
            get { return _tags; }
            set { SetProperty(value, ref _tags); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(value, ref _description); }
        }

        /// <summary>
        /// Copies the tags into a new ObservableCollection, so adding or removing tags on the clone
        /// leaves the original's list unchanged.
        /// </summary>
        protected override object CloneOverride()
        {
            return new PackageExplorerItemInfo()
            {
                Tags = new ObservableCollection<string>(_tags),
                Description = _description,
            };
        }
    }
}
