/*
 * Holds the values a function returns, plus a flag asking for the list to reload. The typed Add
 * overloads together with IEnumerable let a return context be filled with collection initializer
 * syntax, such as new CustomListExecuteReturnContext { "done", 1.0, true }.
 */
using System.Collections;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class CustomListExecuteReturnContext : CustomListExecuteContext, IEnumerable
    {
        [DataMember(Order = 3)]
        [JsonPropertyName("rae")]
        public bool ReloadAfterExecution { get; set; }

        public void Add(string value) => AddValue(value);
        public void Add(double value) => AddValue(value);
        public void Add(bool value) => AddValue(value);
        public void Add(CustomListObjectElement value) => AddValue(value);
        public void Add(CustomListObjectElementCollection value) => AddValue(value);

        IEnumerator IEnumerable.GetEnumerator() => Values?.GetEnumerator();
    }
}
