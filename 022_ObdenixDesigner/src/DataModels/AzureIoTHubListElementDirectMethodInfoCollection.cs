/*
 * Keeps the direct methods of an IoT Hub element, with lookup by name, a clone that copies each
 * item, and XML output inside a DirectMethods wrapper.
 */
using System.Xml;

namespace Obdenix.Designer.DataModels {

    internal class AzureIoTHubListElementDirectMethodInfoCollection : InfoObjectCollection<AzureIoTHubListElementDirectMethodInfo> {

        #region Property

        /// <summary>
        /// Finds a method by its Name through GetByStringSelector.
        /// </summary>
        public AzureIoTHubListElementDirectMethodInfo this[string name] => GetByStringSelector(name, e => e.Name);

        #endregion

        #region InfoObject Members

        /// <summary>
        /// Clones each item, so the new collection holds copies rather than the same method
        /// objects.
        /// </summary>
        protected override object CloneOverride() {
            var col = new AzureIoTHubListElementDirectMethodInfoCollection();
            foreach(var item in this) {
                col.Add(item.Clone() as AzureIoTHubListElementDirectMethodInfo);
            }
            return col;
        }

        #endregion

        public void ToXml(XmlTextWriter writer) {
            // An empty collection writes nothing, not even an empty DirectMethods wrapper.
            if(Count > 0) {
                writer.WriteStartElement("DirectMethods");
                foreach(AzureIoTHubListElementDirectMethodInfo item in this) {
                    item.ToXml(writer);
                }
                writer.WriteEndElement();
            }
        }
    }
}
