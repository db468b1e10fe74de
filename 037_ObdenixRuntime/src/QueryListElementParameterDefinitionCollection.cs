/*
 * Holds parameter definitions by name, reads them from a "Parameters" XML element, and leaves the
 * computation of final parameter values to QueryParameterHelper.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Obdenix.Common;

namespace Obdenix.Runtime
{
    public class QueryListElementParameterDefinitionCollection : DataCollection<QueryListElementParameterDefinition>
    {
        public QueryListElementParameterDefinition this[string name]
        {
            get { return GetByStringSelector(name, v => v.Name); }
        }

        /// <summary>
        /// Both arguments pass through unchanged; QueryParameterHelper decides how supplied values,
        /// bindings and defaults combine.
        /// </summary>
        public Dictionary<string, object> GetFinalValues(
            Dictionary<string, object> parameterValues = null, bool ignoreBindingAndUseDefaultValue = false)
        {
            return QueryParameterHelper.GetFinalValues(this, parameterValues, ignoreBindingAndUseDefaultValue);
        }
#pragma warning disable CS1591
        protected override void InsertItem(int index, QueryListElementParameterDefinition item)
        {
            // Definitions that are null or have a blank name are ignored instead of throwing, so
            // FromXml silently drops a Parameter element whose name reads as blank.
            if (item != null && !item.Name.IsNullOrWhiteSpace())
            {
                base.InsertItem(index, item);
            }
        }

        protected override void SetItem(int index, QueryListElementParameterDefinition item)
        {
            if (item != null && !item.Name.IsNullOrWhiteSpace())
            {
                base.SetItem(index, item);
            }
        }
#pragma warning restore CS1591
#pragma warning disable CA1811
        public static QueryListElementParameterDefinitionCollection FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Parameters");
            var collection = new QueryListElementParameterDefinitionCollection();
            foreach (var el in element.Elements())
            {
                // Only direct children with the local name "Parameter" are read, in document
                // order; other children are skipped.
                if (el.Name.LocalName.Equals("Parameter"))
                {
                    collection.Add(QueryListElementParameterDefinition.FromXml(el));
                }
            }

            return collection;
        }
#pragma warning restore CA1811
    }
}
