/*
 * Collection of query variables with lookup by name, a clone that copies each item, a helper that
 * builds the next function parameter name from the count, and XML output under a wrapper element
 * chosen by the caller.
 */
using System.Xml;

namespace Obdenix.Designer.DataModels {
    internal class QueryListElementVariableInfoCollection : InfoObjectCollection<QueryListElementVariableInfo> {

        #region Property

        public QueryListElementVariableInfo this[string name] =>
            GetByStringSelector(name, v => v.Name);

        #endregion

        #region InfoObject Members

        protected override object CloneOverride() {
            var col = new QueryListElementVariableInfoCollection();
            foreach (var item in this) {
                col.Add(item.Clone() as QueryListElementVariableInfo);
            }
            return col;
        }

        #endregion

        /// <summary>
        /// The name is built from Count plus one: with two variables it returns ##fn3##. Nothing is
        /// added to the collection here.
        /// </summary>
        public string GetNextFunctionParameterName() {
            return $"##fn{Count + 1}##";
        }

        public void ToXml(XmlTextWriter writer, string startElementName) {
            // Writes nothing when the collection is empty, not even the wrapper element.
            if(Count > 0) {
                writer.WriteStartElement(startElementName);
                foreach (QueryListElementVariableInfo item in this) {
                    item.ToXml(writer);
                }
                writer.WriteEndElement();
            }
        }
    }
}
