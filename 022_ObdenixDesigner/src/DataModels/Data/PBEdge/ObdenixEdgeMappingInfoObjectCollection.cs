/*
 * Holds edge mappings that all belong to one edge type, with lookup by mapping name or by device
 * edge id and removal by name. Validation adds an error for each mapping whose device has a known
 * type other than the collection's EdgeType, then one error for each name that occurs more than
 * once. EdgeType is excluded from JSON but is carried over when cloning, along with a clone of
 * every mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels.Data.PBEdge
{
    public class ObdenixEdgeMappingInfoObjectCollection : InfoObjectCollection<ObdenixEdgeMappingInfoObject>
    {
        [JsonIgnore]
        public ObdenixEdgeType EdgeType { get; set; }

        public ObdenixEdgeMappingInfoObject this[string name]
        {
            get { return GetByStringSelector(name, m => m.Name); }
        }

        public bool ContainsName(string name)
        {
            // The comparison is case-sensitive; a mapping whose Name is null throws
            // NullReferenceException here.
            return this.Any(x => x.Name.Equals(name));
        }

        public ObdenixEdgeMappingInfoObject GetByEdgeId(string edgeId)
        {
            // Mappings without a device give a null key through the null-conditional access.
            return GetByStringSelector(edgeId, m => m.Device?.EdgeId);
        }

        /// <summary>
        /// When the name lookup returns null, the method returns false without touching the
        /// collection.
        /// </summary>
        public bool Remove(string name)
        {
            ObdenixEdgeMappingInfoObject toRemove = this[name];
            return toRemove != null && Remove(toRemove);
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Both type names are read from their DisplayAttribute and translated, so the message
            // shows localized type names.
            string edgeType = ResourcesHelper.GetValue(EdgeType.GetAttributeOfType<DisplayAttribute>().Name);
            // Allow only devices of the specified Edge type
            foreach (ObdenixEdgeMappingInfoObject mapping in this)
            {
                // Devices of type Unknown are accepted in a collection of any type.
                if (mapping.Device != null && mapping.Device.EdgeType != ObdenixEdgeType.Unknown && mapping.Device.EdgeType != EdgeType)
                {
                    string otherEdgeType = ResourcesHelper.GetValue(mapping.Device.EdgeType.GetAttributeOfType<DisplayAttribute>().Name);
                    messages.AddError(
                        ResourcesHelper.GetValue(
                            "EdgeListElementInfo_AllObdenixEdgeMustBeOfTheDatasourceObdenixEdgeType_0_1_IsOfType_2_",
                            edgeType, mapping.Name, otherEdgeType));
                }
            }

            // Names must be unique
            var handledNames = new List<string>();
            // Each pair is compared once because j starts after i. For names "A","A","A", both i=0
            // and i=1 find a later match, and handledNames keeps this to one error. Empty names
            // are never reported.
            for (var i = 0; i < Count; i++)
            {
                var primaryName = this[i].Name;

                for (var j = i + 1; j < Count; j++)
                {
                    if (!String.IsNullOrEmpty(primaryName) && primaryName.Equals(this[j].Name) &&
                        !handledNames.Contains(primaryName))
                    {
                        handledNames.Add(primaryName);
                        messages.AddError(
                            ResourcesHelper.GetValue("ObdenixEdgeMappingInfoObjectCollection_NamesMustBeUnique_0_OccuresAtLeastTwice", primaryName));
                        break;
                    }
                }
            }
        }

        protected override object CloneOverride()
        {
            var clone = new ObdenixEdgeMappingInfoObjectCollection();

            clone.EdgeType = EdgeType;
            
            foreach (ObdenixEdgeMappingInfoObject mapping in this)
            {
                clone.Add(mapping.Clone() as ObdenixEdgeMappingInfoObject);
            }

            return clone;
        }

        public void ToXml(XmlTextWriter writer)
        {
            // An empty collection writes nothing, not even an empty ObdenixEdgeDevicesMapping
            // element.
            if (Count > 0)
            {
                writer.WriteStartElement("ObdenixEdgeDevicesMapping");

                foreach (ObdenixEdgeMappingInfoObject mapping in this)
                {
                    mapping.ToXml(writer);
                }

                writer.WriteEndElement();
            }
        }
    }
}
