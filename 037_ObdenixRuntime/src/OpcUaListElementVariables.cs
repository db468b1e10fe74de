using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Marks a list element for one-off reads of its items repeated at an interval, instead of a
    /// subscription. The owning list element copies ReloadInterval into its own reload settings,
    /// and unless reloading is disabled it switches to automatic reload.
    /// </summary>
    public class OpcUaListElementVariables : OpcUaListElementCommunication
    {        
        public override OpcUaCommunicationType CommunicationType => OpcUaCommunicationType.Variables;

        public int ReloadInterval { get; set; }

        public override OpcUaListElementCommunicationItemCollection ItemCollection
        {
            get => _itemCollection;
            set => _itemCollection = value;
        }

        private OpcUaListElementCommunicationItemCollection _itemCollection;

        public OpcUaListElementVariables()
        {
            _itemCollection = new OpcUaListElementCommunicationItemCollection();
            // 90 remains the interval when the XML has no ReloadInterval element.
            ReloadInterval = 90;
        }

        public static OpcUaListElementVariables FromXml(XElement element)
        {
            var result = new OpcUaListElementVariables();
            result.LoadDataFromXml(element);
            return result;
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var e in element.Elements())
            {
                if (e.Name.LocalName.Equals(nameof(ReloadInterval), StringComparison.InvariantCulture))
                    ReloadInterval = int.Parse(e.Value);
            }
        }
    }
}
