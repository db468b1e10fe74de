/*
 * An event script tied by name to a data element. The copy is built from the constructor that
 * takes the name. CloneProperties then sets the name on the clone again before passing it up, so
 * EventScriptInfo can copy ParameterType.
 */
using System.ComponentModel;
using Obdenix.Designer.Extensions;

namespace Obdenix.Designer.DataModels
{
    public class DataEventScriptInfo : EventScriptInfo
    {
        public const string RefreshedEventName = "Refreshed";

        public DataEventScriptInfo(string dataElementInfoName) : base()
        {
            _dataElementInfoName = dataElementInfoName;
        }

        private string _dataElementInfoName;
        public string DataElementInfoName
        {
            get
            {
                return _dataElementInfoName;
            }
            set
            {
                SetProperty(value, ref _dataElementInfoName);
                RaisePropertyChanged(nameof(DataElementInfoName));
            }
        }

        protected override object CloneOverride()
        {
            return new DataEventScriptInfo(DataElementInfoName);
        }

        protected override object CloneProperties(object clone)
        {
            // The lambda sets this script's element name on the clone, and the result then goes to
            // the base copy of the inherited properties.
            return base.CloneProperties(clone.As<DataEventScriptInfo>(c => { c.DataElementInfoName = DataElementInfoName; }));
        }
    }
}
