/*
 * Holds a proxy address, a flag for bypassing local addresses, and a bypass list, and keeps the
 * list non-null after construction without an argument or after deserialization. IsEmpty reports a
 * missing address.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Obdenix.Runtime
{
    public class Proxy
    {
        [JsonIgnore]
        public bool IsEmpty => Address.IsNullOrEmpty();

        public string Address { get; set; }

        public bool BypassProxyOnLocal { get; set; }

        public string[] BypassList { get; set; }

        public Proxy()
        {
            BypassList = [];
        }
        public Proxy(string address) : this(address, false) { }

        /// <summary>
        /// Defaults to an empty bypass list. The three-argument constructor stores whatever array
        /// it is given.
        /// </summary>
        public Proxy(string address, bool bypassProxyOnLocal) : this (address, bypassProxyOnLocal, [])
        { }

        public Proxy(string address, bool bypassProxyOnLocal, string[] bypassList)
        {
            Address = address;
            BypassProxyOnLocal = bypassProxyOnLocal;
            BypassList = bypassList;
        }

        /// <summary>
        /// Runs after deserialization and turns a missing BypassList into an empty array.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            if (BypassList == null)
            {
                BypassList = [];
            }
        }
    }
}
