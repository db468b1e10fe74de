/*
 * Collection of query parameters with lookup by name, a clone that copies each item, XML output
 * under a wrapper element chosen by the caller, and a call into QueryParameterHelper that works
 * out the final parameter values.
 */
using System.Collections.Generic;
using System.Xml;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels {
    internal class QueryListElementParameterInfoCollection : InfoObjectCollection<QueryListElementParameterInfo> {

        #region Property

        public QueryListElementParameterInfo this[string name] => GetByStringSelector(name, v => v.Name);

        #endregion

        #region InfoObject Members

        protected override object CloneOverride() {
            var col = new QueryListElementParameterInfoCollection();
            foreach (var item in this) {
                col.Add(item.Clone() as QueryListElementParameterInfo);
            }
            return col;
        }
        #endregion

        /// <summary>
        /// The caller supplies the wrapper name. An empty collection writes nothing, not even the
        /// wrapper.
        /// </summary>
        public void ToXml(XmlTextWriter writer, string startElementName) {
            if(Count > 0) {
                writer.WriteStartElement(startElementName);
                foreach (var item in this) {
                    item.ToXml(writer);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Both optional arguments are passed unchanged, together with this collection, to
        /// QueryParameterHelper.GetFinalValues.
        /// </summary>
        public Dictionary<string, object> GetFinalValues(Dictionary<string, object> parameterValues = null, bool ignoreBindingAndUseDefaultValue = false) {
            return QueryParameterHelper.GetFinalValues(this, parameterValues, ignoreBindingAndUseDefaultValue);
        }
    }
}
