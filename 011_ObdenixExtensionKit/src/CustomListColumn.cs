/*
 * Describes one list column by its name and type, serialized with short JSON keys; when they are
 * not given, the name defaults to "NONAME" and the type to String.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class CustomListColumn
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("n")]
        public string Name { get; set; }
        [DataMember(Order = 1)]
        [JsonPropertyName("t")]
        public CustomListColumnTypes Type { get; set; }

        public CustomListColumn() : this("NONAME", CustomListColumnTypes.String) { }

        public CustomListColumn(string name) : this(name, CustomListColumnTypes.String) { }

        public CustomListColumn(string name, CustomListColumnTypes type)
        {
            Name = name;
            Type = type;
        }
    }
}
