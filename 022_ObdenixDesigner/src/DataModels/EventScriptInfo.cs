/*
 * Abstract base for event scripts that adds a ParameterType string with change notification.
 * Subclass clones pass through its CloneProperties, which copies ParameterType and then hands the
 * clone on to ScriptInfo.
 */
using System.ComponentModel;
using Obdenix.Designer.Extensions;

namespace Obdenix.Designer.DataModels
{
    public abstract class EventScriptInfo : ScriptInfo
    {
        private string _parameterType;
        public string ParameterType
        {
            get
            {
                return _parameterType;
            }
            set
            {
                SetProperty(value, ref _parameterType);
                RaisePropertyChanged(nameof(ParameterType));
            }
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<EventScriptInfo>(c => { c.ParameterType = ParameterType; }));
        }
    }
}
