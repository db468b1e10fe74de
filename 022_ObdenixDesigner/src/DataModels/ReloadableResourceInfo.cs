/*
 * Adds a reload interval and a reload state to connection-based resources, copies them on clone
 * and writes them as attributes of the resource's XML element. New instances start with an
 * interval of 90 and the Offline state.
 */
using Newtonsoft.Json;
using Obdenix.Common.DataReload;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    abstract class ReloadableResourceInfo : ConnectionResourceInfo
    {
        private int _reloadInterval;

        private ReloadState _reloadState;

        public int ReloadInterval
        {
            get
            {
                return _reloadInterval;
            }

            set
            {
                // The value is not range-checked here; only values above zero reach the XML
                // output.
                SetProperty(value, ref _reloadInterval);
            }
        }

        public ReloadState ReloadState
        {
            get
            {
                return _reloadState;
            }

            set
            {
                SetProperty(value, ref _reloadState);
            }
        }

        public ReloadableResourceInfo() : base()
        {
            // The defaults are assigned through the property setters, and SetUnchanged is called
            // after them, so the defaults form the starting state.
            ReloadInterval = 90;
            ReloadState = ReloadState.Offline;
            SetUnchanged();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ReloadableResourceInfo>(c =>
            {
                c.ReloadInterval = ReloadInterval;
                c.ReloadState = ReloadState;
            }));
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            // An interval of 0 or below is omitted from the XML, while ReloadState is always
            // written.
            if (ReloadInterval > 0)
            {
                writer.WriteAttributeString("ReloadInterval", this.ReloadInterval.ToString());
            }
            writer.WriteAttributeString("ReloadState", this.ReloadState.ToString());
            // Called after the reload attributes, so the base chain's attributes follow them on
            // the same element.
            base.ToXmlElement(writer);
        }
    }
}
