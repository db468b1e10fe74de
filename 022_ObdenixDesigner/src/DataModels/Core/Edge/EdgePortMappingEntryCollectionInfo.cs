/*
 * Keeps the voltage-to-value points of an edge port mapping ordered by voltage, together with the
 * decimal count and report delta settings. AddSorted and SortItem keep the order one entry at a
 * time, while Sort reorders everything; all three rely on the entry's voltage comparison. The
 * collection converts to an XML MappingTable or to a JSON object, and FromJson rebuilds it from
 * that JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels.Core.Edge
{
    public class EdgePortMappingEntryCollectionInfo : InfoObjectCollection<EdgePortMappingEntry>
    {
        public int ValueDecimals { get; set; } = 1;

        public double ReportRequiredDelta { get; set; } = 0.1;

        public EdgePortMappingEntry? GetEntryByVoltage(double voltage)
        {
            // Returns null when no entry matches. The voltage must be
            // exactly equal as a double.
            return this.FirstOrDefault(m => m.Voltage == voltage);
        }

        /// <summary>
        /// Copies the entries out, sorts them by voltage through their CompareTo, then clears and
        /// re-adds them. List.Sort is not stable, so entries with equal voltages may swap places.
        /// </summary>
        public void Sort()
        {
            var tmpList = new List<EdgePortMappingEntry>();
            this.ForEach(m => tmpList.Add(m));
            tmpList.Sort();
            Clear();
            tmpList.ForEach(m => Add(m));

        }

        /// <summary>
        /// Assumes the collection is already sorted and inserts before the first entry with a
        /// higher voltage, returning that index; with voltages 1, 3, 5, adding 4 returns 2. A
        /// voltage that is already present returns -1 and adds nothing.
        /// </summary>
        public int AddSorted(EdgePortMappingEntry newEntry)
        {
            for (int i = 0; i < Count; i++)
            {
                int res = newEntry.CompareTo(this[i]);

                if (res == 0)
                {
                    return -1;
                }
                if (res < 0)
                {
                    InsertItem(i, newEntry);
                    return i;
                }
            }

            Add(newEntry);

            return Count - 1;
        }

        /// <summary>
        /// Moves the entry at index to its sorted place. If another entry already has its voltage,
        /// -1 is returned and the entry is not re-added.
        /// </summary>
        public int SortItem(int index)
        {
            EdgePortMappingEntry? e = this[index];
            Remove(e);
            return AddSorted(e);
        }

        /// <summary>
        /// Copies both settings and adds a clone of each entry.
        /// </summary>
        protected override object CloneOverride()
        {
            EdgePortMappingEntryCollectionInfo collection = new EdgePortMappingEntryCollectionInfo();
            collection.ReportRequiredDelta = ReportRequiredDelta;
            collection.ValueDecimals = ValueDecimals;

            foreach (EdgePortMappingEntry entry in this)
            {
                collection.Add((entry.Clone() as EdgePortMappingEntry)!);
            }
            return collection;
        }

        public void ToXml(XmlTextWriter writer)
        {
            // An empty collection writes no MappingTable element at all.
            if (Count > 0)
            {
                writer.WriteStartElement("MappingTable");

                foreach (EdgePortMappingEntry entry in this)
                {
                    entry.ToXml(writer);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Entries without a voltage are skipped, and a missing value falls back to the voltage, so
        /// 2.5 with no value maps 2.5 to 2.5. Two entries with the same voltage make Dictionary.Add
        /// throw.
        /// </summary>
        public string ToJson()
        {
            PortMappingJsonClass mapping = new PortMappingJsonClass(ValueDecimals, ReportRequiredDelta);

            foreach (EdgePortMappingEntry entry in this)
            {
                if (entry.Voltage != null)
                {
                    var voltage = (double)entry.Voltage;
                    var resultingValue = entry.Value ?? voltage;
                    mapping.VoltageMapping.Add(voltage, resultingValue);
                }
            }

            return JsonConvert.SerializeObject(mapping);
        }

        /// <summary>
        /// Null or empty text gives an empty collection with the defaults 1 and 0.1. Otherwise
        /// entries are added in the JSON's order, without sorting.
        /// </summary>
        public static EdgePortMappingEntryCollectionInfo FromJson(string json)
        {
            EdgePortMappingEntryCollectionInfo result = new EdgePortMappingEntryCollectionInfo();

            if (string.IsNullOrEmpty(json))
            {
                return result;
            }

            PortMappingJsonClass? mapping = JsonConvert.DeserializeObject<PortMappingJsonClass>(json);
            result.ValueDecimals = mapping.ValueDecimals;
            result.ReportRequiredDelta = mapping.ReportRequiredDelta;

            foreach(var keyValuePair in mapping.VoltageMapping)  {
                var entry = new EdgePortMappingEntry();
                entry.Voltage = keyValuePair.Key;
                entry.Value = keyValuePair.Value;
                result.Add(entry);
            }

            return result;
        }
        
        private class PortMappingJsonClass
        {
            public int ValueDecimals { get; set; }
            public double ReportRequiredDelta { get; set; }
            public Dictionary<double, double> VoltageMapping { get; set; }

            /// <summary>
            /// Json.NET builds the object through this constructor, so fields absent from the JSON
            /// keep 1 and 0.1.
            /// </summary>
            public PortMappingJsonClass() : this(1,0.1)
            {}

            public PortMappingJsonClass(int valueDecimals, double reportRequiredDelta)
            {
                ReportRequiredDelta = reportRequiredDelta;
                ValueDecimals = valueDecimals;
                VoltageMapping = new Dictionary<double, double>();
            }
        }
    }
}
