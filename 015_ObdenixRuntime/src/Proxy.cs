/*
 * Describes a proxy setting as an address, a flag for skipping the proxy on local addresses and a
 * list of bypass entries; a null or empty address marks the setting as empty.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Obdenix;
using System;

namespace Obdenix.Runtime
{
    public class Proxy
    {
        [JsonIgnore]
        public bool IsEmpty => this.Address.IsNullOrEmpty();

        public string Address { get; set; }

        public bool BypassProxyOnLocal { get; set; }

        public string[] BypassList { get; set; } = Array.Empty<string>();


        public Proxy()
        {
        }

        public Proxy(string address) : this(address, false)
        {
        }

        public Proxy(string address, bool bypassProxyOnLocal) : this(address, bypassProxyOnLocal, Array.Empty<string>())
        {
        }

        public Proxy(string address, bool bypassProxyOnLocal, string[] bypassList)
        {
            this.Address = address;
            this.BypassProxyOnLocal = bypassProxyOnLocal;
            this.BypassList = bypassList;
        }

        /// <summary>
        /// Serialization callback that runs after an object is deserialized and puts back an empty
        /// array when the input left BypassList null.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            if (this.BypassList == null)
            {
                this.BypassList = Array.Empty<string>();
            }
        }
    }
}
