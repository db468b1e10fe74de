/*
 * Describes one property of an OData entity by name and column data type. Both setters go through
 * SetProperty, and cloning builds a new instance with the same two values.
 */
namespace Obdenix.Designer.DataModels.Data.OData
{
    public class ODataEntityPropertyInfo : InfoObject
    {
        private string _name;
        private ListElementColumnInfoDataType _type;

        public string Name
        {
            get { return _name; }
            set { SetProperty(value, ref _name, nameof(Name)); }
        }

        public ListElementColumnInfoDataType Type
        {
            get { return _type; }
            set { SetProperty(value, ref _type, nameof(Type)); }
        }

        protected override object CloneOverride()
        {
            return new ODataEntityPropertyInfo
                       {
                           Name = Name,
                           Type = Type
                       };
        }
    }
}
